using UnityEngine;
using System.Collections.Generic;

public class Unit : MonoBehaviour
{
	static public int s_healthBarSize = 2;
	static public int s_unitId = 1;

	// important links
	protected Scene			m_scene							= null;
	protected bool			m_hasStarted					= false;
	
	// identification
	public UnitType			m_type							= UnitType.Undefined;
	public string			m_description					= null;
	
	// flight?
	public bool				m_isAirborne					= false;
	
	// reward
	public int				m_scoreValue					= 0;

	// health
	protected float			m_health						= 100.0f;
	protected float			m_initialHealth					= 0;
	
	// team affiliation
	protected Team			m_team							= null;
	protected Team			m_targetTeam					= null;	// workaround since we can't set up team reference fields in the inspector
	
	// target selection and shooting
	protected Unit			m_target						= null;
	protected float			m_targetSelectInterval			= 1;
	protected float			m_lastTargetSelectTime			= 0;
	
	// accumulated kills
	protected int			m_kills							= 0;
	
	// paused?
	protected bool			m_isPaused						= false;
	protected float			m_pausedTime					= 0;

	// health bar
	public Texture			m_healthBarTexture				= null;
	public Vector2			m_healthBarOffset				= new Vector2(0, 0);
	public int				m_healthBarWidth				= 0;
	protected float			m_healthBarDisplayTime			= 3.0f;
	protected float			m_healthBarFadeTime				= 0.5f;
	protected float			m_lastDamageTime				= 0;
	
	// need a flag for whether or not we get the material from the team
	// (since we'll extend this class for the non-team creatures)
	public bool				m_getMaterialFromTeam			= false;
	
	// animation
	protected SpriteAnimator	m_animator					= null;
	
	// flippin
	protected bool			m_isFacingLeft					= false;
	public bool				m_facingByTeam					= false;
	public bool				m_facingByTarget				= false;
	
	// hat
	public bool				m_hasHat						= false;
	protected SpriteAnimator	m_hatAnimator				= null;
	
	// audio
	public string			m_birthSound					= null;
	public string			m_deathSound					= null;
	
	// "camera shake" feedback
	public float			m_birthShakeStrength			= 0;
	public float			m_birthShakeDuration			= 0;
	public float			m_deathShakeStrength			= 0;
	public float			m_deathShakeDuration			= 0;
	
	// debris
	public bool				m_disableDebris					= false;
	public	DebrisSet[]		m_debris						= null;
	
	// gameobject to instantiate on death
	public GameObject		m_deathFX						= null;
	
	// death
	public float			m_deathCleanupDelay				= 0;
	protected float			m_timeDied						= 0;
	protected bool			m_deathRequested				= false;
	protected Vector3		m_deathImpactForce				= new Vector3(0, 0, 0);	// x and y in world units
	
	// movement
	public float			m_moveSpeed						= 0;
	protected Vector2		m_velocity						= new Vector2(0, 0);
	protected Repulsor		m_repulsor						= null;
	
	// weapon
	public string			m_shootSound					= null;
	public float			m_shootRange					= 0;
	public bool				m_shootForwardOnly				= false; // for HQs and towers
	public float			m_shotsPerSecond				= 0;
	public Weapon			m_weaponType					= null;
	public Vector2			m_shotPixelOffset				= new Vector2(0, 0);
	public Vector2			m_incomingShotOffset			= new Vector2(0, 0);
	protected float			m_lastShootTime					= 0;
	
	// structures
	public Unit				m_buildUnit						= null;
	public Unit				m_buildSpecialUnit				= null;
	public float			m_buildInterval					= 0;
	public int				m_buildSpecialEveryNth			= 0;
	protected float			m_lastBuildTime					= 0;
	protected int			m_unitsBuiltThisCycle			= 0;
	public Vector2			m_buildOffset					= new Vector2(0, 0);
	
	// shadows
	protected MeshRenderer	m_meshRenderer					= null;
	protected MeshRenderer	m_shadowRenderer				= null;
	
	// recycling
	protected ObjectNode	m_objectNode					= null;

	void Awake()
	{
		useGUILayout = false;
		m_meshRenderer = (MeshRenderer)this.GetComponent(typeof(MeshRenderer));
	}
	
	void OnDrawGizmosSelected()
	{
		if (!Application.isPlaying) return;
		
		Color oldColor = Gizmos.color;
		
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, m_shootRange);
		
		// draw shot origin
		Gizmos.DrawWireCube(transform.position + GetTargetOffset(), Vector3.one * 0.1f);
		
		Gizmos.color = oldColor;
	}

	// Use this for initialization
	void Start()
	{
		// Each instance gets a unique, increasing numeric suffix. This keeps recycled and cloned
		// units distinguishable by name.
		name = name.Replace("(Clone)", " ") + s_unitId++;

		m_initialHealth		= m_health;
		
		if (m_type == UnitType.Undefined)
		{
			Debug.LogError(name+" unit type isn't set");
		}

		// get references
		m_scene				= Scene.GetInstance();
		m_animator			= (SpriteAnimator)GetComponent(typeof(SpriteAnimator));
		m_objectNode		= (ObjectNode)GetComponent(typeof(ObjectNode));
		m_repulsor			= (Repulsor)GetComponent(typeof(Repulsor));
		
		// get shadow if any
		Transform shadowTransform = transform.Find("Shadow");
		if (shadowTransform)
		{
			m_shadowRenderer = (MeshRenderer)(shadowTransform.gameObject.GetComponent(typeof(MeshRenderer)));
		}
		
		m_animator.SetAnimation("Idle");
		
		// scale health bar
		m_healthBarWidth = (int)(m_healthBarWidth * (1024f / Screen.width));

		if (m_targetTeam != null)
		{
			SetDeferredTeam();
			m_targetTeam = null;
		}
		
		if (m_team)
		{
			m_team.RegisterUnit(this);
		}
		else if (m_scene)
		{
			m_scene.RegisterUnit(this);
		}
		
		// If the object manager is not ready yet, the birth refresh is left to the manager's own
		// refresh event.
		if (ObjectManager.IsReady())
		{
			// kick off birth procedure
			event_RefreshObject();
		}
		
		m_hasStarted = true;
	}
	
	// Update is called once per frame
	void Update()
	{
		if (!m_objectNode.isActive) return;

		// A paused unit skips every timer here. Pause shifts the stored timestamps when it
		// resumes, so no interval expires during the pause.
		if (m_isPaused) return;
		
		// if a team was set after the main geometry spawned (e.g. tower built on top of HQ)
		if (m_targetTeam != null)
		{
			SetDeferredTeam();
			m_targetTeam = null;
		}

		// The death that TakeDamage requests is carried out here, in this unit's own Update. That
		// way Kill and its list unregistration run outside the attacker's iteration.
		if (m_deathRequested)
		{
			m_deathRequested = false;
			Kill(m_deathImpactForce);
			return;
		}
		
		// don't process Unit logic once we're dead
		if (m_health <= 0)
		{
			HandleDeathCleanup();
			return;
		}
		
		// add unit to build queue
		if (m_buildUnit != null)
		{
			// scale build interval by having extra production makes units faster
			float productionUpgradeIntervalModifier = 1.5f;
			// The production upgrade shortens the build interval by 1.5 s per level, floored at
			// 1.5 s. With m_buildInterval 6 and level 2, the wait is max(1.5, 6 - 3) = 3 s.
			float adjustedBuildInterval = Mathf.Max(productionUpgradeIntervalModifier, m_buildInterval - m_team.GetUpgrade(UpgradeType.Production) * productionUpgradeIntervalModifier);
			if (Time.time - m_lastBuildTime >= adjustedBuildInterval)
			{
				// When m_buildSpecialEveryNth is N, the special unit replaces every Nth build,
				// because the counter resets after it. With N = 3 the order is normal, normal,
				// special. With N of 0 or 1, every build is special.
				bool buildSpecial = (m_buildSpecialUnit && m_unitsBuiltThisCycle >= m_buildSpecialEveryNth - 1);
				
				GameObject spawnedObj = ObjectManager.InstantiateObject(buildSpecial ? m_buildSpecialUnit : m_buildUnit, transform.position + (Vector3)m_buildOffset, Quaternion.identity);
				Unit spawnedUnit = (Unit)spawnedObj.GetComponent(typeof(Unit));
				spawnedUnit.SetTeam(m_team);
				
				m_lastBuildTime = Time.time;
				if (buildSpecial)
					m_unitsBuiltThisCycle = 0;
				else
					m_unitsBuiltThisCycle++;
			}
		}
		
		if (m_weaponType != null)
		{
			if (!m_target || Time.time - m_lastTargetSelectTime > m_targetSelectInterval)
			{
				SelectTarget();
				m_lastTargetSelectTime = Time.time;
			}
	
			if (!m_target)
			{
				// switch to idle if we were shooting
				if (m_animator.GetCurrentAnimationName() == "Shoot")
				{
					m_animator.SetAnimation("Idle");
				}
				
				return;
			}
		}
		
		// can't do anything without a target!
		if (!m_target)
		{
			m_animator.SetAnimation("Idle");
			return;
		}
		
		float sqrDistanceToTarget = ((Vector2)m_target.transform.position - (Vector2)transform.position).sqrMagnitude;
		float sqrMaxAttackDistance = m_shootRange * m_shootRange;
		
		// move closer to target if too far
		if (m_moveSpeed > 0)
		{
			Vector2 dir = ((Vector2)m_target.transform.position - (Vector2)transform.position);
			
			if (m_facingByTarget)
			{
				if (m_isFacingLeft != dir.x < 0)
				{
					m_isFacingLeft = !m_isFacingLeft;
					m_animator.SetFlipHorizontal(m_isFacingLeft);
					if (m_hasHat && m_hatAnimator != null)
						m_hatAnimator.SetFlipHorizontal(m_isFacingLeft);
				}
			}
			
			if (sqrDistanceToTarget > sqrMaxAttackDistance)
			{
				m_velocity = dir.normalized;
				m_animator.SetAnimation("Move");
			}
			else
			{
				m_velocity = new Vector2(0, 0);
				if (m_animator.GetCurrentAnimationName() == "Move")
				{
					m_animator.SetAnimation("Idle");
				}
			}
			
			if (m_repulsor)
			{
				m_velocity += m_repulsor.AggregateRepulsionVectors();
			}
			
			// move along
			transform.position += (Vector3)(m_velocity.normalized * m_moveSpeed * Time.deltaTime);
			if (m_repulsor)
			{
				m_repulsor.Resort();
			}
		}

		// shoot if in shooting range
		if (m_weaponType != null && sqrDistanceToTarget <= sqrMaxAttackDistance)
		{
			float weaponUpgradeRateModifier = 0.3f;
			// The rate in shots per second is raised by 30% per weapon level. With 2 shots/s at
			// level 1 it is 2.6 shots/s, so shots come every 1/2.6 ≈ 0.38 s. A rate of zero gives
			// an infinite interval, so the unit never fires.
			float currentShotsPerSecond = m_shotsPerSecond * (1f + m_team.GetUpgrade(UpgradeType.Weapon) * weaponUpgradeRateModifier);
			if (Time.time - m_lastShootTime >= (1 / currentShotsPerSecond))
			{
				m_animator.SetAnimation("Shoot");
				
				m_lastShootTime = Time.time;
				
				m_animator.SetFrame(0);
				Rect frameRect = m_animator.GetCurrentFrameRect();
				// The shot offset is given in sprite pixels. It is turned into world units by
				// dividing by the frame size and multiplying by scale, and becomes zero when the
				// frame has no size. Frame 0 is set first, so the Shoot frame is the one measured.
				float xOffset = (frameRect.width <= 0) ? 0 : ((m_shotPixelOffset.x / frameRect.width) * transform.localScale.x);
				float yOffset = (frameRect.height <= 0) ? 0 : ((m_shotPixelOffset.y / frameRect.height) * transform.localScale.y);

				Vector3 pos = transform.position + new Vector3(xOffset * (m_isFacingLeft ? -1 : 1), yOffset, 0);

				GameObject spawnedObj = ObjectManager.InstantiateObject(m_weaponType, pos, Quaternion.identity);
				Weapon spawnedWeapon = (Weapon)spawnedObj.GetComponent(typeof(Weapon));
				spawnedWeapon.SetTargetInfo(m_target, m_team, this);
				
				AudioMixer.PlaySound(m_shootSound);
			}
		}
		// stop shooting if out of range
		else if (m_animator.GetCurrentAnimationName() == "Shoot")
		{
			m_animator.SetAnimation("Idle");
		}
	}
	
	public void AwardKill()
	{
		m_kills++;
		
		// Exact equality makes each bonus award only once per life. event_RefreshObject resets
		// m_kills.
		if (m_kills == 5)
		{
			m_scene.Score(100, transform.position + new Vector3(0,transform.localScale.y*0.75f,0), "VETERAN");
			AudioMixer.PlaySound("Bonus");
		}
		else if (m_kills == 10)
		{
			m_scene.Score(250, transform.position + new Vector3(0,transform.localScale.y*0.75f,0), "ELITE");
			AudioMixer.PlaySound("Bonus");
		}
	}
	
	public void DrawHealthBarOnGUI()
	{
		if (m_health <= 0) return;
		
		// no health bar for those with none
		if (m_healthBarTexture == null) return;
		
		// don't draw if we're out of time for the delay
		if (Time.time - m_lastDamageTime > (m_healthBarDisplayTime + m_healthBarFadeTime)) return;
		
		Color savedColor = GUI.color;

		Vector3 uiPos = Camera.main.WorldToScreenPoint(transform.position);
		int width = m_healthBarWidth;
		int xPos = (int)uiPos.x + (int)m_healthBarOffset.x; // left edge for the damage
		int yPos = (int)(Screen.height - uiPos.y) + (int)m_healthBarOffset.y;

		// convert from GUI.matrix space to local space
		xPos = (int)(xPos * (1024f / Screen.width));
		yPos = (int)(yPos * (768f / Screen.height));
		
		float healthPercent = m_health / m_initialHealth;
		
		// determine fade-out
		float fadePercent = 1 - Mathf.Clamp(Mathf.Max(Time.time - m_lastDamageTime - m_healthBarDisplayTime, 0) / m_healthBarFadeTime, 0, 1);

		// draw damage
		GUI.color = new Color(0, 0, 0, fadePercent);
		GUI.DrawTexture(new Rect(xPos + (int)(width * healthPercent), yPos, (int)(width * (1 - healthPercent)), s_healthBarSize), m_healthBarTexture);

		// draw health
		GUI.color = new Color(m_team.m_color.r, m_team.m_color.g, m_team.m_color.b, fadePercent);
		GUI.DrawTexture(new Rect(xPos, yPos, (int)(width * healthPercent), s_healthBarSize), m_healthBarTexture);
		
		GUI.color = savedColor;
	}
	
	public SpriteAnimator GetAnimator()
	{
		if (m_animator == null)
		{
			m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator));
		}
		
		return m_animator;
	}
	
	public float GetHealthPercent()
	{
		return m_health / m_initialHealth;
	}
	
	public float GetLastDamageTime()
	{
		return m_lastDamageTime;
	}
	
	public Vector3 GetTargetOffset()
	{
		Rect frameRect = m_animator.GetCurrentFrameRect();
		// When the current frame has no size, a 32-pixel frame is assumed so the division stays
		// finite.
		float width = (frameRect.width <= 0) ? 32.0f : frameRect.width;
		float height = (frameRect.height <= 0) ? 32.0f : frameRect.height;
		float xOffset = (m_incomingShotOffset.x / width) * transform.localScale.x;
		float yOffset = (m_incomingShotOffset.y / height) * transform.localScale.y;
		
		if (m_isFacingLeft) xOffset *= -1;

		return new Vector3(xOffset, yOffset, 0);
	}
	
	public Team GetTeam()
	{
		return m_team;
	}
	
	public Vector3 GetVelocity()
	{
		return m_velocity;
	}
	
	public void Kill(Vector3 impactForce)
	{
		// m_timeDied is zero while alive and is reset by event_RefreshObject, so any positive
		// value means Kill already ran.
		if (m_timeDied > 0) return; // already dead
		
		// rectify situation where we didn't take lethal damage (e.g. from single kill/multi destroy)
		m_health = 0;
		
		if (m_team)
		{
			m_team.RecordCasualty(m_type);
			m_team.UnregisterUnit(this);
		}
		else if (m_scene)
		{
			m_scene.UnregisterUnit(this);
		}
		
		if (m_repulsor)
		{
			m_repulsor.enabled = false;
		}

		if (m_scene == null)
		{
			Debug.LogError(name + " m_scene == null");
		}
		else if (m_team == null)
		{
			Debug.LogError(name + " m_team == null");
		}
		else if (m_scene.GetOtherTeam(m_team) == null)
		{
			Debug.LogError(name + " GetOtherTeam() == null");
		}

		// notify targeters that we died
		List<Unit> enemyUnits = m_scene.GetOtherTeam(m_team).GetUnits();
		foreach (Unit unit in enemyUnits)
		{
			unit.NotifyTargetLost(this);
		}
		
		// notify active bullets to replicate live target data
		List<Weapon> activeWeapons = m_scene.GetWeapons();
		foreach (Weapon weapon in activeWeapons)
		{
			weapon.NotifyTargetLost(this);
		}
		
		// destroy unlaunched nukes
		if (m_type == UnitType.Headquarters)
		{
			Nuke[] allNukes = (Nuke[])GameObject.FindObjectsOfType(typeof(Nuke));
			foreach (Nuke nuke in allNukes)
			{
				if (nuke.m_team == m_team && !nuke.HasLaunched())
				{
					GameObject.Destroy(nuke.gameObject);
				}
			}
		}
		
		// trigger death
		m_animator.SetAnimation("Death");
		m_timeDied = Time.time;
		
		// debris
		if (! m_disableDebris)
		{
			for (int i = 0; i < m_debris.Length; i++)
			{
				for (int j = 0; j < m_debris[i].count; j++)
				{
					GameObject spawnedObj = ObjectManager.InstantiateObject(m_debris[i].type, transform.position, Quaternion.identity);
					Debris spawnedDebris = (Debris)spawnedObj.GetComponent(typeof(Debris));
					spawnedDebris.Launch(Quaternion.AngleAxis(Random.Range(-30f, 30f), Vector3.forward) * impactForce * Random.Range(0.75f, 1.0f), m_team);
				}
			}
		}
		
		// hat
		if (m_hasHat && m_hatAnimator != null)
		{
			Debris spawnedDebris = (Debris)m_hatAnimator.GetComponent(typeof(Debris));
			spawnedDebris.transform.parent = null;
			spawnedDebris.Launch(Quaternion.AngleAxis(Random.Range(-30f, 30f), Vector3.forward) * impactForce * Random.Range(0.75f, 1.0f), m_team);
			m_hatAnimator = null;
		}
		
		// spawn fx
		if (m_deathFX)
		{
			// no need to track it
			ObjectManager.InstantiateObject(m_deathFX, transform.position, Quaternion.identity);
		}
		
		// sfx
		AudioMixer.PlaySound(m_deathSound);
		
		// camera shake
		CameraShake.AddKick(m_deathShakeStrength, m_deathShakeDuration);
		
		// earn score
		if (m_scoreValue > 0)
		{
			m_scene.Score(m_scoreValue, transform.position, "");
		}
	}
	
	protected void HandleDeathCleanup()
	{
		// A negative m_deathCleanupDelay keeps the corpse indefinitely.
		if (m_deathCleanupDelay >= 0 && Time.time - m_timeDied > m_deathCleanupDelay)
		{
			ObjectManager.DestroyObject(m_objectNode);
		}
	}
	
	public virtual void NotifyTargetLost(Unit target)
	{
		// stop shooting
		if (m_target == target)
		{
			m_target = null;
			m_animator.SetAnimation("Idle");
		}
	}

	public void Pause(bool tf)
	{
		// Once dead, a unit is not paused or resumed. Its death animation and cleanup timing
		// therefore continue.
		if (m_timeDied > 0) return; // don't pause units after they died
		
		m_isPaused = tf;
		m_animator.Pause(m_isPaused);
		
		if (m_isPaused)
		{
			m_pausedTime = Time.time;
			m_animator.SetAnimation("Idle");
		}
		else
		{
			float pausedDuration = Time.time - m_pausedTime;

			// to simulate pausing
			m_lastTargetSelectTime	+= pausedDuration;
			m_lastDamageTime		+= pausedDuration;
			m_lastShootTime			+= pausedDuration;
			m_lastBuildTime			+= pausedDuration;
		}
	}
	
	protected void SelectTarget()
	{
		// A unit without a team does not pick targets.
		if (! m_team) return; // asleep
		
		float bestVal = 0;
		Unit bestTarget = null;
		
		// iterate over all opposing team's units
		List<Unit> enemyUnits = m_scene.GetOtherTeam(m_team).GetUnits();
		foreach (Unit unit in enemyUnits)
		{
			// chances are we can't shoot places we're not set up to shoot (e.g. airborne units, or towers)
			if (m_weaponType.m_damage.GetDamage(unit.m_type) <= 0)
				continue;
			
			if (m_shootForwardOnly)
			{
				// Forward-only shooters at x ≤ 0 only target units to their right, and those at x
				// ≥ 0 only units to their left, so each faces the field centre.
				if (transform.position.x <= 0 && unit.transform.position.x <= transform.position.x)
					continue;
				if (transform.position.x >= 0 && unit.transform.position.x >= transform.position.x)
					continue;
			}
			
			float val = 0;

			// keep shooting at the same guy
			if (m_target == unit)
				val += 50;
			
			// prefer units we're close to (i.e. we can shoot right away)
			if (((Vector2)unit.transform.position - (Vector2)transform.position).sqrMagnitude <= (m_shootRange*m_shootRange)) // within shooting range
			{
				val += 100;
				val += m_weaponType.m_damage.GetDamage(unit.m_type);
			}
			
			// prefer units closer to getting hit
			// (for ground units)
			else if (m_moveSpeed > 0)
			{
				// Vertical distance is taken as a fraction of the full field height, 2 ×
				// m_fieldExtentY, and clamped to 0..1.
				float percentDistY = Mathf.Clamp(Mathf.Abs(unit.transform.position.y - transform.position.y) / (m_scene.m_fieldExtentY*2), 0, 1);
				
				// full destruct should be worth the same as a point blank shot
				val += (1-percentDistY) * (m_weaponType.m_damage.GetDamage(unit.m_type));
			}
			
			if (val > bestVal)
			{
				bestVal = val;
				bestTarget = unit;
			}
		}
		
		m_target = bestTarget;
	}
	
	private	void SetDeferredTeam() // so it doesn't have to be Instantiated with team order dependencies
	{
		// This is only called with a pending team, and the pending field is cleared before use so
		// it is applied once.
		if (! m_targetTeam)
		{
			Debug.LogError("You shouldn't be here");
		}
		
		Team team = m_targetTeam;
		m_targetTeam = null;
		
		// unregister current
		if (m_team)
		{
			m_team.UnregisterUnit(this);
		}
		else if (m_scene)
		{
			m_scene.UnregisterUnit(this);
		}
		
		m_team = team;
		
		// material
		if (m_getMaterialFromTeam)
		{
			m_meshRenderer.material = m_team.GetMaterial();
			
			Vector2 offset = team.GetTextureOffset();
			Vector2 shadowOffset = team.GetShadowOffset();
			
			m_animator.SetOffsets(offset, shadowOffset);
			m_animator.SetFrame(0);
			
			if (m_hasHat && m_hatAnimator != null)
			{
				m_hatAnimator.SetOffsets(offset, shadowOffset);
				m_hatAnimator.SetFrame(0);
				Debris hatDebris = (Debris)m_hatAnimator.GetComponent(typeof(Debris));
				hatDebris.SetTeam(m_team);
			}
		}
		
		// register with new
		if (m_team)
		{
			m_team.RegisterUnit(this);
		}
		else if (m_scene)
		{
			m_scene.RegisterUnit(this);
		}
		
		if (m_facingByTeam || m_facingByTarget)
		{
			// Units on the right half of the field face left, towards the centre.
			m_isFacingLeft = transform.position.x > 0; 
			if (m_animator != null)
			{
				m_animator.SetFlipHorizontal(m_isFacingLeft);
			}
			if (m_hasHat && m_hatAnimator != null)
			{
				m_hatAnimator.SetFlipHorizontal(m_isFacingLeft);
			}
		}
	}
	
	public void SetTeam(Team team)
	{
		// Before Start the team is only stored, and Start applies it once the components are
		// fetched. Afterwards it is applied immediately.
		m_targetTeam = team;
		if (m_hasStarted)
		{
			SetDeferredTeam();
		}
	}
	
	public bool TakeDamage(DamageInfo damageInfo, Unit killer, Vector3 impactForce)
	{
		// don't die more than once
		if (m_health <= 0) return false;
		
		if (!m_team)
		{
			Debug.LogError("EPIC WTF");
		}
		
		// take damage
		float amount = damageInfo.GetDamage(m_type);

		// lower damage according to upgrade modifier
		float armorUpgradeDamageModifier = 0.2f;	// i.e. 20% damage reduction per upgrade level
		// Each armour level removes 20% of the damage, but at least 20% always gets through. At
		// level 2, 10 damage becomes 6, and from level 4 on it becomes 2.
		amount *= Mathf.Max(armorUpgradeDamageModifier, 1 - (armorUpgradeDamageModifier * m_team.GetUpgrade(UpgradeType.Armor)));

		if (amount <= 0f) return false;
		m_health -= amount;
		m_lastDamageTime = Time.time;
		
		// we died
		if (m_health <= 0)
		{			
			if (killer)
			{
				killer.AwardKill();
			}
			// Kill is deferred to this unit's next Update. The return value still tells the caller
			// that this hit was lethal.
			m_deathRequested = true;
			m_deathImpactForce = impactForce;
			
			return true;
		}
	
		return false;
	}

	// ---- Recycling ----

	public void event_DisableObject()
	{
		// turn off shadow
		if (m_shadowRenderer)
		{
			m_shadowRenderer.enabled = false;
		}
		
		if (m_repulsor)
		{
			m_repulsor.SetActive(false);
		}
	}
	
	public void event_RefreshObject()
	{
		m_health = m_initialHealth;
		m_target = null;
		m_kills = 0;
		m_lastDamageTime = 0;
		m_timeDied = 0;
		m_lastShootTime = 0;
		m_lastBuildTime = 0;

		if (m_hasStarted)
		{
			// The team is dropped without unregistering, so a recycled unit leaves no casualty or
			// list entry on its old team. The pending team then registers it fresh.
			m_team = null; // don't penalize teams for reloading
			
			if (m_targetTeam != null)
			{
				SetDeferredTeam();
				m_targetTeam = null;
			}
		}
		
		m_animator.SetAnimation("Idle");
		
		// turn on shadow
		if (m_shadowRenderer)
		{
			m_shadowRenderer.enabled = true;
		}
		
		if (m_repulsor)
		{
			m_repulsor.SetActive(true);
		}
		
		if (m_hasHat && m_hatAnimator == null)
		{
			GameObject hatObject = ObjectManager.InstantiateObject(m_scene.GetHatPrefab(), transform.position, Quaternion.identity);
			hatObject.transform.parent = transform;
			m_hatAnimator = (SpriteAnimator)hatObject.GetComponent(typeof(SpriteAnimator));
			if (m_team != null)
			{
				Vector2 offset = m_team.GetTextureOffset();
				Vector2 shadowOffset = m_team.GetShadowOffset();
				
				m_hatAnimator.SetOffsets(offset, shadowOffset);
				
				Debris hatDebris = (Debris)m_hatAnimator.GetComponent(typeof(Debris));
				hatDebris.SetTeam(m_team);
			}
			
			m_hatAnimator.SetAnimation(m_scene.m_hatAnimName);
			m_hatAnimator.SetFlipHorizontal(m_isFacingLeft);
			m_hatAnimator.SetFrame(0);
		}
		
		// keep the health bar hidden until the first hit
		m_lastDamageTime = -m_healthBarDisplayTime;
		
		// A random head start staggers structure production, so recycled builders do not spawn in
		// sync.
		m_lastBuildTime = Time.time - Random.Range(0, m_buildInterval);
		
		AudioMixer.PlaySound(m_birthSound);
		CameraShake.AddKick(m_birthShakeStrength, m_birthShakeDuration);
	}
}
