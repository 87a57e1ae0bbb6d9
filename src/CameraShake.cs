using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private static CameraShake s_instance;
    public static float s_baseOrthographicSize;

    public bool m_useDebug;
    public int m_maxKicks;
    public float m_frequency;
    public float m_translateScale;
    public float m_rotateScale;
    public float m_zoomScale;
    public float m_testStrength;
    public float m_testDuration;

    protected Settings m_settings;
    protected CameraKick[] m_kicks;
    protected bool m_enabled;

    // Object lifecycle 
    void Awake()
    {
        useGUILayout = false;

        // Initialize the camera and background size
        s_baseOrthographicSize = Screen.height / 64.0f / 2.0f;
        // The base size is half the screen height in 64-pixel units, so a 768-pixel-high screen
        // gives 6.
        Camera.main.orthographicSize = s_baseOrthographicSize;

        // Scale the vignette so it completely fills the background
        Transform vignetteTransform = transform.Find("Vignette");
        if (vignetteTransform != null)
        {
            // The orthographic size is half the view height, so the full height is size * 2 and
            // the width is that times the aspect ratio.
            vignetteTransform.localScale = new Vector3(s_baseOrthographicSize * 2.0f * Camera.main.aspect, s_baseOrthographicSize * 2.0f, 0.1f);
        }

        // Scale the background so it completely fills the page
        GameObject backgroundObj = GameObject.FindWithTag("Background");

        if (backgroundObj == null)
        {
            Debug.LogError("Couldn't find an object with the 'Background' tag");
        }
        else
        {
            // The negative y scale flips the background vertically while still filling the view.
            backgroundObj.transform.localScale = new Vector3(s_baseOrthographicSize * 2.0f * Camera.main.aspect, s_baseOrthographicSize * -2.0f, 0.1f);
        }

        // Scale the horizon so it completely fills the background
        GameObject horizonObj = GameObject.FindWithTag("Horizon");

        if (horizonObj == null)
        {
            Debug.LogError("Couldn't find an object with the 'Horizon' tag");
        }
        else
        {
            horizonObj.transform.localScale = new Vector3(s_baseOrthographicSize * -2.0f * Camera.main.aspect, s_baseOrthographicSize / 3.0f * -1.0f, 0.1f);
            // The horizon is a sixth of the view height and sits against the top edge. With size 6
            // its height is 2 and its centre y is 6 - 1 = 5.
            horizonObj.transform.position = new Vector3(horizonObj.transform.position.x, s_baseOrthographicSize - Mathf.Abs(horizonObj.transform.localScale.y * 0.5f), horizonObj.transform.position.z);
        }
    }

    void Start()
    {
        // The number of kick slots is fixed here. Zeroed slots have duration 0 and never add
        // strength.
        m_kicks = new CameraKick[m_maxKicks];

        // Load the settings
        m_settings = Settings.Bind();

        m_enabled = true;
    }

    void Update()
    {
        // If taht object is disabled, then don't try to shake anything
        if (!m_settings.EnableCameraShakes || !m_enabled)
            return;
        
        // Trigger a camera shake for debugging
        if (m_useDebug)
        {
            if (Input.anyKeyDown)
            {
                switch (Input.inputString)
                {
                    case "z": AddKick(m_testStrength, m_testDuration); break;
                }
            }
        }

        // Add up the strengths of all the kicks
        float strength = 0.0f;
        // Strengths add up, each fading linearly. A strength-2 kick halfway through its duration
        // contributes 1.
        for (int i = 0; i < m_maxKicks; ++i)
        {
            if (Time.time - m_kicks[i].startTime < m_kicks[i].duration)
            {
                // Fade the strength of the kick over time.
                float deltaTime = (Time.time - m_kicks[i].startTime) / m_kicks[i].duration;
                strength += m_kicks[i].strength * (1.0f - deltaTime);
            }
        }

        // Offset the camera
        float offset = Mathf.Sin(Time.time * 2.0f * Mathf.PI * m_frequency) * strength;
        // The offset oscillates at m_frequency cycles per second. The x position is replaced
        // rather than added, so the camera always rests at x 0. The zoom uses the absolute offset,
        // so the view only ever shrinks below the base size.
        transform.position = new Vector3(offset * m_translateScale, transform.position.y, transform.position.z);
        transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, offset * m_rotateScale));
        Camera.main.orthographicSize = s_baseOrthographicSize - Mathf.Abs(offset * m_zoomScale);
    }

    /// <summary>
    /// Writes into the first slot that has expired or holds a weaker kick. If every slot is active
    /// and at least as strong, the new kick is dropped.
    /// </summary>
    public static void AddKick(float strength, float duration)
    {
        if (s_instance == null)
            s_instance = (CameraShake)GameObject.FindObjectOfType(typeof(CameraShake));

        if (s_instance == null)
        {
            Debug.LogError("Couldn't find a CameraShake in the scene");
            return;
        }

        // Find an open camera kick channel
        CameraKick kick;
        kick.strength = strength;
        kick.duration = duration;
        kick.startTime = Time.time;

        for (int i = 0; i < s_instance.m_maxKicks; ++i)
        {
            // Camera kicks are now interruptable, so if the existing kick is weaker than a new one, then 
            // replace it.
            if (Time.time - s_instance.m_kicks[i].startTime >= s_instance.m_kicks[i].duration ||
                s_instance.m_kicks[i].strength < strength)
            {
                s_instance.m_kicks[i] = kick;
                break;
            }
        }
    }

    public static void Enable(bool tf)
    {
        if (s_instance == null)
            s_instance = (CameraShake)GameObject.FindObjectOfType(typeof(CameraShake));

        if (tf == false)
        {
            // Turned off, so reset all shake definitions
            CameraKick kick;
            kick.strength = 0;
            kick.duration = 0;
            kick.startTime = 0;
            for (int i = 0; i < s_instance.m_maxKicks; ++i)
            {
                s_instance.m_kicks[i] = kick;
            }

            // Then reset the camera
            s_instance.transform.position = new Vector3(0.0f, 0.0f, s_instance.transform.position.z);
            s_instance.transform.rotation = Quaternion.identity;
            Camera.main.orthographicSize = s_baseOrthographicSize;
        }

        s_instance.m_enabled = tf;
    }
}
