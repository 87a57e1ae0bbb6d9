/*
 * Serializable data: a named frame-rectangle sequence with duration and loop flag.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationStrand
{
	public string name;
	public Rect[] frames;
	public float duration;
	public bool loop;
}
