/*
 * Enums for game and shell states, unit kinds and upgrade categories; values count up from zero in
 * declaration order.
 */
using UnityEngine;

public enum GameState
{
    None,
    Preallocate,
    Intro,
    Playing,
    Pause,
    LaunchPrep,
    NukeLaunch,
    Victory,
    Defeat,
    Exiting,
    Restarting
}

public enum ShellState
{
    None,
    Intro,
    Title,
    Tutorial,
    Options,
    About,
    Credits,
    StageSelect,
    Loading,
    Playing
}

public enum UnitType
{
    Undefined = 0,
    Scene,

    // Units
    Rifleman,
    Rocketeer,
    Tank,
    Chopper,

    // Buildings
    Headquarters,
    Barracks,
    Factory,
    Helipad,
    Pillbox,

    // Weapons
    AirStrike,

    // Upgrades
    Upgrade,
    /// <summary>
    /// As the last entry its value is 13, the number of entries declared before it.
    /// </summary>
    NumUnitTypes
}

public enum UpgradeType
{
    Weapon,
    Armor,
    Production,

    /// <summary>
    /// As the last entry its value is 3, the number of upgrade categories above it.
    /// </summary>
    NumTypes
}
