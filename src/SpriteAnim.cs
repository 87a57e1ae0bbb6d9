/*
 * Serializable frame rectangles with a playback duration and loop flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SpriteAnim
{
	public Rect[] frames;
	public float duration;
	public bool loop;
}
