// Stand-in for I2 Localization (Inter Illusion's localisation asset): the terms source, the current
// language with its change event, term look-up, and the right-to-left fix for display.
// The terms are read from Resources/I2Languages.tsv next to the app (copied there
// from the project's Resources/): a header line "Term<TAB>English [en]<TAB>Arabic [ar]", then one term a line;
// "\n" in a text stands for a new line. The I2 fragments of the first commit (enums, interfaces) are in
// src/I2/Loc/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public class TermData
	{
		/// <summary>The term's text in each language of its source, in the source's language order.</summary>
		public string[] Languages;
	}

	public class LanguageSource
	{
		internal readonly List<string> languageNames = new List<string>();
		internal readonly List<string> languageCodes = new List<string>();
		readonly Dictionary<string, TermData> terms = new Dictionary<string, TermData>();

		internal static LanguageSource Load(string path)
		{
			var source = new LanguageSource();
			if (!File.Exists(path))
			{
				Debug.LogError("I2 Localization: no terms file at " + path);
				return source;
			}
			var lines = File.ReadAllLines(path, Encoding.UTF8);
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Length == 0) continue;
				var columns = lines[i].Split('\t');
				if (source.languageNames.Count == 0)
				{
					// header: Term, then "Name [code]" for each language
					for (int c = 1; c < columns.Length; c++)
					{
						string name = columns[c].Trim();
						string code = string.Empty;
						int bracket = name.IndexOf('[');
						if (bracket >= 0)
						{
							code = name.Substring(bracket + 1).TrimEnd(']', ' ');
							name = name.Substring(0, bracket).Trim();
						}
						source.languageNames.Add(name);
						source.languageCodes.Add(code);
					}
					continue;
				}
				var data = new TermData();
				data.Languages = new string[source.languageNames.Count];
				for (int c = 0; c < data.Languages.Length; c++)
				{
					data.Languages[c] = (c + 1 < columns.Length) ? columns[c + 1].Replace("\\n", "\n") : string.Empty;
				}
				source.terms[columns[0]] = data;
			}
			return source;
		}

		/// <summary>The term's data, or null (every caller asks without allowCategoryMistmatch: exact match).</summary>
		public TermData GetTermData(string term, bool allowCategoryMistmatch = false)
		{
			if (string.IsNullOrEmpty(term)) return null;
			TermData data;
			return terms.TryGetValue(term, out data) ? data : null;
		}

		/// <summary>The index of the language, or -1; with AllowDiscartingRegion "Arabic (Egypt)" or
		/// "Arabic " also match "Arabic".</summary>
		public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true)
		{
			if (language == null) return -1;
			int index = languageNames.IndexOf(language);
			if (index >= 0 || !AllowDiscartingRegion) return index;
			string wanted = WithoutRegion(language);
			for (int i = 0; i < languageNames.Count; i++)
			{
				if (string.Equals(WithoutRegion(languageNames[i]), wanted, StringComparison.OrdinalIgnoreCase)) return i;
			}
			return -1;
		}

		static string WithoutRegion(string language)
		{
			int bracket = language.IndexOf('(');
			return ((bracket >= 0) ? language.Substring(0, bracket) : language).Trim();
		}
	}

	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		/// <summary>Raised when the current language changes.</summary>
		public static event OnLocalizeCallback OnLocalizeEvent;

		static List<LanguageSource> sources;
		static string currentLanguage;
		static string currentLanguageCode;

		public static List<LanguageSource> Sources
		{
			get
			{
				EnsureLoaded();
				return sources;
			}
		}

		static void EnsureLoaded()
		{
			if (sources != null) return;
			var source = LanguageSource.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.tsv"));
			sources = new List<LanguageSource> { source };
			if (source.languageNames.Count > 0)
			{
				currentLanguage = source.languageNames[0];
				currentLanguageCode = source.languageCodes[0];
			}
		}

		public static string CurrentLanguage
		{
			get
			{
				EnsureLoaded();
				return currentLanguage ?? string.Empty;
			}
			set
			{
				var source = Sources[0];
				int index = source.GetLanguageIndex(value, true);
				if (index < 0 || source.languageNames[index] == currentLanguage) return;
				currentLanguage = source.languageNames[index];
				currentLanguageCode = source.languageCodes[index];
				if (OnLocalizeEvent != null) OnLocalizeEvent();
			}
		}

		/// <summary>The current language's code ("en", "ar").</summary>
		public static string CurrentLanguageCode
		{
			get
			{
				EnsureLoaded();
				return currentLanguageCode ?? string.Empty;
			}
		}

		/// <summary>The region part of the language code ("US" of "en-US"); empty when the code has none.</summary>
		public static string CurrentRegionCode
		{
			get
			{
				string code = CurrentLanguageCode;
				int dash = code.IndexOf('-');
				return (dash >= 0) ? code.Substring(dash + 1) : string.Empty;
			}
		}

		/// <summary>The region part of the language name ("Canada" of "English (Canada)"); empty when it has none.</summary>
		public static string CurrentRegion
		{
			get
			{
				string language = CurrentLanguage;
				int open = language.IndexOf('(');
				int close = language.LastIndexOf(')');
				return (open >= 0 && close > open) ? language.Substring(open + 1, close - open - 1).Trim() : string.Empty;
			}
		}

		public static bool IsRight2Left
		{
			get
			{
				string code = CurrentLanguageCode;
				int dash = code.IndexOf('-');
				if (dash >= 0) code = code.Substring(0, dash);
				return code == "ar" || code == "he" || code == "fa" || code == "ur";
			}
		}

		/// <summary>The term's text in the current language; empty when the term is unknown.</summary>
		internal static string GetTermTranslation(string term)
		{
			var data = Sources[0].GetTermData(term, false);
			int index = Sources[0].GetLanguageIndex(CurrentLanguage, true);
			if (data == null || index < 0) return string.Empty;
			return data.Languages[index];
		}

		public static string ApplyRTLfix(string line)
		{
			return ApplyRTLfix(line, 0, true);
		}

		/// <summary>Right-to-left text for a left-to-right display: each line's characters in reverse order
		/// (runs of digits keep their order when ignoreNumbers); with maxCharacters > 0 the text is first
		/// wrapped at spaces into lines of at most that many characters, kept top to bottom.</summary>
		public static string ApplyRTLfix(string line, int maxCharacters, bool ignoreNumbers)
		{
			if (string.IsNullOrEmpty(line)) return line;
			var sb = new StringBuilder(line.Length);
			var lines = Wrap(line, maxCharacters);
			for (int i = 0; i < lines.Count; i++)
			{
				if (i > 0) sb.Append('\n');
				sb.Append(Reverse(lines[i], ignoreNumbers));
			}
			return sb.ToString();
		}

		static List<string> Wrap(string text, int maxCharacters)
		{
			var lines = new List<string>();
			foreach (var paragraph in text.Split('\n'))
			{
				if (maxCharacters <= 0 || paragraph.Length <= maxCharacters)
				{
					lines.Add(paragraph);
					continue;
				}
				var current = new StringBuilder();
				foreach (var word in paragraph.Split(' '))
				{
					if (current.Length > 0 && current.Length + 1 + word.Length > maxCharacters)
					{
						lines.Add(current.ToString());
						current.Clear();
					}
					if (current.Length > 0) current.Append(' ');
					current.Append(word);
				}
				lines.Add(current.ToString());
			}
			return lines;
		}

		static string Reverse(string text, bool keepNumbers)
		{
			var chars = text.ToCharArray();
			Array.Reverse(chars);
			if (keepNumbers)
			{
				int i = 0;
				while (i < chars.Length)
				{
					if (!char.IsDigit(chars[i]))
					{
						i++;
						continue;
					}
					int start = i;
					while (i < chars.Length && char.IsDigit(chars[i])) i++;
					Array.Reverse(chars, start, i - start);
				}
			}
			return new string(chars);
		}
	}

	public static class ScriptLocalization
	{
		/// <summary>The term's text in the current language (empty when unknown), right-to-left fixed
		/// when asked and the language is right-to-left.</summary>
		public static string Get(string Term, bool FixForRTL = false)
		{
			string translation = LocalizationManager.GetTermTranslation(Term);
			if (FixForRTL && LocalizationManager.IsRight2Left)
			{
				translation = LocalizationManager.ApplyRTLfix(translation);
			}
			return translation;
		}
	}
}
