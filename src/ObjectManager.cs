/*
 * Pools instances of each prefab so they can be reused instead of created and destroyed. Each pool
 * keeps two doubly linked lists of ObjectNode components, active and inactive. InstantiateObject
 * takes the head of the inactive list, or creates and counts a new instance when that list is
 * empty. DestroyObject unlinks a node from the active list and pushes it onto the inactive list.
 * Update spreads the preallocation list over several frames, then returns every preallocated
 * instance to its pool. The static methods work through the singleton set in Awake, and
 * s_disableRecycler bypasses pooling entirely.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectManager : MonoBehaviour
{
	/// <summary>
	/// The first ObjectManager to run Awake becomes the singleton that every static method uses.
	/// </summary>
	public static ObjectManager s_instance = null;
	public static bool s_disableRecycler = false;

	/// <summary>
	/// This is a soft cap, because an entry is never split: with a cap of 10 and an entry of 25,
	/// all 25 are created in one frame.
	/// </summary>
	public int m_preallocateMaxPerFrame;
	public PreallocateEntry[] m_preallocateList;
	
	protected int m_preallocateCursor = 0;
	protected int m_preallocatedThisFrame = 0;
	/// <summary>
	/// Holds the instances created during preallocation until every entry is processed, then they
	/// are released into their pools together.
	/// </summary>
	protected List<GameObject> m_preallocatedInstances;
	protected bool m_preallocateDone = false;

	/// <summary>
	/// Keyed by prefab. Each pool holds the heads of its active and inactive lists and a count of
	/// the instances it has created.
	/// </summary>
	protected Dictionary<GameObject, ObjectPool> m_pool;
	protected Settings m_settings;
	
	void Awake()
	{
		if(!s_instance) s_instance = this;
		m_pool = new Dictionary<GameObject, ObjectPool>();
		useGUILayout = false;
	}
	
	void Start()
	{
		m_settings = Settings.Bind();
		m_preallocatedInstances = new List<GameObject>();
	}
	
	void Update()
	{
		if(!m_preallocateDone)
		{
			m_preallocatedThisFrame = 0;

			if(m_preallocateCursor >= m_preallocateList.Length)
			{
				// Make sure everything lives in the pool
				for(int i = 0; i < m_preallocatedInstances.Count; ++i)
				{
					ObjectNode node = (ObjectNode)m_preallocatedInstances[i].GetComponent(typeof(ObjectNode));
					// Marking the node active lets DestroyObject accept it as live rather than
					// logging the already-destroyed error.
					node.isActive = true;
					DestroyObject(node);
				}
				m_preallocatedInstances.Clear();
				
				m_preallocateDone = true;
				return;
			}

			// At least one whole entry is processed each frame, and entries continue while the
			// frame's total is below the cap.
			do
			{
				PreallocateEntry entry = m_preallocateList[m_preallocateCursor++];
				
				for(int i = 0; i < entry.count; ++i)
				{
					GameObject instance = InstantiateObject(entry.prefab, transform.position, Quaternion.identity);
					ObjectNode node = (ObjectNode)instance.GetComponent(typeof(ObjectNode));
					// Held instances are flagged inactive, so components that check isActive, such
					// as ParticleRecycler, leave them alone until they are released.
					node.isActive = false;
					if(instance)
					{
						m_preallocatedInstances.Add(instance);
						m_preallocatedThisFrame++;
					}
				}

			Debug.Log("ObjectManager pre-allocated " + entry.count.ToString() + " of " + entry.prefab.name);
			
				// Stops as soon as the list is used up, so the cursor never indexes past the end.
				if(m_preallocateCursor >= m_preallocateList.Length) break;
			}
			while(m_preallocatedThisFrame < m_preallocateMaxPerFrame);
		}
	}
	
	/// <summary>
	/// Toggles every Behaviour, Renderer and ParticleEmitter in the hierarchy while leaving the
	/// GameObject itself active. Emitters are cleared in both directions.
	/// </summary>
	protected void Activate(GameObject gameObject, bool tf)
	{
		Behaviour[] behaviours = gameObject.GetComponentsInChildren<Behaviour>();
		foreach(Behaviour behaviour in behaviours) behaviour.enabled = tf;
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in renderers) renderer.enabled = tf;
		ParticleEmitter[] emitters = gameObject.GetComponentsInChildren<ParticleEmitter>();
		for(int i = 0; i < emitters.Length; i++) { emitters[i].ClearParticles(); emitters[i].enabled = tf; }
	}
	
	public static void DestroyObject(ObjectNode target)
	{
		if(s_disableRecycler)
		{
			Destroy(target.gameObject);
			return;
		}

		// These errors are only logged, and execution continues afterwards.
		if(!s_instance.m_pool.ContainsKey(target.prefab)) Debug.LogError("Destroyed object of unknown type: " + target.gameObject.name);
		if(!target.isActive) Debug.LogError("Tried to destroy " + target.gameObject.name + " but it has already been destroyed!");
		
		target.transform.position = new Vector3(0.0f, 0.0f, -100.0f);
		// The disable message is sent before Activate switches the components off.
		target.gameObject.SendMessage("event_DisableObject", SendMessageOptions.DontRequireReceiver);
		if(target.prev) target.prev.next = target.next;
		if(target.next) target.next.prev = target.prev;
		// If the target was the head of the active list, the head advances to the target's
		// successor.
		if(target == s_instance.m_pool[target.prefab].active) s_instance.m_pool[target.prefab].active = target.next;
		target.prev = null;
		target.next = s_instance.m_pool[target.prefab].inactive;
		if(s_instance.m_pool[target.prefab].inactive) s_instance.m_pool[target.prefab].inactive.prev = target;
		target.isActive = false;
		s_instance.Activate(target.gameObject, false);
		s_instance.m_pool[target.prefab].inactive = target;
	}
	
	/// <summary>
	/// Draws one label per pool in columns of 25 rows. For example, pool index 29 lands in column
	/// 1, row 4, at x 200 and y 180.
	/// </summary>
	public static void DoGUI()
	{
		if(!s_instance.m_settings.ShowObjectManager) return;
		GUI.skin = null;
		int height = 0;
		int width = 0;
		int maxHeight = 25;
		int colWidth = 200;
		foreach(KeyValuePair<GameObject, ObjectPool> pair in s_instance.m_pool)
		{
			GUI.Label(new Rect(width * colWidth, 100 + height * 20, colWidth, 20), pair.Value.prefab.name + ": " + pair.Value.count.ToString());
			height++;
			if(height >= maxHeight) { height = 0; width++; }
		}
	}

	public static ObjectManager GetInstance()
	{
		return s_instance;
	}
	
	public static GameObject InstantiateObject(Component prefab, Vector3 position, Quaternion rotation)
	{
		return InstantiateObject(prefab.gameObject, position, rotation);
	}
	
	public static GameObject InstantiateObject(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if(s_disableRecycler)
		{
			GameObject newObj = (GameObject)Instantiate(prefab, position, rotation);
			ObjectNode node = (ObjectNode)newObj.GetComponent(typeof(ObjectNode));
			node.isActive = true;
			return newObj;
		}

		// A pool is created the first time its prefab is requested.
		if(!s_instance.m_pool.ContainsKey(prefab))
		{
			ObjectPool newPool = new ObjectPool();
			newPool.prefab = prefab;
			s_instance.m_pool.Add(prefab, newPool);
		}
		
		// Moves the inactive head to the front of the active list and re-enables its components
		// before it is positioned and refreshed.
		if(s_instance.m_pool[prefab].inactive != null)
		{
			ObjectNode target = s_instance.m_pool[prefab].inactive;
			s_instance.m_pool[prefab].inactive = s_instance.m_pool[prefab].inactive.next;
			if(s_instance.m_pool[prefab].inactive) s_instance.m_pool[prefab].inactive.prev = null;
			target.next = s_instance.m_pool[prefab].active;
			target.prev = null;
			if(s_instance.m_pool[prefab].active) s_instance.m_pool[prefab].active.prev = target;
			s_instance.m_pool[prefab].active = target;
			s_instance.Activate(target.gameObject, true);
			target.transform.position = position;
			target.transform.rotation = rotation;
			target.gameObject.SendMessage("event_RefreshObject", SendMessageOptions.DontRequireReceiver);
			target.isActive = true;
			return target.gameObject;
		}
		
		// The pool is empty, so a new instance is made. The count grows only here, so it counts
		// instances created, not the ones currently active.
		GameObject newObject = (GameObject)Instantiate(prefab, position, rotation);
		ObjectNode newNode = (ObjectNode)newObject.GetComponent(typeof(ObjectNode));
		newNode.next = s_instance.m_pool[prefab].active;
		if(s_instance.m_pool[prefab].active) s_instance.m_pool[prefab].active.prev = newNode;
		s_instance.m_pool[prefab].active = newNode;
		s_instance.m_pool[prefab].count++;
		// The prefab is stored on the node so DestroyObject can find the node's pool.
		newNode.prefab = prefab;
		newNode.isActive = true;
		
		// A new instance created after preallocation means the preallocation list did not cover
		// this demand.
		if(s_instance.m_preallocateDone) Debug.LogWarning("ObjectManager allocated a new runtime instance of " + prefab.name);
		return newObject;
	}
	
	public static bool IsReady()
	{
		return s_instance.m_preallocateDone;
	}
};
