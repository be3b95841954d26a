// Stand-in for UnityEngine (Unity engine): Texture, Texture2D, RenderTexture, Sprite, Material, Shader and Font; plain data, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public float mipMapBias;
	}

	/// <summary>A texture whose pixels start white (a blank placeholder); reads wrap around as Unity's default repeat mode does.</summary>
	public class Texture2D : Texture
	{
		readonly Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = Color.white;
		}

		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0)
				return Color.white;
			x = ((x % width) + width) % width;
			y = ((y % height) + height) % height;
			return pixels[y * width + x];
		}

		/// <summary>u and v run 0..1 across the texture; the four nearest pixel centres are blended.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>A rectangle of a texture, as Sprite.Create makes it; never packed into an atlas.</summary>
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public float pixelsPerUnit { get; private set; }
		public bool packed { get { return false; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
		}
	}

	/// <summary>Shader.Find answers a shader of that name; there is no shader code to look for.</summary>
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	/// <summary>
	/// Keeps the colours, textures and texture scales and offsets set on it by property name
	/// (color is "_Color", mainTexture and the mainTexture* values are "_MainTex"). Floats and
	/// vectors would only reach the drawing, so they are not kept.
	/// </summary>
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			scales = new Dictionary<string, Vector2>(source.scales);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		readonly Shader shader;

		public Color color
		{
			get { return Get(colors, "_Color", Color.white); }
			set { colors["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get { return Get(textures, "_MainTex", null); }
			set { textures["_MainTex"] = value; }
		}

		public Vector2 mainTextureScale
		{
			get { return Get(scales, "_MainTex", Vector2.one); }
			set { scales["_MainTex"] = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { return Get(offsets, "_MainTex", Vector2.zero); }
			set { offsets["_MainTex"] = value; }
		}

		static T Get<T>(Dictionary<string, T> values, string name, T unset)
		{
			T value;
			return values.TryGetValue(name, out value) ? value : unset;
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			scales[name] = value;
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			offsets[name] = value;
		}

		public void SetFloat(string name, float value)
		{
		}

		public void SetVector(string name, Vector4 value)
		{
		}

		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public class Font : Object
	{
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		BoldAndItalic = 3
	}
}
