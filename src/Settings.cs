/*
 * Keeps the option toggles on one object that survives scene loads and stores them in a seven-byte
 * file, one byte per flag in field order. Awake loads the file, and Bind finds or creates the
 * shared instance.
 */
using System.IO;
using UnityEngine;

public class Settings : MonoBehaviour
{
public bool EnableMusic = true;
public bool EnableSoundFX = true;
public bool EnableHealthBars = true;
public bool EnableCameraShakes = true;
public bool EnableScorePopups = true;
public bool ShowFPS;
public bool ShowObjectManager;
protected string m_settingsFile;
private static Settings s_instance;
	
void Awake()
{
	DontDestroyOnLoad(this);
	useGUILayout = false;
	// persistentDataPath can't be read from a MonoBehaviour constructor or field initializer.
	m_settingsFile = Application.persistentDataPath + "/settings.dat";

	// Set before Load so a saved file overrides it, and with no file this is the value Save
	// writes.
	EnableMusic = !Application.isEditor;

	Debug.Log("Settings path is " + m_settingsFile);
	Load();
}

public static Settings Bind()
{
	if (s_instance==null)
	{
		Settings instance = (Settings)FindObjectOfType(typeof(Settings));  
		// AddComponent runs Awake at once, so a new instance has loaded its settings before Bind
		// returns.
		if (instance==null)
		{
			GameObject goInstance = new GameObject("Settings");
			instance = (Settings)goInstance.AddComponent(typeof(Settings));
		}
		
		s_instance = instance;
	}
	
	return s_instance;
}

public void Load()
{
	try
	{
		byte[] data = File.ReadAllBytes(m_settingsFile);
		// Any nonzero byte reads as true, and Save writes 1 or 0.
		EnableMusic = data[0]>0;
		EnableSoundFX = data[1]>0;
		EnableHealthBars = data[2]>0;
		EnableCameraShakes = data[3]>0;
		EnableScorePopups = data[4]>0;
		ShowFPS = data[5]>0;
		ShowObjectManager = data[6]>0;
	
		Debug.Log("Settings loaded from " + m_settingsFile);
	} 
	catch (FileNotFoundException)
	{
		// Writing the current values on first run means later loads find a file.
		Debug.Log("Settings file not found, creating a new one");
		Save();
	}
}

public void Save()
{
	byte[] data = new byte[7];
	data[0] = (byte)(EnableMusic?1:0);
	data[1] = (byte)(EnableSoundFX?1:0);
	data[2] = (byte)(EnableHealthBars?1:0);
	data[3] = (byte)(EnableCameraShakes?1:0);
	data[4] = (byte)(EnableScorePopups?1:0);
	data[5] = (byte)(ShowFPS?1:0);
	data[6] = (byte)(ShowObjectManager?1:0);
	File.WriteAllBytes(m_settingsFile, data);
	Debug.Log("Settings saved to " + m_settingsFile);
}
}
