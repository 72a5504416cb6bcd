using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

public static class StringExtensions
{
    #region String insertion
    /// <summary>
    /// Inserts newline characters into the specified text at a specified count of characters and tells you how many newlines, if any, were inserted
    /// Note: It will NOT insert newlines in the middle of a word
    /// </summary>
    /// <param name="text">Text to be scanned</param>
    /// <param name="everyCharacterCount">Count of characters before inserting newlines at next opportunity (space or end of string)</param>
    /// <param name="newlineInserted">Total of newlines inserted</param>
    /// <returns>Text with newlined inserted</returns>
    public static string InsertNewline(this string text, int everyCharacterCount, out int newlineInserted)
    {
        var builder = new System.Text.StringBuilder();
        var words = text.Split(' ');

        newlineInserted = 0;

        int currentCharacterCount = everyCharacterCount;
        int lineLength = 0;

        if (words.Length > 0)
        {
            builder.Append(words[0]);
            lineLength = builder.Length;

            for (int i = 1; i < words.Length; i++)
            {
                int wordLength = words[i].Length;

                if (lineLength + wordLength >= currentCharacterCount)
                {
                    builder.Append('\n');
                    currentCharacterCount = lineLength + everyCharacterCount;
                    ++newlineInserted;
                }
                else
                {
                    builder.Append(" ");
                    ++lineLength;
                }

                builder.Append(words[i]);
                lineLength += words[i].Length;
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Gets the new line count.
    /// </summary>
    /// <returns>The new line count.</returns>
    /// <param name="text">Text.</param>
    public static int GetNewLineCount(this string text)
    {
        int newlineInserted = 0;

        foreach (char c in text)
        {
            if ('\n' == c)
            {
                newlineInserted++;
            }
        }

        return newlineInserted;
    }

    /// <summary>
    /// Returns a string that has no "\r\n"
    /// </summary>
    /// <returns>string with no "\r\n"</returns>
    public static string RemoveEndCarriageReturn(this string text)
    {
        return text.TrimEnd(new char[] { '\r', '\n' });
    }

    public static string GetRTL(this string text, int maxCharsPerLine, bool ignoreNumbers, out bool isRTL, bool byPassRTLCheck = false)
    {
        var rtlText = text;
        isRTL = false;

        if (!byPassRTLCheck)
        {
            isRTL = text.IsRightToLeftLanguage(); //uses regex so it's not that fast.
        }

        if (byPassRTLCheck || isRTL)
        {
            rtlText = I2.Loc.LocalizationManager.ApplyRTLfix(text, maxCharsPerLine, ignoreNumbers);
        }

        return rtlText;
    }

    public static string GetRTL(this string text, out bool isRTL, bool byPassRTLCheck = false)
    {
        var rtlText = text;
        isRTL = false;

        if (!byPassRTLCheck)
        {
            isRTL = text.IsRightToLeftLanguage(); //uses regex so it's not that fast.
        }

        if (byPassRTLCheck || isRTL)
        {
            rtlText = I2.Loc.LocalizationManager.ApplyRTLfix(text);
        }

        return rtlText;
    }

    public static string Reverse(this string text)
    {
        var charArray = text.ToCharArray();
        var builder = new System.Text.StringBuilder();

        for (int index = charArray.Length - 1; index >= 0; --index)
        {
            builder.Append(charArray[index]);
        }

        return builder.ToString();
    }

    #endregion String insertion

    #region Regex
    /// <summary>
    /// Strips everything except for alphanumeric characters from the string.
    /// </summary>
    /// <returns>The non alphanumeric.</returns>
    /// <param name="text">String.</param>
    public static string StripNonAlphanumeric(this string text)
    {
        var sb = new System.Text.StringBuilder(text.Length);

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Strips everything except for alphanumeric characters and the given character from the string.
    /// </summary>
    /// <returns>The non alphanumeric.</returns>
    /// <param name="text">String.</param>
    /// <param name="exceptChar">Character to keep.</param>
    public static string StripNonAlphanumericExceptChar(this string text, char exceptChar)
    {
        var sb = new System.Text.StringBuilder(text.Length);

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == exceptChar)
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    public static string ReplaceNonAlphanumeric(this string text, char replaceChar)
    {
        var sb = new System.Text.StringBuilder(text.Length);

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
            {
                sb.Append(c);
            }
            else
            {
                sb.Append(replaceChar);
            }
        }

        return sb.ToString();
    }

    public static bool IsEnglishLanguage(this string text)
    {
        var regex = new Regex(@"[a-zA-Z]"); //uses Regex so it's not that fast.
        return regex.IsMatch(text);
    }

    public static bool IsRightToLeftLanguage(this string text)
    {
        var regex = new Regex(@"\p{IsArabic}|\p{IsHebrew}"); //uses Regex so it's not that fast.

        var isRTL = regex.IsMatch(text);
        if (!isRTL)
        {
            isRTL = StringExtensions.HasRandALCat(text);
        }
        return isRTL;
    }

    public static bool HasRandALCat(string text)
    {
        bool isRTL = false;
        for (int i = 0; i < text.Length; i++)
        {
            if (StringExtensions.HasRandALCat(char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text, i) : text[i]))
            {
                isRTL = true;
                break;
            }
        }

        return isRTL;
    }

    public static bool HasRandALCat(int c) // http://www.codeproject.com/KB/recipes/VBDotNetToRTL.aspx
    {
        /*
RandALcat number of characters: 1061
RandACat first: 215
RandACat last: 42537

Arabic
Arabic Supplement
Syriac
Hebrew
Thaana
NKo
Samaritan
Arabic Extended-A
Hebrew Presentation Forms
Arabic Presentation Forms-A
Arabic Presentation Forms-B
Kharoshthi
Cypriot Syllabary
Imperial Aramaic
Avestan
Inscriptional Parthian
Inscriptional Pahlavi
Old South Arabian
Old North Arabian
Manichaean
Psalter Pahlavi
Cuneiform
Mende Kikakui
Mathematical aion, arohs 
*/
        bool RandALCat = false;
        if (c >= 1470 && c <= 68479) // Hebrew and Arabic are the first; if not, then it's not RTL 
        {
            if (c <= 2142)
            {
                if (c == 1470) // 1470 HEBREW PUNCTUATION PASEQ ; R
                {
                    RandALCat = true;
                }
                else if (c == 1472) // 1472 HEBREW PUNCTUATION SOF PASUQ ; R
                {
                    RandALCat = true;
                }
                else if (c == 1475) // 1475 HEBREW POINT HOLAM HASER FOR VAV ; R
                {
                    RandALCat = true;
                }
                else if (c == 1478) // 1478 HEBREW PUNCTUATION MAQAF ; R
                {
                    RandALCat = true;
                }
                else if (1488 <= c && c <= 1514) // 1488..1514 HEBREW LETTER ALEF..HEBREW LETTER TAV ; R
                {
                    RandALCat = true;
                }
                else if (1520 <= c && c <= 1524) // 1520..1524 HEBREW LIGATURE YIDDISH DOUBLE VAV..HEBREW LIGATURE YIDDISH DOUBLE YOD ; R # lc=Lo
                {
                    RandALCat = true;
                }
                else if (c == 1544) // 1544 ARABIC LETTER NOON WITH TWO DOTS ABOVE ; AL
                {
                    RandALCat = true;
                }
                else if (c == 1547) // 1547 ARABIC BLANK MARK ABOVE ; AL
                {
                    RandALCat = true;
                }
                else if (c == 1549) // 1549 ARABIC SEMICOLON ; AL
                {
                    RandALCat = true;
                }
                else if (c == 1563) // 1563 ARABIC QUESTION MARK ; AL
                {
                    RandALCat = true;
                }
                else if (1566 <= c && c <= 1610) // 1566..1610 ARABIC LETTER HAH..ARABIC LETTER SUPERSCRIPT ALEF ; AL
                {
                    RandALCat = true;
                }
                else if (1645 <= c && c <= 1647) // 1645..1647 ARABIC LETTER HAH WITH HAMZA ABOVE..ARABIC LETTER DOTLESS QAF ; AL
                {
                    RandALCat = true;
                }
                else if (1649 <= c && c <= 1749) // 1649..1749 ARABIC LETTER AIN WITH THREE DOTS BELOW..ARABIC LETTER WIGGLY WAW ; AL
                {
                    RandALCat = true;
                }
                else if (1765 <= c && c <= 1766) // 1765..1766 ARABIC LETTER YEH BARREE WITH EXTENDED ARABIC-INDIC DIGIT FOUR ABOVE..ARABIC LETTER YEH BARREE WITH EXTENDED ARABIC-INDIC DIGIT FOUR BELOW ; AL
                {
                    RandALCat = true;
                }
                else if (1774 <= c && c <= 1775) // 1774..1775 ARABIC LETTER DOTLESS BEH WITH DOT BELOW..ARABIC LETTER DOTLESS BEH WITH DOTS ABOVE ; AL
                {
                    RandALCat = true;
                }
                else if (1786 <= c && c <= 1805) // 1786..1805 ARABIC LETTER HAH WITH EXTENDED ARABIC-INDIC DIGIT FOUR ABOVE..ARABIC LETTER KASHMIRI YEH ; AL
                {
                    RandALCat = true;
                }
                else if (c == 1808) // 1808 ARABIC GRAVE ACCENT ; AL ; # lc=Mn
                {
                    RandALCat = true;
                }
                else if (1810 <= c && c <= 1839) // 1810..1839 SYRIAC LETTER YUDH..ARABIC LETTER YEH WITH TAIL ; AL
                {
                    RandALCat = true;
                }
                else if (1869 <= c && c <= 1957) // 1869..1957 ARABIC LETTER HAH WITH SMALL ARABIC LETTER TAH BELOW..ARABIC LETTER YEH WITH SMALL V ; AL
                {
                    RandALCat = true;
                }
                else if (c == 1969) // 1969 ARABIC LETTER YEH WITH TWO DOTS BELOW AND HAMZA ABOVE ; AL
                {
                    RandALCat = true;
                }
                else if (1984 <= c && c <= 2026) // 1984..2026 NKO LETTER A..NKO LETTER JONA RA ; R
                {
                    RandALCat = true;
                }
                else if (2036 <= c && c <= 2037) // 2036..2037 NKO LOW TONE APOSTROPHE..NKO HIGH TONE APOSTROPHE ; R
                {
                    RandALCat = true;
                }
                else if (c == 2042) // 2042 NKO LONG NASALIZATION MARK ; R
                {
                    RandALCat = true;
                }
                else if (2048 <= c && c <= 2069) // 2048..2069 SAMARITAN LETTER ALAF..SAMARITAN MARK SUKUN ; R
                {
                    RandALCat = true;
                }
                else if (c == 2074) // 2074 SAMARITAN MARK LOWER THAN LETTER ; Mn # lc=Mn
                {
                    RandALCat = true;
                }
                else if (c == 2084) // 2084 SAMARITAN MARK DAGESH ; Mn # lc=Mn
                {
                    RandALCat = true;
                }
                else if (c == 2088) // 2088 SAMARITAN MARK EPENTHETIC YUT ; Mn # lc=Mn 
                {
                    RandALCat = true;
                }
                else if (2096 <= c && c <= 2110) // 2096..2110 SAMARITAN PUNCTUATION NEQUDAA..SAMARITAN PUNCTUATION ANNAAU ; R
                {
                    RandALCat = true;
                }
                else if (2112 <= c && c <= 2136) // 2112..2136 MANDAIC LETTER HALQA..MANDAIC LETTER AIN ; AL
                {
                    RandALCat = true;
                }
                else if (c == 2142) // 2142 MANDAIC PUNCTUATION ; AL
                {
                    RandALCat = true;
                }
            }
            else if (c == 8207) // 8207 RIGHT-TO-LEFT MARK ; R
            {
                RandALCat = true;
            }
            else if (c >= 64285)
            {
                if (c == 64285) // 64285 HEBREW LETTER YOD WITH HIRIQ ; R
                {
                    RandALCat = true;
                }
                else if (64287 <= c && c <= 64296) // 64287..64296 HEBREW LIGATURE YIDDISH YOD YOD PATAH..HEBREW LETTER ALTERNATIVE PLUS SIGN ; R
                {
                    RandALCat = true;
                }
                else if (64298 <= c && c <= 64310) // 64298..64310 HEBREW LETTER SHIN WITH SHIN DOT..HEBREW LETTER PE WITH RAFE ; R
                {
                    RandALCat = true;
                }
                else if (64312 <= c && c <= 64316) // 64312..64316 HEBREW LETTER TSADI WITH DAGESH..HEBREW LETTER MEM WITH DAGESH ; R
                {
                    RandALCat = true;
                }
                else if (c == 64318) // 64318 HEBREW LETTER NUN WITH DAGESH ; R
                {
                    RandALCat = true;
                }
                else if (64320 <= c && c <= 64321) // 64320..64321 HEBREW LETTER SAMEKH WITH DAGESH..HEBREW LETTER PE WITH DAGESH ; R
                {
                    RandALCat = true;
                }
                else if (64323 <= c && c <= 64324) // 64323..64324 HEBREW LETTER TSADI WITH DAGESH..HEBREW LETTER QOF WITH DAGESH ; R
                {
                    RandALCat = true;
                }
                else if (64326 <= c && c <= 64449) // 64326..64449 HEBREW LETTER RESH WITH DAGESH..ARABIC LIGATURE ALEF WITH FATHATAN ISOLATED FORM ; R
                {
                    RandALCat = true;
                }
                else if (64467 <= c && c <= 64829) // 64467..64829 ARABIC LETTER VEH ISOLATED FORM..ARABIC LIGATURE LAM WITH JEEM WITH MEEM WITH HAH FINAL FORM ; AL
                {
                    RandALCat = true;
                }
                else if (64848 <= c && c <= 64911) // 64848..64911 ARABIC LETTER TEH MARBUTA GOAL ISOLATED FORM..ARABIC LIGATURE MEEM WITH ZAH WITH KHAH INITIAL FORM ; AL
                {
                    RandALCat = true;
                }
                else if (64914 <= c && c <= 64967) // 64914..64967 ARABIC LIGATURE JEEM WITH YEH FINAL FORM..ARABIC LIGATURE TAH WITH ALEF MAKSURA FINAL FORM ; AL
                {
                    RandALCat = true;
                }
                else if (65008 <= c && c <= 65020) // 65008..65020 ARABIC LIGATURE SALAAMUHU ALAYNAA..ARABIC LIGATURE ALLAH ; AL
                {
                    RandALCat = true;
                }
                else if (65136 <= c && c <= 65140) // 65136..65140 ARABIC FATHATAN ISOLATED FORM..ARABIC LETTER LAM WITH ALEF ISOLATED FORM ; AL
                {
                    RandALCat = true;
                }
                else if (65142 <= c && c <= 65276) // 65142..65276 ARABIC LETTER TEH MARBUTA ISOLATED FORM..ARABIC LIGATURE LAM WITH ALEF FINAL FORM ; AL
                {
                    RandALCat = true;
                }
                else if (67584 <= c && c <= 67589) // 67584..67589 LYDIAN LETTER A..LYDIAN LETTER C ; R
                {
                    RandALCat = true;
                }
                else if (c == 67592) //   67592 LYDIAN LETTER E ; R # lc=Lo
                {
                    RandALCat = true;
                }
                else if (67594 <= c && c <= 67637) // 67594..67637 LYDIAN LETTER G..LYDIAN LETTER Y ; R
                {
                    RandALCat = true;
                }
                else if (67639 <= c && c <= 67640) // 67639..67640 LYDIAN LETTER R..LYDIAN LETTER S ; R
                {
                    RandALCat = true;
                }
                else if (c == 67644) // 67644 LYDIAN LETTER T ; R # lc=Lo
                {
                    RandALCat = true;
                }
                else if (67647 <= c && c <= 67669) // 67647..67669 LYDIAN LETTER U..LYDIAN LETTER H ; R
                {
                    RandALCat = true;
                }
                else if (67671 <= c && c <= 67679) // 67671..67679 LYDIAN LETTER N WITH DOT ABOVE..LYDIAN MARK SMALL DIVIDER ; R
                {
                    RandALCat = true;
                }
                else if (67840 <= c && c <= 67867) // 67840..67867 IMPERIAL ARAMAIC LETTER ALEPH..IMPERIAL ARAMAIC LETTER TAW ; R
                {
                    RandALCat = true;
                }
                else if (67872 <= c && c <= 67897) // 67872..67897 IMPERIAL ARAMAIC NUMBER ONE..IMPERIAL ARAMAIC FRACTION ONE HALF ; R
                {
                    RandALCat = true;
                }
                else if (c == 67903) // 67903 IMPERIAL ARAMAIC PUNCTUATION LINE FILLER ; R
                {
                    RandALCat = true;
                }
                else if (c == 68096) // 68096 KHAROSHTHI LETTER A ; R
                {
                    RandALCat = true;
                }
                else if (68112 <= c && c <= 68115) // 68112..68115 KHAROSHTHI LETTER KA..KHAROSHTHI LETTER GHA ; R
                {
                    RandALCat = true;
                }
                else if (68117 <= c && c <= 68119) // 68117..68119 KHAROSHTHI LETTER CA..KHAROSHTHI LETTER JHA ; R
                {
                    RandALCat = true;
                }
                else if (68121 <= c && c <= 68147) // 68121..68147 KHAROSHTHI LETTER NYA..KHAROSHTHI LETTER TTTHA ; R
                {
                    RandALCat = true;
                }
                else if (68160 <= c && c <= 68167) // 68160..68167 KHAROSHTHI SIGN VISARGA..KHAROSHTHI LETTER VA ; R
                {
                    RandALCat = true;
                }
                else if (68176 <= c && c <= 68184) // 68176..68184 KHAROSHTHI PUNCTUATION DOT..KHAROSHTHI PUNCTUATION LINES ; R
                {
                    RandALCat = true;
                }
                else if (68192 <= c && c <= 68223) // 68192..68223 CYPRIOT SYLLABLE NYA..CUNEIFORM NUMERIC SIGN THIRD ASH SHIR6  ; R
                {
                    RandALCat = true;
                }
                else if (68352 <= c && c <= 68405) // 68352..68405 IMPERIAL ARAMAIC LETTER ALEPH..IMPERIAL ARAMAIC LETTER TAW ; R
                {
                    RandALCat = true;
                }
                else if (68416 <= c && c <= 68437) // 68416..68437 AVESTAN LETTER A..AVESTAN LETTER OE ; R
                {
                    RandALCat = true;
                }
                else if (68440 <= c && c <= 68466) // 68440..68466 AVESTAN ABBREVIATION MARK..AVESTAN HYPHEN ; R
                {
                    RandALCat = true;
                }
                else if (68472 <= c && c <= 68479) // 68472..68479 AVESTAN SMALL ONE DOT FOR LONG VOWEL..AVESTAN SMALL TWO DOTS FOR LONG VOWEL ; R
                {
                    RandALCat = true;
                }
            }
        }
        return RandALCat;
    }
    #endregion RegEx

    /// <summary>
    /// Determines if a string is a valid email address format.
    /// 
    /// For now, it ensures that the email address is in the format: <username>@<something>.<something>, and nothing else.
    /// </summary>
    /// <param name="email">The email.</param>
    /// <returns>
    /// 	<c>true</c> if [is valid email address format] [the specified email]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsValidEmailAddressFormat(this string email)
    {
        const string EmailAddressValidator = @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        return Regex.IsMatch(email, EmailAddressValidator, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Determines if a string is a valid password format.
    /// 
    /// For now, it just ensures that the password is alphanumeric.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <returns>
    /// 	<c>true</c> if [is valid password format] [the specified password]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsValidPasswordFormat(this string password)
    {
        const string PasswordValidator = @"^[a-zA-Z0-9]*$";

        return Regex.IsMatch(password, PasswordValidator);
    }

    /// <summary>
    /// Formats the with metric.
    /// </summary>
    /// <returns>The with metric.</returns>
    /// <param name="value">Value.</param>
    public static string FormattedWithMetric(this string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        var metric = value;

        long longValue = 0L;
        if (long.TryParse(value, out longValue))
        {
            if (longValue >= 1000000000L)
            {
                metric = longValue.ToString("#,##0,,,.0B", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (longValue >= 1000000L)
            {
                metric = longValue.ToString("#,##0,,.0M", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (longValue >= 1000L)
            {
                metric = longValue.ToString("#,##0,.0K", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        return metric;
    }

    /// <summary>
    /// Truncate the specified string based on the length parameter.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="maxLength">Length.</param>
    /// <returns>The truncated string.</returns>
    public static string Truncate(this string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    /// <summary>
    /// Replaces the last occurrence.
    /// </summary>
    /// <returns>The last occurrence.</returns>
    /// <param name="original">Original.</param>
    /// <param name="oldValue">Old value.</param>
    /// <param name="newValue">New value.</param>
    public static string ReplaceLastOccurrence(this string original, string oldValue, string newValue)
    {
        if (string.IsNullOrEmpty(original))
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(oldValue))
        {
            return original;
        }

        if (string.IsNullOrEmpty(newValue))
        {
            newValue = string.Empty;
        }

        int i = original.LastIndexOf(oldValue);

        if (i >= 0)
        {
            return original.Remove(i, oldValue.Length).Insert(i, newValue);
        }

        return original;
    }

    /// <summary>
    /// Replaces the first occurrence.
    /// </summary>
    /// <returns>The first occurrence.</returns>
    /// <param name="original">Original.</param>
    /// <param name="oldValue">Old value.</param>
    /// <param name="newValue">New value.</param>
    public static string ReplaceFirstOccurrence(this string original, string oldValue, string newValue)
    {
        if (string.IsNullOrEmpty(original))
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(oldValue))
        {
            return original;
        }

        if (string.IsNullOrEmpty(newValue))
        {
            newValue = string.Empty;
        }

        int i = original.IndexOf(oldValue);

        if (i >= 0)
        {
            return original.Remove(i, oldValue.Length).Insert(i, newValue);
        }

        return original;
    }

    /// <summary>
    /// Gets the string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="charList">Char list.</param>
    public static string GetString(List<char> charList)
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < charList.Count; i++)
        {
            sb.Append(charList[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Copies the string list.
    /// </summary>
    /// <param name="source">Source.</param>
    /// <param name="destination">Destination.</param>
    public static void CopyStringList(this List<string> source, List<string> destination)
    {
        if (source != null)
        {
            destination.Clear();
            destination.TrimExcess();
            destination.AddRange(source);
        }
    }

    /// <summary>
    /// Capitalises the first letter of each word.
    /// </summary>
    /// <param name="sentence">Sentence.</param>
    /// <returns>The string with each words first letter capitalised.</returns>
    public static string CapitaliseEachWord(this string sentence)
    {
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(sentence);
    }

    /// <summary>
    /// Splits a sentence into an array based on the separators and returns the last element of the array.
    /// Useful for where we log a path in resources folder, and we just want the last folder and/or filename to be returned.
    /// </summary>
    /// <param name="text">Text.</param>
    /// <param name="separators">Separators.</param>
    /// <returns>The last sub string.</returns>
    public static string GetLastSubString(this string text, char[] separators)
    {
        var array = text.Split(separators);
        var subString = text;
        if (array != null && array.Length > 0)
        {
            subString = array[array.Length - 1];
        }
        return subString;
    }

    /// <summary>
    /// Interleaves two strings together into one.
    /// </summary>
    /// <returns>The strings into one string.</returns>
    /// <param name="str">Original string.</param>
    /// <param name="stringToAdd">String to add into original.</param>
    /// <param name="maxLength">Max length.</param>
    public static string InterleaveStrings(this string str, string stringToAdd, int maxLength)
    {
        var originalLength = str.Length;
        var stringToAddLength = stringToAdd.Length;

        var sb = new System.Text.StringBuilder();
        int originalCounter = 0;
        int addCounter = 0;

        while (sb.Length < maxLength)
        {
            if (originalCounter >= originalLength && addCounter >= stringToAddLength) { break; }
            if (originalLength > originalCounter) { sb.Append(str[originalCounter++]); }
            if (stringToAddLength > addCounter && sb.Length < maxLength) { sb.Append(stringToAdd[addCounter++]); }
        }

        return sb.ToString().Truncate(maxLength);
    }
}
