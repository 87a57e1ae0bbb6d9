// Stand-in for Unity's engine, which these machines lack: immediate-mode GUI. The renderer is not
// rebuilt; each call records what it draws, and buttons and toggles answer the frame's mouse press.
namespace UnityEngine
{
	/// <summary>A name only.</summary>
	public class GUISkin : Object
	{
	}

	/// <summary>A name only.</summary>
	public class GUIStyle
	{
		public string name;

		public static implicit operator GUIStyle(string name) { return new GUIStyle { name = name }; }
	}

	public static class GUI
	{
		public static Color color;
		public static GUISkin skin;
		public static Matrix4x4 matrix;

		internal static void BeginFrame()
		{
			color = Color.white;
			skin = null;
			matrix = new Matrix4x4();
		}

		static Rect Draw(string kind, Rect rect, string text, Texture texture)
		{
			Vector3 min = matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMin, 0));
			Vector3 max = matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMax, 0));
			Rect screen = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
			Host.Drawn.Add(new Drawing { Kind = kind, Rect = screen, Text = text, Texture = texture == null ? null : texture.name, Color = color });
			return screen;
		}

		static bool Pressed(Rect screen)
		{
			return Input.GetMouseButtonDown(0) && screen.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		}

		public static void Label(Rect position, string text) { Draw("Label", position, text, null); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", position, text, null); }
		public static void Box(Rect position, string text) { Draw("Box", position, text, null); }
		public static void Box(Rect position, string text, GUIStyle style) { Draw("Box", position, text, null); }
		public static bool Button(Rect position, string text) { return Pressed(Draw("Button", position, text, null)); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Pressed(Draw("Button", position, text, null)); }

		public static bool Toggle(Rect position, bool value, string text)
		{
			return Pressed(Draw("Toggle", position, (value ? "[x] " : "[ ] ") + text, null)) ? !value : value;
		}

		public static void DrawTexture(Rect position, Texture image) { Draw("Texture", position, null, image); }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
		{
			GUI.DrawTexture(screenRect, texture);
		}
	}
}
