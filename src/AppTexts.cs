/*
 * Constant strings for two language names and the caret's shown and hidden states.
 */
using UnityEngine;

public class AppTexts : MonoBehaviour
{
	public const string strLang_English = "English";
	public const string strLang_Arabic = "العربية";

	public const string strCaretOn = "|";
	public const string strCaretOff = " ";
}
