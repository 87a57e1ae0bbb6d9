using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scenes that player/ builds, each test from a fresh engine and an empty settings
/// folder.
/// </summary>
public abstract class Play : IDisposable
{
	protected readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));

	protected Play()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", m_dataPath);
		Host.Reset();
		Host.Editor = Host.IPhone = false;
		Host.Output = TextWriter.Null;
		UnityEngine.Random.seed = 7;
		Scenes.Register();
	}

	public void Dispose()
	{
		Host.Reset();
		Host.Editor = Host.IPhone = false;
		if (Directory.Exists(m_dataPath))
			Directory.Delete(m_dataPath, true);
	}

	protected static void Wait(float seconds) { Host.Run(seconds); }

	protected static Drawing Drawn(string kind, string text)
	{
		return Host.Drawn.FirstOrDefault(d => d.Kind == kind && d.Text == text);
	}

	protected static bool Shows(string text) { return Host.Drawn.Any(d => d.Text != null && d.Text.StartsWith(text)); }

	protected static void Press(Drawing drawn) { Host.Click(drawn.Rect.x + drawn.Rect.width / 2, drawn.Rect.y + drawn.Rect.height / 2); }

	protected static void Press(string button)
	{
		Drawing drawn = Drawn("Button", button) ?? Host.Drawn.First(d => d.Kind == "Toggle" && d.Text.EndsWith(button));
		Press(drawn);
	}

	protected static List<GameObject> Sprites(string name)
	{
		return Host.Objects().Where(go => go.name.StartsWith(name) && go.GetComponent<SpriteAnimator>() != null && go.GetComponent<Renderer>().enabled).ToList();
	}

	protected static List<string> Popups()
	{
		return Host.Objects().Where(go => go.GetComponent<TextMesh>() != null && go.GetComponent<Renderer>().enabled).Select(go => go.GetComponent<TextMesh>().text).ToList();
	}

	protected static T Get<T>(object target, string field)
	{
		return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	protected static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary>The Shell scene, played through its intro to the title.</summary>
	protected static void Title()
	{
		Host.LoadLevel("Shell");
		Wait(3);
	}

	/// <summary>The stage that START loads, played through its loading and fade-in.</summary>
	protected static Scene Match()
	{
		Host.LoadLevel(Scenes.Stages[2]);
		Wait(2);
		Assert.Equal(GameState.Playing, Scene.GetInstance().GetGameState());
		return Scene.GetInstance();
	}

	/// <summary>A unit from its pool, placed for a team as the Scene places buildings.</summary>
	protected static Unit Spawn(Unit prefab, float x, float y, int team)
	{
		Unit unit = (Unit)ObjectManager.InstantiateObject(prefab, new Vector3(x, y, 0), Quaternion.identity).GetComponent(typeof(Unit));
		unit.SetTeam(Scene.GetInstance().GetTeams()[team]);
		return unit;
	}

	/// <summary>The prefab of a unit type, from the Scene's lists and what they build.</summary>
	protected static Unit Prefab(UnitType type)
	{
		Scene scene = Scene.GetInstance();
		Unit barracks = scene.m_buildings[0];
		Unit[] all = scene.m_buildings.Concat(scene.m_powers).Concat(new Unit[] { barracks.m_buildUnit, barracks.m_buildSpecialUnit, scene.m_buildings[2].m_buildUnit }).ToArray();
		return all.First(unit => unit.m_type == type);
	}

	/// <summary>A screen point on the field, in the left (team 0) or right half.</summary>
	protected static void ClickField(bool left, float y = 400)
	{
		Host.Click(left ? 300 : 724, y);
	}

	/// <summary>Waits for the carousel's next offer and places it.</summary>
	protected static string PlaceNext(bool left)
	{
		Scene scene = Scene.GetInstance();
		for (int i = 0; i < 300 && Get<Unit>(scene, "m_currentBuilding") == null; i++)
			Host.Step();
		string offered = Get<Unit>(scene, "m_currentBuilding").name;
		ClickField(left);
		return offered;
	}
}
