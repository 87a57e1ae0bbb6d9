// The host's part that Unity's editor would do: the scenes and prefabs, built in code with placeholder art.
using UnityEngine;

/// <summary>
/// Builds in code the scenes and prefabs that Unity would load from the project's scene files,
/// which are not in this repository. The art is blank placeholder textures and the sounds blank
/// clips with a length. Only the inspector values that differ from the serializer's defaults are
/// set.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// The three stage scene names, in the order shared by the shell's stage buttons, images and
	/// scene list: index i of m_stageButtonRect, m_stageImage and m_stageScene all refer to
	/// Stages[i].
	/// </summary>
	public static readonly string[] Stages = { "Desert", "Arctic", "Jungle" };

	/// <summary>
	/// Assets shared by every object of the scene being built. Begin replaces them at the start of
	/// each build, so MakeShell, MakeUnit and MakeTeam must only run after Begin; otherwise they
	/// would read null or the previous build's assets.
	/// </summary>
	static Texture2D s_blank;
	static Material s_units;
	static GUISkin s_skin;

	/// <summary>
	/// Registers each scene name with its builder: "Shell" opens on the intro, and every stage name
	/// uses the same BuildLevel. Program.Main registers "Shell" again after this call when
	/// --stage-select is given.
	/// </summary>
	public static void Register()
	{
		Host.Register("Shell", () => BuildShell(ShellState.Intro));
		foreach (string stage in Stages)
			Host.Register(stage, BuildLevel);
	}

	// ---- Shared parts ----

	static Texture2D MakeTexture(string name)
	{
		// Every texture is a new 256 by 256 blank one. Only its name tells it apart.
		Texture2D texture = new Texture2D(256, 256);
		texture.name = name;
		return texture;
	}

	/// <summary>
	/// A null parent leaves the new object at the root of the scene.
	/// </summary>
	static GameObject Make(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		return go;
	}

	static T Add<T>(GameObject go) where T : Component
	{
		return go.AddComponent<T>();
	}

	static Mesh Quad()
	{
		// The four corners span -0.5 to 0.5 in x and y around the origin, so a unit square. An
		// object's localScale is therefore its size in world units; a scale of 0.6 gives a
		// 0.6-unit quad.
		Mesh mesh = new Mesh();
		mesh.name = "Quad";
		mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
		// Four zeroed UVs, one per vertex, so the UV count matches the vertex count.
		mesh.uv = new Vector2[4];
		return mesh;
	}

	static Material MakeMaterial(string name)
	{
		Material material = new Material();
		material.name = name;
		// Each material gets its own texture under the same name, so no two materials share a
		// texture.
		material.mainTexture = MakeTexture(name);
		return material;
	}

	/// <summary>
	/// Each call builds a fresh mesh, material and texture, so every quad object owns its own and
	/// none is shared.
	/// </summary>
	static GameObject Quad(string name, Transform parent)
	{
		GameObject go = Make(name, parent);
		Add<MeshFilter>(go).sharedMesh = Quad();
		Add<MeshRenderer>(go).sharedMaterial = MakeMaterial(name);
		return go;
	}

	// The shape every sprite prefab shares: a quad on its own sheet, frame strands of two 32-pixel
	// frames, a pool node and depth sorting.
	static GameObject Sprite(string name, Transform parent, float scale, params string[] strands)
	{
		GameObject go = Quad(name, parent);
		// Only x and y are scaled; z stays 1 because the quad is flat.
		go.transform.localScale = new Vector3(scale, scale, 1);
		SpriteAnimator animator = Add<SpriteAnimator>(go);
		animator.m_animations = new AnimationStrand[strands.Length];
		for (int i = 0; i < strands.Length; i++)
		{
			AnimationStrand strand = new AnimationStrand();
			strand.name = strands[i];
			// Strand i takes row i on the sheet, 32 pixels per row, with its two frames side by
			// side. For a unit's strands Idle, Move, Shoot and Death, Death is i = 3, so its
			// frames are (0, 96) and (32, 96), each 32 by 32.
			strand.frames = new Rect[] { new Rect(0, i * 32, 32, 32), new Rect(32, i * 32, 32, 32) };
			strand.duration = 0.5f;
			// Only a strand named exactly "Death" plays once. Every other strand loops.
			strand.loop = strands[i] != "Death";
			animator.m_animations[i] = strand;
		}
		Add<ObjectNode>(go);
		Add<IsometricSort>(go);
		return go;
	}

	/// <summary>
	/// The building value is written to all four building kinds at once. AirStrike is not set here,
	/// so it keeps DamageInfo's own default; the bomb sets it separately.
	/// </summary>
	static DamageInfo Damage(float rifleman, float tank, float chopper, float building, float headquarters)
	{
		DamageInfo damage = new DamageInfo();
		damage.Rifleman = rifleman;
		damage.Tank = tank;
		damage.Chopper = chopper;
		damage.Barracks = damage.Factory = damage.Helipad = damage.Pillbox = building;
		damage.Headquarters = headquarters;
		return damage;
	}

	static VoiceInfo Voice(string name, int channels, float minInterval, float duckTime)
	{
		VoiceInfo voice = new VoiceInfo();
		voice.name = name;
		voice.numChannels = channels;
		voice.minInterval = minInterval;
		voice.duckTime = duckTime;
		// Music ducking is on exactly when the voice has a duck time. The clip lasts 0.5 s plus
		// that duck time: "Nuke Impact" with 3 gives 3.5 s, and "Rifle" with 0 gives 0.5 s.
		voice.duckMusic = duckTime > 0;
		voice.clips = new AudioClip[] { new AudioClip(name, 0.5f + duckTime) };
		return voice;
	}

	// The sound host, the music and every voice that the scripts play by name.
	static void Audio(string[] playlist)
	{
		GameObject music = Make("Music", null);
		Add<AudioSource>(music);
		MusicMixer musicMixer = Add<MusicMixer>(music);
		// One 90-second blank clip per playlist name, in the order given. The shell passes one
		// name and the level passes two.
		musicMixer.m_playlist = new AudioClip[playlist.Length];
		for (int i = 0; i < playlist.Length; i++)
			musicMixer.m_playlist[i] = new AudioClip(playlist[i], 90);

		// The mixer sits on its own root object, apart from the music player. Each build creates
		// both objects anew.
		AudioMixer mixer = Add<AudioMixer>(Make("Audio", null));
		mixer.m_masterVolume = 1;
		mixer.m_voicesVolumeScale = 1;
		mixer.m_duckingAttack = 0.2f;
		mixer.m_duckingRelease = 0.5f;
		mixer.m_voices = new VoiceInfo[]
		{
			Voice("UI Beep", 2, 0, 0), Voice("Bonus", 2, 0, 0), Voice("Research Bonus", 1, 0, 1),
			Voice("Nuke Ready", 1, 0, 1), Voice("Nuke Countdown", 1, 0, 0), Voice("Nuke Launch", 1, 0, 2),
			Voice("Nuke Impact", 1, 0, 3), Voice("Stats Tick", 1, 0, 0), Voice("Rifle", 4, 0.05f, 0),
			Voice("Cannon", 2, 0.1f, 0), Voice("Missile", 2, 0.1f, 0), Voice("Impact", 4, 0.05f, 0),
			Voice("Explosion", 3, 0.1f, 0), Voice("Scream", 2, 0.1f, 0), Voice("Build", 2, 0.1f, 0)
		};
	}

	static Shell MakeShell(ShellState initialState)
	{
		// Reads s_skin and s_blank, so Begin must already have run. The same builder serves the
		// front-end menu and the in-game menu; only the initial state and m_useInGameVersion
		// differ.
		GameObject go = Make("Shell", null);
		Add<AudioSource>(go);
		Shell shell = Add<Shell>(go);
		shell.m_initialState = initialState;
		shell.m_transitionTime = 0.5f;
		shell.m_screenFadeTime = 1;
		shell.m_slideUpOffset = 400;
		shell.m_slideLeftOffset = -600;
		shell.m_slideRightOffset = 600;
		shell.m_guiSkin = s_skin;
		shell.m_titleBackground = MakeTexture("Title Background");
		shell.m_titleLightMask = MakeTexture("Title Light Mask");
		shell.m_fadeTexture = s_blank;
		shell.m_loadingBackground = MakeTexture("Loading Background");
		shell.m_backgroundSpeed = 20;
		shell.m_buttonSound = new AudioClip("Button", 0.2f);

		shell.m_titleHeaderRect = new Rect(262, 120, 500, 80);
		shell.m_subtitleHeaderRect = new Rect(262, 200, 500, 40);
		// The layout is 1024 pixels wide. Each 200-wide title button starts at x 412, so its
		// centre is 412 + 100 = 512. The buttons stack 60 pixels apart, from y 330 down to 570.
		shell.m_titleStartButtonRect = new Rect(412, 330, 200, 50);
		shell.m_titleTutorialButtonRect = new Rect(412, 390, 200, 50);
		shell.m_titleOptionsButtonRect = new Rect(412, 450, 200, 50);
		shell.m_titleAboutButtonRect = new Rect(412, 510, 200, 50);
		shell.m_titleCreditsButtonRect = new Rect(412, 570, 200, 50);

		shell.m_tutorialPages = new Texture[] { MakeTexture("Tutorial 1"), MakeTexture("Tutorial 2"), MakeTexture("Tutorial 3") };
		shell.m_tutorialPrevButtonRect = new Rect(40, 700, 160, 50);
		shell.m_tutorialNextButtonRect = new Rect(824, 700, 160, 50);

		shell.m_optionsTitleRect = new Rect(312, 60, 400, 60);
		shell.m_optionsButtonRect = new Rect(412, 650, 200, 50);
		shell.m_optionsButton2Rect = new Rect(412, 706, 200, 50);
		shell.m_optionsEnableMusicRect = new Rect(312, 160, 400, 40);
		shell.m_optionsEnableSoundFXRect = new Rect(312, 210, 400, 40);
		shell.m_optionsEnableHealthBarsRect = new Rect(312, 260, 400, 40);
		shell.m_optionsEnableCameraShakesRect = new Rect(312, 310, 400, 40);
		shell.m_optionsEnableScorePopupsRect = new Rect(312, 360, 400, 40);
		shell.m_optionsShowFPSRect = new Rect(312, 410, 400, 40);
		shell.m_optionsShowObjectManagerRect = new Rect(312, 460, 400, 40);

		shell.m_aboutTitleRect = shell.m_creditsTitleRect = new Rect(312, 60, 400, 60);
		shell.m_aboutBoxRect = new Rect(262, 130, 500, 510);
		shell.m_aboutTextRect = new Rect(282, 150, 460, 400);
		shell.m_aboutButtonRect = new Rect(412, 650, 200, 50);
		shell.m_aboutLinkRect = new Rect[] { new Rect(282, 560, 220, 24), new Rect(522, 560, 220, 24), new Rect(282, 590, 220, 24), new Rect(522, 590, 220, 24), new Rect(312, 560, 400, 24) };

		shell.m_stageTitleRect = new Rect(312, 60, 400, 60);
		shell.m_stageBackRect = new Rect(412, 650, 200, 50);
		// The button order matches Stages: Desert on the left, Arctic at the upper right, Jungle
		// at the lower right.
		shell.m_stageButtonRect = new Rect[] { new Rect(112, 250, 360, 200), new Rect(552, 150, 360, 200), new Rect(552, 400, 360, 200) };
		shell.m_stageImage = new Texture[] { MakeTexture(Stages[0]), MakeTexture(Stages[1]), MakeTexture(Stages[2]) };
		shell.m_stageImagePadding = 8;
		// Clone gives the shell its own array, so changes to m_stageScene never reach Stages.
		shell.m_stageScene = (string[])Stages.Clone();
		// Centred on a 1024 by 768 screen: 412 + 200 / 2 = 512 and 359 + 50 / 2 = 384. The level's
		// loading rect uses the same values.
		shell.m_loadingProgressRect = new Rect(412, 359, 200, 50);
		return shell;
	}

	static void Begin()
	{
		// Runs first in both BuildShell and BuildLevel, so each scene gets new shared assets
		// instead of reusing the previous scene's.
		s_blank = MakeTexture("Blank");
		s_units = MakeMaterial("Units");
		s_skin = new GUISkin();
		s_skin.name = "Skin";
	}

	// ---- The front-end menu ----

	public static void BuildShell(ShellState initialState)
	{
		// Order matters: Begin fills the shared assets that MakeShell and the input's skin read.
		Begin();
		MakeShell(initialState);
		Add<InputDevice>(Make("Input", null)).m_guiSkin = s_skin;
		Audio(new string[] { "Menu Theme" });
	}

	// ---- The level ----

	static Unit MakeUnit(string name, Transform parent, UnitType type, float scale, int score, string description)
	{
		// The four strands go in this order, so Idle, Move, Shoot and Death take sheet rows 0 to
		// 3.
		Unit unit = Add<Unit>(Sprite(name, parent, scale, "Idle", "Move", "Shoot", "Death"));
		unit.m_type = type;
		unit.m_scoreValue = score;
		unit.m_description = description;
		unit.m_getMaterialFromTeam = true;
		unit.m_healthBarTexture = s_blank;
		unit.m_healthBarWidth = 32;
		// The x offset of -16 is half the 32-pixel bar width, which centres the bar horizontally
		// on the unit.
		unit.m_healthBarOffset = new Vector2(-16, -40);
		unit.m_deathCleanupDelay = 1;
		unit.m_deathSound = "Explosion";
		return unit;
	}

	static Weapon MakeWeapon(string name, Transform parent, float velocity, DamageInfo damage, GameObject impactFX)
	{
		// A projectile has a single Idle strand and a fixed scale of 0.3.
		Weapon weapon = Add<Weapon>(Sprite(name, parent, 0.3f, "Idle"));
		weapon.m_velocity = velocity;
		weapon.m_damage = damage;
		weapon.m_impactFX = impactFX;
		weapon.m_impactSound = "Impact";
		weapon.m_impactForce = 4;
		weapon.m_directionalImpact = true;
		weapon.m_cleanupDelay = 0.2f;
		return weapon;
	}

	static void Mover(Unit unit, float speed, float size, bool airborne)
	{
		unit.m_moveSpeed = speed;
		unit.m_facingByTarget = true;
		unit.m_isAirborne = airborne;
		// The repulsor is square, and it gets the same airborne flag as the unit so the two always
		// agree.
		Repulsor repulsor = Add<Repulsor>(unit.gameObject);
		repulsor.m_width = repulsor.m_height = size;
		repulsor.m_isAirborne = airborne;
	}

	static void Shooter(Unit unit, Weapon weapon, float range, float shotsPerSecond, string sound)
	{
		unit.m_weaponType = weapon;
		unit.m_shootRange = range;
		unit.m_shotsPerSecond = shotsPerSecond;
		unit.m_shootSound = sound;
	}

	static void Builder(Unit unit, Unit builds, float interval)
	{
		// Builders set facing by team. The other setting is facing by target, which Mover sets for
		// moving units.
		unit.m_buildUnit = builds;
		unit.m_buildInterval = interval;
		unit.m_buildOffset = new Vector2(0, -0.8f);
		unit.m_facingByTeam = true;
		unit.m_birthSound = "Build";
	}

	static DebrisSet[] DebrisOf(Debris piece, int count)
	{
		DebrisSet set = new DebrisSet();
		set.type = piece;
		set.count = count;
		return new DebrisSet[] { set };
	}

	static Unit MakeUpgrade(string name, Transform parent, UpgradeType type, string description)
	{
		// Score 0 and scale 0.8. The lines after it undo three MakeUnit settings: team material,
		// death cleanup delay and death sound.
		Unit unit = MakeUnit(name, parent, UnitType.Upgrade, 0.8f, 0, description);
		unit.m_getMaterialFromTeam = false;
		unit.m_deathCleanupDelay = 0;
		unit.m_deathSound = string.Empty;
		Upgrade upgrade = Add<Upgrade>(unit.gameObject);
		upgrade.m_upgradeType = type;
		upgrade.m_spinTime = 1;
		upgrade.m_spinRevs = 2;
		upgrade.m_lerpTime = 1;
		return unit;
	}

	static Team MakeTeam(string name, Transform parent, Color color, float offset, Rect warning)
	{
		Team team = Add<Team>(Make(name, parent));
		team.m_color = color;
		team.m_material = s_units;
		// All teams share one Units material. The x offset picks each team's column: 0 for blue,
		// 64 for red. The shadow uses the same column at y 128.
		team.m_textureOffset = new Vector2(offset, 0);
		team.m_shadowOffset = new Vector2(offset, 128);
		team.m_guiSkin = s_skin;
		team.m_warningRect = warning;
		team.m_maxUpgradeLevel = 3;
		return team;
	}

	static PreallocateEntry Pool(Component prefab, int count)
	{
		PreallocateEntry entry = new PreallocateEntry();
		// The pool stores the component's object, so any component of a prefab works; the sparks,
		// which have no single script to pass, are pooled through their transform.
		entry.prefab = prefab.gameObject;
		entry.count = count;
		return entry;
	}

	static Rect[] Pair(float x, float y, float width, float height)
	{
		// The second rect mirrors the first across a 1024-wide screen. For example, Pair(130, 10,
		// 240, 50) gives a mirrored x of 1024 - 130 - 240 = 654, the same x as the red team's
		// warning rect.
		return new Rect[] { new Rect(x, y, width, height), new Rect(1024 - x - width, y, width, height) };
	}

	public static void BuildLevel()
	{
		// Begin runs again here, so the level's units and teams use a new Units material rather
		// than the shell's.
		Begin();

		// The view: an orthographic camera, the vignette, and a background whose collider takes
		// the presses that reach the Scene.
		GameObject cameraObject = Make("Main Camera", null);
		cameraObject.tag = "MainCamera";
		// The camera sits at z -10. The vignette is its child at local z 1, so it moves with the
		// camera. The background at z 20 and the horizon at z 19 lie behind the field at z 0.
		cameraObject.transform.position = new Vector3(0, 0, -10);
		Add<Camera>(cameraObject);
		CameraShake shake = Add<CameraShake>(cameraObject);
		shake.m_maxKicks = 8;
		shake.m_frequency = 8;
		shake.m_translateScale = 0.1f;
		shake.m_rotateScale = 1;
		shake.m_zoomScale = 0.05f;
		Quad("Vignette", cameraObject.transform).transform.localPosition = new Vector3(0, 0, 1);
		GameObject background = Quad("Background", null);
		background.tag = "Background";
		background.transform.position = new Vector3(0, 0, 20);
		// Only the background gets a collider.
		Add<BoxCollider>(background);
		GameObject horizon = Quad("Horizon", null);
		horizon.tag = "Horizon";
		horizon.transform.position = new Vector3(0, 5, 19);

		// Prefabs sit under an inactive holder, as in Unity: they never wake.
		GameObject holder = Make("Prefabs", null);
		// Cloner.Instantiate clones from the prefab's own object, without its parent, and marks
		// the clone active. Clones therefore come out active even though this holder is not.
		holder.SetActive(false);
		Transform prefabs = holder.transform;

		// Effects
		SpriteEffect explosion = Add<SpriteEffect>(Sprite("Explosion", prefabs, 1, "Explode"));
		explosion.m_lifetime = 0.5f;
		explosion.m_animationName = "Explode";
		// The nuke blast uses the explosion's shape at scale 6, and its lifetime is three times
		// longer: 1.5 s against 0.5 s.
		SpriteEffect flash = Add<SpriteEffect>(Sprite("Nuke Blast", prefabs, 6, "Explode"));
		flash.m_lifetime = 1.5f;
		flash.m_animationName = "Explode";
		GameObject sparks = Make("Sparks", prefabs);
		// Sparks are particles rather than a sprite. They are pooled through ObjectNode and
		// recycled. The downblast uses a one-second Timeout instead and is not in the pool list.
		Add<ParticleEmitter>(sparks).maxEnergy = 0.5f;
		Add<ObjectNode>(sparks);
		Add<ParticleRecycler>(sparks);
		GameObject downblast = Make("Downblast", prefabs);
		Add<ParticleEmitter>(downblast).maxEnergy = 1;
		Add<Timeout>(downblast).m_duration = 1;

		// Debris and the hat
		Debris chunk = Add<Debris>(Sprite("Debris", prefabs, 0.4f, "Idle"));
		chunk.m_weight = 20;
		chunk.m_getMaterialFromTeam = true;
		chunk.m_orientToVelocity = true;
		// The hat has two strands. "Hat" is the second, on sheet row 1, and the Scene names it
		// through m_hatAnimName.
		Debris hat = Add<Debris>(Sprite("Hat", prefabs, 0.5f, "Idle", "Hat"));
		hat.m_weight = 15;
		hat.m_getMaterialFromTeam = true;

		// Score popups
		GameObject scoreObject = Make("Score Event", prefabs);
		Add<ObjectNode>(scoreObject);
		Add<TextMesh>(scoreObject);
		Add<MeshRenderer>(scoreObject);
		ScoreEvent scoreEvent = Add<ScoreEvent>(scoreObject);
		scoreEvent.m_scaleDuration = 0.2f;
		scoreEvent.m_maxScoreForSizing = 1000;
		scoreEvent.m_minSize = 0.5f;
		scoreEvent.m_maxSize = 1.5f;
		scoreEvent.m_minPause = 0.5f;
		scoreEvent.m_maxPause = 1.5f;

		// Weapons: straight, homing, arced with splash, and the air strike's bomb
		Weapon bullet = MakeWeapon("Bullet", prefabs, 10, Damage(25, 6, 10, 8, 0.5f), sparks);
		Weapon cannon = MakeWeapon("Cannon Shell", prefabs, 8, Damage(50, 40, 30, 20, 0), explosion.gameObject);
		Weapon missile = MakeWeapon("Missile", prefabs, 5, Damage(20, 30, 20, 15, 0.5f), explosion.gameObject);
		missile.m_homing = true;
		missile.m_orientToVelocity = true;
		missile.m_accelDelay = 0.3f;
		Weapon shell = MakeWeapon("Tank Shell", prefabs, 4, Damage(40, 25, 0, 20, 0.5f), explosion.gameObject);
		shell.m_arcHeight = 0.3f;
		shell.m_splashRadius = 0.8f;
		shell.m_shakeStrength = 0.3f;
		shell.m_shakeDuration = 0.2f;
		Weapon bomb = MakeWeapon("Bomb", prefabs, 6, Damage(60, 60, 60, 60, 2), explosion.gameObject);
		// Set after Damage because Damage leaves AirStrike untouched.
		bomb.m_damage.AirStrike = 100;
		bomb.m_splashRadius = 2;
		bomb.m_friendlyFire = true;
		bomb.m_shakeStrength = 1;
		bomb.m_shakeDuration = 0.5f;

		// Units
		Unit rifleman = MakeUnit("Rifleman", prefabs, UnitType.Rifleman, 0.6f, 100, string.Empty);
		Mover(rifleman, 1, 0.4f, false);
		// Range 2.5 at 1.5 shots per second. The tank reaches further but fires slower: 3.5 at
		// 0.7.
		Shooter(rifleman, bullet, 2.5f, 1.5f, "Rifle");
		rifleman.m_hasHat = true;
		rifleman.m_deathFX = sparks;
		rifleman.m_deathSound = "Scream";
		Unit tank = MakeUnit("Tank", prefabs, UnitType.Tank, 0.9f, 200, string.Empty);
		Mover(tank, 0.6f, 0.8f, false);
		Shooter(tank, shell, 3.5f, 0.7f, "Cannon");
		tank.m_debris = DebrisOf(chunk, 3);
		tank.m_deathFX = explosion.gameObject;
		tank.m_deathShakeStrength = 0.5f;
		tank.m_deathShakeDuration = 0.3f;
		// Only the tank has a shadow quad. It is a child of the prefab, so every clone gets its
		// own copy through CloneTree's recursion.
		GameObject shadow = Quad("Shadow", tank.transform);
		Add<SpriteShadow>(shadow);
		Unit chopper = MakeUnit("Chopper", prefabs, UnitType.Chopper, 0.9f, 200, string.Empty);
		Mover(chopper, 1.2f, 0.8f, true);
		Shooter(chopper, missile, 3, 1, "Missile");
		chopper.m_debris = DebrisOf(chunk, 2);
		chopper.m_deathFX = explosion.gameObject;

		// Headquarters, with the nuke on its silo
		Unit headquarters = MakeUnit("Headquarters", prefabs, UnitType.Headquarters, 1.5f, 1000, string.Empty);
		Shooter(headquarters, cannon, 4.5f, 2, "Cannon");
		headquarters.m_shootForwardOnly = true;
		headquarters.m_facingByTeam = true;
		headquarters.m_debris = DebrisOf(chunk, 6);
		headquarters.m_deathFX = explosion.gameObject;
		headquarters.m_deathShakeStrength = 2;
		headquarters.m_deathShakeDuration = 1;
		// The only negative cleanup delay among the prefabs.
		headquarters.m_deathCleanupDelay = -1;
		// The nuke is a child of the headquarters, 0.3 units up, so each headquarters clone
		// carries its own nuke.
		GameObject nukeObject = Sprite("Nuke", headquarters.transform, 0.6f, "Idle");
		nukeObject.transform.localPosition = new Vector3(0, 0.3f, 0);
		Nuke nuke = Add<Nuke>(nukeObject);
		nuke.m_launchAccel = 4;
		nuke.m_targetAccel = 20;
		nuke.m_targetDelay = 1;
		nuke.m_maxSpeed = 3;
		nuke.m_damage = Damage(1000, 1000, 1000, 1000, 1000);
		nuke.m_detonateDistance = 1;
		nuke.m_impactFX = flash.gameObject;
		nuke.m_impactForce = 8;
		nuke.m_directionalImpact = true;
		nuke.m_downblastFX = downblast;
		nuke.m_cleanupDelay = 2;
		GameObject trail = Make("SmokeTrail", nukeObject.transform);
		// The trail is tagged "Nuke" and starts with emission switched off.
		trail.tag = "Nuke";
		ParticleEmitter trailEmitter = Add<ParticleEmitter>(trail);
		trailEmitter.emit = false;
		trailEmitter.maxEnergy = 1;

		// Buildings and powers
		Unit barracks = MakeUnit("Barracks", prefabs, UnitType.Barracks, 1, 300, "Barracks: trains riflemen, and a tank every fourth");
		// A rifleman every 4 seconds, and the special unit, the tank, every 4th build. The factory
		// builds every 6 seconds and the helipad every 7.
		Builder(barracks, rifleman, 4);
		barracks.m_buildSpecialUnit = tank;
		barracks.m_buildSpecialEveryNth = 4;
		Unit factory = MakeUnit("Factory", prefabs, UnitType.Factory, 1.2f, 300, "Factory: builds tanks");
		Builder(factory, tank, 6);
		Unit helipad = MakeUnit("Helipad", prefabs, UnitType.Helipad, 1, 300, "Helipad: launches choppers");
		Builder(helipad, chopper, 7);
		Unit pillbox = MakeUnit("Pillbox", prefabs, UnitType.Pillbox, 0.8f, 300, "Pillbox: guards the ground around it");
		// The pillbox shoots but has no Mover or Builder, so it stays where it is placed.
		Shooter(pillbox, bullet, 3.5f, 2, "Rifle");
		Unit airStrike = MakeUnit("Air Strike", prefabs, UnitType.AirStrike, 0.8f, 0, "Air Strike: bombs everything around the marker");
		airStrike.m_deathCleanupDelay = 0.5f;
		// The marker's unit is given the bomb through the AirStrike component, not through
		// Shooter.
		AirStrike strike = Add<AirStrike>(airStrike.gameObject);
		strike.m_weaponType = bomb;
		strike.m_launchDelay = 2;
		strike.m_spawnY = 7;
		Unit weaponUpgrade = MakeUpgrade("Weapon Upgrade", prefabs, UpgradeType.Weapon, "Weapon Upgrade: one side fires faster");
		Unit armorUpgrade = MakeUpgrade("Armor Upgrade", prefabs, UpgradeType.Armor, "Armor Upgrade: one side takes less damage");
		Unit productionUpgrade = MakeUpgrade("Production Upgrade", prefabs, UpgradeType.Production, "Production Upgrade: one side builds faster");

		// The match
		Scene scene = Add<Scene>(Make("Scene", null));
		scene.m_team1Prefab = MakeTeam("Blue Team", prefabs, new Color(0.3f, 0.5f, 1), 0, new Rect(130, 70, 240, 30));
		scene.m_team2Prefab = MakeTeam("Red Team", prefabs, new Color(1, 0.3f, 0.3f), 64, new Rect(654, 70, 240, 30));
		scene.m_headquartersPrefab = headquarters;
		// The building order here is the order of scene.m_buildings. Upgrades live in a separate
		// list, m_powers.
		scene.m_buildings = new Unit[] { barracks, factory, helipad, pillbox, airStrike };
		scene.m_powers = new Unit[] { weaponUpgrade, armorUpgrade, productionUpgrade };
		scene.m_powerInterval = 3;
		scene.m_scoreEventPrefab = scoreEvent;
		scene.m_hatPrefab = hat.gameObject;
		scene.m_hatAnimName = "Hat";
		scene.m_transitionTime = 0.5f;
		scene.m_coverThreshold = 1500;
		scene.m_intensityLimit = 4000;
		scene.m_buildingCooldown = 4;
		scene.m_debrisTimeout = 6;
		scene.m_endgameDelay = 4;
		scene.m_fieldExtentX = 7;
		scene.m_fieldExtentY = 4.5f;
		scene.m_countdownMusic = new AudioClip("Countdown Theme", 12);
		scene.m_guiSkin = s_skin;
		scene.m_fadeTexture = s_blank;
		scene.m_endgameLightMask = MakeTexture("Endgame Light Mask");
		scene.m_loadingBackground = MakeTexture("Loading Background");
		scene.m_intensityMeterTexture = s_blank;
		scene.m_nukeFlashTexture = s_blank;
		scene.m_launchTimerBackTexture = MakeTexture("Launch Timer");
		scene.m_upgradesWeaponIcon = MakeTexture("Weapon Icon");
		scene.m_upgradesArmorIcon = MakeTexture("Armor Icon");
		scene.m_upgradesProductionIcon = MakeTexture("Production Icon");
		scene.m_intensityFillColor = new Color(1, 0.6f, 0);
		scene.m_intensityTargetColor = new Color(1, 0.9f, 0.5f);
		scene.m_intensityPenaltyFillColor = Color.red;
		scene.m_intensityPenaltyTargetColor = new Color(1, 0.5f, 0.5f);

		scene.m_statusLineRect = new Rect(200, 708, 624, 50);
		scene.m_statusLineTextRect = new Rect(220, 718, 584, 30);
		// Right-hand elements end 10 pixels from the right edge: 904 + 110 = 1014 for the menu
		// button and 834 + 180 = 1014 for the score box.
		scene.m_menuButtonRect = new Rect(904, 10, 110, 40);
		scene.m_buildingFrameRect = new Rect(10, 648, 110, 110);
		scene.m_buildingIconRect = new Rect(20, 658, 90, 90);
		scene.m_upgradesBackRect = Pair(130, 10, 240, 50);
		scene.m_upgradesWeaponIconRect = Pair(140, 15, 40, 40);
		scene.m_upgradesWeaponTextRect = Pair(185, 15, 30, 40);
		scene.m_upgradesArmorIconRect = Pair(215, 15, 40, 40);
		scene.m_upgradesArmorTextRect = Pair(260, 15, 30, 40);
		scene.m_upgradesProductionIconRect = Pair(290, 15, 40, 40);
		scene.m_upgradesProductionTextRect = Pair(335, 15, 30, 40);
		// The meter box is centred: 387 + 250 / 2 = 512.
		scene.m_intensityMeterBackRect = new Rect(387, 10, 250, 50);
		scene.m_intensityTitleRect = new Rect(397, 12, 230, 20);
		scene.m_intensityMeterRect = new Rect(397, 36, 230, 16);
		scene.m_scoreBackRect = new Rect(834, 648, 180, 50);
		scene.m_scoreTextRect = new Rect(844, 658, 160, 30);
		scene.m_launchTimerRect = scene.m_launchTimerBackRect = new Rect(362, 70, 300, 50);
		scene.m_launchTimerTextRect = new Rect(372, 80, 280, 30);
		scene.m_loadingProgressRect = new Rect(412, 359, 200, 50);
		scene.m_endgameFrameRect = new Rect(212, 120, 600, 560);
		scene.m_endgameTitleRect = new Rect(232, 130, 560, 50);
		scene.m_endgameTextRect = new Rect(232, 180, 560, 100);
		scene.m_endgameRetryButtonRect = new Rect(262, 610, 200, 50);
		scene.m_endgameExitButtonRect = new Rect(562, 610, 200, 50);
		// There are 11 stat rows. Even indexes hold the labels at x 262 and odd indexes hold the
		// values at x 642. Rows are 28 pixels apart from y 290, so the score row, i = 10, lands at
		// y 570 and fills entries 20 and 21.
		Rect[] stats = new Rect[22];
		for (int i = 0; i < 11; i++)
		{
			stats[i * 2] = new Rect(262, 290 + i * 28, 360, 26);
			stats[i * 2 + 1] = new Rect(642, 290 + i * 28, 120, 26);
		}
		scene.m_statsRiflemenLabel = stats[0]; scene.m_statsRiflemenValue = stats[1];
		scene.m_statsTanksLabel = stats[2]; scene.m_statsTanksValue = stats[3];
		scene.m_statsChoppersLabel = stats[4]; scene.m_statsChoppersValue = stats[5];
		scene.m_statsBarracksLabel = stats[6]; scene.m_statsBarracksValue = stats[7];
		scene.m_statsFactoriesLabel = stats[8]; scene.m_statsFactoriesValue = stats[9];
		scene.m_statsHelipadsLabel = stats[10]; scene.m_statsHelipadsValue = stats[11];
		scene.m_statsPillboxesLabel = stats[12]; scene.m_statsPillboxesValue = stats[13];
		scene.m_statsAirstrikesLabel = stats[14]; scene.m_statsAirstrikesValue = stats[15];
		scene.m_statsDurationLabel = stats[16]; scene.m_statsDurationValue = stats[17];
		scene.m_statsTimeBonusLabel = stats[18]; scene.m_statsTimeBonusValue = stats[19];
		scene.m_statsScoreLabel = stats[20]; scene.m_statsScoreValue = stats[21];

		ObjectManager objectManager = Add<ObjectManager>(Make("Object Manager", null));
		// The list below asks for 312 objects in all; riflemen, hats and debris chunks are the
		// largest at 40 each.
		objectManager.m_preallocateMaxPerFrame = 20;
		objectManager.m_preallocateList = new PreallocateEntry[]
		{
			Pool(headquarters, 2), Pool(barracks, 4), Pool(factory, 4), Pool(helipad, 4), Pool(pillbox, 4),
			Pool(airStrike, 2), Pool(weaponUpgrade, 2), Pool(armorUpgrade, 2), Pool(productionUpgrade, 2),
			Pool(rifleman, 40), Pool(tank, 20), Pool(chopper, 16), Pool(hat, 40), Pool(chunk, 40),
			Pool(bullet, 30), Pool(cannon, 6), Pool(missile, 15), Pool(shell, 15), Pool(bomb, 2),
			Pool(explosion, 20), Pool(flash, 2), Pool(sparks.transform, 20), Pool(scoreEvent, 20)
		};

		Add<InputDevice>(Make("Input", null)).m_guiSkin = s_skin;
		// The in-game menu is the same shell, started in the Playing state.
		Shell shellMenu = MakeShell(ShellState.Playing);
		shellMenu.m_useInGameVersion = true;
		// The level plays two battle themes where the shell plays one menu theme.
		Audio(new string[] { "Battle Theme 1", "Battle Theme 2" });
	}
}
