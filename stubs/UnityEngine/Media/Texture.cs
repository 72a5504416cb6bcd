// Stand-in for UnityEngine's Texture, Texture2D (real PNG/JPG decoding and encoding with StbImageSharp/StbImageWriteSharp), Sprite, Font.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ETC2_RGBA1 = 46 }

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	public class Texture2D : Texture
	{
		// RGBA bytes, row 0 at the bottom (Unity's pixel order)
		byte[] rgba;
		int w, h;

		public TextureFormat format { get; private set; }
		public override int width { get { return w; } }
		public override int height { get { return h; } }

		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			w = Math.Max(1, width);
			h = Math.Max(1, height);
			format = textureFormat;
			rgba = new byte[w * h * 4];
		}

		// Decodes PNG/JPG bytes into this texture (its size becomes the image's); false when they are no image.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (img == null || img.Data == null) return false;
			w = img.Width;
			h = img.Height;
			rgba = Flip(img.Data, w, h);
			return true;
		}

		public byte[] EncodeToPNG()
		{
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WritePng(Flip(rgba, w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		// Unity's default quality, 75
		public byte[] EncodeToJPG()
		{
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WriteJpg(Flip(rgba, w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, 75);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// The mip level is ignored and every level returns the full-size pixels, whereas Unity
		/// returns the smaller mip image for a level above 0.
		/// </summary>
		public Color[] GetPixels(int miplevel) { return GetPixels(0, 0, w, h, miplevel); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = Pixel(x + i, y + j);
			return result;
		}

		// u, v in 0..1 from the bottom left; blends the four nearest pixels
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * w - 0.5f, fy = v * h - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), tx);
			Color b = Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), tx);
			return Lerp(a, b, ty);
		}

		public void SetPixels(Color[] colors, int miplevel)
		{
			if (colors == null || colors.Length < w * h) throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture");
			for (int i = 0; i < w * h; i++)
			{
				Color c = colors[i];
				rgba[i * 4] = ToByte(c.r);
				rgba[i * 4 + 1] = ToByte(c.g);
				rgba[i * 4 + 2] = ToByte(c.b);
				rgba[i * 4 + 3] = ToByte(c.a);
			}
		}

		// pixels are kept as set: nothing to upload
		public void Apply() { }

		/// <summary>
		/// Coordinates outside the image clamp to the edge pixels, so GetPixelBilinear with u = 1.2
		/// reads the right column. Unity instead follows the texture's wrap mode, which defaults to
		/// repeat.
		/// </summary>
		Color Pixel(int x, int y)
		{
			x = Math.Clamp(x, 0, w - 1);
			y = Math.Clamp(y, 0, h - 1);
			int i = (y * w + x) * 4;
			return new Color(rgba[i] / 255f, rgba[i + 1] / 255f, rgba[i + 2] / 255f, rgba[i + 3] / 255f);
		}

		static Color Lerp(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		static byte ToByte(float f) { return (byte)Math.Clamp((int)Math.Round(f * 255f), 0, 255); }

		// swaps top-down rows (files) and bottom-up rows (Unity)
		static byte[] Flip(byte[] src, int width, int height)
		{
			var dst = new byte[width * height * 4];
			int row = width * 4;
			for (int y = 0; y < height; y++) Buffer.BlockCopy(src, y * row, dst, (height - 1 - y) * row, row);
			return dst;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		/// <summary>
		/// The pivot and pixels per unit are dropped and only the texture and rect are kept,
		/// whereas Unity stores both on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null) throw new ArgumentNullException(nameof(texture));
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class Font : Object { }
}
