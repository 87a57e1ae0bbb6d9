using UnityEngine;

/// <summary>
/// Fires exactly one weapon per spawn or refresh, once m_launchDelay seconds have passed while the
/// object is active.
/// </summary>
public class AirStrike : MonoBehaviour
{
    public Weapon m_weaponType;
    public float m_launchDelay;
    public float m_spawnY;

    protected float m_spawnTime;
    protected bool m_hasLaunched;
    protected ObjectNode m_objectNode;
    protected Unit m_unit;

    // Object lifecycle
    void Awake()
    {
        useGUILayout = false;
    }

    void Start()
    {
        m_spawnTime = Time.time;
        m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
        m_unit = (Unit)GetComponent(typeof(Unit));
    }

    void Update()
    {
        // Do nothing if object is off
        if (!m_objectNode.isActive)
            return;

        // Shoot the weapon if we've surpassed the launch delay
        if (Time.time - m_spawnTime >= m_launchDelay && !m_hasLaunched)
        {
            // The weapon keeps this object's x and z but always starts at the fixed height
            // m_spawnY.
            Vector3 weaponPosition = new Vector3(transform.position.x, m_spawnY, transform.position.z);
            Weapon weapon = (Weapon)ObjectManager.InstantiateObject(m_weaponType, weaponPosition, Quaternion.identity).GetComponent(typeof(Weapon));
            weapon.SetTargetInfo(m_unit, m_unit.GetTeam(), null);
            m_hasLaunched = true;
        }
    }

    // Signals from the object manager
    public void event_DisableObject()
    {
    }

    public void event_RefreshObject()
    {
        // Save the time this object was created
        m_spawnTime = Time.time;
        // Clearing the flag lets a pooled air strike fire again after reuse.
        m_hasLaunched = false;
    }
}
