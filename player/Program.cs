// The host's part that Unity's player would do (Unity is not on these machines): the start.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Does the host's part that Unity's player would: loads "Shell", then plays frames from typed
/// commands, one a line, until the input ends. Debug lines print as they happen.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Host.Editor = Array.IndexOf(args, "--editor") >= 0;
		Host.IPhone = Array.IndexOf(args, "--iphone") >= 0;
		Scenes.Register();
		if (Array.IndexOf(args, "--stage-select") >= 0)
			Host.Register("Shell", () => Scenes.BuildShell(ShellState.StageSelect));
		Host.LoadLevel("Shell");

		string line;
		while ((line = Console.ReadLine()) != null)
			Command(line);
		return 0;
	}

	/// <summary>wait S, click X Y (top-left origin), key K, or screen.</summary>
	public static void Command(string line)
	{
		string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		float x, y;
		if (words.Length == 2 && words[0] == "wait" && Number(words[1], out x))
			Host.Run(x);
		else if (words.Length == 3 && words[0] == "click" && Number(words[1], out x) && Number(words[2], out y))
			Host.Click(x, y);
		else if (words.Length == 2 && words[0] == "key")
			Host.Key(words[1]);
		else if (words.Length == 1 && words[0] == "screen")
			Console.Write(Describe());
		else if (words.Length > 0)
			Console.WriteLine("Unknown command. Type: wait S | click X Y | key K | screen");
	}

	static bool Number(string word, out float value)
	{
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// The last frame: each GUI element with its rect and text, the sprites drawn, the text meshes
	/// and the sounds playing.
	/// </summary>
	public static string Describe()
	{
		StringBuilder text = new StringBuilder();
		text.AppendFormat(CultureInfo.InvariantCulture, "-- frame {0}, {1:0.00} s, {2}\n", Time.frameCount, Time.time, Application.loadedLevelName);
		foreach (Drawing drawn in Host.Drawn)
		{
			text.Append("gui ").Append(drawn.Kind).Append(' ').Append(drawn.Rect);
			if (drawn.Text != null)
				text.Append(" \"").Append(drawn.Text.Replace("\n", "\\n")).Append('"');
			if (drawn.Texture != null)
				text.Append(' ').Append(drawn.Texture);
			if (drawn.Color.r != 1 || drawn.Color.g != 1 || drawn.Color.b != 1 || drawn.Color.a != 1)
				text.Append(' ').Append(drawn.Color);
			text.Append('\n');
		}
		foreach (GameObject go in Host.Objects())
		{
			Renderer renderer = go.GetComponent<Renderer>();
			if (renderer == null || !renderer.enabled)
				continue;
			SpriteAnimator animator = go.GetComponent<SpriteAnimator>();
			TextMesh mesh = go.GetComponent<TextMesh>();
			if (animator != null)
				text.Append("sprite ").Append(go.name).Append(' ').Append(go.transform.position).Append(' ').Append(animator.GetCurrentAnimationName()).Append('\n');
			else if (mesh != null && mesh.text.Length > 0)
				text.Append("text \"").Append(mesh.text.Replace("\n", "\\n")).Append("\" ").Append(go.transform.position).Append('\n');
		}
		foreach (string sound in Host.Sounds())
			text.Append("sound ").Append(sound).Append('\n');
		return text.ToString();
	}
}
