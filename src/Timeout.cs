/*
 * Stops the particle emitter once m_duration seconds have passed since Start; the flag makes this
 * happen only once.
 */
using UnityEngine;
public class Timeout : MonoBehaviour
{
	public float m_duration;

	protected float m_birthTime;
	protected bool m_hasTimedOut = false;

	void Start()
	{
		m_birthTime = Time.time;
	}

	void Update()
	{
		if (!m_hasTimedOut && (Time.time - m_birthTime) >= m_duration)
		{
			ParticleEmitter emitter = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));
			emitter.emit = false;
			m_hasTimedOut = true;
		}
	}
}
