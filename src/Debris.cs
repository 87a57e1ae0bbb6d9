using UnityEngine;

/// <summary>
/// Pooled falling debris. It stays paused until Launch, falls under m_weight at a reduced time
/// scale, and stops at a randomised ground level. It is then removed after the scene's debris
/// timeout, unless set to infinite duration.
/// </summary>
public class Debris : MonoBehaviour
{
    public static int s_debrisId;

    protected bool m_hasStarted;
    
    // Attributes
    private static float s_debrisTimeScale = 0.4f; // Slow down debris because the framerate is jumping around
    public float m_weight;
    public bool m_orientToVelocity;

    // Runtime members
    protected Vector3 m_velocity;
    protected float m_groundLevel;
    public float m_minLifespan;
    public float m_maxLifespan;
    protected float m_lifespan;
    protected bool m_infiniteDuration;

    // Pausing members
    protected bool m_isPaused;
    protected float m_pausedTime;

    // FX
    public GameObject m_impactFX;
    public bool m_getMaterialFromTeam;

    // Cached components
    protected SpriteAnimator m_animator;

    // Instance data
    protected Team m_team;
    protected Team m_targetTeam;
    protected Vector3 m_targetPosition;
    protected Vector3 m_spawnPosition;
    protected float m_spawnTime;
    protected bool m_readyToDestroy;
    protected float m_destroyTime;
    protected float m_destroyDelay;

    // Cached components
    protected ObjectNode m_objectNode;
    protected IsometricSort m_sort;

    // Object lifecycle
    void Awake()
    {
        // Rename the object to something unique
        name = name.Replace("(Clone)", " ") + s_debrisId++;

        // Cache some stuff 
        m_spawnPosition = transform.position;
        m_spawnTime = Time.time;
        useGUILayout = false;
    }

    void Start()
    {
        // Cache the animator component
        m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator));
        // An animation already chosen before Start is kept; only an empty one becomes Idle.
        if (m_animator.GetCurrentAnimation() == null)
            m_animator.SetAnimation("Idle");

        // Cache the destroy delay
        m_destroyDelay = Scene.GetInstance().m_debrisTimeout;

        // Cache components
        m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
        m_sort = (IsometricSort)GetComponent(typeof(IsometricSort));

        // If a team was assigned before this script ran, then we need to make sure that deferred assign doesn't happen later.
        if (m_targetTeam != null)
        {
            SetDeferredTeam();
            m_targetTeam = null;
        }

        // Pause initially
        Pause(true);

        // Set last, so any SetTeam call after this point applies immediately.
        m_hasStarted = true;
    }

    void Update()
    {
        // Do nothing if the object is not active, or if we are paused
        if (!m_objectNode.isActive || m_isPaused)
            return;

        // If we're deferring a team change, then process it now instead to make sure it's done at the start of an update
        if (m_targetTeam != null)
        {
            SetDeferredTeam();
            m_targetTeam = null;
        }

        // Check if the debris is on the ground and ready to be removed
        if (m_readyToDestroy)
        {
            // If the object is only supposed to last a certain duration, check to see if we're past it
            if (!m_infiniteDuration)
            {
                // m_destroyDelay comes from the scene's m_debrisTimeout.
                if (Time.time - m_destroyTime >= m_destroyDelay)
                    ObjectManager.DestroyObject(m_objectNode);
            }

            // Don't process anythgin else if we're ready for destruction
            return;
        }

        // Update the velocity
        m_velocity += new Vector3(0.0f, -m_weight * Time.deltaTime * s_debrisTimeScale, 0.0f);

        // Update the position
        transform.position += m_velocity * Time.deltaTime * s_debrisTimeScale;

        // Check for a ground collision when falling.
        if (m_velocity.y <= 0.0f)
        {
            // Ground is tested only while falling. Since m_groundLevel can lie up to 1 above the
            // start point, debris launched upward rises through it before landing.
            if (transform.position.y <= m_groundLevel)
            {
                // Play impact fx on ground contact
                m_sort.m_alwaysOnBottom = true;
                if (m_impactFX)
                    ObjectManager.InstantiateObject(m_impactFX, transform.position, Quaternion.identity);

                // Ready for removal
                m_readyToDestroy = true;
                // A non-zero m_destroyTime also locks the pause state until the next refresh.
                m_destroyTime = Time.time;
            }
        }

        // Orient to velocity?
        if (m_orientToVelocity)
        {
            // Keeps the forward axis fixed and turns the sprite's up axis along the direction of
            // travel.
            transform.rotation = Quaternion.LookRotation(Vector3.forward, m_velocity);
        }
    }

    // Public interface
    public void Pause(bool tf)
    {
        // Can't pause or resume if the object is waiting to be destroyed
        if (m_destroyTime > 0.0f)
            return;

        // Record the paused state
        m_isPaused = tf;

        // If we're pausing, then record the time
        if (m_isPaused)
        {
            // On resume, m_spawnTime shifts by the paused span. Paused at 5 and resumed at 8 moves
            // it 3 s later.
            m_pausedTime = Time.time;
        }
        else
        {
            // Otherwise we're unpausing, so use the delta paused time to offset the spawn time 
            m_spawnTime += Time.time - m_pausedTime;
        }
    }

    public void Launch(Vector3 force, Team debrisTeam)
    {
        // always change the team
        SetTeam(debrisTeam);

        // Randomize the ground level and lifespan slightly so all debris objects don't hit the ground at the same time
        m_groundLevel = transform.position.y + Random.Range(-1.0f, 1.0f);
        // m_lifespan falls between m_minLifespan and m_maxLifespan.
        m_lifespan = Random.Range(m_minLifespan, m_maxLifespan);

        // Apply an initial force (always using the upper part of the vector's Y component)
        m_velocity = new Vector3(force.x, Mathf.Abs(force.y), 0.0f);

        // Unpause the object
        Pause(false);
    }

    public void SetInfiniteDuration(bool tf)
    {
        // This bypasses the default destruction time on ground contact
        m_infiniteDuration = tf;
    }

    // Information management
    private void SetDeferredTeam()
    {
        // Update the current team
        m_team = m_targetTeam;
        m_targetTeam = null;

        // Apply the texture coordinates
        if (m_getMaterialFromTeam)
        {
            // The material and offsets come from the current team. This needs m_animator, which is
            // why assignment waits for Start.
            renderer.material = m_team.GetMaterial();

            // Set the texture offset
            Vector2 textureOffset = m_team.GetTextureOffset();
            m_animator.SetOffsets(textureOffset, Vector2.zero);
            m_animator.SetFrame(0);
        }
    }

    public void SetTeam(Team team)
    {
        // Before Start the team is only stored, and Start applies it.
        m_targetTeam = team;

        // If this object has already started, immediately set it 
        if (m_hasStarted)
            SetDeferredTeam();
    }

    // Signals from the object manager
    public void event_DisableObject()
    {
    }

    public void event_RefreshObject()
    {
        // Reset the sorting to default state, since some debris may have been flagged as an infinite duration
        m_sort.m_alwaysOnBottom = false;

        // Save the time this object was created
        m_spawnTime = Time.time;
        // Zeroing m_destroyTime unlocks Pause, so it must come before the Pause(true) call below.
        m_destroyTime = 0.0f;
        m_readyToDestroy = false;
        m_spawnPosition = transform.position;
        m_velocity = Vector3.zero;
        m_animator.SetAnimation("Idle");

        // Apply any pending team change (needed to set the material)
        if (m_hasStarted)
        {
            // A restarted object has no team unless one was set since the last reuse.
            m_team = null; // clear the Death flag
            if (m_targetTeam != null)
            {
                SetDeferredTeam();
                m_targetTeam = null;
            }
        }

        // Default pause state on respawn
        Pause(true);
    }
}
