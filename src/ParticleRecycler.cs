/*
 * Returns a pooled particle object to ObjectManager after maxEnergy seconds of emitting, and stops
 * or restarts its emitter when the pool disables or reuses it.
 */
using UnityEngine;

public class ParticleRecycler : MonoBehaviour
{
	protected ParticleEmitter m_emitter;
	protected ObjectNode m_objectNode;
	protected float m_birthTime;

	void Awake()
	{
		useGUILayout = false;
	}

	// Use this for initialization
	void Start ()
	{
		m_emitter = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));
		m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
		m_birthTime = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!m_objectNode.isActive) return;
		// For example, with a maxEnergy of 2, the object is recycled on the first Update at least
		// 2 seconds after its birth or its last refresh.
		if(m_emitter.emit && Time.time - m_birthTime >= m_emitter.maxEnergy)
		{
			ObjectManager.DestroyObject(m_objectNode);
		}
	}
	
	public void event_DisableObject()
	{
		m_emitter.ClearParticles();
		m_emitter.emit = false;
	}
	
	public void event_RefreshObject()
	{
		m_emitter.emit = true;
		// Resetting the birth time restarts the lifetime countdown for the reused instance.
		m_birthTime = Time.time;
		m_emitter.ClearParticles();
		m_emitter.Emit();
	}
};
