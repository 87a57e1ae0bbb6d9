/*
 * Links one pooled instance into its ObjectManager pool lists and records its prefab and whether
 * it is live.
 */
using UnityEngine;

public class ObjectNode : MonoBehaviour
{
	public GameObject prefab;
	public ObjectNode next;
	public ObjectNode prev;
	public bool isActive;
	
	void Awake()
	{
		useGUILayout = false;
	}
};
