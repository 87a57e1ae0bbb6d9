/*
 * Holds the strength, duration and start time of one camera kick.
 */
using UnityEngine;

public struct CameraKick
{
    public float strength;
    public float duration;
    public float startTime;
}
