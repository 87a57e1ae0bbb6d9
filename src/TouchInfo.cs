/*
 * Copies the fields of a Unity Touch into a plain struct whose fields can be set directly.
 */
using UnityEngine;

public struct TouchInfo
{
    public int fingerId;
    public Vector2 position;
    public Vector2 deltaPosition;
    public float deltaTime;
    public int tapCount;
    public TouchPhase phase;

    /// <summary>
    /// Being explicit, the conversion must be written as a cast, (TouchInfo)touch.
    /// </summary>
    public static explicit operator TouchInfo(Touch touch)
    {
        return new TouchInfo()
        {
            fingerId = touch.fingerId,
            position = touch.position,
            deltaPosition = touch.deltaPosition,
            deltaTime = touch.deltaTime,
            tapCount = touch.tapCount,
            phase = touch.phase
        };
    }
}
