/*
 * Routes mouse or touch input to game objects by SendMessage and draws an optional frame-rate
 * overlay. Update reads touches on the iPhone player and the mouse everywhere else. On a press,
 * the first hit collider tagged "Touchable" becomes that pointer's receiver, or the scene's own
 * object if none is, and it gets OnTouchStart. The same receiver then gets OnTouchDrag and
 * OnTouchEnd until release. Receivers are kept per fingerId in m_touchObjects, or in m_mouseObject
 * for the mouse (fingerId -1), and ReassignTouch can redirect a live pointer. Start must have
 * found the scene and settings before Update and OnGUI can do their work.
 */
using UnityEngine;

public class InputDevice : MonoBehaviour
{
	/// <summary>
	/// The first InputDevice to wake becomes the instance that the static ReassignTouch works on;
	/// later ones leave it unchanged.
	/// </summary>
	public static InputDevice s_instance = null;
	
	public GUISkin m_guiSkin = null;
	public bool m_showTouchDebug = false;
	/// <summary>
	/// Sets the size of m_touchObjects when Awake runs; touches whose fingerId is at or above this
	/// value are ignored.
	/// </summary>
	public int m_maxTouches = 5;
	public float m_touchRadius = 0f;
	
	/// <summary>
	/// Previous frame's mouse position, so each mouse message's deltaPosition is the movement over
	/// one frame.
	/// </summary>
	protected Vector3 m_lastMousePosition = Vector3.zero;
	/// <summary>
	/// Time of the last mouse OnTouchStart or OnTouchDrag, so deltaTime is the gap since the
	/// previous mouse message.
	/// </summary>
	protected float m_lastMouseDragTime = 0f;
	/// <summary>
	/// Receiver of the current mouse press; null while no press is being tracked.
	/// </summary>
	protected GameObject m_mouseObject = null;
	/// <summary>
	/// One receiver slot per fingerId, cleared when that finger ends or is cancelled.
	/// </summary>
	protected GameObject[] m_touchObjects = null;
	
	protected Shell m_shell = null;
	protected Scene m_scene = null;
	protected Settings m_settings = null;
	
	protected int m_averageFPS = 0;
	protected int m_shortLowFPS = 0;
	protected int m_longLowFPS = 0;
	protected float m_lastShortFPSReset = 0f;
	protected float m_lastLongFPSReset = 0f;
	protected float m_desiredFPS = 30f;
	protected Texture2D m_meterTexture = null;
	
	void Awake()
	{
		if(s_instance == null)
		{
			s_instance = this;
		}
		
		m_touchObjects = new GameObject[m_maxTouches];
		
		// Backdating the reset times by 4 and 29 seconds makes both windows first restart about
		// one second after Awake, then every 5 and 30 seconds.
		m_lastShortFPSReset = Time.time - 4f;
		m_lastLongFPSReset = Time.time - 29f;
		// A one-pixel, half-transparent white texture that GUI.color tints to draw every meter bar
		// and marker.
		m_meterTexture = new Texture2D(1, 1);
		m_meterTexture.SetPixel(0, 0, new Color(1f, 1f, 1f, 0.5f));
		m_meterTexture.Apply();
		
		// Turns off the layout pass for this script's OnGUI, which here draws with explicit Rects.
		useGUILayout = false;
	}
	
	void OnDrawGizmos()
	{
		// Shows where each touch's sphere cast lands, using the same radius and 100-unit range
		// that UpdateTouch uses to pick targets.
		if(m_showTouchDebug)
		{
			foreach(Touch touch in Input.touches)
			{
				RaycastHit hit;
				Ray ray = Camera.main.ScreenPointToRay(touch.position);
				if(Physics.SphereCast(ray, m_touchRadius, out hit, 100f))
				{
					Gizmos.color = Color.green;
					Gizmos.DrawWireSphere(hit.point, m_touchRadius);
				}
			}
		}
	}
	
	void OnGUI()
	{
		// Everything drawn here and by Shell and Scene is laid out for 1024x768 and scaled to the
		// screen: on 2048x1536 both ratios are 2, so a Rect at x=80 lands at pixel 160.
		float widthRatio = Screen.width / 1024.0f;
		float heightRatio = Screen.height / 768.0f;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, 
			new Vector3(widthRatio, heightRatio, 1f));
		
		if(m_shell)
		{
			m_shell.DoOnGUI();
		}
		
		if(m_scene)
		{
			m_scene.DoOnGUI();
		}
		
		if(m_settings.ShowFPS)
		{
			GUI.skin = m_guiSkin;
			
			// Rate from the last frame alone, truncated: a deltaTime of 0.04 gives 25.
			int fps = (int)((1.0f) / Time.deltaTime);
			// Each frame halves the weight of older samples: an average of 30 followed by frames
			// of 20 gives 25, then 22 with integer division.
			m_averageFPS = (m_averageFPS + fps) / 2;
			
			// When 5 seconds have passed, the window restarts from the current frame's rate.
			if(Time.time - m_lastShortFPSReset >= 5.0f)
			{
				m_shortLowFPS = fps;
				m_lastShortFPSReset = Time.time;
			}
			else
			{
				// Keeps the lowest rate seen since the last reset.
				m_shortLowFPS = Mathf.Min(fps, m_shortLowFPS);
			}
			
			if(Time.time - m_lastLongFPSReset >= 30.0f)
			{
				m_longLowFPS = fps;
				m_lastLongFPSReset = Time.time;
			}
			else
			{
				m_longLowFPS = Mathf.Min(fps, m_longLowFPS);
			}
			
			// Each label turns yellow when its value is below m_desiredFPS.
			GUI.color = (fps < m_desiredFPS ? Color.yellow : Color.white);
			GUI.Label(new Rect(80f, 30f, 200f, 100f), "FPS: " + fps);
			GUI.color = (m_averageFPS < m_desiredFPS ? Color.yellow : Color.white);
			GUI.Label(new Rect(180f, 30f, 200f, 100f), "AVG: " + m_averageFPS);
			GUI.color = (m_shortLowFPS < m_desiredFPS ? Color.yellow : Color.white);
			GUI.Label(new Rect(280f, 30f, 200f, 100f), "5s: " + m_shortLowFPS);
			GUI.color = (m_longLowFPS < m_desiredFPS ? Color.yellow : Color.white);
			GUI.Label(new Rect(380f, 30f, 200f, 100f), "30s: " + m_longLowFPS);
			
			float graphWidth = Screen.width - 80f;
			// The fraction of the desired rate, capped at 1: at 15 fps against 30 it is 0.5, so
			// the white bar fills half of graphWidth and black fills the rest. Max keeps the
			// divisor at least 1.
			float meterRatio = 
					Mathf.Min(fps, m_desiredFPS) / 
					(Mathf.Max(m_desiredFPS, 1f));
			GUI.color = Color.white;
			GUI.Label(new Rect(0f, 0f, 80f, 20f), "FPS/AVG");
			GUI.DrawTexture(new Rect(80f, 0, 
					meterRatio * graphWidth, 10f), m_meterTexture);
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(80f + meterRatio * graphWidth, 0, 
					graphWidth - meterRatio * graphWidth, 10f), m_meterTexture);
				
			// The second row, at y=10, shows the running average in gray.
			meterRatio = Mathf.Min(m_averageFPS, m_desiredFPS) / 
					(Mathf.Max(m_desiredFPS, 1f));
			GUI.color = Color.gray;
			GUI.DrawTexture(new Rect(80f, 10, 
					meterRatio * graphWidth, 10f), m_meterTexture);
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(80f + meterRatio * graphWidth, 10, 
					graphWidth - meterRatio * graphWidth, 10f), m_meterTexture);
					
			// The 5-second and 30-second lows are drawn as 4-wide markers across both rows. Red is
			// drawn last, so it covers yellow when the two are equal.
			meterRatio = Mathf.Min(m_shortLowFPS, m_desiredFPS) / 
					(Mathf.Max(m_desiredFPS, 1f));
			GUI.color = Color.yellow;
			GUI.DrawTexture(new Rect(80f + meterRatio * graphWidth, 0, 
					4f, 20f), m_meterTexture);
					
			meterRatio = Mathf.Min(m_longLowFPS, m_desiredFPS) / 
					(Mathf.Max(m_desiredFPS, 1f));
			GUI.color = Color.red;
			GUI.DrawTexture(new Rect(80f + meterRatio * graphWidth, 0, 
					4f, 20f), m_meterTexture);
		}
		
		if(m_showTouchDebug)
		{
			foreach(Touch touch in Input.touches)
			{
				GUI.Label(new Rect(2 * (Screen.width / 3), (touch.fingerId * 20), 
						Screen.width / 3, 20f), 
					"Touch " + touch.fingerId + "\t" + touch.position + "\t" + touch.phase);
			}
		}
	}
	
	/// <summary>
	/// Redirects a live pointer to target and sends it OnTouchStart with the given TouchInfo, so
	/// later drag and end messages for that finger go to target. A fingerId of -1 means the mouse,
	/// and ids at or above m_maxTouches are dropped.
	/// </summary>
	public static void ReassignTouch(TouchInfo touch, GameObject target)
	{
		if(s_instance == null)
		{
			Debug.LogError("ReassignTouch failed: There is no InputDevice in the scene!");
			return;
		}
		
		if(touch.fingerId >= s_instance.m_maxTouches)
		{
			return;
		}
		
		if(touch.fingerId == -1)
		{
			s_instance.m_mouseObject = target;
			s_instance.m_mouseObject.SendMessage(
					"OnTouchStart", touch,
					SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			s_instance.m_touchObjects[touch.fingerId] = target;
			s_instance.m_touchObjects[touch.fingerId].SendMessage(
					"OnTouchStart", touch, 
					SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void Start()
	{
		// Update returns early until m_scene is set, and OnGUI reads m_settings, so both depend on
		// this running first.
		m_scene = Scene.GetInstance();
		m_shell = (Shell)FindObjectOfType(typeof(Shell));
		
		m_settings = Settings.Bind();
	}
	
	void Update()
	{
		if(!m_scene) return;
		
		// Only the iPhone player reads touches; every other platform, the editor included, drives
		// input with the mouse.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			UpdateTouch();
		}
		else
		{
			UpdateMouse();
		}
	}
	
	/// <summary>
	/// Emulates one touch with the left button. Because of the else-if chain, the press frame sends
	/// only OnTouchStart, and held and release frames act only while a receiver is set.
	/// </summary>
	protected void UpdateMouse()
	{
		RaycastHit hit;
		if(Input.GetMouseButtonDown(0))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			// A press sends nothing unless it hits some collider within 100 units; an untagged hit
			// falls back to the scene object.
			if(Physics.Raycast(ray, out hit, 100f))
			{
				bool hasReceiver = false;
				
				if(hit.collider.gameObject)
				{
					if(hit.collider.gameObject.tag == "Touchable")
					{
						m_mouseObject = hit.collider.gameObject;
						hasReceiver = true;
					}
				}
				
				if(!hasReceiver)
				{
					m_mouseObject = m_scene.gameObject;
					hasReceiver = true;
				}
				
				if(hasReceiver)
				{
					TouchInfo mouseDrag = new TouchInfo();
					mouseDrag.fingerId = -1;
					mouseDrag.position = Input.mousePosition;
					mouseDrag.deltaPosition = (Input.mousePosition - m_lastMousePosition);
					mouseDrag.tapCount = 1;
					m_mouseObject.SendMessage(
							"OnTouchStart", mouseDrag,
							SendMessageOptions.DontRequireReceiver);
					m_lastMouseDragTime = Time.time;
				}
			}
		}
		else if(Input.GetMouseButtonUp(0) && (m_mouseObject != null))
		{
			TouchInfo mouseDrag = new TouchInfo();
			mouseDrag.fingerId = -1;
			mouseDrag.position = Input.mousePosition;
			mouseDrag.deltaPosition = (Input.mousePosition - m_lastMousePosition);
			mouseDrag.deltaTime = Time.time - m_lastMouseDragTime;
			mouseDrag.tapCount = 1;
			mouseDrag.phase = TouchPhase.Ended;
			m_mouseObject.SendMessage(
					"OnTouchEnd", mouseDrag,
					SendMessageOptions.DontRequireReceiver);
			// Clearing the receiver stops drag messages until the next press.
			m_mouseObject = null;
		}
		else if(Input.GetMouseButton(0) && (m_mouseObject != null))
		{
			TouchInfo mouseDrag = new TouchInfo();
			mouseDrag.fingerId = -1;
			mouseDrag.position = Input.mousePosition;
			mouseDrag.deltaPosition = (Input.mousePosition - m_lastMousePosition);
			mouseDrag.deltaTime = Time.time - m_lastMouseDragTime;
			mouseDrag.tapCount = 1;
			mouseDrag.phase = TouchPhase.Moved;
			m_mouseObject.SendMessage(
					"OnTouchDrag", mouseDrag,
					SendMessageOptions.DontRequireReceiver);
			m_lastMouseDragTime = Time.time;
		}
		
		// Updated every frame, even with the button up, so a press's deltaPosition covers only the
		// last frame.
		m_lastMousePosition = Input.mousePosition;
	}
	
	protected void UpdateTouch()
	{
		foreach(Touch touch in Input.touches)
		{
			if(touch.fingerId >= m_maxTouches) continue;
			
			switch(touch.phase)
			{
				case TouchPhase.Began:
					bool hasReceiver = false;
					
					// Whichever Touchable collider comes first in the returned array wins.
					RaycastHit[] hits = Physics.SphereCastAll(
						Camera.main.ScreenPointToRay(touch.position), m_touchRadius, 100f);
					for(int i = 0; i < hits.Length; i++)
					{
						if(!hits[i].collider.gameObject) continue;
					
						if(hits[i].collider.gameObject.tag == "Touchable")
						{
							m_touchObjects[touch.fingerId] = hits[i].collider.gameObject;
							hasReceiver = true;
							break;
						}
					}
					
					if(!hasReceiver)
					{
						m_touchObjects[touch.fingerId] = m_scene.gameObject;
						hasReceiver = true;
					}
					
					if(hasReceiver)
					{
						m_touchObjects[touch.fingerId].SendMessage(
								"OnTouchStart", (TouchInfo)touch,
								SendMessageOptions.DontRequireReceiver);
					}
					break;
					
				case TouchPhase.Moved:
					// Only fingers whose Began recorded a receiver get drags; Stationary touches
					// send nothing.
					if(m_touchObjects[touch.fingerId] != null)
					{
						m_touchObjects[touch.fingerId].SendMessage(
								"OnTouchDrag", (TouchInfo)touch,
								SendMessageOptions.DontRequireReceiver);
					}
					break;
					
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if(m_touchObjects[touch.fingerId] != null)
					{
						m_touchObjects[touch.fingerId].SendMessage(
								"OnTouchEnd", (TouchInfo)touch,
								SendMessageOptions.DontRequireReceiver);
						// Frees the slot so a reused fingerId starts clean on its next Began.
						m_touchObjects[touch.fingerId] = null;
					}
					break;
			}
		}
	}
}
