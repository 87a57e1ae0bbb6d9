/*
 * Drives a loaded stage through Host.Step and checks the match's rules, from batched loading and
 * the offer carousel through placement, production, targeting, damage, deaths, pooling, upgrades
 * and the air strike. Spawn takes a prefab, a position and a team, team 0 holding the negative-x
 * half and team 1 the positive; Get and Set read and force private state so a case can be set up
 * directly instead of played into.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The match: jobs 7 to 11, and the rules they rest on.</summary>
public class MatchTests : Play
{
	[Fact]
	public void LoadingPreallocatesOverSeveralFramesThenPlaysWithOneHeadquartersPerTeam()
	{
		Host.LoadLevel(Scenes.Stages[2]);
		ObjectManager manager = ObjectManager.GetInstance();
		int frames = 0;
		while (!ObjectManager.IsReady())
		{
			int logged = Host.Log.Count;
			Host.Step();
			Assert.True(Shows("LOADING"));
			// Each line logged this frame carries a count as its third word; the frame's counts
			// less the last must stay under m_preallocateMaxPerFrame, so only the final entry may
			// carry a frame past the limit, e.g. a limit of 10 allows 4, 5 and then 8.
			int[] counts = Host.Log.Skip(logged).Select(line => int.Parse(line.Split(' ')[2])).ToArray();
			if (counts.Length > 0)
				Assert.True(counts.Sum() - counts.Last() < manager.m_preallocateMaxPerFrame);
			frames++;
		}
		Assert.InRange(frames, 5, 60);

		Wait(2);
		Scene scene = Scene.GetInstance();
		Assert.Equal(GameState.Playing, scene.GetGameState());
		for (int team = 0; team < 2; team++)
		{
			Unit headquarters = scene.GetTeams()[team].GetUnits().Single(unit => unit.m_type == UnitType.Headquarters);
			// Team 0's x is negated so both headquarters are checked against the same range, the
			// outer fifth of their half of the field.
			float x = headquarters.transform.position.x * (team == 0 ? -1 : 1);
			Assert.InRange(x, scene.m_fieldExtentX * 0.8f, scene.m_fieldExtentX);
		}
		Assert.Equal(2, Sprites("Headquarters").Count);
	}

	[Fact]
	public void PreallocationHandlesOneEntryAFrameWhenTheLimitIsZero()
	{
		Host.LoadLevel(Scenes.Stages[2]);
		ObjectManager manager = ObjectManager.GetInstance();
		// A limit of 0 must still handle one entry per frame rather than stall: one line is logged
		// on the first step and the whole list finishes within one frame per entry plus two
		// seconds.
		manager.m_preallocateMaxPerFrame = 0;
		Host.Step();
		Assert.Single(Host.Log, line => line.StartsWith("ObjectManager pre-allocated"));
		Wait(manager.m_preallocateList.Length * Host.FrameTime + 2);
		Assert.True(ObjectManager.IsReady());
		Assert.Equal(GameState.Playing, Scene.GetInstance().GetGameState());
	}

	[Fact]
	public void TheCarouselOffersBuildingsAndAPowerAfterThePowerInterval()
	{
		Scene scene = Match();
		while (Get<Unit>(scene, "m_currentBuilding") == null)
		{
			Assert.True(Shows("Preparing next move"));
			Assert.Contains(Host.Drawn, d => d.Text != null && System.Text.RegularExpressions.Regex.IsMatch(d.Text, "^NEXT\n0:0[1-4]$"));
			Host.Step();
		}
		Wait(1);
		Unit offered = Get<Unit>(scene, "m_currentBuilding");
		Assert.Contains(offered, scene.m_buildings);
		Assert.NotNull(Drawn("Label", offered.m_description));
		Assert.Contains(Host.Drawn, d => d.Texture == offered.name);

		// After m_powerInterval placements, alternating halves and each a building, the offer
		// after the cooldown is a power.
		for (int turn = 0; turn < scene.m_powerInterval; turn++)
		{
			string placed = PlaceNext(turn % 2 == 0);
			Assert.Contains(scene.m_buildings, unit => unit.name == placed);
		}
		Wait(scene.m_buildingCooldown + 0.1f);
		Assert.Contains(Get<Unit>(scene, "m_currentBuilding"), scene.m_powers);
	}

	[Fact]
	public void TheWeightedPickTakesAnEntryAtTheCapAndRaisesThoseItPassesOver()
	{
		Scene scene = Match();
		PlaceNext(true);
		// Entry 0 starts at the cap, so it is picked; each other entry is raised by one and the
		// picked one drops to 1, turning {cap, 1, 2, 0, 1} into {1, 2, 3, 1, 2}.
		Set(scene, "m_buildingScores", new int[] { scene.m_buildingScoreCap, 1, 2, 0, 1 });
		Wait(scene.m_buildingCooldown + 0.1f);
		Assert.Same(scene.m_buildings[0], Get<Unit>(scene, "m_currentBuilding"));
		Assert.Equal(new int[] { 1, 2, 3, 1, 2 }, Get<int[]>(scene, "m_buildingScores"));
	}

	[Fact]
	public void AClickOnTheFieldPlacesTheOfferForThatHalfWithAQuickDropBonus()
	{
		Scene scene = Match();
		while (Get<Unit>(scene, "m_currentBuilding") == null)
			Host.Step();
		Unit offered = Get<Unit>(scene, "m_currentBuilding");
		// A click near the left edge at (20, 400) does not place the offer; it stays pending.
		Host.Click(20, 400);
		Assert.Same(offered, Get<Unit>(scene, "m_currentBuilding"));

		// Placing on team 1's half puts the unit at positive x, clears the offer and pays the
		// 50-point quick drop bonus, which is then the whole score.
		ClickField(false);
		Unit placed = scene.GetTeams()[1].GetUnits().Single(unit => unit.m_type == offered.m_type);
		Assert.InRange(placed.transform.position.x, 0, scene.m_fieldExtentX);
		Assert.Null(Get<Unit>(scene, "m_currentBuilding"));
		Assert.Contains("QUICK DROP\n+50", Popups());
		Assert.True(Shows("Score:   50"));

		// With the offer spent a further click places nothing, so team 0 still holds only its
		// headquarters.
		ClickField(true);
		Assert.Single(scene.GetTeams()[0].GetUnits());
	}

	[Fact]
	public void ATouchPlacesTheOfferInIPhoneMode()
	{
		Host.IPhone = true;
		Scene scene = Match();
		while (Get<Unit>(scene, "m_currentBuilding") == null)
			Host.Step();
		ClickField(true);
		Assert.Equal(2, scene.GetTeams()[0].GetUnits().Count);
		Assert.Single(scene.GetTeams()[1].GetUnits());
	}

	[Fact]
	public void BuildingsProduceUnitsThatFightAndDie()
	{
		Scene scene = Match();
		Team blue = scene.GetTeams()[0], red = scene.GetTeams()[1];
		Unit barracks = Spawn(Prefab(UnitType.Barracks), -3, 0, 0);
		Spawn(Prefab(UnitType.Helipad), 3, 0, 1);
		// Waiting buildSpecialEveryNth build intervals lets the barracks make about that many
		// riflemen, counted alive or dead, and at least one tank.
		Wait(barracks.m_buildInterval * barracks.m_buildSpecialEveryNth + 0.5f);
		int built = blue.GetUnits().Count(unit => unit.m_type == UnitType.Rifleman) + blue.GetCasualties()[(int)UnitType.Rifleman];
		Assert.InRange(built, barracks.m_buildSpecialEveryNth - 1, barracks.m_buildSpecialEveryNth + 1);
		Assert.NotEqual(0, blue.GetUnits().Count(unit => unit.m_type == UnitType.Tank) + blue.GetCasualties()[(int)UnitType.Tank]);
		Assert.Contains(red.GetUnits(), unit => unit.m_type == UnitType.Chopper && unit.transform.position.x < 2.5f);

		// Waits up to 40 seconds for the first casualty on either side; that casualty must also
		// have scored.
		for (int i = 0; i < 40 && blue.GetCasualties().Sum() + red.GetCasualties().Sum() == 0; i++)
			Wait(1);
		Assert.NotEqual(0, blue.GetCasualties().Sum() + red.GetCasualties().Sum());
		Assert.False(Shows("Score:   0"));
	}

	[Fact]
	public void UnitsPickATargetTheirWeaponCanHurtAndInRangeFirst()
	{
		Match();
		Unit tank = Spawn(Prefab(UnitType.Tank), 0, 0, 0);
		Unit chopper = Spawn(Prefab(UnitType.Chopper), 1, 0, 1);
		Unit near = Spawn(Prefab(UnitType.Rifleman), 2.5f, 1, 1);
		Unit far = Spawn(Prefab(UnitType.Rifleman), 6, 0, 1);
		// The tank's weapon does no damage to choppers, so although the chopper at distance 1 is
		// nearest, the tank must pick the rifleman at about 2.7 rather than the one at 6.
		Assert.Equal(0, tank.m_weaponType.m_damage.GetDamage(UnitType.Chopper));
		Host.Step();
		Assert.Same(near, Get<Unit>(tank, "m_target"));
		Assert.NotNull(Get<Unit>(chopper, "m_target"));
		Assert.NotSame(far, Get<Unit>(tank, "m_target"));
	}

	[Fact]
	public void OverlappingUnitsArePushedApart()
	{
		Match();
		Unit first = Spawn(Prefab(UnitType.Rifleman), 0, 0.5f, 0);
		Unit second = Spawn(Prefab(UnitType.Rifleman), 0.05f, 0.5f, 0);
		Wait(0.5f);
		// Two riflemen 0.05 apart must be pushed more than 0.2 apart in y within half a second.
		Assert.True(Mathf.Abs(first.transform.position.y - second.transform.position.y) > 0.2f);
	}

	[Fact]
	public void ArmourCutsTheDamageOfEachHit()
	{
		Scene scene = Match();
		Unit rifleman = Spawn(Prefab(UnitType.Rifleman), 0, 0, 1);
		Host.Step();
		DamageInfo bullet = rifleman.m_weaponType.m_damage;
		rifleman.TakeDamage(bullet, null, Vector3.zero);
		Assert.Equal(1 - bullet.Rifleman / 100, rifleman.GetHealthPercent(), 3);
		scene.GetTeams()[1].ApplyUpgrade(UpgradeType.Armor, 2);
		rifleman.TakeDamage(bullet, null, Vector3.zero);
		// At armor level 2 the second hit removes 0.6 of what the first did, so the total lost is
		// 1.6 hits' worth.
		Assert.Equal(1 - bullet.Rifleman * 1.6f / 100, rifleman.GetHealthPercent(), 3);
	}

	[Fact]
	public void ADeathLeavesDebrisAFlyingHatEffectsAndAScore()
	{
		Match();
		Unit rifleman = Spawn(Prefab(UnitType.Rifleman), -1, 0, 0);
		Unit tank = Spawn(Prefab(UnitType.Tank), 1, 0, 1);
		Host.Step();
		GameObject hat = Sprites("Hat").Single();
		DamageInfo lethal = new DamageInfo();
		lethal.Rifleman = 100;
		Assert.True(rifleman.TakeDamage(lethal, null, Vector3.up * 4));
		tank.Kill(Vector3.up * 4);
		Host.Step();
		Host.Step();
		Assert.Equal("Death", rifleman.GetAnimator().GetCurrentAnimationName());
		// The hat is unparented on death and then moves on its own; the tank leaves as many debris
		// sprites as its first debris entry's count.
		Assert.Null(hat.transform.parent);
		float hatY = hat.transform.position.y;
		Assert.Equal(tank.m_debris[0].count, Sprites("Debris").Count);
		Assert.Contains(Host.Objects(), go => go.name.StartsWith("Sparks") && go.GetComponent<ParticleEmitter>().emit);
		Assert.Contains(Sprites("Explosion"), go => go.GetComponent<SpriteEffect>().enabled);
		Assert.Contains("+" + rifleman.m_scoreValue, Popups());
		Assert.Contains("+" + tank.m_scoreValue, Popups());
		Assert.Contains("Explosion", Host.Sounds());
		Wait(0.2f);
		Assert.NotEqual(hatY, hat.transform.position.y);
	}

	[Fact]
	public void KillsEarnVeteranAndEliteAndASplashEarnsAMultiKill()
	{
		Scene scene = Match();
		Unit rifleman = Spawn(Prefab(UnitType.Rifleman), -2, 0, 0);
		Host.Step();
		for (int i = 0; i < 5; i++)
			rifleman.AwardKill();
		Assert.Contains("VETERAN\n+100", Popups());
		for (int i = 0; i < 5; i++)
			rifleman.AwardKill();
		Assert.Contains("ELITE\n+250", Popups());

		Unit[] targets = { Spawn(Prefab(UnitType.Rifleman), 3, 0, 1), Spawn(Prefab(UnitType.Rifleman), 3.2f, 0, 1), Spawn(Prefab(UnitType.Rifleman), 3, 0.2f, 1) };
		foreach (Unit target in targets)
			target.TakeDamage(Prefab(UnitType.Tank).m_weaponType.m_damage, null, Vector3.zero);
		Host.Step();
		Weapon bomb = ((AirStrike)Prefab(UnitType.AirStrike).GetComponent(typeof(AirStrike))).m_weaponType;
		Weapon shot = (Weapon)ObjectManager.InstantiateObject(bomb, new Vector3(3, 2, 0), Quaternion.identity).GetComponent(typeof(Weapon));
		shot.SetTargetInfo(targets[0], scene.GetTeams()[0], rifleman);
		Wait(1);
		Assert.Contains("3X KILL\n+100", Popups());
		Assert.All(targets, target => Assert.Equal(0, target.GetHealthPercent()));
	}

	[Fact]
	public void PooledObjectsAreReusedAndRefreshed()
	{
		Match();
		Unit prefab = Prefab(UnitType.Rifleman);
		Unit first = Spawn(prefab, 0, 0, 0);
		Host.Step();
		first.TakeDamage(first.m_weaponType.m_damage, null, Vector3.zero);
		// Destroying through the pool disables the unit instead of removing it, and the next spawn
		// of the same prefab gets that very instance back, re-enabled and at full health though it
		// was damaged.
		ObjectManager.DestroyObject((ObjectNode)first.GetComponent(typeof(ObjectNode)));
		Assert.False(first.enabled);

		Unit second = Spawn(prefab, 1, 1, 1);
		Assert.Same(first, second);
		Assert.True(second.enabled);
		Assert.Equal(1, second.GetHealthPercent());
		Settings.Bind().ShowObjectManager = true;
		Host.Step();
		Assert.NotNull(Drawn("Label", "Rifleman: 40"));
	}

	[Fact]
	public void ARecycledHomingShotFliesTheWholeWayToItsNewTarget()
	{
		Scene scene = Match();
		Weapon missile = Prefab(UnitType.Chopper).m_weaponType;
		Unit lost = Spawn(Prefab(UnitType.Rifleman), 1, 0, 1);
		Unit far = Spawn(Prefab(UnitType.Pillbox), 6, 0, 1);
		Host.Step();
		Weapon shot = (Weapon)ObjectManager.InstantiateObject(missile, Vector3.zero, Quaternion.identity).GetComponent(typeof(Weapon));
		shot.SetTargetInfo(lost, scene.GetTeams()[0], null);
		// The missile's target dies in flight; a second later the shot is back in the pool, since
		// the next instantiate hands back the same object.
		lost.Kill(Vector3.zero);
		Wait(1);

		Assert.Same(shot, ObjectManager.InstantiateObject(missile, new Vector3(-2, 0, 0), Quaternion.identity).GetComponent(typeof(Weapon)));
		shot.SetTargetInfo(far, scene.GetTeams()[0], null);
		// From x -2 the pillbox at 6 must not be hit within half a second but must be within three
		// more, so the reused shot flies the full distance.
		Wait(0.5f);
		Assert.Equal(1, far.GetHealthPercent());
		Wait(3);
		Assert.True(far.GetHealthPercent() < 1);
	}

	[Fact]
	public void ATeamsOffsetsMoveItsFramesAndShadowsDownTheSheet()
	{
		Match();
		Unit tank = Spawn(Prefab(UnitType.Tank), 1, 0, 1);
		Host.Step();
		Vector2[] frame = ((MeshFilter)tank.GetComponent(typeof(MeshFilter))).mesh.uv;
		Vector2[] shadow = ((MeshFilter)tank.transform.Find("Shadow").GetComponent(typeof(MeshFilter))).mesh.uv;
		// The shadow's uvs must lie 128/256, half the sheet's height, below the frame's lowest uv.
		Assert.Equal(frame.Min(uv => uv.y) - 128f / 256, shadow.Min(uv => uv.y), 3);
	}

	[Fact]
	public void AnUpgradeFliesToItsTeamsHudAndScoresUpToMasterOfResearch()
	{
		Scene scene = Match();
		Team blue = scene.GetTeams()[0], red = scene.GetTeams()[1];
		Set(scene, "m_currentBuilding", Prefab(UnitType.Upgrade));
		ClickField(true);
		Wait(0.2f);
		Assert.Equal(1, blue.GetUpgrade(UpgradeType.Weapon));
		Assert.Contains("WEAPON +1", Popups());
		Wait(2.5f);
		// Once the upgrade has flown to the HUD the weapon level text reads 1, the icon is drawn
		// larger than its base rect, and the flying sprite is gone.
		Assert.Equal("1", Host.Drawn.First(d => d.Rect.Equals(scene.m_upgradesWeaponTextRect[0])).Text);
		Assert.True(Host.Drawn.First(d => d.Texture == "Weapon Icon").Rect.width > scene.m_upgradesWeaponIconRect[0].width);
		Assert.Empty(Sprites("Weapon Upgrade"));

		blue.ApplyUpgrade(UpgradeType.Weapon, 1);
		Set(scene, "m_currentBuilding", Prefab(UnitType.Upgrade));
		ClickField(true);
		Wait(0.2f);
		Assert.Contains("MAX WEAPON\n+500", Popups());

		blue.ApplyUpgrade(UpgradeType.Armor, 3);
		blue.ApplyUpgrade(UpgradeType.Production, 2);
		// Placing power 2 with weapon 3, armor 3 and production 2 pays RESEARCH BONUS; once red
		// holds the same levels too, placing it for red pays MASTER OF RESEARCH.
		Set(scene, "m_currentBuilding", scene.m_powers[2]);
		ClickField(true);
		Wait(0.2f);
		Assert.Contains("RESEARCH BONUS!\n+1000", Popups());

		red.ApplyUpgrade(UpgradeType.Weapon, 3);
		red.ApplyUpgrade(UpgradeType.Armor, 3);
		red.ApplyUpgrade(UpgradeType.Production, 2);
		Set(scene, "m_currentBuilding", scene.m_powers[2]);
		ClickField(false);
		Wait(0.2f);
		Assert.Contains("MASTER OF RESEARCH!\n+5000", Popups());
	}

	[Fact]
	public void TheAirStrikeDropsItsBombAfterItsDelayAndTheMarkerIsCounted()
	{
		Scene scene = Match();
		Unit marker = Prefab(UnitType.AirStrike);
		AirStrike strike = (AirStrike)marker.GetComponent(typeof(AirStrike));
		Unit enemy = Spawn(Prefab(UnitType.Pillbox), -0.5f, 0, 1);
		Set(scene, "m_currentBuilding", marker);
		// The click 64 pixels left of x 512 places the marker for team 0, which later counts it
		// among its casualties.
		Host.Click(512 - 64, 384);
		// No bomb exists 0.2 seconds before m_launchDelay; 0.1 seconds after it one has spawned
		// within 2 units below m_spawnY.
		Wait(strike.m_launchDelay - 0.2f);
		Assert.Empty(Sprites("Bomb"));
		Wait(0.3f);
		Assert.InRange(Sprites("Bomb").Single().transform.position.y, strike.m_spawnY - 2, strike.m_spawnY);
		Wait(2);
		Assert.Equal(1, scene.GetTeams()[0].GetCasualties()[(int)UnitType.AirStrike]);
		Assert.True(enemy.GetHealthPercent() < 1);
	}
}
