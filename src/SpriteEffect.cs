/*
 * Plays a named animation on start and destroys the object through ObjectManager.DestroyObject
 * once m_lifetime seconds pass while its node is active.
 */
using UnityEngine;
public class SpriteEffect : MonoBehaviour
{
	public float m_lifetime;
	public string m_animationName;
	
	protected float m_spawnTime;
	protected ObjectNode m_node;
	protected SpriteAnimator m_animator;

	void Awake()
	{
		useGUILayout = false;
	}

	void Start()
	{
		m_spawnTime = Time.time;
		m_node = (ObjectNode)GetComponent(typeof(ObjectNode));
		m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator));
		m_animator.SetAnimation(m_animationName);
	}
	
	void Update()
	{
		if (m_node.isActive && (Time.time - m_spawnTime) >= m_lifetime)
			ObjectManager.DestroyObject(m_node);
	}

	public void event_DisableObject()
	{
	}

	public void event_RefreshObject()
	{
		// Restarts the lifetime clock and rewinds the animation, so a refreshed object lives its
		// full m_lifetime again.
		m_spawnTime = Time.time;
		m_animator.SetFrame(0);
	}
}
