/*
 * Holds one damage value for each unit type in serializable fields, so Unity can store and show
 * them as a group, and GetDamage picks the field matching a given UnitType.
 */
using UnityEngine;
using System;

// A *sigh* utility class I made to manage weapon damage outputs
[Serializable]
public class DamageInfo
{
    public float Rifleman;
    public float Rocketeer;
    public float Tank;
    public float Chopper;
    public float Headquarters;
    public float Barracks;
    public float Factory;
    public float Helipad;
    public float Pillbox;
    public float AirStrike;

    public float GetDamage(UnitType type)
    {
        switch (type)
        {
            case UnitType.Rifleman: return Rifleman;
            case UnitType.Rocketeer: return Rocketeer;
            case UnitType.Tank: return Tank;
            case UnitType.Chopper: return Chopper;
            case UnitType.Headquarters: return Headquarters;
            case UnitType.Barracks: return Barracks;
            case UnitType.Factory: return Factory;
            case UnitType.Helipad: return Helipad;
            case UnitType.Pillbox: return Pillbox;
            case UnitType.AirStrike: return AirStrike;
            // Any UnitType value without its own case here yields zero damage rather than an
            // error.
            default: return 0.0f;
        }
    }
}
