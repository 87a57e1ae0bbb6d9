/*
 * Drives the Shell scene through the test host as a player would, by loading it, stepping time,
 * clicking the centers of drawn buttons and toggles and pressing keys, then checks what was drawn,
 * played, logged and written to settings.dat. Each test starts from a fresh engine and an empty
 * data folder, so saved settings are only seen again after Host.Reset inside the same test. Menu
 * screens need about 1.5 seconds after a press before their contents are drawn.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The front-end menu: jobs 1 to 6, and the settings file they rest on.</summary>
public class MenuTests : Play
{
	/// <summary>
	/// Buttons the title must show once the intro has finished.
	/// </summary>
	static readonly string[] s_titleButtons = { "START", "TUTORIAL", "OPTIONS", "ABOUT", "CREDITS" };

	[Fact]
	public void SettingsSaveTheirSevenOptionsAndANewInstanceLoadsThem()
	{
		Settings settings = Settings.Bind();
		settings.EnableMusic = false;
		settings.ShowFPS = true;
		settings.Save();
		// One byte per option, 1 meaning on: index 0 (music) is now off and index 5 (framerate) is
		// now on.
		Assert.Equal(new byte[] { 0, 1, 1, 1, 1, 1, 0 }, File.ReadAllBytes(Path.Combine(m_dataPath, "settings.dat")));

		// Reset drops the bound instance, so the next Bind must build a new one from the file.
		Host.Reset();
		Settings loaded = Settings.Bind();
		Assert.NotSame(settings, loaded);
		Assert.False(loaded.EnableMusic);
		Assert.True(loaded.ShowFPS);
		Assert.False(loaded.ShowObjectManager);
	}

	[Fact]
	public void IntroScrollsAndFadesToTheTitleWithMusic()
	{
		Host.LoadLevel("Shell");
		Wait(0.5f);
		// At 0.5 seconds the intro is mid-fade: the last drawing is a partly transparent Blank
		// overlay, and no title buttons exist yet.
		Drawing fade = Host.Drawn.Last();
		Assert.Equal("Blank", fade.Texture);
		Assert.InRange(fade.Color.a, 0.1f, 0.9f);
		float backgroundX = Host.Drawn[0].Rect.x;
		Assert.Null(Drawn("Button", "START"));

		Wait(2.5f);
		Assert.NotEqual(backgroundX, Host.Drawn[0].Rect.x);
		// Single demands exactly one label at each height.
		Assert.NotEmpty(Host.Drawn.Single(d => d.Kind == "Label" && d.Rect.y == 120).Text);
		Assert.NotEmpty(Host.Drawn.Single(d => d.Kind == "Label" && d.Rect.y == 200).Text);
		foreach (string button in s_titleButtons)
			Assert.NotNull(Drawn("Button", button));
		Assert.Contains("Menu Theme", Host.Sounds());
	}

	[Fact]
	public void TitlePlaysNoMusicWhenMusicIsOff()
	{
		// Both Bind calls must reach the same instance for the change to be saved; Reset then
		// makes the title read it from disk.
		Settings.Bind().EnableMusic = false;
		Settings.Bind().Save();
		Host.Reset();

		Title();
		Assert.NotNull(Drawn("Button", "START"));
		Assert.DoesNotContain("Menu Theme", Host.Sounds());
	}

	[Fact]
	public void TutorialPagesThroughAndStartsAgainAtPageOne()
	{
		Title();
		Press("TUTORIAL");
		Wait(1.5f);
		Assert.Contains(Host.Drawn, d => d.Texture == "Tutorial 1");
		Assert.NotNull(Drawn("Button", "NEXT"));
		Assert.Null(Drawn("Button", "BACK"));

		Press("NEXT");
		Assert.Contains(Host.Drawn, d => d.Texture == "Tutorial 2");
		Assert.NotNull(Drawn("Button", "BACK"));
		// Escape goes back a page and Return goes forward, so two Returns from page 1 reach page
		// 3.
		Host.Key("Escape");
		Wait(0.1f);
		Assert.Contains(Host.Drawn, d => d.Texture == "Tutorial 1");
		Host.Key("Return");
		Host.Key("Return");
		Wait(0.1f);
		Assert.Contains(Host.Drawn, d => d.Texture == "Tutorial 3");
		Assert.Null(Drawn("Button", "NEXT"));

		Press("DONE");
		Wait(1.5f);
		Assert.NotNull(Drawn("Button", "START"));
		Press("TUTORIAL");
		Wait(1.5f);
		Assert.Contains(Host.Drawn, d => d.Texture == "Tutorial 1");
	}

	[Fact]
	public void OptionsToggleSaveOnBackAndLoadOnTheNextStart()
	{
		Title();
		Press("OPTIONS");
		Wait(1.5f);
		Assert.Equal(7, Host.Drawn.Count(d => d.Kind == "Toggle"));
		// Press falls back to a toggle whose text ends with the label, because toggle text carries
		// a state prefix such as "[x] ".
		Press("Show Framerate");
		Assert.NotNull(Drawn("Toggle", "[x] Show Framerate"));
		Assert.Contains("Button", Host.Sounds());

		Host.Key("Escape");
		Wait(1.5f);
		Assert.NotNull(Drawn("Button", "START"));
		// Byte 5 is the framerate option, written when Escape leaves the options screen.
		Assert.Equal(1, File.ReadAllBytes(Path.Combine(m_dataPath, "settings.dat"))[5]);

		Host.Reset();
		Title();
		Press("OPTIONS");
		Wait(1.5f);
		Assert.NotNull(Drawn("Toggle", "[x] Show Framerate"));
	}

	[Fact]
	public void TheClickSoundFollowsSoundEffectsAndPlaysWhenTheyAreTurnedOn()
	{
		Title();
		Press("OPTIONS");
		Wait(1.5f);
		// Turning sound effects off silences its own click and later clicks; turning them on plays
		// the click again.
		Press("Play Sound FX");
		Assert.DoesNotContain("Button", Host.Sounds());
		Press("Show Health Bars");
		Assert.DoesNotContain("Button", Host.Sounds());
		Press("Play Sound FX");
		Assert.Contains("Button", Host.Sounds());
	}

	[Fact]
	public void AboutAndCreditsShowTheirTextAndPrintTheirLinks()
	{
		Title();
		Press("ABOUT");
		Wait(1.5f);
		Assert.NotNull(Drawn("Label", "About"));
		Assert.Contains(Host.Drawn, d => d.Kind == "Label" && d.Text.Length > 200);
		Press(Host.Drawn.Single(d => d.Kind == "Button" && d.Text != "BACK"));
		Assert.Single(Host.Log, line => line.StartsWith("OpenURL: http://"));
		Host.Key("Escape");
		Wait(1.5f);

		Press("CREDITS");
		Wait(1.5f);
		Assert.NotNull(Drawn("Label", "Credits"));
		Drawing[] links = Host.Drawn.Where(d => d.Kind == "Button" && d.Text != "BACK").ToArray();
		Assert.Equal(4, links.Length);
		foreach (Drawing link in links)
			Press(link);
		// The log keeps the About link, so 1 plus the 4 credit links makes 5.
		Assert.Equal(5, Host.Log.Count(line => line.StartsWith("OpenURL: http://")));
		Press("BACK");
		Wait(1.5f);
		Assert.NotNull(Drawn("Button", "START"));
	}

	[Fact]
	public void StartFadesOutTheSoundAndLoadsTheThirdStage()
	{
		Title();
		Press("START");
		Wait(1);
		// At one second both the listener volume and the closing overlay are partway through their
		// fade.
		Assert.InRange(AudioListener.volume, 0.05f, 0.95f);
		Assert.InRange(Host.Drawn.Last().Color.a, 0.05f, 0.95f);

		bool loadingShown = false;
		// Steps at most 60 frames until the level changes, noting whether LOADING appeared on any
		// of them.
		for (int i = 0; i < 60 && Application.loadedLevelName == "Shell"; i++)
		{
			Host.Step();
			loadingShown |= Shows("LOADING");
		}
		Assert.True(loadingShown);
		Assert.Equal(Scenes.Stages[2], Application.loadedLevelName);
		Host.Step();
		Assert.True(Shows("LOADING"));
		Wait(2);
		Assert.True(Shows("Score:"));
	}

	[Fact]
	public void StageSelectLoadsTheStageOfEachButton()
	{
		// Replaces the Shell builder so the scene opens on stage select.
		Host.Register("Shell", () => Scenes.BuildShell(ShellState.StageSelect));
		Host.LoadLevel("Shell");
		Wait(1);
		Assert.NotNull(Drawn("Label", "STAGE SELECT"));
		// Stage buttons have empty text; the first sits left of x 512 and the other two right of
		// it.
		Drawing[] stages = Host.Drawn.Where(d => d.Kind == "Button" && d.Text == string.Empty).ToArray();
		Assert.Equal(3, stages.Length);
		Assert.True(stages[0].Rect.x < 512 && stages[1].Rect.x >= 512 && stages[2].Rect.x >= 512);
		Assert.Equal(Scenes.Stages, Host.Drawn.Where(d => Scenes.Stages.Contains(d.Texture)).Select(d => d.Texture));
		Press("BACK");
		Wait(1.5f);
		Assert.NotNull(Drawn("Button", "START"));

		Host.LoadLevel("Shell");
		Wait(1);
		// The second stage button loads Stages[1].
		Press(Host.Drawn.Where(d => d.Kind == "Button" && d.Text == string.Empty).ElementAt(1));
		Wait(2);
		Assert.Equal(Scenes.Stages[1], Application.loadedLevelName);
	}
}
