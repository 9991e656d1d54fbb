// Stand-in for Unity's assets: textures that keep their image bytes, sprites, fonts, materials,
// text assets, Resources (files under src/Resources, blank placeholders for missing art) and Camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { RGB24, ARGB32, RGBA32, RGB565, DXT1, DXT5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>The image file this texture holds (PNG or JPEG), or null for a blank one.</summary>
		public byte[] bytes;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		/// <summary>
		/// Does nothing, where Unity uploads pixel changes to the GPU; this texture holds no pixels
		/// to upload.
		/// </summary>
		public void Apply() { }
		/// <summary>
		/// Copies no pixels. It drops the held image, so a later EncodeToPNG gives a blank PNG,
		/// while Unity reads the screen's pixels into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { bytes = null; }

		/// <summary>Takes an image file's bytes and its size from the PNG or JPEG header; false when neither.</summary>
		internal bool Load(byte[] data)
		{
			if (data == null || !ImageSize(data, out int w, out int h)) return false;
			bytes = data; width = w; height = h;
			return true;
		}

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			for (int i = 2; i + 9 < d.Length;)
			{
				if (d[i] != 0xFF) { i++; continue; }
				byte marker = d[i + 1];
				int len = (d[i + 2] << 8) | d[i + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return true;
				}
				i += 2 + len;
			}
			return false;
		}

		/// <summary>A blank (white) PNG of the texture's size.</summary>
		internal byte[] BlankPng()
		{
			int w = Math.Max(1, width), h = Math.Max(1, height);
			var raw = new MemoryStream();
			var row = new byte[1 + w * 3];
			for (int i = 1; i < row.Length; i++) row[i] = 255;
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			Chunk(png, "IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 2, 0, 0, 0 });
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = System.Text.Encoding.ASCII.GetBytes(type);
			Big(s, (uint)data.Length);
			s.Write(head); s.Write(data);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in head.Concat(data))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			Big(s, crc ^ 0xFFFFFFFF);
		}
		private static void Big(Stream s, uint v) { s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }); }
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.Load(data); }
		/// <summary>
		/// Both encoders return the held file bytes unchanged, so either may give a PNG or a JPEG,
		/// or a blank PNG when none is held; Unity encodes the texture's pixels in the format the
		/// method names.
		/// </summary>
		public static byte[] EncodeToPNG(this Texture2D tex) { return tex.bytes ?? tex.BlankPng(); }
		public static byte[] EncodeToJPG(this Texture2D tex) { return tex.bytes ?? tex.BlankPng(); }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, name = texture?.name ?? string.Empty };
		}
	}

	public class Font : Object { }

	public class Material : Object
	{
		public Texture mainTexture { get; set; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>The folder that holds the app's Resources files; the host sets it.</summary>
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load<Object>(path); }

		/// <summary>The asset at that path: a text file as a TextAsset, an image as a Sprite or Texture; missing art is a blank placeholder.</summary>
		public static T Load<T>(string path) where T : Object
		{
			string key = typeof(T).Name + ":" + path;
			if (loaded.TryGetValue(key, out Object cached)) return (T)cached;
			// A missing file still yields a blank placeholder texture or sprite here, where
			// Unity's Resources.Load returns null.
			string file = Directory.Exists(Root) ? Directory.GetFiles(Root, "*", SearchOption.AllDirectories)
				.FirstOrDefault(f => Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/') == path) : null;
			Object asset;
			bool image = file != null && Texture2D.ImageSize(File.ReadAllBytes(file), out _, out _);
			if (file != null && !image && (typeof(T) == typeof(Object) || typeof(T) == typeof(TextAsset)))
				asset = new TextAsset { text = File.ReadAllText(file), name = path };
			else if (typeof(T) == typeof(Sprite))
				asset = Sprite.Create(Picture(file, path), new Rect(0, 0, 8, 8), new Vector2(0, 0), 100f);
			else if (typeof(T) == typeof(Object) || typeof(Texture).IsAssignableFrom(typeof(T)))
				asset = Picture(file, path);
			else
				return null;
			asset.name = path;
			loaded[key] = asset;
			return (T)asset;
		}

		private static Texture2D Picture(string file, string path)
		{
			var tex = new Texture2D(8, 8) { name = path };
			if (file != null) tex.Load(File.ReadAllBytes(file));
			return tex;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			var all = new List<T>();
			foreach (GameObject root in Player.roots.ToArray()) Collect(root, all);
			return all.ToArray();
		}
		private static void Collect<T>(GameObject go, List<T> into) where T : Object
		{
			if (go.destroyed) return;
			if (go is T self) into.Add(self);
			into.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
			foreach (Transform t in go.transform.children.ToArray()) Collect(t.gameObject, into);
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
	}
}
