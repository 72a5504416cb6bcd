// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Text, Image) and UnityEngine's text types (TextAnchor, wrap modes,
// TextGenerator with plain size estimates, TextGenerationSettings). Nothing is drawn: they keep what the code sets.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperRight = 2, MiddleLeft, MiddleRight = 5 }
	public enum HorizontalWrapMode { Wrap, Overflow }

	public struct TextGenerationSettings
	{
		public int fontSize;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
	}

	// Plain estimates: a character is half the font size wide; words wrap at the extents' width.
	public class TextGenerator
	{
		public int lineCount { get; private set; }
		public int characterCountVisible { get; private set; }

		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			float widest = 0f;
			foreach (string line in Lines(str, settings)) widest = Math.Max(widest, line.Length * CharWidth(settings));
			return widest;
		}

		static float CharWidth(TextGenerationSettings s) { return Math.Max(1, s.fontSize) * 0.5f; }

		List<string> Lines(string str, TextGenerationSettings settings)
		{
			var lines = new List<string>();
			float maxWidth = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0 ? settings.generationExtents.x : float.MaxValue;
			// Unlike Unity, which measures the font's glyphs, a line holds a fixed count of
			// characters: font size 20 and extents 55 wide give five, so "hello world" makes two
			// lines.
			int perLine = Math.Max(1, (int)Math.Min(int.MaxValue, maxWidth / CharWidth(settings)));
			foreach (string paragraph in (str ?? "").Replace("\r", "").Split('\n'))
			{
				string line = "";
				foreach (string word in paragraph.Split(' '))
				{
					string w = word;
					while (w.Length > perLine)
					{
						if (line.Length > 0) { lines.Add(line); line = ""; }
						lines.Add(w.Substring(0, perLine));
						w = w.Substring(perLine);
					}
					string candidate = line.Length == 0 ? w : line + " " + w;
					if (candidate.Length > perLine) { lines.Add(line); line = w; }
					else line = candidate;
				}
				lines.Add(line);
			}
			lineCount = lines.Count;
			characterCountVisible = (str ?? "").Replace("\n", "").Replace("\r", "").Length;
			return lines;
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string m_text = "";

		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;

		/// <summary>
		/// Unity's settings also carry the font and alignment; only these three go in here, so the
		/// font never changes the estimate.
		/// </summary>
		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				fontSize = fontSize, horizontalOverflow = horizontalOverflow, generationExtents = extents
			};
		}
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}
}
