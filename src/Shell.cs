/*
 * Runs a menu shell as a state machine over ShellState. Update handles per-state timing, plays
 * queued transitions and scrolls the background, while DoOnGUI draws the current screen and turns
 * clicks and key presses into requests. A request only queues a target: Update fades
 * m_shellPresence down to zero, then SetShellState swaps the state, runs leave and enter actions
 * and resets presence, which climbs back to one. Presence drives label alpha and slide offsets, so
 * each screen slides out and back in around a switch. Choosing a stage stores a scene name and
 * enters Loading, which fades picture and audio out before an asynchronous level load.
 */
using UnityEngine;

public class Shell : MonoBehaviour
{
	/// <summary>
	/// Obtained in Start; each toggle writes straight into it, and it is saved when the Options
	/// state is left.
	/// </summary>
	protected Settings m_settings;
	/// <summary>
	/// When set, Loading never starts the level load, so the loading screen stays up for
	/// inspection.
	/// </summary>
	public bool m_testLoadingScreen = false;
	
	// Shell management.
	public ShellState m_initialState;
	/// <summary>
	/// Switches the shell to its in-game role: Options shows RESUME and QUIT, the backdrop is only
	/// the faded light mask, and the menu-only garbage collection and music restart are skipped.
	/// </summary>
	public bool m_useInGameVersion = false;
	/// <summary>
	/// Current state; None until Start calls SetShellState, so the first leave step does nothing.
	/// </summary>
	protected ShellState m_shellState = ShellState.None;
	/// <summary>
	/// Pending target; None means no transition is queued. A later request overwrites an earlier
	/// one, so the last request before the fade-out ends wins.
	/// </summary>
	protected ShellState m_nextState = ShellState.None;
	/// <summary>
	/// Time.time at the last SetShellState, used by the Intro and Loading fades.
	/// </summary>
	protected float m_shellStateChangeTime = 0.0f;
	/// <summary>
	/// Ranges from 0 (hidden, fully slid away) to 1 (in place).
	/// </summary>
	protected float m_shellPresence = 0.0f;
	/// <summary>
	/// Seconds for presence to cross the full 0 to 1 range, since Update steps it by deltaTime
	/// divided by this value.
	/// </summary>
	public float m_transitionTime;
	/// <summary>
	/// Length of the Intro fade-in and of the Loading fade-out, and the wait before each moves on.
	/// </summary>
	public float m_screenFadeTime;
	
	// Shell presence slide parameters.
	public float m_slideUpOffset;
	/// <summary>
	/// Pixels a left-sliding element is shifted at zero presence; scaled by one minus presence.
	/// </summary>
	public float m_slideLeftOffset;
	public float m_slideRightOffset;
	
	// General GUIStyles.
	public GUISkin m_guiSkin;
	public GUISkin m_guiSkinLowRes;
	/// <summary>
	/// Fixed 1024 by 768 area that all full-screen textures are drawn into.
	/// </summary>
	protected Rect m_fullscreenRect;
	
	// General background.
	protected Rect m_backgroundRect;
	/// <summary>
	/// Drawn twice side by side to make a seamless scrolling strip.
	/// </summary>
	public Texture m_titleBackground;
	public Texture m_titleLightMask;
	/// <summary>
	/// Only x is used; it stays within the background width by wrapping in Update.
	/// </summary>
	protected Vector3 m_backgroundPosition;
	/// <summary>
	/// Pixels per second; positive values move the strip to the left on screen.
	/// </summary>
	public float m_backgroundSpeed;
	
	// Title screen.
	public Rect m_titleHeaderRect;
	public Rect m_subtitleHeaderRect;
	public Rect m_titleStartButtonRect;
	public Rect m_titleTutorialButtonRect;
	public Rect m_titleOptionsButtonRect;
	public Rect m_titleAboutButtonRect;
	public Rect m_titleCreditsButtonRect;
	
	// Tutorial screen.
	public Texture[] m_tutorialPages;
	public Rect m_tutorialPrevButtonRect;
	public Rect m_tutorialNextButtonRect;
	/// <summary>
	/// Index into m_tutorialPages, reset to 0 each time Tutorial is entered.
	/// </summary>
	protected int m_tutorialCurrentPage = 0;
	
	// Options screen.
	public Rect m_optionsTitleRect;
	public Rect m_optionsButtonRect;
	public Rect m_optionsButton2Rect;
	public Rect m_optionsBoxRect;
	public Rect m_optionsEnableMusicRect;
	public Rect m_optionsEnableSoundFXRect;
	public Rect m_optionsEnableHealthBarsRect;
	public Rect m_optionsEnableCameraShakesRect;
	public Rect m_optionsEnableScorePopupsRect;
	public Rect m_optionsShowFPSRect;
	public Rect m_optionsShowObjectManagerRect;
	
	// About screen.
	public Rect m_aboutTitleRect;
	public Rect m_aboutButtonRect;
	public Rect m_aboutBoxRect;
	public Rect m_aboutTextRect;
	public Rect m_aboutViewRect;
	protected Vector2 m_aboutScrollPos;
	/// <summary>
	/// Credits uses entries 0 to 3 and About uses entry 4, so at least five rectangles are needed.
	/// </summary>
	public Rect[] m_aboutLinkRect;
	
	// Credits screen.
	public Rect m_creditsTitleRect;
	public Rect m_creditsButtonRect;
	public Rect m_creditsBoxRect;
	public Rect m_creditsTextRect;
	
	// Stage select.
	public Rect m_stageTitleRect;
	public Rect m_stageBackRect;
	/// <summary>
	/// The first half of the entries slides in from the left and the rest from the right;
	/// m_stageImage and m_stageScene are indexed in parallel with it.
	/// </summary>
	public Rect[] m_stageButtonRect;
	/// <summary>
	/// Derived in Start from the button rectangles, never set in the inspector.
	/// </summary>
	protected Rect[] m_stageImageRect;
	public Texture[] m_stageImage;
	/// <summary>
	/// Inset in pixels applied on every side of a stage button to place its image.
	/// </summary>
	public int m_stageImagePadding;
	/// <summary>
	/// Scene names passed to LoadLevelAsync; START on the title screen always uses index 2.
	/// </summary>
	public string[] m_stageScene;
	
	// Loading screen.
	public Texture m_fadeTexture;
	public Texture m_loadingBackground;
	public Rect m_loadingProgressRect;
	/// <summary>
	/// Non-null once the asynchronous load has begun, which stops Update from starting it again.
	/// </summary>
	protected AsyncOperation m_loadingThread;
	/// <summary>
	/// Set when START or a stage button is chosen, before Loading is requested.
	/// </summary>
	protected string m_levelToLoad;
	
	// Extra.
	public AudioClip m_buttonSound;

	/// <summary>
	/// Turning off layout here skips the extra GUILayout pass before any GUI call runs.
	/// </summary>
	private void Awake()
	{
		useGUILayout = false;
	}

	/// <summary>
	/// Presence starts at zero, so the initial screen slides in; m_initialState must not be None,
	/// or nothing is drawn.
	/// </summary>
	private void Start()
	{
		// Initialize settings.
		m_settings = Settings.Bind();
		
		// By default, we don't want to use GUILayout since we have the GUI skin straight into the top-level container
		useGUILayout = false;
		
		// These sizes are fixed virtual pixels, not read from the screen resolution.
		m_fullscreenRect = new Rect(0.0f, 0.0f, 1024.0f, 768.0f);
		m_backgroundRect = new Rect(0.0f, 0.0f, 1536.0f, 768.0f);

		// Example: padding 8 on a button at (100, 200) sized 160 by 120 gives an image at (108,
		// 208) sized 144 by 104.
		m_stageImageRect = new Rect[m_stageButtonRect.Length];
		for (int i = 0; i < m_stageButtonRect.Length; i++)
		{
			Rect rect = m_stageButtonRect[i];
			m_stageImageRect[i] = new Rect(
				rect.xMin + m_stageImagePadding,
				rect.yMin + m_stageImagePadding,
				rect.width - m_stageImagePadding * 2,
				rect.height - m_stageImagePadding * 2);
		}
		
		// Entering the first state through SetShellState runs its enter actions, such as starting
		// music on Title.
		SetShellState(m_initialState);
	}

	/// <summary>
	/// Per-frame work runs in three steps: state timers, transition presence, then background
	/// scroll.
	/// </summary>
	private void Update()
	{
		// State-specific logic.
		switch (m_shellState)
		{
		case ShellState.None:
			break;
		// Requests Title each frame once the fade has finished; repeats only rewrite the same
		// pending state.
		case ShellState.Intro:
			// Pause for a little bit, then go to the title screen.
			if (Time.time - m_shellStateChangeTime >= m_screenFadeTime)
			{
				RequestShellState(ShellState.Title);
			}
			break;
		case ShellState.Title:
			break;
		case ShellState.Tutorial:
			break;
		case ShellState.Options:
			break;
		case ShellState.About:
			break;
		case ShellState.Credits:
			break;
		case ShellState.StageSelect:
			break;
		// The load waits until the fade-out drawn by DoOnGUI has completed, and starts only once
		// per visit because m_loadingThread stays set.
		case ShellState.Loading:
			// Pause for a little bit, then load the requested level.
			if (m_loadingThread == null &&
				m_levelToLoad != null &&
				m_levelToLoad != string.Empty &&
				!m_testLoadingScreen &&
				Time.time - m_shellStateChangeTime >= m_screenFadeTime)
			{
				Debug.Log("Loading level " + m_levelToLoad);
				m_loadingThread = Application.LoadLevelAsync(m_levelToLoad);
			}
			break;
		case ShellState.Playing:
			break;
		}
		
		// See if any state transition is queued.
		if (m_nextState != ShellState.None)
		{
			// Decrease the shell present.
			m_shellPresence = Mathf.Clamp(m_shellPresence - Time.deltaTime / m_transitionTime, 0.0f, 1.0f);
			
			// Are we finished?
			if (m_shellPresence <= 0.0f)
			{
				// The state switch resets presence to 0, so the next frame begins the slide-in.
				// Example: transition time 0.5 and 0.02 s frames move presence by 0.04, so a full
				// fade-out takes 25 frames.
				SetShellState(m_nextState);
			}
		}
		else
		{
			// Increase the shell presence.
			m_shellPresence = Mathf.Clamp(m_shellPresence + Time.deltaTime / m_transitionTime, 0.0f, 1.0f);
		}
		
		// Move background.
		m_backgroundPosition += new Vector3(m_backgroundSpeed * Time.deltaTime, 0.0f, 0.0f);
		// Wrapping by one width keeps the pair of background copies seamless. Example: with width
		// 1536, x of 1540 becomes 4.
		if (m_backgroundPosition.x > m_backgroundRect.width)
		{
			m_backgroundPosition -= new Vector3(m_backgroundRect.width, 0.0f, 0.0f);
		}
		
		// Outside in-game use, a garbage collection is forced on every 30th frame.
		if (!m_useInGameVersion && Time.frameCount % 30 == 0)
		{
			System.GC.Collect();
		}
	}

	/// <summary>
	/// Uses GUI calls, so it works only when called during an OnGUI pass; it both draws and handles
	/// input for the current state.
	/// </summary>
	public void DoOnGUI()
	{
		GUI.skin = m_guiSkin;
		
		// Setup presence-based offsets.
		float presenceComp = 1.0f - m_shellPresence;
		// RectOffset.Add moves x by minus left and y by minus top and grows size by left plus
		// right and top plus bottom. Opposite offsets therefore shift without resizing: upOffset
		// moves up, downOffset down, leftOffset left and rightOffset right. Example: presence 0.25
		// and slide offset 200 give a 150 pixel shift.
		RectOffset upOffset = new RectOffset(0, 0, (int) (presenceComp * m_slideUpOffset), (int) (presenceComp * -m_slideUpOffset));
		RectOffset downOffset = new RectOffset(0, 0, (int) (presenceComp * -m_slideUpOffset), (int) (presenceComp * m_slideUpOffset));
		RectOffset leftOffset = new RectOffset((int) (presenceComp * m_slideLeftOffset), (int) (presenceComp * -m_slideLeftOffset), 0, 0);
		RectOffset rightOffset = new RectOffset((int) (presenceComp * -m_slideRightOffset), (int) (presenceComp * m_slideRightOffset), 0, 0);
		
		// Setup background offsets.
		int bgPosA = (int) (m_backgroundPosition.x);
		// Copy A is placed at minus the scroll position and copy B one width to its right.
		// Example: position 400 and width 1536 put A at x -400 and B at x 1136.
		int bgSize = (int) (m_backgroundRect.width);
		RectOffset bgOffsetA = new RectOffset(bgPosA, -bgPosA, 0, 0);
		RectOffset bgOffsetB = new RectOffset(bgPosA - bgSize, -bgPosA + bgSize, 0, 0);

		// Specific state rendering.
		switch (m_shellState)
		{
		case ShellState.None:
			break;
			
		// Intro has no buttons; Update moves it to Title after the fade.
		case ShellState.Intro:
			GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
			
			float fadeDelta = Time.time - m_shellStateChangeTime;
			if (fadeDelta < m_screenFadeTime)
			{
				// The fade texture starts opaque and clears linearly. Example: fade time 2 at 0.5
				// s gives alpha 0.75.
				float fadeAlphaValue = Mathf.Clamp(fadeDelta / m_screenFadeTime, 0.0f, 1.0f);
				Color prevColor = GUI.color;
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - fadeAlphaValue);
				GUI.DrawTexture(m_fullscreenRect, m_fadeTexture);
				GUI.color = prevColor;
			}
			break;
			
		// The first title frame follows a switch, so the labels start transparent and fade in with
		// presence.
		case ShellState.Title:
			GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, m_shellPresence);
			GUI.Label(m_titleHeaderRect, "Fail-Deadly", "Title");
			GUI.Label(m_subtitleHeaderRect, "by Alex Rowan", "Subtitle");
			GUI.color = Color.white;

			// Enter also starts the game from the title screen.
			if (GUI.Button(downOffset.Add(m_titleStartButtonRect), "START") ||
				Input.GetKeyDown(KeyCode.Return))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				// The chosen scene name must be stored before the Loading request so Update has it
				// when the load begins.
				m_levelToLoad = m_stageScene[2];
				RequestShellState(ShellState.Loading);
			}
			if (GUI.Button(downOffset.Add(m_titleTutorialButtonRect), "TUTORIAL"))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.Tutorial);
			}
			if (GUI.Button(downOffset.Add(m_titleOptionsButtonRect), "OPTIONS"))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.Options);
			}
			if (GUI.Button(downOffset.Add(m_titleAboutButtonRect), "ABOUT"))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.About);
			}
			if (GUI.Button(downOffset.Add(m_titleCreditsButtonRect), "CREDITS"))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.Credits);
			}
			break;
		
		// m_tutorialPages needs at least one texture, since page 0 is drawn on entry.
		case ShellState.Tutorial:
			// NEXT moves one page forward until the last page, where the same button becomes DONE
			// and returns to Title; BACK appears only past page 0, and Escape acts as BACK.
			GUI.DrawTexture(m_fullscreenRect, m_tutorialPages[m_tutorialCurrentPage]);

			// Not on last page, so show "next/back".
			if (m_tutorialCurrentPage < m_tutorialPages.Length - 1)
			{
				// Back on any but the first.
				if (m_tutorialCurrentPage > 0 && (GUI.Button(downOffset.Add(m_tutorialPrevButtonRect), "BACK") ||
					Input.GetKeyDown(KeyCode.Escape)))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					m_tutorialCurrentPage--;
				}

				// Always "next".
				if (GUI.Button(rightOffset.Add(m_tutorialNextButtonRect), "NEXT") ||
					Input.GetKeyDown(KeyCode.Return))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					m_tutorialCurrentPage++;
				}
			}

			else // On the last page, so shoe "done/back".
			{
				// Back on any but the first.
				if (m_tutorialCurrentPage > 0 && (GUI.Button(downOffset.Add(m_tutorialPrevButtonRect), "BACK") ||
					Input.GetKeyDown(KeyCode.Escape)))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					m_tutorialCurrentPage--;
				}

				// Always done here.
				if (GUI.Button(rightOffset.Add(m_tutorialNextButtonRect), "DONE") ||
					Input.GetKeyDown(KeyCode.Return))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					RequestShellState(ShellState.Title);
				}
			}
			break;
		
		// Every toggle follows one pattern: compare the returned value with the stored setting
		// and, on a change, play the button sound and write the new value back.
		case ShellState.Options:
			// Backdrop.
			if (m_useInGameVersion)
			{
				GUI.color = new Color(1.0f, 1.0f, 1.0f, m_shellPresence);
				GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
				GUI.color = Color.white;
			}
			else
			{
				GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
				GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
				GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
			}
			
			GUI.Label(rightOffset.Add(m_optionsTitleRect), "Options", "Title");
			GUI.Box(rightOffset.Add(m_aboutBoxRect), string.Empty);
			
			// Each check box draws the stored value, so a click shows up in the return value of
			// this frame only.
			bool enableMusic = GUI.Toggle(rightOffset.Add(m_optionsEnableMusicRect), m_settings.EnableMusic, "Play Music");
			if (enableMusic != m_settings.EnableMusic)
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.EnableMusic = enableMusic;
			}
			
			// The sound plays only when sound effects are being turned on, because the check reads
			// the value before it is changed.
			bool enableSoundFX = GUI.Toggle(rightOffset.Add(m_optionsEnableSoundFXRect), m_settings.EnableSoundFX, "Play Sound FX");
			if (enableSoundFX != m_settings.EnableSoundFX)
			{
				// To prevent junk from playing, we check before the change whether
				// we must immediately play a sound.
				if (!m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.EnableSoundFX = enableSoundFX;
			}

			bool enableHealthBars = GUI.Toggle(rightOffset.Add(m_optionsEnableHealthBarsRect), m_settings.EnableHealthBars, "Show Health Bars");
			if (enableHealthBars != m_settings.EnableHealthBars)
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.EnableHealthBars = enableHealthBars;
			}
			
			bool enableCameraShakes = GUI.Toggle(rightOffset.Add(m_optionsEnableCameraShakesRect), m_settings.EnableCameraShakes, "Allow Camera Shakes");
			if (enableCameraShakes != m_settings.EnableCameraShakes)
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.EnableCameraShakes = enableCameraShakes;
			}
			
			bool enableScorePopups = GUI.Toggle(rightOffset.Add(m_optionsEnableScorePopupsRect), m_settings.EnableScorePopups, "Show Score Popups");
			if (enableScorePopups != m_settings.EnableScorePopups)
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.EnableScorePopups = enableScorePopups;
			}
			
			bool showFPS = GUI.Toggle(rightOffset.Add(m_optionsShowFPSRect), m_settings.ShowFPS, "Show Framerate");
			if (showFPS != m_settings.ShowFPS)
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.ShowFPS = showFPS;
			}
			
			bool showObjectManager = GUI.Toggle(rightOffset.Add(m_optionsShowObjectManagerRect), m_settings.ShowObjectManager, "Show Object Manager");
			if (showObjectManager != m_settings.ShowObjectManager)
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				m_settings.ShowObjectManager = showObjectManager;
			}
			
			// Buttons vary with usage.
			if (m_useInGameVersion)
			{
				// Resume.
				if (GUI.Button(downOffset.Add(m_optionsButtonRect), "RESUME") ||
					Input.GetKeyDown(KeyCode.Escape))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					// Both the shell and the game state are asked to return to play.
					RequestShellState(ShellState.Playing);
					Scene.GetInstance().RequestGameState(GameState.Playing);
				}
				
				// Quit.
				if (GUI.Button(downOffset.Add(m_optionsButton2Rect), "QUIT"))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					// Only the game state is changed here; the shell keeps its current state.
					Scene.GetInstance().RequestGameState(GameState.Exiting);
				}
			}
			else
			{
				// In menu mode, leaving Options for Title saves the settings during the state
				// switch.
				if (GUI.Button(downOffset.Add(m_optionsButtonRect), "BACK") ||
					Input.GetKeyDown(KeyCode.Escape))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					RequestShellState(ShellState.Title);
				}
			}
			break;
			
		// About and Credits share the box and text rectangles and the BACK button rectangle.
		case ShellState.About:
			GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
			
			GUI.Label(rightOffset.Add(m_aboutTitleRect), "About", "Title");
			GUI.Box(rightOffset.Add(m_aboutBoxRect), string.Empty);
			
			GUI.Label(rightOffset.Add(m_aboutTextRect), 
@"FAIL-DEADLY created by Alex Rowan.
Version 1.1 (Let's go IGF!)

Fail-Deadly began in August 2010 as a Ludum Dare entry.
I built the first version from concept to 'completion'
in 48 hours, and I was incredibly surprised (and pleased!)
when it took first place in that competition.

It seemed like I had something real on my hands, so I
started work on a major upgrade: improving the design,
drawing better art, working with Sam Ellery to develop
a uniquely-styled soundtrack, and last but not least,
porting the game to iOS.

This version of Fail-Deadly is on its way to the IGF,
just to see what'll happen, and the iOS version will be
coming soon.

Watch                           for more!");
			
			// Back.
			if (GUI.Button(downOffset.Add(m_aboutButtonRect), "BACK") ||
				Input.GetKeyDown(KeyCode.Escape))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.Title);
			}
			
			// Link.
			GUI.color = new Color(0.5f, 0.5f, 1.0f, 1.0f);
			// Drawn as a tinted label-style button so the text acts as a link; a click opens the
			// address with Application.OpenURL.
			if (GUI.Button(rightOffset.Add(m_aboutLinkRect[4]), "rowan-games.example", "Label"))
		    {
		        Application.OpenURL("http://www.rowan-games.example");
		    }
			break;
			
		case ShellState.Credits:
			GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
			
			GUI.Label(rightOffset.Add(m_creditsTitleRect), "Credits", "Title");
			GUI.Box(rightOffset.Add(m_aboutBoxRect), string.Empty);
			
			GUI.Label(rightOffset.Add(m_aboutTextRect),
@"FAIL-DEADLY created by Alex Rowan


Original soundtrack by Sam Ellery


Sound effects from freesound.org contributors:
	Kestrel, Brindle42, Marrowfield, tolvan,
	Petra Lindqvist, quillbeam, rmarsh,
	OhmWave, fernwick

Additional sound effects from sfx-archive.example

Built with Unity3D


Copyright (C) 2011 Alex Rowan. All rights reserved.

Follow me on Twitter!
	            ");
			
			GUI.color = new Color(0.5f, 0.5f, 1.0f, 1.0f);
			// The four links sit in m_aboutLinkRect entries 0 to 3, all tinted the same, and the
			// tint is reset to white after them.
			if (GUI.Button(rightOffset.Add(m_aboutLinkRect[0]), "rowan-games.example", "Label"))
		    {
		        Application.OpenURL("http://www.rowan-games.example");
		    }
			if (GUI.Button(rightOffset.Add(m_aboutLinkRect[1]), "soundcloud.com/sam-ellery", "Label"))
		    {
		        Application.OpenURL("http://www.soundcloud.com/sam-ellery");
		    }
			if (GUI.Button(rightOffset.Add(m_aboutLinkRect[2]), "unity3d.com", "Label"))
		    {
		        Application.OpenURL("http://www.unity3d.com");
		    }
			if (GUI.Button(rightOffset.Add(m_aboutLinkRect[3]), "@rowangames", "Label"))
		    {
		        Application.OpenURL("http://www.twitter.com/rowangames");
		    }
			GUI.color = Color.white;
			
			// Back.
			if (GUI.Button(downOffset.Add(m_aboutButtonRect), "BACK") ||
				Input.GetKeyDown(KeyCode.Escape))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.Title);
			}
			break;
			
		// A stage button and its image use the same offset, so both slide together.
		case ShellState.StageSelect:
			GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
			GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
			
			// Header.
			GUI.Label(upOffset.Add(m_stageTitleRect), "STAGE SELECT", "Title");
			
			// Left buttons.
			for (int i = 0; i < m_stageButtonRect.Length / 2; i++)
			{
				// Example: five buttons put indexes 0 and 1 in this loop and 2 to 4 in the right
				// loop.
				if (GUI.Button(leftOffset.Add(m_stageButtonRect[i]), string.Empty))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					// Request loading.
					m_levelToLoad = m_stageScene[i];
					RequestShellState(ShellState.Loading);
				}
				
				// Button image.
				GUI.DrawTexture(leftOffset.Add(m_stageImageRect[i]), m_stageImage[i]);
			}
			
			// Right buttons.
			for (int i = m_stageButtonRect.Length / 2; i < m_stageButtonRect.Length; i++)
			{
				if (GUI.Button(rightOffset.Add(m_stageButtonRect[i]), string.Empty))
				{
					if (m_settings.EnableSoundFX)
					{
						audio.PlayOneShot(m_buttonSound);
					}
					
					// Request loading.
					m_levelToLoad = m_stageScene[i];
					RequestShellState(ShellState.Loading);
				}
				
				// Button image.
				GUI.DrawTexture(rightOffset.Add(m_stageImageRect[i]), m_stageImage[i]);
			}
			
			// Back button.
			if (GUI.Button(downOffset.Add(m_stageBackRect), "BACK"))
			{
				if (m_settings.EnableSoundFX)
				{
					audio.PlayOneShot(m_buttonSound);
				}
				
				RequestShellState(ShellState.Title);
			}
			break;
			
		// For the first fade period, the menu backdrop is covered by a growing fade and audio
		// drops to silence; after that the loading screen is shown.
		case ShellState.Loading:
			float loadingDelta = Time.time - m_shellStateChangeTime;
			if (loadingDelta < m_screenFadeTime)
			{
				GUI.DrawTexture(bgOffsetA.Add(m_backgroundRect), m_titleBackground);
				GUI.DrawTexture(bgOffsetB.Add(m_backgroundRect), m_titleBackground);
				GUI.DrawTexture(m_fullscreenRect, m_titleLightMask);
				
				// Alpha here rises from 0 to 1, the reverse of the Intro fade.
				float fadeAlphaValue = Mathf.Clamp(loadingDelta / m_screenFadeTime, 0.0f, 1.0f);
				Color prevColor = GUI.color;
				GUI.color = new Color(1.0f, 1.0f, 1.0f, fadeAlphaValue);
				GUI.DrawTexture(m_fullscreenRect, m_fadeTexture);
				GUI.color = prevColor;
				
				float volume = AudioMixer.GetMasterVolume();
				// Example: master volume 0.8 at half the fade gives a listener volume of 0.4;
				// entering Title later restores the master level.
				AudioListener.volume = volume * (1.0f - fadeAlphaValue);
			}
			else
			{
				GUI.DrawTexture(m_fullscreenRect, m_loadingBackground);
				
				// The dot count changes four times a second. Example: Time.time 2.6 gives 10 mod
				// 4, which is 2, so two dots.
				switch ((int) (Time.time * 4.0f) % 4)
				{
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
		
		case ShellState.Playing:
			break;
		}
	}

	/// <summary>
	/// Returns the state being shown, not a queued one.
	/// </summary>
	public ShellState GetShellState()
	{
		return m_shellState;
	}

	/// <summary>
	/// Only queues the state; the switch happens in Update after the fade-out.
	/// </summary>
	public void RequestShellState(ShellState state)
	{
		m_nextState = state;
	}
	
	/// <summary>
	/// Called from Start and from Update when a fade-out ends; leave actions run for the old state
	/// before the fields change, then enter actions run for the new one.
	/// </summary>
	private void SetShellState(ShellState state)
	{
		// Peform unloading tasks.
		switch (m_shellState)
		{
		case ShellState.None:
			break;
		case ShellState.Intro:
			break;
		case ShellState.Title:
			break;
		case ShellState.Tutorial:
			break;
		case ShellState.Options:
			// Settings are saved once on leaving Options rather than on each toggle.
			m_settings.Save();
			break;
		case ShellState.About:
			break;
		case ShellState.Credits:
			break;
		case ShellState.StageSelect:
			break;
		case ShellState.Loading:
			break;
		case ShellState.Playing:
			break;
		}

		// Set up the new state.
		m_shellState = state;
		// Clearing the queue and restarting the timer and presence together begins the new
		// screen's slide-in.
		m_nextState = ShellState.None;
		m_shellStateChangeTime = Time.time;
		m_shellPresence = 0.0f;
		
		// Perform loading tasks.
		switch (m_shellState)
		{
		case ShellState.Intro:
			break;
		// Restores the listener volume after a Loading fade has lowered it, and starts music, in
		// menu mode only.
		case ShellState.None:
		case ShellState.Title:
			// For safetly (just to make sure we don't lose settings when animating),
			// refresh audio levels whenever entering the title screen, but only for the
			// main menu.
			if (!m_useInGameVersion)
			{
				AudioListener.volume = AudioMixer.GetMasterVolume();
				MusicMixer.Play();
			}
			break;
		// Each visit starts the tutorial over at page 0.
		case ShellState.Tutorial:
			// Reset to the first page.
			m_tutorialCurrentPage = 0;
			break;
		case ShellState.Options:
			break;
		case ShellState.About:
			break;
		case ShellState.Credits:
			break;
		case ShellState.StageSelect:
			break;
		case ShellState.Loading:
			break;
		case ShellState.Playing:
			break;
		}
	}
}
