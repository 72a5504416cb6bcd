/*
 * Looks a term up in the first loaded localization source and returns its text for a named
 * language, caching that source in a static field on first use.
 */
using UnityEngine;
using I2.Loc;


public static class I2LocExtensions {

    private static LanguageSource I2langPrefab = null;

    public static string GetTranslationFromEnglish( this string term, string language ) {
        int languageIndex = -1;
        string systemLanguageTranslation = string.Empty;

        if ( I2langPrefab == null ) {
            I2langPrefab = LocalizationManager.Sources[0];
        }

        if ( I2langPrefab != null ) {
            TermData termData = I2langPrefab.GetTermData(term, false);

            languageIndex = I2langPrefab.GetLanguageIndex ( language, true );

            // An unknown language or a missing term leaves the result as the empty string.
            if ( languageIndex >= 0 && termData != null ) {
                systemLanguageTranslation = termData.Languages [languageIndex];

            }
        }
        return systemLanguageTranslation;
    }

}
