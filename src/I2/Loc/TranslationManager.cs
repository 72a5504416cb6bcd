/*
 * Flags marking auto-translated terms, where the all value sets every bit, and a request holding
 * source text, target languages and results.
 */
using UnityEngine;

namespace I2.Loc
{
    [System.Flags]
    public enum TranslationFlag : byte
    {
        AutoTranslated_Normal = 1,
        AutoTranslated_Touch = 2,
        AutoTranslated_All = 255
    }

    public struct TranslationRequest
    {
        public string Term;
        public string Text;
        public string LanguageCode;
        public string[] TargetLanguagesCode;
        public string[] Results;
    }
}
