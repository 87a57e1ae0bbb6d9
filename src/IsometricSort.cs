/*
 * Sets the object's depth each frame from its position. By default z = y + m_offset, so objects
 * higher on screen sit deeper. m_alwaysOnTop puts the object just past the camera's near clip
 * plane, and m_alwaysOnBottom pins z at 10. Sorting pauses while an attached ObjectNode is
 * inactive, and Start runs Update once so depth is right on the first frame.
 */
using UnityEngine;

public class IsometricSort : MonoBehaviour
{
	public bool m_alwaysOnTop = false;
	public bool m_alwaysOnBottom = false;
	/// <summary>
	/// Added to y in the default mode and to the near-plane depth in on-top mode; the gizmo marks y
	/// + m_offset.
	/// </summary>
	public float m_offset = 0f;
	protected ObjectNode m_node = null;
	protected Transform m_thisTransform = null;
	protected Camera m_camera = null;
	protected Transform m_cameraTransform = null;
	
	void Awake()
	{
		useGUILayout = false;
	}
	
	void OnDrawGizmosSelected()
	{
		// The cached transform is set only in Start, so the gizmo draws only in play mode.
		if(!Application.isPlaying) return;
		
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(m_thisTransform.position + new Vector3(0f, m_offset, 0f), 
				Vector3.one * 0.1f);
	}
	
	void Start()
	{
		m_node = (ObjectNode)GetComponent(typeof(ObjectNode));
		m_thisTransform = transform;
		m_camera = Camera.main;
		m_cameraTransform = m_camera.transform;
		
		Update (); // Call immediately
	}
	
	void Update()
	{
		if(m_node)
		{
			if(!m_node.isActive) return;
		}
	
		if(m_alwaysOnTop)
		{
		    m_thisTransform.position = new Vector3(
					m_thisTransform.position.x,
					m_thisTransform.position.y,
		            m_cameraTransform.position.z + m_camera.nearClipPlane + m_offset);
		}
	    else if(m_alwaysOnBottom)
		{
			m_thisTransform.position = new Vector3(
					m_thisTransform.position.x,
					m_thisTransform.position.y,
					10f);
		}
		else
		{
			m_thisTransform.position = new Vector3(
					m_thisTransform.position.x,
					m_thisTransform.position.y,
					m_thisTransform.position.y + m_offset);
		}
	}
}
