// Stand-in for UnityEngine (Unity engine): GUI, GL, ScreenCapture and RenderSettings; settings are kept, nothing is drawn or captured.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color = Color.white;

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}

	public static class GL
	{
		public const int LINES = 1;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
		}

		public static void Vertex(Vector3 v)
		{
		}
	}

	public static class ScreenCapture
	{
		// There is no screen to capture, so no file is written.
		public static void CaptureScreenshot(string filename)
		{
			Debug.Log("Screenshot not taken (nothing is drawn): " + filename);
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}
}
