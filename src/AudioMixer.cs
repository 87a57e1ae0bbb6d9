using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A pool of numChannels AudioSources for one named sound. A play request is dropped and counted if
/// the next channel is busy (unless allowCutoff) or if minInterval has not passed since the last
/// play.
/// </summary>
[Serializable]
public class VoiceInfo
{
    public string name;
    public int numChannels = 1;
    public AudioClip[] clips;
    public bool allowCutoff;
    public float minInterval;
    public float volume = 1.0f;
    public float duckTime;
    public bool duckMusic;
    
    protected List<AudioSource> channels;
    protected int nextChannel; // the next channel to play a clip on
    protected int drops; // the number of times this voice group dropped the play request because the sound was already playing
    protected float lastPlayTime;

    // Accessors
    public int GetDropCount()
    {
        return drops;
    }

    // Initialize the audio sources
    public void Init(GameObject gameObject)
    {
        // Play and Duck index into channels, so Init must run first, with numChannels at least 1.
        channels = new List<AudioSource>();
        for (int i = 0; i < numChannels; ++i)
        {
            AudioSource source = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
            source.volume = volume;
            source.playOnAwake = false;
            channels.Add(source);
        }
    }

    // Plays a sound, or counts a drop if it couldn't
    public void Play()
    {
        // Only the next channel in the rotation is checked. A free channel elsewhere in the pool
        // does not prevent a drop.
        if (!channels[nextChannel].isPlaying || allowCutoff)
        {
            // Check the play interval
            if (Time.time - lastPlayTime > minInterval)
            {
                // The integer Random.Range excludes its upper bound, so any clip from 0 to
                // Length-1 can be picked. The clips array must not be empty.
                channels[nextChannel].clip = (clips[UnityEngine.Random.Range(0, clips.Length)]);
                channels[nextChannel].Play();
                // A voice with duckTime lowers the others. AudioMixer.Update skips voices with
                // duckTime above zero, so the voice that triggers ducking stays at full volume.
                if (duckTime > 0.0f)
                    AudioMixer.Duck(duckTime);
                lastPlayTime = Time.time;
                
                // Increment the curent channel index
                nextChannel = (nextChannel >= numChannels - 1) ? 0 : nextChannel + 1;
                return;
            }
        }

        // No channels were ready to play, or we did not wait long enough to replay this sound
        ++drops;
    }

    public void Duck(float percent)
    {
        for (int i = 0; i < numChannels; ++i)
        {
            // Volume 0.8 at percent 0.5 gives 0.4. At percent 1 it would be 0, but it is held at
            // s_minVolume (0.1), so ducked sounds never go fully silent.
            channels[i].volume = Mathf.Clamp(volume * (1.0f - percent), AudioMixer.s_minVolume, 1.0f);
        }
    }
}

/// <summary>
/// Scene-wide sound player that looks up voices by name. It ducks the other voices and optionally
/// the music while marked voices play.
/// </summary>
public class AudioMixer : MonoBehaviour
{
    public static float s_minVolume = 0.1f;

    private static AudioMixer s_instance;

    public bool m_showDebug;
    public float m_masterVolume;
    public float m_voicesVolumeScale;
    public float m_duckingAttack;
    public float m_duckingRelease;
    public VoiceInfo[] m_voices;

    // Ducking
    protected bool m_duckActive;
    protected float m_duckStartTime;
    protected float m_duckDuration;
    protected float m_duckPercent;
    protected bool m_duckMusic;

    protected Settings m_settings;

    // Object lifecycle
    void Awake()
    {
        useGUILayout = false;

        // Load the settings
        m_settings = Settings.Bind();
    }

    void Start()
    {
        // Find the max volume level
        float maxVolume = 0.0f;
        for (int i = 0; i < m_voices.Length; ++i)
        {
            maxVolume = Mathf.Max(maxVolume, m_voices[i].volume);
        }

        // Normalize and scale the volumes of all voice types
        for (int i = 0; i < m_voices.Length; ++i)
        {
            // The loudest voice becomes 1 before scaling. Volumes 0.5 and 2.0 with scale 0.8
            // become 0.2 and 0.8. This has to happen before Init, which copies volume into each
            // AudioSource.
            m_voices[i].volume /= maxVolume;
            m_voices[i].volume *= m_voicesVolumeScale;
        }

        // Initialize all the voice types
        for (int i = 0; i < m_voices.Length; ++i)
        {
            // The instance is assigned only after every voice is initialised. Before that,
            // GetInstance falls back to a scene search.
            m_voices[i].Init(gameObject);
        }

        // Assign the instance reference
        s_instance = this;
    }

    void Update()
    {
        // Handle ducking
        if (m_duckActive)
        {
            // The duck ramps 0 to 1 over m_duckingAttack, holds its last value until
            // m_duckDuration, then falls to 0 over m_duckingRelease. With attack 0.2, duration 1
            // and release 0.5: 0.5 at 0.1 s, 0.5 at 1.25 s, and it ends at 1.5 s.
            float delta = Time.time - m_duckStartTime;

            if (delta < m_duckingAttack)
            {
                // Attack
                m_duckPercent = Mathf.Clamp(delta / m_duckingAttack, 0.0f, 1.0f);
            }
            else if (delta >= m_duckDuration)
            {
                // Release
                float releaseDelta = Time.time - (m_duckStartTime + m_duckDuration);
                m_duckPercent = Mathf.Clamp(1.0f - (releaseDelta / m_duckingRelease), 0.0f, 1.0f);
                // Ducking stops only once the release has fully reached zero.
                m_duckActive = (m_duckPercent > 0.0f);
            }

            // Duck all the voice channels
            for (int i = 0; i < m_voices.Length; ++i)
            {
                if (m_voices[i].duckTime <= 0.0f)
                    m_voices[i].Duck(m_duckPercent);
            }

            // Ducking the music
            if (m_duckMusic)
            {
                MusicMixer musicMixer = MusicMixer.GetInstance();
                // The music follows the same curve and the same s_minVolume floor as the voices.
                musicMixer.audio.volume = Mathf.Clamp(1.0f - m_duckPercent, AudioMixer.s_minVolume, 1.0f);

                // The music flag is cleared only when the duck has fully released, so music
                // returns to volume 1 on the last pass.
                if (!m_duckActive)
                    m_duckMusic = false;
            }
        }
    }

    public static void DoGUI()
    {
        if (!s_instance)
        {
            Debug.LogError("AudioMixer.PlaySound: No AudioMixer instance found!");
            return;
        }

        // Do nothing if debugging is disabled
        if (!s_instance.m_showDebug)
            return;
    }

    /// <summary>
    /// Starts a duck, or extends a running one so that it lasts at least duration from now. It
    /// never shortens one.
    /// </summary>
    public static void Duck(float duration)
    {
        AudioMixer instance = GetInstance();
        if (!instance)
        {
            Debug.LogError("AudioMixer.Duck: No AudioMixer instance found!");
            return;
        }

        if (!instance.m_duckActive)
        {
            instance.m_duckActive = true;
            instance.m_duckStartTime = Time.time;
            instance.m_duckDuration = duration;
        }
        else
        {
            // A duck started 2 s ago with duration 3, hit again with duration 4, becomes max(3, 2
            // + 4) = 6.
            instance.m_duckDuration = Mathf.Max(instance.m_duckDuration, (Time.time - instance.m_duckStartTime) + duration);
        }
    }

    protected static AudioMixer GetInstance()
    {
        if (!s_instance)
            s_instance = (AudioMixer)GameObject.FindObjectOfType(typeof(AudioMixer));

        return s_instance;
    }

    public static float GetMasterVolume()
    {
        AudioMixer instance = GetInstance();
        if (!instance)
        {
            Debug.LogError("AudioMixer.GetMasterVolume: No AudioMixer instance found!");
            // Falls back to full volume when no mixer exists.
            return 1.0f;
        }

        return instance.m_masterVolume;
    }

    // Static functions
    public static void PlaySound(string name)
    {
        AudioMixer instance = GetInstance();
        if (!instance)
        {
            Debug.LogError("AudioMixer.PlaySound: No AudioMixer instance found!");
            return;
        }

        // If the sound volume is turned off or the requested sound is empty, then don't play anything
        if (name == string.Empty || !instance.m_settings.EnableSoundFX)
            return;

        // Get the voice info with the specified name
        for (int i = 0; i < instance.m_voices.Length; ++i)
        {
            // Names must match exactly. The first match wins, so a later voice with the same name
            // is never played.
            if (instance.m_voices[i].name == name)
            {
                instance.m_voices[i].Play();
                // The OR keeps an earlier music-duck request alive until the current duck
                // releases.
                instance.m_duckMusic = (instance.m_voices[i].duckMusic || instance.m_duckMusic);
                return;
            }
        }

        Debug.LogWarning("AudioMixer.PlaySound: Couldn't find sound '" + name + "'");
    }
}
