/*
 * A missile that waits parented to a unit until that unit reports a team, then takes the team's
 * look and detaches. SetWaypoints launches it: it first climbs, then steers in the x-y plane
 * toward the end point. It detonates when close enough or when Detonate is called. Detonation
 * fires the scene's nuke effect and damages every unit on the other team. It also flags every
 * other nuke to detonate, then destroys this object after m_cleanupDelay.
 */
using UnityEngine;

public class Nuke : MonoBehaviour
{
	public Team m_team = null;
	public float m_launchAccel = 0f;
	public float m_targetAccel = 0f;
	public float m_targetDelay = 0f;
	public float m_maxSpeed = 0f;
	protected Vector3 m_velocity = Vector3.zero;
	
	public DamageInfo m_damage;
	public float m_detonateDistance = 0f;
	protected bool m_manuallyDetonated = false;
	public GameObject m_impactFX = null;
	public float m_impactForce = 0f;
	public float m_impactVerticalBias = 0f;
	public bool m_directionalImpact = false;
	public GameObject m_downblastFX = null;
	
	public float m_cleanupDelay = 0f;
	protected bool m_readyToDestroy = false;
	protected float m_destroyTime = 0f;
	
	protected Scene m_scene = null;
	protected SpriteAnimator m_animator = null;
	protected Vector3 m_startPoint = Vector3.zero;
	protected Vector3 m_endPoint = Vector3.zero;
	protected bool m_inFlight = false;
	protected float m_launchTime = 0f;
	
	void Awake()
	{
		useGUILayout = false;
	}
	
	void Start()
	{
		m_scene = Scene.GetInstance();
	}
	
	void Update()
	{	
		// Retried every frame until the parent Unit returns a team. On success the nuke takes the
		// team material and sprite offsets, shows Idle frame 0, unparents, and activates its
		// ObjectNode, which also lets IsometricSort run.
		if(m_team == null)
		{
			// Grab team from Silo parent if not set
			m_team = ((Unit)transform.parent.GetComponent(typeof(Unit))).GetTeam();
			
			if(m_team != null)
			{
				renderer.material = m_team.GetMaterial();
				
				Vector2 offset = m_team.GetTextureOffset();
				Vector2 shadowOffset = m_team.GetShadowOffset();
				
				m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator));
				m_animator.SetOffsets(offset, shadowOffset);
				
				m_animator.SetAnimation("Idle");
				m_animator.SetFrame(0);
				
				transform.parent = null;
				
				ObjectNode node = (ObjectNode)GetComponent(typeof(ObjectNode));
				node.isActive = true;
			}
		}
	
		// Idle until SetWaypoints starts the flight.
		if(!m_inFlight) return;
		
		// Once detonated, the nuke only waits out the cleanup delay, so it never explodes twice.
		if(m_readyToDestroy)
		{
			if(Time.time - m_destroyTime >= m_cleanupDelay)
			{
				Destroy(gameObject);
			}
			return;
		}
		
		// Distance is measured in x-y only, so the depth that IsometricSort writes into z does not
		// affect it.
		if(m_manuallyDetonated || 
				(Vector2.Distance((Vector2)transform.position, 
				(Vector2)m_endPoint) < m_detonateDistance))
		{
			m_scene.ActivateNukeEffect();
			
			if(m_impactFX)
			{
				ObjectManager.InstantiateObject(m_impactFX, 
					transform.position, Quaternion.identity);
			}
			
			// Damage all enemy units
			System.Collections.Generic.List<Unit> enemies = 
					m_scene.GetOtherTeam(m_team).GetUnits();
			for(int i = 0; i < enemies.Count; i++)
			{
				// Calculate impact force
				Vector3 impactForce = Weapon.CalculateImpactForce(
					enemies[i].transform.position, 
					transform.position, 
					m_impactForce, m_impactVerticalBias,
					m_directionalImpact);
				
				enemies[i].TakeDamage(m_damage, null, impactForce);
			}
			
			// Detonate all nukes
			Nuke[] nukes = (Nuke[])FindObjectsOfType(typeof(Nuke));
			foreach(Nuke nuke in nukes)
			{
				if(nuke != this)
				{
					nuke.Detonate();
				}
			}
			
			m_readyToDestroy = true;
			m_destroyTime = Time.time;
		}
		else
		{
			// For the first m_targetDelay seconds after launch it accelerates straight up.
			if(Time.time - m_launchTime < m_targetDelay)
			{
				// Climb into the air
				m_velocity = Vector3.ClampMagnitude(
						m_velocity + Vector3.up * m_launchAccel * Time.deltaTime,
						m_maxSpeed);
			}
			else
			{
				// Target the end position
				m_velocity = Vector3.ClampMagnitude(
						m_velocity + (Vector3)((Vector2)m_endPoint - (Vector2)transform.position).normalized * m_targetAccel * Time.deltaTime,
						m_maxSpeed);
			}
			
			// Update velocity
			transform.position += m_velocity * Time.deltaTime;
			// Points the sprite's up axis along its direction of travel while facing along world
			// forward.
			transform.rotation = Quaternion.LookRotation(Vector3.forward, m_velocity);
		}
	}
	
	public void Detonate()
	{
		m_manuallyDetonated = true;
	}
	
	public bool HasLaunched()
	{
		return m_inFlight;
	}
	
	/// <summary>
	/// Starts the flight, switches the sorter to always-on-top, turns on the smoke trail, and
	/// spawns the downblast half the object's height below its position.
	/// </summary>
	public void SetWaypoints(Vector3 startPoint, Vector3 endPoint)
	{
		m_startPoint = startPoint;
		m_endPoint = endPoint;
		m_inFlight = true;
		m_launchTime = Time.time;
		
		IsometricSort sorter = (IsometricSort)GetComponent(typeof(IsometricSort));
		sorter.m_alwaysOnTop = true;
		sorter.m_offset = 0f;
		
		Transform smokeTrail = transform.Find("SmokeTrail");
		if(smokeTrail)
		{
			ParticleEmitter trailGenerator = 
					(ParticleEmitter)smokeTrail.GetComponent(typeof(ParticleEmitter));
			trailGenerator.emit = true;
			Debug.Log(name + " enabled smoke trail");
		}
		else
		{
			Debug.LogError(name + " doesn't have a SmokeTrail parented to it");
		}
		
		Instantiate(m_downblastFX, 
				transform.position + new Vector3(0f, -transform.localScale.y * 0.5f, 0f), 
				Quaternion.identity);
	}
}
