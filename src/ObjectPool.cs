/*
 * Plain data holders: a prefab's active and inactive ObjectNode references with a count, and a
 * serializable prefab-count pair.
 */
using UnityEngine;

public class ObjectPool
{
	public GameObject prefab = null;
	public ObjectNode active = null;
	public ObjectNode inactive = null;
	public int count = 0;
}

[System.Serializable]
public class PreallocateEntry
{
	public GameObject prefab = null;
	public int count = 0;
}
