// Stand-in for UnityEngine.UI (Unity UI): Text, Image and RawImage; their content is kept, nothing is drawn.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font;
		public int fontSize = 14;
		public FontStyle fontStyle;
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite;

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}
}
