// Stand-in for part of the Unity engine: textures and sprites, written from the game's callers.
// Pixels are kept as Colors, row 0 at the bottom (as in Unity); PNG/JPEG decoding by StbImageSharp, JPEG encoding by StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height);
		}

		void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

		public Color GetPixel(int x, int y)
		{
			return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		}
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		// Replaces size and pixels with a decoded PNG or JPEG; false when the bytes are not an image.
		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Resize(img.Width, img.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
				}
			return true;
		}

		public byte[] EncodeToJPG(int quality = 75)
		{
			var rgba = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[y * width + x];
					int i = ((height - 1 - y) * width + x) * 4;
					rgba[i] = Byte(c.r); rgba[i + 1] = Byte(c.g); rgba[i + 2] = Byte(c.b); rgba[i + 3] = Byte(c.a);
				}
			using var ms = new MemoryStream();
			new ImageWriter().WriteJpg(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
			return ms.ToArray();
		}

		static byte Byte(float v) { return (byte)Math.Clamp(MathF.Round(v * 255f), 0, 255); }

		// Stand-in's own: a texture from image bytes, or null when they are not an image.
		internal static Texture2D Decode(byte[] bytes)
		{
			var t = new Texture2D(2, 2);
			return bytes != null && bytes.Length > 0 && t.LoadImage(bytes) ? t : null;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, name = texture != null ? texture.name : null };
		}
	}
}
