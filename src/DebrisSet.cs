/*
 * Serializable pairing of a Debris reference with an integer count.
 */
using UnityEngine;
[System.Serializable]
public class DebrisSet
{
	public Debris type;
	public int count;
}
