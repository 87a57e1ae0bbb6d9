/*
 * Moves a spawned projectile each frame toward a tracked unit or a fixed point, either in a
 * straight line that speeds up to full velocity or along a sine-shaped arc, and deals damage when
 * it lands. SetTargetInfo sets the target, team, owner, arc timing and lifetime after Awake has
 * recorded the spawn point. Update then drives flight, impact and the delayed return to
 * ObjectManager. A splash weapon hurts units on the scene's teams within range and can award
 * multi-kill score, while a plain weapon hurts only its tracked target.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Shared counter that Awake appends to each instance's name, so every spawned weapon gets a
    /// distinct name.
    /// </summary>
    public static int s_weaponId;
	public DamageInfo m_damage;
    public bool m_homing;
    public float m_splashRadius;
    public bool m_friendlyFire;
	public float m_velocity;
    public bool m_orientToVelocity;
    public float m_accelDelay;
    public float m_arcHeight;
    /// <summary>
    /// Peak arc height in world units: target distance times m_arcHeight, set in SetTargetInfo.
    /// </summary>
    protected float m_effectiveArcHeight;
    /// <summary>
    /// Arc flight time, distance over m_velocity; it stays zero for straight shots, which turns off
    /// the arc timeout check in Update.
    /// </summary>
    protected float m_arcDuration;
	/// <summary>
	/// Seconds after spawn at which the weapon lands regardless of where it is; zero means no
	/// limit.
	/// </summary>
	protected float m_lifetime;
    public static float s_maxDistance = 20.0f;
    protected bool m_isPaused;
    protected float m_pausedTime;
	public GameObject m_impactFX;
    public string m_impactSound;
	public float m_impactForce;
    public float m_impactVerticalBias;
    public bool m_directionalImpact;
    public float m_shakeStrength;
    public float m_shakeDuration;
    public float m_cleanupDelay;

    protected SpriteAnimator m_animator;
    protected Team m_team;
    protected Unit m_owner;
    protected Unit m_targetUnit;
	protected Vector3 m_targetPosition;
    protected Vector3 m_spawnPosition;
    protected float m_spawnTime;
    protected bool m_readyToDestroy;
    /// <summary>
    /// Nonzero from impact until refresh, which also makes Pause ignore calls.
    /// </summary>
    protected float m_destroyTime;
    protected float m_destroyDelay;
    protected ObjectNode m_objectNode;
    protected IsometricSort m_sort;

	private void Awake()
	{
        // Get rid of the (clone) appended to our name.
        // Also append a unique identifier
        name = name.Replace("(Clone)", " ") + s_weaponId++;

        // Save our spawn position
        m_spawnPosition = transform.position;
        m_spawnTime = Time.time;
        useGUILayout = false;
	}

    private void Start()
    {
        m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator));
        m_animator.SetAnimation("Idle");

        // Update waits this many seconds after impact before handing the object back to
        // ObjectManager.
        m_destroyDelay = m_cleanupDelay;

        m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
        m_sort = (IsometricSort)GetComponent(typeof(IsometricSort));
    }

    private void Update()
    {
        // Inactive pooled objects and paused weapons do nothing.
        if (!m_objectNode.isActive || m_isPaused)
            return;

        if (m_readyToDestroy)
        {
            if (Time.time - m_destroyTime >= m_destroyDelay)
                ObjectManager.DestroyObject(m_objectNode);
            return;
        }
        // Check that we should keep processing
        else if (Mathf.Abs(transform.position.x) > s_maxDistance ||
                 Mathf.Abs(transform.position.y) > s_maxDistance)
        {
            ObjectManager.DestroyObject(m_objectNode);
            return;
        }

        // A homing weapon chases the unit's current aim point; otherwise the point fixed in
        // SetTargetInfo or NotifyTargetLost is used.
        Vector3 curTarget = m_targetUnit
                          ? m_targetUnit.transform.position + m_targetUnit.GetTargetOffset()
                          : m_targetPosition;

        Vector2 vecDiff = curTarget - transform.position;
        Vector3 vecDelta;

        // Position is lerped from spawn to the fixed target by t, plus sin(t*pi) times the peak
        // height, which is zero at both ends and highest at t = 0.5; the arc ignores later target
        // movement.
        if (m_arcHeight > 0f)
        {
            Vector3 AB = m_targetPosition - m_spawnPosition;
            float t = Mathf.Clamp((Time.time - m_spawnTime) / m_arcDuration, 0.0f, 1.0f);
            vecDelta = m_spawnPosition + AB * t +
                new Vector3(0.0f, Mathf.Sin(t * 3.14159f) * m_effectiveArcHeight, 0.0f) -
                transform.position;
        }
        else
        {
            // Speed ramps linearly from zero over m_accelDelay seconds, e.g. delay 0.5 and 0.25 s
            // elapsed gives half speed; the 0.01 floor avoids dividing by zero.
            float velocity = m_velocity * Mathf.Clamp((Time.time - m_spawnTime) / Mathf.Max(m_accelDelay, .01f), 0f, 1f);
            // Capped at the remaining distance so the step never overshoots the target.
            float moveDist = Mathf.Min(velocity * Time.deltaTime, vecDiff.magnitude);
            vecDelta = (Vector3)vecDiff.normalized * moveDist;
        }

        transform.position += vecDelta;

        if (m_orientToVelocity)
            transform.rotation = Quaternion.LookRotation(Vector3.forward, vecDelta);

        // Check to see if we landed on our target
        if (vecDiff.magnitude < 0.1f ||
            (m_arcDuration > 0.0f && Time.time - m_spawnTime > m_arcDuration) ||
            (m_lifetime > 0f && Time.time - m_spawnTime >= m_lifetime))
        {
            if (m_splashRadius > 0f)
            {
                int kills = 0;
                Team[] teams = Scene.GetInstance().GetTeams();

                for (int i = 0; i < teams.Length; ++i)
                {
                    if (m_friendlyFire || (m_team != teams[i]))
                    {
                        System.Collections.Generic.List<Unit> units = teams[i].GetUnits();

                        for (int j = 0; j < units.Count; ++j)
                        {
                            // Fast two-way comparison for the hell of it
                            if (Mathf.Abs(units[j].transform.position.x - transform.position.x) +
                                Mathf.Abs(units[j].transform.position.y - transform.position.y) < m_splashRadius)
                            {
                                Vector3 impactForce = CalculateImpactForce(units[j].transform.position,
                                                                           transform.position,
                                                                           m_impactForce,
                                                                           m_impactVerticalBias,
                                                                           m_directionalImpact);
                                bool killedUnit = units[j].TakeDamage(m_damage, m_owner, impactForce);

                                // Make sure air strikes don't count for enough score
                                // for a multi-kill.
                                if (killedUnit && units[j].m_type != UnitType.AirStrike)
                                    kills++;
                            }
                        }
                    }
                }

                // Only the highest tier is awarded, e.g. 6 kills scores 250.
                if (kills >= 10)
                    Scene.GetInstance().Score(500, transform.position, "10X KILL");
                else if (kills >= 5)
                    Scene.GetInstance().Score(250, transform.position, "5X KILL");
                else if (kills >= 3)
                    Scene.GetInstance().Score(100, transform.position, "3X KILL");
                if (kills >= 3)
                    AudioMixer.PlaySound("Bonus");
            }
            else if (m_targetUnit)
            {
                Vector3 impactForce = CalculateImpactForce(m_targetUnit.transform.position, 
                                                           transform.position, 
                                                           m_impactForce, 
                                                           m_impactVerticalBias, 
                                                           m_directionalImpact);
                m_targetUnit.TakeDamage(m_damage, m_owner, impactForce);
            }

            // Play the impact FX
            if (m_impactFX)
				ObjectManager.InstantiateObject(m_impactFX, transform.position, Quaternion.identity);

            // Play the sound?
            AudioMixer.PlaySound(m_impactSound);

            // Start the shake
            CameraShake.AddKick(m_shakeStrength, m_shakeDuration);
            
            // Push the weapon sprite behind the sorting object.
            transform.position = new Vector3(transform.position.x, transform.position.y, -100f);
            m_sort.enabled = false;

            // Destroy the weapon
            renderer.enabled = false;
            // From here Update only waits out the destroy delay.
            m_readyToDestroy = true;
            m_destroyTime = Time.time;

            // Unregister this weapon
            Scene.GetInstance().UnregisterWeapon(this);
        }
    }

    /// <summary>
    /// Direction from source to target, with x scaled by (1 - verticalBias) and z dropped,
    /// normalized and scaled by forceMagnitude; e.g. (1,1) with bias 0.5 gives (0.5,1), about
    /// (0.447,0.894) per unit force.
    /// </summary>
    public static Vector3 CalculateImpactForce(Vector3 target, Vector3 source, 
                                               float forceMagnitude, float verticalBias, 
                                               bool directionalImpact)
    {
        if (directionalImpact)
        {
            Vector3 direction = target - source;
            direction = new Vector3(direction.x * (1f - verticalBias),
                                    direction.y,
                                    0f);

            return direction.normalized * forceMagnitude;
        }
        else
            return Vector3.up * forceMagnitude;
    }

	/// <summary>
	/// Freezes the aim at the lost unit's last position, without its target offset, and clears the
	/// owner if the owner is the one lost.
	/// </summary>
	public void NotifyTargetLost(Unit target)
	{
		if (target == m_targetUnit)
        {
			m_targetPosition = target.transform.position;
			m_targetUnit = null;

            if (m_homing)
                m_lifetime = (Time.time - m_spawnTime) + Vector3.Distance(m_targetPosition, transform.position)/m_velocity;
        }
        else if (target == m_owner)
            m_owner = null;
	}

    public void Pause(bool tf)
    {
        // Impact has already happened, so pausing would stall the cleanup.
        if (m_destroyTime > 0f)
            return;     // We're going to clean ourselves up anyway

        m_isPaused = tf;

        // Make sure if we're unpausing that we haven't actually existed for the pause anyway
        if (m_isPaused)
            m_pausedTime = Time.time;
        else
            m_spawnTime += (Time.time - m_pausedTime);
    }
	
	public void SetTargetInfo(Unit targetUnit, Team weaponTeam, Unit owner)
	{
		if (!targetUnit)
			Debug.LogWarning(name + " setup with an invalid unit");
		
		// Save our target
        if (m_homing)
            m_targetUnit = targetUnit;
        else
            m_targetUnit = null;
		// Computed for every weapon, so non-homing and arcing shots travel to where the unit was
		// aimed at spawn time.
		m_targetPosition = targetUnit.transform.position + targetUnit.GetTargetOffset();
		m_team = weaponTeam;

        if (m_arcHeight > 0f)
        {
            float distance = Vector3.Distance(m_spawnPosition, m_targetPosition);
            m_arcDuration = distance > 0f
                          ? distance/m_velocity
                          : 0.01f;      // To avoid a possible 0-divide
            // For example, distance 4 and m_arcHeight 0.5 give a peak of 2 units.
            m_effectiveArcHeight = distance * m_arcHeight;
        }

        // Homing weapons get no lifetime here; they land on proximity or once NotifyTargetLost
        // sets one.
        if (!m_homing)
        {
            if (m_arcHeight > 0f)
                m_lifetime = m_arcDuration;
            else
                m_lifetime = (Vector3.Distance(m_targetPosition, m_spawnPosition) / m_velocity);
        }

        m_owner = owner;

        if (m_orientToVelocity)
            transform.rotation = Quaternion.LookRotation(Vector3.forward,
                                                         m_targetPosition - transform.position);
	}

    public void event_DisableObject()
    {
    }

    /// <summary>
    /// Resets timing and state when a pooled weapon is reused, and registers it again because
    /// impact unregistered it.
    /// </summary>
    public void event_RefreshObject()
    {
        // Reset our spawn time in case we were recached
        m_spawnTime = Time.time;
        m_destroyTime = 0f;
        m_readyToDestroy = false;
        m_lifetime = 0f;
        m_spawnPosition = transform.position;
        m_animator.SetAnimation("Idle");

        // Re-register ourselves
        Scene.GetInstance().RegisterWeapon(this);
    }
}
