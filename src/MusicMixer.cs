/*
 * Plays random tracks from m_playlist on the attached audio source while Settings enables music
 * and Play has been called. Whenever the source goes idle, Update picks a new random clip that
 * differs from the last one unless there is only one clip. If music is disabled or playback is
 * off, it stops the source. The static Play and Stop find the mixer lazily.
 */
using UnityEngine;

public class MusicMixer : MonoBehaviour
{
	// Static members
	private static MusicMixer s_instance = null;
	
	public bool m_autoStart = false;
	
	public AudioClip[] m_playlist;
	/// <summary>
	/// -1 before the first track, so the first random pick is never rejected.
	/// </summary>
	protected int m_currentIndex = -1;
	protected bool m_enablePlaylist = true;
	
	protected bool m_isPlaying = false;
	
	protected Settings m_settings = null;
	
	void Awake()
	{
		useGUILayout = false;
	}
	
	void Start()
	{
		m_settings = Settings.Bind();
	
		if(m_autoStart)
		{
			Play();
		}
	}
	
	void Update()
	{
		if(!audio || !m_enablePlaylist) return;
		
		if(m_settings.EnableMusic && m_isPlaying)
		{
			if(!audio.isPlaying)
			{
				int newIndex = -1;
				do
				{
					newIndex = Random.Range(0, m_playlist.Length);
				}
				while(m_playlist.Length > 1 && newIndex == m_currentIndex);
				
				// Guards an empty playlist: Random.Range(0, 0) returns 0, which fails this check,
				// so nothing plays.
				if((newIndex >= 0) && (newIndex < m_playlist.Length))
				{
					m_currentIndex = newIndex;
					audio.clip = m_playlist[m_currentIndex];
					audio.Play();
				}
			}
		}
		else
		{
			audio.Stop();
		}
	}
	
	public void EnablePlaylist(bool tf)
	{
		m_enablePlaylist = tf;
	}
	
	// Static Methods
	public static MusicMixer GetInstance()
	{
		if(!s_instance)
		{
			s_instance = (MusicMixer)FindObjectOfType(typeof(MusicMixer));
		}
		
		return s_instance;
	}
	
	/// <summary>
	/// Only sets the flag; the next Update starts a clip once the source is idle.
	/// </summary>
	public static void Play()
	{
		MusicMixer mixer = GetInstance();
		mixer.m_isPlaying = true;
	}
	
	public static void Stop()
	{
		MusicMixer mixer = GetInstance();
		mixer.m_isPlaying = false;
		mixer.audio.Stop();
	}
}
