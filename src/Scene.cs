using UnityEngine;
using System;
using System.Collections.Generic;

public class Scene : MonoBehaviour {

	static Scene s_instance = null;										// reference-to-self for singleton lookup
	
	// scene configuration
	public bool m_peacefulMode = false;									// modifies behaviour to make building simpler and increase AI delays
	
	// settings
	protected Settings m_settings;										// user settings helper
	
	// shell reference
	protected Shell m_shell = null;										// cached from load
	
	// score
	protected float m_score = 0f;										// current overall score
	protected float m_intensity = 0;									// current rate of play
	public ScoreEvent m_scoreEventPrefab;								// points to flying text prefab
	public float m_endgameDelay = 5f;									// time to wait between launching nukes and declaring victory
	public float m_coverThreshold = 3000f;								// intensity required to establish cover
	protected bool m_coverEstablished = false;							// set when intensity reaches threshold
	protected bool m_coverBlown = false;								// for defeat reason
	
	// frame timing
	protected float m_pausedTime = 0f;									// records when the game was paused to calculate the time difference
	
	// game state management
	protected float m_gameStartTime;									// time that the game was started
	protected GameState m_gameState = GameState.None;					// current state of game engine
	protected GameState m_nextGameState = GameState.None;				// used when needing to transition with gameplay elements onscreen
	protected float m_gameStateChangeTime = 0f;							// used for state and transition timers
	protected float m_gameStatePresence = 0f;							// [0,1] used for sliding in all elements
	public float m_transitionTime = 1f;									// time to slide in screen elements
	public float m_slideLeftOffset = -500f;								// where we start from when sliding left widgets onscreen
	public float m_slideRightOffset = 600f;								// where we start from when sliding right widgets onscreen
	public float m_slideUpOffset = 128f;
	public float m_slideDownOffset = -256f;
	public float m_launchSlideOffset = -500f;							// same as right slider, but for launch timer
	public float m_endgameSlideOffset = 320f;							// same as Start slider, but for endgame widgets
	public float m_screenFadeTime = .6f;								// used for fading in and out on victory/defeat
	public Texture m_fadeTexture;										// texture to use when faking a screen fade
	public Texture m_endgameLightMask;									// lights at screen corners

	// team setup
	public Team m_team1Prefab;											// prefab to initialize for first team
	public Team m_team2Prefab;											// prefab to initialize for second team
	protected Team [] m_teams;											// keep references to teams
	
	// building selection
	public Unit [] m_buildings;											// list of buildings from the editor
	protected int [] m_buildingScores;									// adjust each building's chance of being fronted
	public int m_buildingScoreCap = 3;									// maximum number of duplicate turns per unit
	public Unit [] m_powers;											// list of powers from the editor
	protected int [] m_powerScores; 									// adjust each powers's chance of being fronted
	public int m_powerInterval = 10;									// minimum which powers are eligible to be fronted
	protected int m_turnsSinceLastPower = 0;							// moderates how often a power will be fronted

	// headquarters support
	public Unit m_headquartersPrefab;	// object placed at initialization
	
	// destroyed unit management
	public float m_debrisTimeout = 15f;									// wreckages will be removed after this time without active units
	
	// battlefield dimensions
	public float m_fieldExtentX = 12.0f;								// initial playfield region set by important dimensions
	public float m_fieldExtentY = 7.0f;									// initial playfield region set by important dimensions
	public float m_fieldExtentOffset = -0.5f;							// offsets the Y axis of play area
	
	// battlefield management
	public List<Unit> m_neutralUnits;									// list of neutral units in the map
	public List<Repulsor> m_repulsors;									// list of repulsors from hidden decoys

	// related object monitoring
	public List<Weapon> m_weapons = new List<Weapon>();					// used to pause weapons when we pause
	
	// hud - intensity meter
	public float m_intensityLimit = 8000f;								// total intensity required to win
	public float m_intensityDecayPerSec = 2f;							// tell team AI when to go on the attack
	public float m_intensityPenaltyDecay = 500f;						// score penalty during long waits between building
	public float m_intensityDisplayFillRate = 1500f;					// speed that intensity display fills up
	public Texture m_intensityMeterTexture;								// texture to use for meter
	public Color m_intensityFillColor;									// obvious
	public Color m_intensityTargetColor;								// target fill point
	public Color m_intensityPenaltyFillColor;							// penalty color
	public Color m_intensityPenaltyTargetColor;							// target fill point
	protected float m_intensityDisplayLevel = 0f;						// internal meter used to simulate animation

	// nuke management
	public Nuke m_nukePrefab;											// prefab for spawning nukes per team
	public float m_nukePrepTime = 8f;									// time allowed to bring nukes online
	public float m_nukeFlashDuration = 2f;								// seconds that the bright flash fades out for
	public Texture m_nukeFlashTexture;									// texture to use during flash
	public AudioClip m_nukeCountdownSound;								// used when activating second or third nuke
	public AudioClip m_nukeReadySound;									// plays when indicator light comes on
	public AudioClip m_nukeLaunchSound;									// used to trigger launch at proper time
	public AudioClip m_nukeImpactSound;									// when detonation happens
	public float m_nukeLaunchShakeStrength = 3.5f;						// affects how intensely after-effects rumble the camera on nuke launch
	public float m_nukeLaunchShakeDuration = 2.5f;						// how long nuke launch shaking effect endures
	public float m_nukeTimeScaleAmount = 0.5f;							// amount to slow down time by
	public float m_nukeTimeScaleDuration = 0.1f;						// seconds after detonation to revert time scaling
	protected Nuke [] m_nukes = null;									// cached nukes for both teams
	protected bool m_nukesDeployed = false;								// field for nuke deploy
	protected float m_launchPrepReadyTime = 0f;							// used for stats and to determine first visibility of timer
	public float m_launchPrepDuration = 30f;							// seconds before firing the missiles
	protected float m_launchPrepStartTime = 0f;							// triggers count-in
	protected float m_launchPrepSecondsLeft = 0f;						// used to trigger events when counting down
	protected bool m_nukeEffectActive = false;							// triggered by last nuke
	protected float m_nukeEffectStartTime = 0f;							// time of the explosion
	protected bool m_hasPlayedNukeReadySound = false;					// used to automatically announce when cruise mode is ready
	public AudioClip m_countdownMusic;									// music to play during final countdown
	protected bool m_triggeredCountdownMusic = false;					// lets us distinguish between fade out and no countdown

	// HUD layout
	public GUISkin m_guiSkin;											// generic skin for buttons and series
	public GUISkin m_guiSkinLowRes;										// same as above, but scaled for 800x600 on iPad
	protected Rect m_fullscreenRect;
	public Rect m_statusLineRect;
	public Rect m_statusLineTextRect;
	public Rect m_menuButtonRect;
	public float m_upgradeIconBumpDuration = 1f;
	public float m_upgradeIconBumpSize = 16f;
	public Rect [] m_upgradesBackRect;
	public Rect [] m_upgradesWeaponIconRect;
	public Rect [] m_upgradesWeaponTextRect;
	public Texture m_upgradesWeaponIcon;
	protected float [] m_upgradesWeaponIconBumpTime;
	public Rect [] m_upgradesArmorIconRect;
	public Rect [] m_upgradesArmorTextRect;
	public Texture m_upgradesArmorIcon;
	protected float [] m_upgradesArmorIconBumpTime;
	public Rect [] m_upgradesProductionIconRect;
	public Rect [] m_upgradesProductionTextRect;
	public Texture m_upgradesProductionIcon;
	protected float [] m_upgradesProductionIconBumpTime;
	public Rect m_launchTimerRect;
	public Rect m_launchTimerTextRect;
	public Rect m_launchTimerBackRect;
	public Texture m_launchTimerBackTexture;
	public Rect m_buildingFrameRect;
	public Rect m_buildingIconRect;
	public float m_buildingInfoScrollTime = 1f;
	public float m_buildingCooldown = 5f;								// seconds before next building becomes available
	public float m_buildingTimeLimit = 10f;								// seconds before displaying transparency
	protected Unit m_currentBuilding = null;							// cached prefab to instance on touch
	protected Texture m_buildingIconTexture = null;						// cached texture for on-screen button
	protected Rect m_buildingIconSourceRect;							// cached texture coordinates for unit's first frame
	protected RectOffset m_buildingIconOffset;							// cached pixel offset for turret blocks icon
	protected float m_buildingSelectedTime = 0f;						// time when current building was chosen
	protected float m_lastBuildTime = 0f;								// time when previous building was placed
	
	// HUD elements - left
	public Rect m_intensityMeterBackRect;
	public Rect m_intensityMeterRect;
	public Rect m_intensityTitleRect;
	
	// HUD elements - right 
	public Rect m_scoreBackRect;
	public Rect m_scoreTextRect;
	
	// Endgame layout
	public Rect m_endgameFrameRect;
	public Rect m_endgameTitleRect;
	public Rect m_endgameTextRect;
	public Rect m_endgameRetryButtonRect;
	public Rect m_endgameExitButtonRect;

	// Endgame stats
	public Rect m_statsRiflemenLabel;
	public Rect m_statsRiflemenValue;
	public Rect m_statsTanksLabel;
	public Rect m_statsTanksValue;
	public Rect m_statsChoppersLabel;
	public Rect m_statsChoppersValue;
	public Rect m_statsBarracksLabel;
	public Rect m_statsBarracksValue;
	public Rect m_statsFactoriesLabel;
	public Rect m_statsFactoriesValue;
	public Rect m_statsHelipadsLabel;
	public Rect m_statsHelipadsValue;
	public Rect m_statsPillboxesLabel;
	public Rect m_statsPillboxesValue;
	public Rect m_statsAirstrikesLabel;
	public Rect m_statsAirstrikesValue;
	public Rect m_statsDurationLabel;
	public Rect m_statsDurationValue;
	public Rect m_statsTimeBonusLabel;
	public Rect m_statsTimeBonusValue;
	public Rect m_statsScoreLabel;
	public Rect m_statsScoreValue;
	protected string m_battleDuration;
	protected int m_timeBonus;
	public float m_statsPointsPerSec = 200f;

	// loading screen
	public Texture m_loadingBackground;
	public Rect m_loadingProgressRect;
	protected AsyncOperation m_loadingThread = null;

	// audio
	public AudioClip m_buttonSound;
	
	public GameObject m_hatPrefab;
	public string m_hatAnimName;

	public Scene() {
		
	}
	
	void Awake()
	{
		// singleton reference
		s_instance = this;
		
		// bind with our interface helper
		m_settings = Settings.Bind();
		
		// instance teams with considerations for multiplayer
		m_teams = new Team[2];
		m_teams[0] = (Team)Instantiate(m_team1Prefab, Vector3.zero, Quaternion.identity);
		m_teams[1] = (Team)Instantiate(m_team2Prefab, Vector3.zero, Quaternion.identity);
		if (m_teams[0] == null || m_teams[1] == null)
			Debug.LogError("Failed initializing teams");
		
		// allocate nuke cache
		m_nukes = new Nuke[2];
		
		// allocate repulsor management
		m_repulsors = new List<Repulsor>();

		m_weapons = new List<Weapon>();
		
		// tell UIs not to use our slow untriggered layout optimization
		useGUILayout = false;
		
		// define hud regions
		m_fullscreenRect = new Rect(0, 0, 1024, 768);
		// The extents are authored for 1024x768 and scaled by the real screen size. For example,
		// at 2048 wide, 12 becomes 24.
		m_fieldExtentX *= Screen.width / 1024.0f;
		m_fieldExtentY *= Screen.height / 768.0f;
	}
	
	void OnDrawGizmos()
	{
		Gizmos.DrawWireCube(new Vector3(0, m_fieldExtentOffset, 12), new Vector3(m_fieldExtentX * 2, m_fieldExtentY * 2, 0.1f));
	}
	
	// initialize these values a frame later to allow objects to prestart
	void Start() {
		// cache a reference to the shell object for score banking
		m_shell = (Shell)FindObjectOfType(typeof(Shell));
		
		// aspect-correct the building icon
		if (m_buildingIconRect.width != m_buildingIconRect.height) {
			// This shrinks the width to the height and shifts the rect right by half the
			// difference, keeping it centred. For example, with w=100 and h=80, the result is x+10
			// and 80x80.
			float difference = (m_buildingIconRect.width - m_buildingIconRect.height) * 0.5f;
			m_buildingIconRect = new Rect(m_buildingIconRect.xMin + difference, m_buildingIconRect.yMin, m_buildingIconRect.height, m_buildingIconRect.height);
			Debug.Log("Aspect-corrected m_buildingIconRect");
		}
		
		// allocate upgrade hud per team
		m_upgradesWeaponIconBumpTime = new float[2];
		m_upgradesArmorIconBumpTime = new float[2];
		m_upgradesProductionIconBumpTime = new float[2];
		
		// initialize object manager and preallocate a bunch of units
		SetGameState(GameState.Preallocate);
	}
	
	void Update()
	{
		// wait for the game to fully prestart
		switch (m_gameState) {
		
		// wait for objects to finish preallocating
		case GameState.Preallocate:
			if (ObjectManager.IsReady())
				RequestGameState(GameState.Intro);
			break;
			
		// wait for fade in to complete
		case GameState.Intro:
			if (Time.time - m_gameStateChangeTime >= m_screenFadeTime) {
				m_gameStartTime = Time.time;
				RequestGameState(GameState.Playing);
			}
			break;
		
		// gameplay
		case GameState.Playing:
		case GameState.LaunchPrep:
			{
				// hotkeys for debugging
				int index;
				if (Application.isEditor && Input.anyKeyDown) {
					try {
						// The editor-only number keys choose a building (1..n), then powers after
						// that. Letters go to the FormatException handler below.
						index = Convert.ToInt32(Input.inputString);
						
						if (index > 0 && index <= m_buildings.Length) {
							// setup preview unit
							m_currentBuilding = m_buildings[index - 1];
							m_buildingSelectedTime = Time.time;
							m_buildingIconTexture = ((MeshRenderer)m_currentBuilding.GetComponent(typeof(MeshRenderer))).sharedMaterial.mainTexture;
							m_buildingIconSourceRect = m_currentBuilding.GetAnimator().GetFrameTextureRect("Idle", 0, new Vector2(256, 256));
							m_buildingIconOffset = m_currentBuilding.m_type != UnitType.Pillbox ? new RectOffset(0, 0, 0, 0) : new RectOffset(0, 0, (int)-m_buildingIconRect.height / 2, 0);
						}
						
						else if (index >= m_buildings.Length && (index - m_buildings.Length) <= m_powers.Length){
							// setup preview unit
							m_currentBuilding = m_powers[index - m_buildings.Length - 1];
							m_buildingSelectedTime = Time.time;
							m_buildingIconTexture = ((MeshRenderer)m_currentBuilding.GetComponent(typeof(MeshRenderer))).sharedMaterial.mainTexture;
							m_buildingIconSourceRect = m_currentBuilding.GetAnimator().GetFrameTextureRect("Idle", 0, Vector2.zero);
							m_buildingIconOffset = new RectOffset(0, 0, 0, 0);
						}
					}
					
					catch(FormatException) {
						// W = Win mission
						if (Input.inputString.ToUpper() == "W")
							RequestGameState(GameState.Victory);
						
						// R = Resoration of intensity
						else if (Input.inputString.ToUpper() == "R")
							m_intensityDisplayLevel = m_intensityLimit;
						
						// S = Skip
						else if (Input.inputString.ToUpper() == "S")
							RequestGameState(GameState.LaunchPrep);
						
						// N = Nuke
						else if (Input.inputString.ToUpper() == "N")
							LaunchNukes();
						
						// L = Lose
						else if (Input.inputString.ToUpper() == "L")
							RequestGameState(GameState.Defeat);
					}
					
					catch(OverflowException) {}
				}
				
				// detect win condition for game win
				bool blueTeamLost = m_teams[0].GetUnits().Count < 1 || !m_teams[0].HasHeadquarters();
				bool redTeamLost = m_teams[1].GetUnits().Count < 1 || !m_teams[1].HasHeadquarters();
				// Either side lost means defeat, both at once included.
				if (blueTeamLost || redTeamLost) {
					// if a nuke is already in flight, let it finish the job
					bool nukeInFlight = false;
					// A launched nuke means both armies are about to die anyway, so a one-sided
					// loss during the flight is not counted as defeat.
					Nuke [] nukes = (Nuke [])FindObjectsOfType(typeof(Nuke));
					foreach (Nuke nuke in nukes) {
						if (nuke.HasLaunched()) {
							nukeInFlight = true;
							break;
						}
					}
					if (!nukeInFlight)
						RequestGameState(GameState.Defeat);
				}
				
				// game goes on
				else {
					// select the next building once the cooldown has passed
					if (m_currentBuilding == null && Time.time - m_lastBuildTime > m_buildingCooldown)
						SelectUnit();
					
					// score penalty for wasting time
					if (m_coverEstablished && m_gameState != GameState.LaunchPrep && (m_buildingTimeLimit - (Time.time - (m_lastBuildTime + m_buildingCooldown))) < 0)
						m_intensity -= m_intensityPenaltyDecay * Time.deltaTime;
				}
					
				// thread - count in to launch tensely and smoothly
				if (m_launchPrepStartTime > 0 && !m_triggeredCountdownMusic) {
					float timeLeft = m_launchPrepDuration - (Time.time - m_launchPrepStartTime);
					// 11.5 s before launch, the playlist is replaced by the countdown track.
					// Before that, the music fades as 1 - (t / (duration - 11.5))^4. With 30 s,
					// the volume at 9.25 s is 1 - 0.5^4 ≈ 0.94.
					if (timeLeft < 11.5f) {
						// slam down to zero and then start the ticking music, ignoring the playlist
						MusicMixer mixer = MusicMixer.GetInstance();
						mixer.audio.Stop();
						mixer.audio.clip = m_countdownMusic;
						mixer.audio.volume = 1;
						mixer.audio.Play();
						AudioMixer.Duck(m_countdownMusic.length);
						mixer.EnablePlaylist(false);
						m_triggeredCountdownMusic = true;
					}
					else {
						// fade out music between threshold and countdown music
						MusicMixer mixer = MusicMixer.GetInstance();
						float elapsed = Time.time - m_launchPrepStartTime;
						float remaining = (m_launchPrepDuration - 11.5f);
						mixer.audio.volume = Mathf.Clamp(1 - Mathf.Pow(elapsed / remaining, 4), 0, 1);
					}
				}
					
				// time to activate cruise countdown naturally?
				if (m_launchPrepReadyTime == 0 && m_gameState != GameState.LaunchPrep && m_intensityDisplayLevel >= m_intensityLimit) {
					m_launchPrepReadyTime = Time.time;
					AudioMixer.PlaySound("Nuke Ready");
				}
					
				// update displayed intensity to slowly advance level to actual value
				m_intensityDisplayLevel = Mathf.Min(m_intensityDisplayLevel + m_intensityDisplayFillRate * Time.deltaTime, m_intensity);
					
				// check if cover has been blown to provide alternate defeat messaging
				if (m_coverEstablished && m_gameState != GameState.LaunchPrep && m_intensity < 0) {
					m_coverBlown = true;
					RequestGameState(GameState.Defeat);
					m_intensity = 0;
				}
				else
					m_intensity = Mathf.Max(m_intensity, 0);
			}
			
			break;
			
		// pause
		case GameState.Pause:
			// user will select selection from the UI
			break;
		
		// nuke launch
		case GameState.NukeLaunch:
			{
				if (m_nukeEffectActive) {
					float duration = Time.time - m_nukeEffectStartTime;
					if (duration > m_endgameDelay)
						RequestGameState(GameState.Victory);
					
					// temporarily slow down time right after launch
					else if (duration > m_nukeTimeScaleDuration)
						Time.timeScale = 1f;
					
					else
						Time.timeScale = Mathf.Lerp(m_nukeTimeScaleAmount, 1f, Mathf.Pow(Mathf.Clamp(duration / m_nukeTimeScaleDuration, 0f, 1f), 4f));
				}
			}
			break;
			
		// victory
		case GameState.Victory:
			// allow the player to proceed from this screen
			break;
		
		// defeat
		case GameState.Defeat:
			// allow the player to proceed from this screen
			break;
			
		// wait for exit sequence to complete
		case GameState.Exiting:
			if (m_loadingThread == null && Time.time - m_gameStateChangeTime >= m_screenFadeTime) {
				// m_loadingThread guards against starting the load again on later frames.
				m_loadingThread = Application.LoadLevelAsync("Shell");
			}
			break;
			
		// wait for exit sequence to complete
		case GameState.Restarting:
			if (m_loadingThread == null && Time.time - m_gameStateChangeTime >= m_screenFadeTime) {
				m_loadingThread = Application.LoadLevelAsync(Application.loadedLevelName);
			}
			break;
		}
		
		// apply animation transition to requested new state
		if (m_nextGameState != GameState.None) {
			
			// launch prep state is immediate, so is a special case
			if (m_nextGameState == GameState.LaunchPrep) {
				// LaunchPrep is entered in the same frame, with no slide-out. SetGameState ignores
				// a repeated LaunchPrep because m_launchPrepStartTime is already set.
				SetGameState(GameState.LaunchPrep);
			}

			// all other state are sequenced
			else {
				// Other states wait until on-screen elements have slid out (presence reaches 0),
				// then switch. Presence then slides back in while no request is pending.
				m_gameStatePresence = Mathf.Clamp(m_gameStatePresence - Time.deltaTime / m_transitionTime, 0, 1);
				if (m_gameStatePresence <= 0)
					SetGameState(m_nextGameState);
			}
		}
		else
			m_gameStatePresence = Mathf.Clamp(m_gameStatePresence + Time.deltaTime / m_transitionTime, 0, 1);
		
		// cheap attempt to control swap space
		if (Time.frameCount % 30 == 0)
			System.GC.Collect();
	}
	
	public void ActivateNukeEffect () {
		// do 'splosion
		if (m_nukeEffectActive) return;
		// A flag and a timestamp guard against repeat calls. NukeLaunch timing in Update starts
		// from this impact time.
		m_nukeEffectActive = true;
		m_nukeEffectStartTime = Time.time;
		
		// play crunching impact sound
		AudioMixer.PlaySound("Nuke Impact");
		
		// stop shaking the screen
		CameraShake.Enable(false);
		
		// passivate score events since their existence was extended a bit to complement the nuke
		ScoreEvent [] scoreEvents = (ScoreEvent [])FindObjectsOfType(typeof(ScoreEvent));
		foreach (ScoreEvent scoreEvent in scoreEvents) {
			ObjectNode node = (ObjectNode)scoreEvent.GetComponent(typeof(ObjectNode));
			if (node && node.isActive)
				ObjectManager.DestroyObject(node);
		}
		
		// keep all debris around permanently
		Invoke("MakeDebrisPermanent", 1f);
	}
	
	public void BumpUpgradeHudIcon(UpgradeType upgradeType, Team team) {
		// match team to hud index
		int id;
		// Any team other than m_teams[0] maps to the right-hand slot.
		if (team == m_teams[0])
			id = 0;
		else
			id = 1;
		
		// bump timer for upgrade type
		switch (upgradeType) {
		case UpgradeType.Weapon:
			m_upgradesWeaponIconBumpTime[id] = Time.time;
			break;
			
		case UpgradeType.Armor:
			m_upgradesArmorIconBumpTime[id] = Time.time;
			break;
			
		case UpgradeType.Production:
			m_upgradesProductionIconBumpTime[id] = Time.time;
			break;
		}
	}
	
	void DoEndgameUI(string titleText, string bodyText) {
		// prepare transition
		float transitionSlide = 1f-m_gameStatePresence;
		RectOffset hOffset = new RectOffset((int)(transitionSlide * -m_endgameSlideOffset), (int)(transitionSlide * m_endgameSlideOffset), 0, 0);

		// draw lightmask to clamp vignetting around edges of screen
		Color color = GUI.color;
		GUI.color = new Color(1, 1, 1, m_gameStatePresence);
		GUI.DrawTexture(m_fullscreenRect, m_endgameLightMask);
		GUI.color = Color.white;
		
		// draw window
		GUI.Box(hOffset.Add(m_endgameFrameRect), string.Empty);
		
		// draw content
		GUI.Label(hOffset.Add(m_endgameTitleRect), titleText, "Title");
		GUI.Label(hOffset.Add(m_endgameTextRect), bodyText);
		
		// victory screen displays stats
		if (titleText == "Victory!") {
			// get casualties from both teams
			int [] blueTeamCasualties = m_teams[0].GetCasualties();
			int [] redTeamCasualties = m_teams[1].GetCasualties();
			
			// iterates up to final score
			int scoringTotal = (int)(Mathf.Ceil((Time.time - m_gameStateChangeTime) * m_statsPointsPerSec));
			int scoringActual = 0;
			
			// riflemen
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Rifleman] + redTeamCasualties[(int)UnitType.Rifleman], scoringTotal);
			GUI.Label(hOffset.Add(m_statsRiflemenLabel), "Riflemen Killed", "Stats");
			GUI.Label(hOffset.Add(m_statsRiflemenValue), scoringActual.ToString(), "Stats");
			
			// tanks
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Tank] + redTeamCasualties[(int)UnitType.Tank], scoringTotal);
			GUI.Label(hOffset.Add(m_statsTanksLabel), "Tanks Wrecked", "Stats");
			GUI.Label(hOffset.Add(m_statsTanksValue), scoringActual.ToString(), "Stats");
			
			// choppers
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Chopper] + redTeamCasualties[(int)UnitType.Chopper], scoringTotal);
			GUI.Label(hOffset.Add(m_statsChoppersLabel), "Choppers Shot Down", "Stats");
			GUI.Label(hOffset.Add(m_statsChoppersValue), scoringActual.ToString(), "Stats");

			// barracks
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Barracks] + redTeamCasualties[(int)UnitType.Barracks], scoringTotal);
			GUI.Label(hOffset.Add(m_statsBarracksLabel), "Barracks Destroyed", "Stats");
			GUI.Label(hOffset.Add(m_statsBarracksValue), scoringActual.ToString(), "Stats");
			
			// factories
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Factory] + redTeamCasualties[(int)UnitType.Factory], scoringTotal);
			GUI.Label(hOffset.Add(m_statsFactoriesLabel), "Factories Levelled", "Stats");
			GUI.Label(hOffset.Add(m_statsFactoriesValue), scoringActual.ToString(), "Stats");
			
			// helipads
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Helipad] + redTeamCasualties[(int)UnitType.Helipad], scoringTotal);
			GUI.Label(hOffset.Add(m_statsHelipadsLabel), "Helipads Blown Up", "Stats");
			GUI.Label(hOffset.Add(m_statsHelipadsValue), scoringActual.ToString(), "Stats");
			
			// pillboxes
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.Pillbox] + redTeamCasualties[(int)UnitType.Pillbox], scoringTotal);
			GUI.Label(hOffset.Add(m_statsPillboxesLabel), "Pillboxes Crushed", "Stats");
			GUI.Label(hOffset.Add(m_statsPillboxesValue), scoringActual.ToString(), "Stats");
			
			// airstrikes
			scoringActual = Mathf.Min(blueTeamCasualties[(int)UnitType.AirStrike] + redTeamCasualties[(int)UnitType.AirStrike], scoringTotal);
			GUI.Label(hOffset.Add(m_statsAirstrikesLabel), "Airstrikes Launched", "Stats");
			GUI.Label(hOffset.Add(m_statsAirstrikesValue), scoringActual.ToString(), "Stats");
			
			// duration
			GUI.Label(hOffset.Add(m_statsDurationLabel), "Battle Duration", "Stats");
			GUI.Label(hOffset.Add(m_statsDurationValue), m_battleDuration, "Stats");
			
			// time bonus
			scoringActual = Mathf.Min(m_timeBonus, scoringTotal);
			GUI.Label(hOffset.Add(m_statsTimeBonusLabel), "Time Bonus", "Stats");
			GUI.Label(hOffset.Add(m_statsTimeBonusValue), scoringActual.ToString(), "Stats");
			
			// score tally
			scoringActual = Mathf.Min((int)m_score, scoringTotal);
			GUI.Label(hOffset.Add(m_statsScoreLabel), "Final Score", "CenteredSmall");
			GUI.Label(hOffset.Add(m_statsScoreValue), scoringActual.ToString(), "FinalScore");
			// play a ticking sound as the total finishes rising
			scoringTotal -= scoringActual;
			if (scoringTotal == 0)
				AudioMixer.PlaySound("Stats Tick");
		}
		
		// retry or exit
		if (GUI.Button(hOffset.Add(m_endgameRetryButtonRect), "RETRY") || Input.GetKeyDown(KeyCode.Return)) {
			AudioMixer.PlaySound("UI Beep");
			RequestGameState(GameState.Restarting);
		}
		if (GUI.Button(hOffset.Add(m_endgameExitButtonRect), "QUIT")|| Input.GetKeyDown(KeyCode.Escape)) {
			AudioMixer.PlaySound("UI Beep");
			RequestGameState(GameState.Exiting);
		}
		
		// restore
		GUI.color = color;
	}
	
	public void DoOnGUI() {
		ObjectManager.DoGUI();
		AudioMixer.DoGUI();
		
		// manage sliding transitions
		float transitionSlide = 1f-m_gameStatePresence;
		RectOffset hLeftOffset = new RectOffset((int)(transitionSlide * m_slideLeftOffset), (int)(transitionSlide * -m_slideLeftOffset), 0, 0);
		RectOffset hRightOffset = new RectOffset((int)(transitionSlide * -m_slideRightOffset), (int)(transitionSlide * m_slideRightOffset), 0, 0);
		RectOffset vDownOffset = new RectOffset(0, 0, (int)(transitionSlide * -m_slideDownOffset), (int)(transitionSlide * m_slideDownOffset));
		
		switch (m_gameState) {
		// placeholder for preallocating objects
		case GameState.Preallocate:
			// put up a background image to soften initial hitch
			GUI.DrawTexture(m_fullscreenRect, m_loadingBackground);
			GUI.skin = m_guiSkin;
			// The dots cycle four times per second.
			switch (((int)(Time.time * 4)) % 4) {
			case 0:
				GUI.Box(m_loadingProgressRect, "LOADING");
				break;
			case 1:
				GUI.Box(m_loadingProgressRect, "LOADING.");
				break;
			case 2:
				GUI.Box(m_loadingProgressRect, "LOADING..");
				break;
			case 3:
				GUI.Box(m_loadingProgressRect, "LOADING...");
				break;
			}
			break;
			
		
		// display transition and then display elements
		case GameState.Intro:
			// fade in
			float fadeTime = Time.time - m_gameStateChangeTime;
			if (fadeTime < m_screenFadeTime) {
				float fadePresence = Mathf.Clamp(fadeTime / m_screenFadeTime, 0, 1);
				Color color = GUI.color;
				GUI.color = new Color(1, 1, 1, 1 - fadePresence);
				GUI.DrawTexture(m_fullscreenRect, m_fadeTexture);
				GUI.color = color;
			}
			break;
		
		// display game layout
		case GameState.Playing:
		case GameState.LaunchPrep:
			// draw unit health bars in a separate pass from the unit GUIs to prevent overdrawing nearby units
			if (m_settings.EnableHealthBars) {
				List<Unit> units = m_teams[0].GetUnits();
				foreach (Unit unit in units)
					unit.DrawHealthBarOnGUI();
				units = m_teams[1].GetUnits();
				foreach (Unit unit in units)
					unit.DrawHealthBarOnGUI();
			}
			
			// display carousel of buildings
			if (m_currentBuilding) {
				float lerpPos = Mathf.Clamp((Time.time - m_buildingSelectedTime) / m_buildingInfoScrollTime, 0, 1);
				int hLeftSlide = (int)((Screen.width - m_statusLineRect.x) * (1f - lerpPos));
				Rect statusTextOffset = vDownOffset.Add(new Rect(m_statusLineTextRect.x + hLeftSlide, m_statusLineTextRect.y, m_statusLineTextRect.width - hLeftSlide, m_statusLineTextRect.height));
				GUI.skin = m_guiSkin;
				GUI.Box(vDownOffset.Add(m_statusLineRect), string.Empty);
				if (m_coverEstablished && m_gameState != GameState.LaunchPrep && (m_buildingTimeLimit - (Time.time - (m_lastBuildTime + m_buildingCooldown))) < 0) {
					GUI.color = Color.red;
					if (PulseTime())
						GUI.Label(statusTextOffset, "Make a move, before your cover is blown!");
						GUI.color = Color.white;
				}
				else
					GUI.Label(statusTextOffset, m_currentBuilding.m_description);
				GUI.skin = m_guiSkin;
				GUI.Box(hLeftOffset.Add(m_buildingFrameRect), string.Empty);
				Graphics.DrawTexture(hLeftOffset.Add(m_buildingIconOffset.Add(m_buildingIconRect)), m_buildingIconTexture, m_buildingIconSourceRect, 0, 0, 0, 0);
			}
			else {
				float lerpPos = Mathf.Clamp((Time.time - m_lastBuildTime) / m_buildingInfoScrollTime, 0, 1);
				int hLeftSlide = (int)((Screen.width - m_statusLineRect.x) * (1f - lerpPos));
				Rect statusTextOffset = vDownOffset.Add(new Rect(m_statusLineTextRect.x + hLeftSlide, m_statusLineTextRect.y, m_statusLineTextRect.width - hLeftSlide, m_statusLineTextRect.height));
				GUI.skin = m_guiSkin;
				GUI.Box(vDownOffset.Add(m_statusLineRect), string.Empty);
				switch (((int)(Time.time * 4)) % 4) {
				case 0:
					GUI.Label(statusTextOffset, "Preparing next move");
					break;
				case 1:
					GUI.Label(statusTextOffset, "Preparing next move.");
					break;
				case 2:
					GUI.Label(statusTextOffset, "Preparing next move..");
					break;
				case 3:
					GUI.Label(statusTextOffset, "Preparing next move...");
					break;
				}
				GUI.skin = m_guiSkin;
				GUI.Box(hLeftOffset.Add(m_buildingFrameRect), string.Empty);
				// This is whole seconds left on the cooldown, rounded up and shown as 0:0N. For
				// example, 4.2 s shows as 0:05.
				int timeLeftOnCooldown = (int)Mathf.Ceil(m_buildingCooldown - (Time.time - m_lastBuildTime));
				string labelText = "0:" + (timeLeftOnCooldown <= 9 ? "0" + timeLeftOnCooldown.ToString() : timeLeftOnCooldown.ToString());
				GUI.Label(hLeftOffset.Add(m_buildingFrameRect), "NEXT\n" + labelText, "CenteredSmall");
			}
			
			// exit to menu
			GUI.skin = m_guiSkin;
			if (GUI.Button(hRightOffset.Add(m_menuButtonRect), "MENU") || Input.GetKeyDown(KeyCode.Escape)) {
				AudioMixer.PlaySound("UI Beep");
				RequestGameState(GameState.Pause);
			}
			
			// display team info, cached weapons and armor upgrades for each
			for (int team = 0; team < 2; team++) {
				GUI.skin = m_guiSkin;
				RectOffset hOffset = team == 0 ? hLeftOffset : hRightOffset;
				GUI.Box(hOffset.Add(m_upgradesBackRect[team]), string.Empty);
				Color color = GUI.color;
				GUI.color = m_teams[team].m_color;
				if (Time.time - m_upgradesWeaponIconBumpTime[team] < m_upgradeIconBumpDuration) {
					float pulse = (Time.time - m_upgradesWeaponIconBumpTime[team]) / m_upgradeIconBumpDuration;
					pulse = Mathf.Sin(pulse * Mathf.PI);
					Rect offsetBump = new Rect(
						m_upgradesWeaponIconRect[team].xMin - m_upgradeIconBumpSize * pulse * 0.5f,
						m_upgradesWeaponIconRect[team].yMin - m_upgradeIconBumpSize * pulse * 0.5f,
						m_upgradesWeaponIconRect[team].width + m_upgradeIconBumpSize * pulse,
						m_upgradesWeaponIconRect[team].height + m_upgradeIconBumpSize * pulse);
					GUI.DrawTexture(hOffset.Add(offsetBump), m_upgradesWeaponIcon);
				}
				else
					GUI.DrawTexture(hOffset.Add(m_upgradesWeaponIconRect[team]), m_upgradesWeaponIcon);
				GUI.Label(hOffset.Add(m_upgradesWeaponTextRect[team]), m_teams[team].GetUpgrade(UpgradeType.Weapon).ToString(), "UpgradeHUD");
				if (Time.time - m_upgradesArmorIconBumpTime[team] < m_upgradeIconBumpDuration) {
					float pulse = (Time.time - m_upgradesArmorIconBumpTime[team]) / m_upgradeIconBumpDuration;
					pulse = Mathf.Sin(pulse * Mathf.PI);
					Rect offsetBump = new Rect(
						m_upgradesArmorIconRect[team].xMin - m_upgradeIconBumpSize * pulse * 0.5f,
						m_upgradesArmorIconRect[team].yMin - m_upgradeIconBumpSize * pulse * 0.5f,
						m_upgradesArmorIconRect[team].width + m_upgradeIconBumpSize * pulse,
						m_upgradesArmorIconRect[team].height + m_upgradeIconBumpSize * pulse);
					GUI.DrawTexture(hOffset.Add(offsetBump), m_upgradesArmorIcon);
				}
				else
					GUI.DrawTexture(hOffset.Add(m_upgradesArmorIconRect[team]), m_upgradesArmorIcon);
				GUI.Label(hOffset.Add(m_upgradesArmorTextRect[team]), m_teams[team].GetUpgrade(UpgradeType.Armor).ToString(), "UpgradeHUD");
				if (Time.time - m_upgradesProductionIconBumpTime[team] < m_upgradeIconBumpDuration) {
					float pulse = (Time.time - m_upgradesProductionIconBumpTime[team]) / m_upgradeIconBumpDuration;
					pulse = Mathf.Sin(pulse * Mathf.PI);
					Rect offsetBump = new Rect(
						m_upgradesProductionIconRect[team].xMin - m_upgradeIconBumpSize * pulse * 0.5f,
						m_upgradesProductionIconRect[team].yMin - m_upgradeIconBumpSize * pulse * 0.5f,
						m_upgradesProductionIconRect[team].width + m_upgradeIconBumpSize * pulse,
						m_upgradesProductionIconRect[team].height + m_upgradeIconBumpSize * pulse);
					GUI.DrawTexture(hOffset.Add(offsetBump), m_upgradesProductionIcon);
				}
				else
					GUI.DrawTexture(hOffset.Add(m_upgradesProductionIconRect[team]), m_upgradesProductionIcon);
				GUI.Label(hOffset.Add(m_upgradesProductionTextRect[team]), m_teams[team].GetUpgrade(UpgradeType.Production).ToString(), "UpgradeHUD");
				GUI.color = color;
			}
			
			// display intensity meter
			GUI.skin = m_guiSkin;
			Color savedColor = GUI.color;
			GUI.Box(vDownOffset.Add(m_intensityMeterBackRect), string.Empty);
			bool penaltyApplies = m_coverEstablished && m_gameState != GameState.LaunchPrep && (m_buildingTimeLimit - (Time.time - (m_lastBuildTime + m_buildingCooldown))) < 0;
			if (penaltyApplies)
				GUI.color = m_intensityPenaltyFillColor;
			else
				GUI.color = m_intensityFillColor;
			GUI.Label(vDownOffset.Add(m_intensityTitleRect), "Threat");
			if (penaltyApplies)
				GUI.color = m_intensityPenaltyFillColor;
			else
				GUI.color = m_intensityFillColor;
			float displayRatioNoPenalty = Mathf.Clamp(m_intensityDisplayLevel / m_intensityLimit, 0, 1);
			GUI.DrawTexture(vDownOffset.Add(new Rect(m_intensityMeterRect.xMin, m_intensityMeterRect.yMin, (int)(m_intensityMeterRect.width * displayRatioNoPenalty), m_intensityMeterRect.height)), m_intensityMeterTexture);
			if (penaltyApplies)
				GUI.color = m_intensityPenaltyTargetColor;
			else
				GUI.color = m_intensityTargetColor;
			float displayRatio = Mathf.Clamp(m_intensityDisplayLevel / m_intensityLimit, 0, 1) * m_intensityMeterRect.width;
			float actualRatio = Mathf.Clamp(m_intensity / m_intensityLimit, 0, 1) * m_intensityMeterRect.width;
			// The second bar spans from the displayed fill to the actual intensity. Its width is
			// negative while actual is below the display.
			GUI.DrawTexture(vDownOffset.Add(new Rect(m_intensityMeterRect.xMin + (int)displayRatio, m_intensityMeterRect.yMin, (m_intensityMeterRect.xMin + (int)actualRatio) - (m_intensityMeterRect.xMin + (int)displayRatio), m_intensityMeterRect.height)), m_intensityMeterTexture);
			GUI.color = savedColor;
			
			// display and update total score
			GUI.skin = m_guiSkin;
			GUI.Box(vDownOffset.Add(m_scoreBackRect), string.Empty);
			GUI.Label(vDownOffset.Add(m_scoreTextRect), "Score:   " + m_score.ToString());
			
			// countdown gui
			GUI.skin = m_guiSkin;
			if (m_gameState == GameState.LaunchPrep) {
				// do left side timer
				string labelText = "0:" + (m_launchPrepSecondsLeft > 9 ? m_launchPrepSecondsLeft.ToString() : "0" + m_launchPrepSecondsLeft.ToString());
				RectOffset hLeftSlideUp = new RectOffset(0, 0, (int)(transitionSlide * m_slideUpOffset), (int)(transitionSlide * -m_slideUpOffset));
				GUI.Box(hLeftSlideUp.Add(m_launchTimerRect), string.Empty);
				GUI.DrawTexture(hLeftSlideUp.Add(m_launchTimerBackRect), m_launchTimerBackTexture);
				GUI.Label(hLeftSlideUp.Add(m_launchTimerTextRect), labelText + " to launch", "LaunchTimer");
			}
			else if (m_launchPrepReadyTime > 0) {
				// do right side button
				float launchButtonSlide = 1f - Mathf.Clamp((Time.time - m_launchPrepReadyTime) / m_transitionTime, 0, 1);
				// The launch button slides with whichever is further out: its own appearance or
				// the global state transition.
				launchButtonSlide = Mathf.Max(launchButtonSlide, transitionSlide);
				RectOffset hRightSlideUp = new RectOffset(0, 0, (int)(launchButtonSlide * m_slideUpOffset), (int)(launchButtonSlide * -m_slideUpOffset));
				if (GUI.Button(hRightSlideUp.Add(m_launchTimerRect), string.Empty)) {
					AudioMixer.PlaySound("UI Beep");
					RequestGameState(GameState.LaunchPrep);
				}
				GUI.DrawTexture(hRightSlideUp.Add(m_launchTimerBackRect), m_launchTimerBackTexture);
				GUI.Label(hRightSlideUp.Add(m_launchTimerTextRect), PulseTime() ? "Start Launch Sequence" : string.Empty, "LaunchTimer");
			}
			
			// display team HUD
			m_teams[0].DrawTeamGUI();
			m_teams[1].DrawTeamGUI();
			
			// process launch prep
			if (m_gameState == GameState.LaunchPrep) {
				// The counter is decremented at most once per GUI call while the whole elapsed
				// seconds drop below it. That keeps each second's beep and score event from
				// repeating on the several OnGUI calls made per frame.
				float elapsed = (Time.time - m_launchPrepStartTime);
				int checkpoint = (int)m_launchPrepDuration - (int)elapsed;
				if (checkpoint < m_launchPrepSecondsLeft) {
					m_launchPrepSecondsLeft--;
					
					// ignition
					if (m_launchPrepSecondsLeft <= 0)
						LaunchNukes();
					
					else if (m_launchPrepSecondsLeft <= 10) {
						string timerText = "0:" + (m_launchPrepSecondsLeft > 9 ? m_launchPrepSecondsLeft.ToString() : "0" + m_launchPrepSecondsLeft.ToString());
						// Score popups are shown for the last ten seconds. hideScoreAmount=true
						// keeps them out of m_score and m_intensity.
						Score(1000, Vector3.zero, timerText, true, 0.7f);
						AudioMixer.PlaySound("UI Beep");
					}
				}
			}
			
			break;
			
		// pause
		case GameState.Pause:
			break;
			
		// flash the screen on detonation
		case GameState.NukeLaunch:
			if (m_nukeEffectActive) {
				float duration = Time.time - m_nukeEffectStartTime;
			
				// flare brightly for a short time
				if (duration < m_nukeFlashDuration) {
					float presence = Mathf.Clamp(duration / m_nukeFlashDuration, 0, 1);
					Color color = GUI.color;
					GUI.color = new Color(1, 1, 1, 1f - presence);
					GUI.DrawTexture(m_fullscreenRect, m_nukeFlashTexture);
					GUI.color = color;
				}
			}
			break;
			
		// victory
		case GameState.Victory:
			DoEndgameUI("Victory!", "Both factions were utterly destroyed. Now, no one can stand in the way of your nefarious plans!");
			break;
		
		// defeat
		case GameState.Defeat:
			if (m_coverBlown)
				DoEndgameUI("Defeat!", "Your suspicious lack of action blew your cover, forcing you to flee to save your own life.\n\nYou can't carry out your nefarious scheme if everyone knows who you are!");
			else
				DoEndgameUI("Defeat!", "You allowed a faction's headquarters to be destroyed, and that means their opponents have won the war.\n\nYou can't carry out your nefarious scheme unless both factions are destroyed!");
			break;
		
		// do fade out
		case GameState.Exiting:
		case GameState.Restarting:
			// fade out
			float fadeTime2 = Time.time - m_gameStateChangeTime;
			if (fadeTime2 < m_screenFadeTime) {
				float fadePresence2 = Mathf.Clamp(fadeTime2 / m_screenFadeTime, 0, 1);
				Color color2 = GUI.color;
				GUI.color = new Color(1, 1, 1, fadePresence2);
				GUI.DrawTexture(m_fullscreenRect, m_fadeTexture);
				GUI.color = color2;
				
				// fade out music
				float volume = AudioMixer.GetMasterVolume();
				AudioListener.volume = volume * (1 - fadePresence2);
			}
			
			// draw loading image if leaving area
			else {
				GUI.DrawTexture(m_fullscreenRect, m_loadingBackground);
				GUI.skin = m_guiSkin;
				switch (((int)(Time.time * 4)) % 4) {
				case 0:
					GUI.Box(m_loadingProgressRect, "LOADING");
					break;
				case 1:
					GUI.Box(m_loadingProgressRect, "LOADING.");
					break;
				case 2:
					GUI.Box(m_loadingProgressRect, "LOADING..");
					break;
				case 3:
					GUI.Box(m_loadingProgressRect, "LOADING...");
					break;
				}
			}
			break;
		}
	}
	
	public GameState GetGameState() {
		return m_gameState;
	}
	
	public GameObject GetHatPrefab() {
		return m_hatPrefab;
	}
	
	public static Scene GetInstance() {
		return s_instance;
	}
	
	public List<Unit> GetNeutralUnits() {
		return m_neutralUnits;
	}
	
	public Team GetOtherTeam(Team team) {
		// Unity's overloaded bool on the object also treats a destroyed team as missing.
		if (!team)
			return null;
		// Any team that is not m_teams[0], including a foreign one, returns m_teams[0].
		return team != m_teams[0] ? m_teams[0] : m_teams[1];
	}
	
	public Nuke GetNuke(int index) {
		return m_nukes[index];
	}
	
	public Team [] GetTeams() {
		return m_teams;
	}
	
	public List<Repulsor> GetRepulsors() {
		return m_repulsors;
	}
	
	public List<Weapon> GetWeapons() {
		return m_weapons;
	}
	
	public void InitializeField () {
		// place headquarters for both teams, avoiding overlap
		for (int team = 0; team < 2; team++) {
			// Headquarters go in the outer 20% of each half, left for team 0 and right for team 1,
			// so they never overlap.
			Vector3 position = new Vector3(UnityEngine.Random.Range(m_fieldExtentX * 0.8f, m_fieldExtentX) * (team == 0 ? -1 : 1), UnityEngine.Random.Range(-m_fieldExtentY + m_fieldExtentOffset, m_fieldExtentY + m_fieldExtentOffset), 0);
			Unit unit = (Unit)ObjectManager.InstantiateObject(m_headquartersPrefab, position, Quaternion.identity).GetComponent(typeof(Unit));
			unit.SetTeam(m_teams[team]);
		}
	}
	
	void LaunchNukes() {
		// search for nuke objects
		Nuke [] nukes = (Nuke [])FindObjectsOfType(typeof(Nuke));
		for (int i = 0; i < m_teams.Length; i++) {
			// find nuke on correct side of the map
			Nuke nuke = null;
			int nukeNum;
			for (nukeNum = 0; nukeNum < nukes.Length; nukeNum++) {
				// Every team must own a Nuke in the scene, because nuke is dereferenced below
				// without a check.
				if (nukes[nukeNum].m_team == m_teams[i]) {
					nuke = nukes[nukeNum];
					break;
				}
			}
			
			// establish waypoints
			Vector3 startPos = nuke.transform.position;
			Vector3 endPos;
			// Each nuke is aimed at the opposite quarter of the screen, at mid-height, flattened
			// to z=0.
			if (startPos.x < 0) {
				endPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 4 * 3, Screen.height / 2, 0));
				endPos = endPos - new Vector3(0, 0, endPos.z);	// triggered screen brings it past the normal z plane
			}
			else {
				endPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 4, Screen.height / 2, 0));
				endPos = endPos - new Vector3(0, 0, endPos.z);	// triggered screen brings it past the normal z plane
			}
			nuke.SetWaypoints(startPos, endPos);
		}
		m_nukesDeployed = true;
		
		// wind up to launch the missiles
		AudioMixer.PlaySound("Nuke Countdown");
		AudioMixer.PlaySound("Nuke Launch");
		
		// shake the screen violently having just sprung into the air like a cherry bomb
		CameraShake.AddKick(m_nukeLaunchShakeStrength, m_nukeLaunchShakeDuration);

		// bonus for work well done
		Score(1000, Vector3.zero, "NUKES LAUNCHED", false, 3f);
		
		// go to victory box after the nukes are 'launched'
		RequestGameState(GameState.NukeLaunch);
	}
	
	void MakeDebrisPermanent() {
		Debris [] debris = (Debris [])FindObjectsOfType(typeof(Debris));
		foreach (Debris piece in debris)
			piece.SetInfiniteDuration(true);
	}
	
	void PlaceBuildingRandomly(Unit prefab) {
		Vector3 position = new Vector3(UnityEngine.Random.Range(-m_fieldExtentX, m_fieldExtentX), UnityEngine.Random.Range(-m_fieldExtentY + m_fieldExtentOffset, m_fieldExtentY + m_fieldExtentOffset), 0);
		Unit unit = (Unit)ObjectManager.InstantiateObject(prefab, position, Quaternion.identity).GetComponent(typeof(Unit));
		// The owning team is decided by which half of the field the building lands in.
		unit.SetTeam(m_teams[position.x < 0 ? 0 : 1]);
	}
	
	// animate text based on time to highlight choice to the player
	public static bool PulseTime() {
		return PulseTime(1);
	}

	public static bool PulseTime(float timeScale) {
		// This is true two thirds of each cycle. At timeScale 1 the cycle lasts 1/3 s, so text
		// blinks off for about 0.11 s.
		return (((int)(Time.time * timeScale * 3)) % 3 > 0);
	}
	
	public void RegisterRepulsor(Repulsor repulsor) {
		if (!m_repulsors.Contains(repulsor))
			m_repulsors.Add(repulsor);
	}

	public void RegisterUnit (Unit unit) {
		if (!m_neutralUnits.Contains(unit))
			m_neutralUnits.Add(unit);
	}

	public void RegisterWeapon (Weapon weapon) {
		if (!m_weapons.Contains(weapon))
			m_weapons.Add(weapon);
	}

	// place in a state transition queue by sliding onscreen elements out first
	public void RequestGameState(GameState state) {
		// Once a launch countdown has started, returning to Playing from the pause menu resumes
		// the countdown instead.
		if (state == GameState.Playing && m_launchPrepStartTime > 0)
			m_nextGameState = GameState.LaunchPrep;
		else
			m_nextGameState = state;
	}
	
	// award points and raise intensity
	public void Score(int score, Vector3 position, string message) {
		Score(score, position, message, false, 0f);
	}
	
	public void Score(int score, Vector3 position, string message, bool hideScoreAmount, float overrideDuration) {
		// display text eventually
		if (m_settings.EnableScorePopups) {
			ScoreEvent scoreEvent = (ScoreEvent)ObjectManager.InstantiateObject(m_scoreEventPrefab, position, Quaternion.identity).GetComponent(typeof(ScoreEvent));
			scoreEvent.Setup(score, message, 1, hideScoreAmount);
		
			// allow author to override pause duration to control per-event timing
			if (overrideDuration > 0)
				scoreEvent.SetPauseDuration(overrideDuration);
		}
		
		// bankroll points for strategic play
		if (!hideScoreAmount) {
			// Hidden-amount events give neither score nor threat.
			m_score += score;
			m_intensity += score;
		}
		
		// establish cover after a certain level of intensity has been achieved
		if (!m_coverEstablished && m_intensity >= m_coverThreshold)
			m_coverEstablished = true;
	}
	
	/// <summary>
	/// Weighted pick from the build or power pool. Each score grows by one for every turn an entry
	/// is passed over and resets to 1 when it is chosen, so neglected entries grow more likely. An
	/// entry whose score reaches m_buildingScoreCap is taken outright, before the dice are even
	/// compared.
	/// </summary>
	void SelectUnit() {
		// abort any dupe checking on endgame
		if (m_teams[0].UpgradesMaxed() && m_teams[1].UpgradesMaxed())
			m_turnsSinceLastPower = -1;
		
		// determine what sort of unit to pull up, buildings or powers
		Unit [] eligibleBuildings;
		int [] eligibleBuildingScores;
		if (m_turnsSinceLastPower >= m_powerInterval) {
			eligibleBuildings = m_powers;
			eligibleBuildingScores = m_powerScores;
		}
		else {
			eligibleBuildings = m_buildings;
			eligibleBuildingScores = m_buildingScores;
		}
		
		// find total size of collector's stack
		int collectorSum = 0;
		for (int i = 0; i < eligibleBuildingScores.Length; i++)
			collectorSum += eligibleBuildingScores[i];
		
		// throw the dice in native units, from 1 so that an entry with a score of zero is skipped
		int dice = UnityEngine.Random.Range(collectorSum > 0 ? 1 : 0, collectorSum + 1);
		
		// walk stack and select by dice roll
		int selection = -1;
		collectorSum = 0;
		for (int i = 0; i < eligibleBuildingScores.Length; i++) {
			// loser streaks are forcibly seed
			if (eligibleBuildingScores[i] >= m_buildingScoreCap) {
				selection = i;
				break;
			}
			
			// add current building score and test
			collectorSum += eligibleBuildingScores[i];
			if (collectorSum >= dice) {
				selection = i;
				break;
			}
		}
		
		// dupe-check powers for being maxed out for both teams
		if (eligibleBuildings == m_powers) {
			Upgrade upgrade = (Upgrade)eligibleBuildings[selection].GetComponent(typeof(Upgrade));
			if (m_teams[0].GetUpgrade(upgrade.m_upgradeType) >= m_teams[0].m_maxUpgradeLevel &&
			    m_teams[1].GetUpgrade(upgrade.m_upgradeType) >= m_teams[1].m_maxUpgradeLevel) {
				// Zeroing the score drops this power out of the roll, and the call then picks
				// again. Once every power scores zero, collectorSum and dice are both zero. The
				// first entry is then chosen, since 0 >= 0 holds.
				eligibleBuildingScores[selection] = 0;
				SelectUnit();
				return;
			}
		}
		
		// setup preview unit
		m_currentBuilding = eligibleBuildings[selection];
		m_buildingSelectedTime = Time.time;
		
		// update unit scoring
		for (int i = 0; i < eligibleBuildingScores.Length; i++) {
			// The chosen entry resets to 1 and every other entry gains 1. Entries seeded with 0
			// are among the others, so they also start accruing chances after the first turn.
			if (i == selection)
				eligibleBuildingScores[i] = 1;
			else
				eligibleBuildingScores[i] += 1;
		}
		
		// cache a reference to the active unit's texture for display onscreen
		m_buildingIconTexture = ((MeshRenderer)m_currentBuilding.GetComponent(typeof(MeshRenderer))).sharedMaterial.mainTexture;
		
		// cache the uv coordinates of the upper-left corner for display onscreen
		m_buildingIconSourceRect = m_currentBuilding.GetAnimator().GetFrameTextureRect("Idle", 0, eligibleBuildings != m_powers ? new Vector2(256, 256) : Vector2.zero);
		m_buildingIconOffset = (m_currentBuilding.m_type == UnitType.Pillbox) ? new RectOffset(0, 0, (int)-m_buildingIconRect.height / 2, 0) : new RectOffset(0, 0, 0, 0);
		
		// maintain interval betwwen powerups
		if (m_turnsSinceLastPower >= m_powerInterval)
			m_turnsSinceLastPower = 0;
		else if (m_turnsSinceLastPower > -1)
			m_turnsSinceLastPower++;
	}

	// leave the current state and enter the requested one
	void SetGameState(GameState state) {
		// clean up the state being left
		switch (m_gameState) {
		
		// initialize data and state management
		case GameState.Preallocate:
			// The cleanup for leaving Preallocate is where the whole match is set up: audio,
			// selection weights, the first-build timer and both headquarters.
			AudioListener.volume = AudioMixer.GetMasterVolume();
			MusicMixer.Play();
			
			// initialize fair queue management used in SelectUnit
			m_buildingScores = new int[m_buildings.Length];
			for (int i = 0; i < m_buildingScores.Length; i++)
				m_buildingScores[i] = m_buildings[i].m_buildUnit != null ? 1 : 0;	// skip over special turret blocks
			m_powerScores = new int[m_powers.Length];
			
			// clear the current selection
			m_currentBuilding = null;
			
			// eliminate initial wait for production
			m_lastBuildTime = Time.time - (m_buildingCooldown - 3);
			
			// place headquarters
			InitializeField();
			break;
			
		// wait
		case GameState.Intro:
		
			// wait 
			break;
		
		// weapons, units and effects become active
		case GameState.Playing:
		case GameState.LaunchPrep:
			
			// anything to do on state change...?
			if (state == GameState.Pause) {
				Unit [] units = (Unit [])FindObjectsOfType(typeof(Unit));
				foreach (Unit unit in units)
					unit.Pause(true);
				
				Weapon [] weapons = (Weapon [])FindObjectsOfType(typeof(Weapon));
				foreach (Weapon weapon in weapons)
					weapon.Pause(true);
			
				// stop particle emitters (to stop spurting blood)
				ParticleEmitter [] particleEmitters = (ParticleEmitter [])FindObjectsOfType(typeof(ParticleEmitter));
				foreach (ParticleEmitter particleEmitter in particleEmitters)
					particleEmitter.emit = false;
			}
			m_pausedTime = Time.time;
			break;
		
		// everything resumes...
		case GameState.Pause:
			{
				// resume units
				Unit [] units = (Unit [])FindObjectsOfType(typeof(Unit));
				foreach (Unit unit in units)
					unit.Pause(false);
					
				// resume special weapons
				Weapon [] weapons = (Weapon [])FindObjectsOfType(typeof(Weapon));
				foreach (Weapon weapon in weapons)
					weapon.Pause(false);
	
				// un-freeze particle emitters
				ParticleEmitter [] particleEmitters = (ParticleEmitter [])FindObjectsOfType(typeof(ParticleEmitter));
				foreach (ParticleEmitter particleEmitter in particleEmitters) {
					// Emitters tagged "Nuke" are left off on resume.
					if (particleEmitter.gameObject.tag != "Nuke")
						particleEmitter.emit = true;
				}
				
				// calculate offset from time we paused
				float timeOffset = Time.time - m_pausedTime;
				
				// pull game start time up until it matches
				m_gameStartTime += timeOffset;
				
				// pull up nuke weapon start during pause
				m_nukeEffectStartTime += timeOffset;
				
				// pull building start time up during pause
				m_buildingSelectedTime += timeOffset;
				m_lastBuildTime += timeOffset;
				
				// pull launch timer up during pause, if applicable
				if (m_launchPrepStartTime > 0)
					m_launchPrepStartTime += timeOffset;
			}
			break;
		}
		
		// update state
		m_gameState = state;
		m_gameStateChangeTime = Time.time;
		m_nextGameState = GameState.None;
		
		// enter the new state
		switch(m_gameState) {
		// wait for objects to finish preallocating
		case GameState.Preallocate:
		case GameState.Intro:
		case GameState.Playing:
			// nothing special
			break;
		
		// pull back to menu system
		case GameState.Pause:
			m_shell.RequestShellState(ShellState.Options);
			break;

		// trigger nuke launch immediately
		case GameState.LaunchPrep:
			
			// treat repeated requests as idempotent
			if (m_launchPrepStartTime == 0) {
				m_launchPrepStartTime = Time.time;
				// This is one more than the duration, because DoOnGUI decrements on the first
				// frame. The first displayed value then equals m_launchPrepDuration, for example
				// 30.
				m_launchPrepSecondsLeft = m_launchPrepDuration + 1;
			}
			break;

		// nukes have been fired
		case GameState.NukeLaunch:
		
		// both headquarters have been destroyed
		case GameState.Victory:
			
			// prepare stats, taking back the bonus added on entering NukeLaunch
			m_score -= m_timeBonus;
			{
				// The stats are computed at entry into either NukeLaunch or Victory. On Victory,
				// m_gameStartTime is the value shifted by pauses.
				float durationInSeconds = m_gameStateChangeTime - m_gameStartTime;
				int durationInMinutes =	(int)durationInSeconds / 60;
				int durationInRemainingSeconds = (int)durationInSeconds % 60;
				m_battleDuration = durationInMinutes.ToString() + ":" + (durationInRemainingSeconds <= 9 ? "0" + durationInRemainingSeconds.ToString() : durationInRemainingSeconds.ToString());
				// This awards 20 points per whole second between the meter filling and this state
				// change. For example, 12.7 s becomes 12 × 20 = 240.
				m_timeBonus = m_launchPrepReadyTime > 0 ? (int)Mathf.Max((m_gameStateChangeTime - m_launchPrepReadyTime), 0) * 20 : 0;
			}
			// A natural launch passes through both, so the score keeps only the bonus shown.
			m_score += m_timeBonus;
			break;
			
		// one hq was destroyed
		case GameState.Defeat:
			break;
			
		// wait for things to clean up
		case GameState.Exiting:
			break;
		
		// wait
		case GameState.Restarting:
			break;
		}
	}
	
	public void UnregisterRepulsor(Repulsor repulsor) {
		if (m_repulsors.Contains(repulsor))
			m_repulsors.Remove(repulsor);
	}

	public void UnregisterUnit(Unit unit) {
		if (m_neutralUnits.Contains(unit))
			m_neutralUnits.Remove(unit);
	}
	
	public void UnregisterWeapon(Weapon weapon) {
		if (m_weapons.Contains(weapon))
			m_weapons.Remove(weapon);
	}
	
	void OnTouchDrag(TouchInfo touch) {
		
	}
	
	void OnTouchEnd(TouchInfo touch) {
		
	}
	
	void OnTouchStart(TouchInfo touch) {
		// don't respond if the user isn't placing a new structure
		if ((m_gameState != GameState.Playing && m_gameState != GameState.LaunchPrep) || m_currentBuilding == null)
			return;
		
		// cast mouse coordinates into game world
		Vector3 position = Camera.main.ScreenToWorldPoint(touch.position);
		// Points are projected onto the z=0 play plane so that placements line up with units.
		position = position - new Vector3(0, 0, position.z);	// triggered screen brings it past the normal z plane
		
		// check playfield extents - allow dropping on top of headquarters
		if (Mathf.Abs(position.x) > m_fieldExtentX || position.y > m_fieldExtentY + m_fieldExtentOffset || position.y < -m_fieldExtentY + m_fieldExtentOffset)
			return;
		
		// determine team by cursor position
		Team team;
		Vector3 mousePos = Input.mousePosition;
		// The team comes from the mouse position, not the touch position, so the two can disagree
		// on multi-touch.
		team = mousePos.x < Screen.width / 2 ? m_teams[0] : m_teams[1];
		
		// create new instance of building
		Unit newestBuilding = (Unit)ObjectManager.InstantiateObject(m_currentBuilding, position, Quaternion.identity).GetComponent(typeof(Unit));
		newestBuilding.SetTeam(team);
		
		// bring timeout online
		m_lastBuildTime = Time.time;
		
		// clear active selection
		m_currentBuilding = null;
		
		// score bonus for quick drops
		if ((Time.time - m_buildingSelectedTime) < 0.75f) {
			Score(50, position - new Vector3(0, newestBuilding.transform.localScale.y, 0), "QUICK DROP");
			AudioMixer.PlaySound("Bonus");
		}
	}
}
