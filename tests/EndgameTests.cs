/*
 * Plays whole matches frame by frame through Host.Step and checks how they end and what each
 * option changes, reading results from what was drawn, which sounds played, and private fields
 * read with Get. Every test starts from Match() and moves time on with Wait, or with PlayUntil,
 * which polls a condition each frame under a time limit. Stat and LaunchButton pick items out of
 * Host.Drawn, so they depend on the order and position in which the HUD draws them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Cover, defeat, the launch and its ending, pause, editor keys and options: jobs 12 to 18.</summary>
public class EndgameTests : Play
{
	static bool PlayUntil(System.Func<bool> done, float seconds)
	{
		// Checks done before every step and stops once it holds, so no step runs if it is already
		// true; the step count is seconds / Host.FrameTime rounded up, e.g. 0.05 seconds at a 0.02
		// frame gives 3 steps. The final call reports the state after the last step.
		for (int i = 0; i < seconds / Host.FrameTime && !done(); i++)
			Host.Step();
		return done();
	}

	static string Stat(string label)
	{
		Drawing drawn = Drawn("Label", label);
		// Relies on a stat's value being drawn right after its label: returns the text of the next
		// item in Host.Drawn, or null while the label is not drawn.
		return drawn == null ? null : Host.Drawn[Host.Drawn.IndexOf(drawn) + 1].Text;
	}

	static Drawing LaunchButton()
	{
		Scene scene = Scene.GetInstance();
		// Matched by x against the launch timer rect rather than by caption, so it is found
		// whichever caption it shows; null while no such button is drawn.
		return Host.Drawn.FirstOrDefault(d => d.Kind == "Button" && d.Rect.x == scene.m_launchTimerRect.x);
	}

	[Fact]
	public void IdlingPastTheCoverThresholdDrainsTheMeterUntilTheCoverIsBlown()
	{
		Scene scene = Match();
		PlaceNext(true);
		// Intensity after one placement; a score passed with true as its fourth argument must
		// leave it unchanged, unlike the plain score that follows.
		float quickDrop = Get<float>(scene, "m_intensity");
		scene.Score(500, Vector3.zero, "SECRET", true, 0);
		Assert.Equal(quickDrop, Get<float>(scene, "m_intensity"));
		scene.Score((int)scene.m_coverThreshold, Vector3.zero, string.Empty);
		Wait(0.5f);
		// The meter fill is a Blank texture at the meter's y; its width must be at least 1 and at
		// most threshold / limit of the meter, e.g. 60 pixels for a 200-pixel meter with threshold
		// 30 and limit 100.
		Assert.InRange(Host.Drawn.First(d => d.Texture == "Blank" && d.Rect.y == scene.m_intensityMeterRect.y).Rect.width, 1, scene.m_intensityMeterRect.width * scene.m_coverThreshold / scene.m_intensityLimit);
		Assert.False(Shows("Make a move"));

		// With no further move, the warning must appear within one cooldown, one building time
		// limit and a second of slack.
		Assert.True(PlayUntil(() => Shows("Make a move, before your cover is blown!"), scene.m_buildingCooldown + scene.m_buildingTimeLimit + 1));
		Assert.Equal(Color.red, Drawn("Label", "Make a move, before your cover is blown!").Color);
		float intensity = Get<float>(scene, "m_intensity");
		Wait(1);
		// Precision 0 compares the values rounded to whole numbers, so a difference of part of a
		// frame's decay does not fail it.
		Assert.Equal(intensity - scene.m_intensityPenaltyDecay, Get<float>(scene, "m_intensity"), 0);

		Assert.True(PlayUntil(() => Shows("Defeat!"), 5));
		Assert.True(Shows("Your suspicious lack of action blew your cover"));
	}

	[Fact]
	public void LosingOneHeadquartersIsADefeatAndTakesItsNukeAlong()
	{
		Scene scene = Match();
		Unit headquarters = scene.GetTeams()[1].GetUnits().Single(unit => unit.m_type == UnitType.Headquarters);
		Wait(0.5f);
		headquarters.TakeDamage(Prefab(UnitType.Rifleman).m_weaponType.m_damage, null, Vector3.zero);
		Assert.True(PlayUntil(() => Shows("Silo Under Attack!"), 1));
		Assert.Equal(new Rect(654, 70, 240, 30), Drawn("Box", "Silo Under Attack!").Rect);

		headquarters.Kill(Vector3.up);
		// One frame after the kill exactly one Nuke sprite exists, and defeat follows within two
		// seconds.
		Host.Step();
		Assert.Single(Sprites("Nuke"));
		Assert.True(PlayUntil(() => Shows("Defeat!"), 2));
		Assert.True(Shows("You allowed a faction's headquarters to be destroyed"));
	}

	[Fact]
	public void AFullMeterLaunchesBothNukesAndCountsUpTheVictoryStats()
	{
		Scene scene = Match();
		Unit rifleman = Spawn(Prefab(UnitType.Rifleman), -2, 0, 0);
		// Scoring the whole intensity limit at once fills the meter; the launch button and the
		// Nuke Ready sound must follow within five seconds.
		scene.Score((int)scene.m_intensityLimit, Vector3.zero, string.Empty);
		bool ready = PlayUntil(() => LaunchButton() != null, 5);
		Assert.True(ready);
		Assert.Contains("Nuke Ready", Host.Sounds());
		Wait(1);
		Assert.True(PlayUntil(() => Shows("Start Launch Sequence"), 1));
		Press(LaunchButton());
		Host.Step();
		Assert.True(Shows("0:30 to launch"));

		Wait(10);
		AudioSource music = MusicMixer.GetInstance().audio;
		// Ten seconds into the 30-second countdown the music is lowered but not silent; it then
		// switches to the countdown theme at 0:12 or 0:11, both being accepted.
		Assert.InRange(music.volume, 0.1f, 0.99f);
		Assert.True(PlayUntil(() => music.clip.name == "Countdown Theme", 10));
		Assert.True(Shows("0:12 to launch") || Shows("0:11 to launch"));
		Assert.True(PlayUntil(() => Popups().Contains("0:09"), 3));
		Assert.Contains("UI Beep", Host.Sounds());

		Nuke[] nukes = (Nuke[])Object.FindObjectsOfType(typeof(Nuke));
		Assert.Equal(2, nukes.Length);
		Assert.True(PlayUntil(() => nukes[0].HasLaunched(), 10));
		// Both nukes launch on the same frame: the second is checked straight after the first is
		// seen launched.
		Assert.True(nukes[1].HasLaunched());
		Assert.Contains("NUKES LAUNCHED\n+1000", Popups());
		// The blast slows Time.timeScale, draws a 1024-wide Blank flash and leaves every unit of
		// both teams at zero health; 1.5 seconds later time runs at normal speed again.
		Assert.True(PlayUntil(() => Time.timeScale < 1, 10));
		Assert.Contains(Host.Drawn, d => d.Texture == "Blank" && d.Rect.width == 1024);
		Assert.Equal(0, rifleman.GetHealthPercent());
		Assert.All(scene.GetTeams(), team => Assert.DoesNotContain(team.GetUnits(), unit => unit.GetHealthPercent() > 0));
		Wait(1.5f);
		Assert.Equal(1, Time.timeScale);
		// Score less time bonus is held so the check after Victory shows that only the time bonus
		// may change the score in between.
		float scoreLessBonus = Get<float>(scene, "m_score") - Get<int>(scene, "m_timeBonus");

		Assert.True(PlayUntil(() => Shows("Victory!"), scene.m_endgameDelay + 2));
		Assert.Equal(scoreLessBonus, Get<float>(scene, "m_score") - Get<int>(scene, "m_timeBonus"));
		Wait(0.2f);
		Assert.Equal("1", Stat("Riflemen Killed"));
		int shown = int.Parse(Stat("Final Score"));
		// Final Score counts up while shown, so a later read must be larger.
		Wait(0.5f);
		Assert.True(int.Parse(Stat("Final Score")) > shown);
		Wait(30);
		Assert.Contains(Sprites("Debris"), go => go.GetComponent<Debris>().enabled);
	}

	[Fact]
	public void RetryReplaysTheLevelAndQuitReturnsToTheTitle()
	{
		Scene scene = Match();
		scene.Score(500, Vector3.zero, string.Empty);
		scene.GetTeams()[0].GetUnits()[0].Kill(Vector3.zero);
		Assert.True(PlayUntil(() => Shows("Defeat!"), 2));
		Wait(1);
		// Return acts as retry: the same stage reloads as a new scene with the score back at 0.
		Host.Key("Return");
		Assert.True(PlayUntil(() => Scene.GetInstance() != scene, 3));
		Assert.Equal(Scenes.Stages[2], Application.loadedLevelName);
		Wait(3);
		Assert.True(Shows("Score:   0"));
		Assert.Equal(2, Sprites("Headquarters").Count);

		// At the start each team holds only its headquarters, so unit 0 is that headquarters and
		// its loss is a defeat.
		Scene.GetInstance().GetTeams()[1].GetUnits()[0].Kill(Vector3.zero);
		Assert.True(PlayUntil(() => Shows("Defeat!"), 2));
		Wait(1);
		Press("QUIT");
		Assert.True(PlayUntil(() => Application.loadedLevelName == "Shell", 3));
		Wait(3);
		Assert.NotNull(Drawn("Button", "START"));
		Assert.Equal(1, AudioListener.volume);
	}

	[Fact]
	public void MenuPausesTheMatchAndResumeShiftsItsTimers()
	{
		Scene scene = Match();
		Unit barracks = Spawn(Prefab(UnitType.Barracks), -3, 0, 0);
		Wait(0.5f);
		Host.Key("Escape");
		Wait(1.5f);
		Assert.Equal(GameState.Pause, scene.GetGameState());
		Assert.Equal(7, Host.Drawn.Count(d => d.Kind == "Toggle"));
		Assert.NotNull(Drawn("Button", "RESUME"));
		Assert.NotNull(Drawn("Button", "QUIT"));
		Assert.False(Shows("Score:"));
		Assert.True(Get<bool>(barracks, "m_isPaused"));

		int units = scene.GetTeams()[0].GetUnits().Count;
		float lastBuild = Get<float>(barracks, "m_lastBuildTime");
		// While paused, two build intervals pass without the barracks adding a unit.
		Wait(barracks.m_buildInterval * 2);
		Assert.Equal(units, scene.GetTeams()[0].GetUnits().Count);
		Host.Key("Escape");
		Wait(1);
		Assert.Equal(GameState.Playing, scene.GetGameState());
		// Resuming pushes the barracks' last build time forward by the paused span: at least the
		// two intervals waited, plus up to two seconds for the open and close of the menu.
		Assert.InRange(Get<float>(barracks, "m_lastBuildTime") - lastBuild, barracks.m_buildInterval * 2, barracks.m_buildInterval * 2 + 2);

		Press("MENU");
		Wait(1.5f);
		Press("QUIT");
		Assert.True(PlayUntil(() => Application.loadedLevelName == "Shell", 3));
		Wait(3);
		Assert.NotNull(Drawn("Button", "START"));
	}

	[Fact]
	public void EditorKeysPickUnitsAndDriveTheEndgame()
	{
		Host.Editor = true;
		Scene scene = Match();
		Assert.False(Settings.Bind().EnableMusic);
		Assert.DoesNotContain("Battle Theme 1", Host.Sounds());
		Host.Key("1");
		Assert.Same(scene.m_buildings[0], Get<Unit>(scene, "m_currentBuilding"));
		// Number keys index the buildings first and then the powers, so one past the building
		// count picks power 0.
		Host.Key((scene.m_buildings.Length + 1).ToString());
		Assert.Same(scene.m_powers[0], Get<Unit>(scene, "m_currentBuilding"));
		// R readies the launch, S starts the countdown and N launches every nuke at once.
		Host.Key("R");
		Host.Step();
		Assert.NotNull(LaunchButton());
		Host.Key("S");
		Host.Step();
		Assert.True(Shows("0:30 to launch"));
		Host.Key("N");
		Assert.All((Nuke[])Object.FindObjectsOfType(typeof(Nuke)), nuke => Assert.True(nuke.HasLaunched()));

		scene = Match();
		Host.Key("W");
		Assert.True(PlayUntil(() => Shows("Victory!"), 2));
		scene = Match();
		Host.Key("L");
		Assert.True(PlayUntil(() => Shows("Defeat!"), 2));
	}

	[Fact]
	public void FramerateObjectManagerHealthBarsAndPopupsFollowTheirOptions()
	{
		Scene scene = Match();
		Settings settings = Settings.Bind();
		Unit rifleman = Spawn(Prefab(UnitType.Rifleman), 0, 0, 0);
		Host.Step();
		rifleman.TakeDamage(Prefab(UnitType.Rifleman).m_weaponType.m_damage, null, Vector3.zero);
		settings.EnableScorePopups = false;
		scene.Score(300, Vector3.zero, "QUIET");
		Host.Step();
		Assert.Equal(2, Host.Drawn.Count(d => d.Texture == "Blank" && d.Rect.height == Unit.s_healthBarSize));
		Assert.False(Shows("FPS: "));
		Assert.False(Shows("Rifleman: "));
		Assert.DoesNotContain("QUIET\n+300", Popups());
		Assert.True(Shows("Score:   300"));

		settings.EnableHealthBars = false;
		settings.ShowFPS = true;
		settings.ShowObjectManager = true;
		settings.EnableScorePopups = true;
		scene.Score(300, Vector3.zero, "LOUD");
		Host.Step();
		Assert.Equal(0, Host.Drawn.Count(d => d.Texture == "Blank" && d.Rect.height == Unit.s_healthBarSize));
		foreach (string label in new string[] { "FPS: ", "AVG: ", "5s: ", "30s: ", "Rifleman: 40", "Score Event: 20" })
			Assert.True(Shows(label), label);
		Assert.Contains("LOUD\n+300", Popups());
	}

	[Fact]
	public void CameraShakesMoveTheCameraOnlyWhenAllowed()
	{
		Match();
		Settings.Bind().EnableCameraShakes = false;
		CameraShake.AddKick(3, 1);
		Wait(0.2f);
		Assert.Equal(0, Camera.main.transform.position.x);
		Settings.Bind().EnableCameraShakes = true;
		CameraShake.AddKick(3, 1);
		Wait(0.2f);
		Assert.NotEqual(0, Camera.main.transform.position.x);
	}

	[Fact]
	public void SoundEffectsPlayDropAndDuckOnlyWhenOn()
	{
		Match();
		AudioMixer mixer = (AudioMixer)Object.FindObjectOfType(typeof(AudioMixer));
		VoiceInfo ready = mixer.m_voices.Single(voice => voice.name == "Nuke Ready");
		VoiceInfo beep = mixer.m_voices.Single(voice => voice.name == "UI Beep");
		AudioMixer.PlaySound("Nuke Ready");
		AudioMixer.PlaySound("Nuke Ready");
		Assert.Contains("Nuke Ready", Host.Sounds());
		Assert.Equal(1, ready.GetDropCount());
		Wait(0.5f);
		// Playing Nuke Ready lowers the beep's channel below its set volume and the music below 1,
		// while its own channel stays at full volume.
		Assert.True(Get<System.Collections.Generic.List<AudioSource>>(beep, "channels")[0].volume < beep.volume);
		Assert.Equal(ready.volume, Get<System.Collections.Generic.List<AudioSource>>(ready, "channels")[0].volume);
		Assert.True(MusicMixer.GetInstance().audio.volume < 1);

		Settings.Bind().EnableSoundFX = false;
		AudioMixer.PlaySound("UI Beep");
		Assert.DoesNotContain("UI Beep", Host.Sounds());
	}

	[Fact]
	public void MusicStopsWhenTurnedOffAndPlaysWhenTurnedOn()
	{
		Match();
		Assert.Contains(Host.Sounds(), sound => sound.StartsWith("Battle Theme"));
		Settings.Bind().EnableMusic = false;
		// The music option takes effect on the next step.
		Host.Step();
		Assert.DoesNotContain(Host.Sounds(), sound => sound.StartsWith("Battle Theme"));
		Settings.Bind().EnableMusic = true;
		Host.Step();
		Assert.Contains(Host.Sounds(), sound => sound.StartsWith("Battle Theme"));
	}
}
