/*
 * Holds one side's shared state: appearance settings, per-type upgrade levels, per-type casualty
 * counts and the list of registered units. Units enter through RegisterUnit, which also remembers
 * a Headquarters unit for the attack warning drawn by DrawTeamGUI. Upgrade levels are capped at
 * m_maxUpgradeLevel. UpgradesMaxed compares their sum with that cap times the number of upgrade
 * types.
 */
using UnityEngine;
using System.Collections.Generic;
public class Team : MonoBehaviour
{
	public Color m_color;
	public Material m_material;
	public Material m_shadowMaterial;
	public Vector2 m_textureOffset;
	public Vector2 m_shadowOffset;
	public float m_warningThreshold;
	public GUISkin m_guiSkin;
	public GUISkin m_guiSkinLowRes;
	public Rect m_warningRect;
	public int m_maxUpgradeLevel;

	protected int[] m_upgrades;
	/// <summary>
	/// Counts are indexed by unit type; types at NumUnitTypes or above are not counted.
	/// </summary>
	protected int[] m_casualties = new int[(int)UnitType.NumUnitTypes];
	protected List<Unit> m_units;
	/// <summary>
	/// Set by RegisterUnit and left in place by UnregisterUnit; HasHeadquarters scans m_units
	/// instead.
	/// </summary>
	protected Unit m_headquarters;

	void Awake()
	{
		m_units = new List<Unit>();
		// One level per upgrade type.
		m_upgrades = new int[(int)UpgradeType.NumTypes];
		useGUILayout = false;
	}

	public void ApplyUpgrade(UpgradeType type, int delta)
	{
		int typeIndex = (int)type;
		if (typeIndex >= 0 && typeIndex < m_upgrades.Length)
			m_upgrades[typeIndex] = Mathf.Min(m_upgrades[typeIndex] + delta, m_maxUpgradeLevel);
		else
			Debug.LogError("Upgrade type " + typeIndex + " out of range");
	}

	public void DrawTeamGUI()
	{
		// Draw an "under attack" message if this team's headquarters is damaged
		if (m_headquarters && Time.time - m_headquarters.GetLastDamageTime() < 2.0f && Scene.PulseTime())
		{
			GUI.skin = m_guiSkin;
			GUI.Box(m_warningRect, "Silo Under Attack!", "HQWarning");
		}
	}

	// Returns the offset of the shadow texture
	public Vector2 GetShadowOffset()
	{
		return m_shadowOffset;
	}

	// Returns the offset of this unit's texture
	public Vector2 GetTextureOffset()
	{
		return m_textureOffset;
	}

	public int GetUpgrade(UpgradeType type)
	{
		int typeIndex = (int)type;
		if (typeIndex >= 0 && typeIndex < m_upgrades.Length)
			return m_upgrades[typeIndex];
		Debug.LogError("Buff type " + typeIndex + " out of range");
		return 0;
	}

	/// <summary>
	/// Returns the live array, so callers see later casualties, and any writes they make change the
	/// counts.
	/// </summary>
	public int[] GetCasualties()
	{
		return m_casualties;
	}

	public Material GetMaterial()
	{
		return m_material;
	}

	public Material GetShadowMaterial()
	{
		return m_shadowMaterial;
	}

	public List<Unit> GetUnits()
	{
		// Returns the live list that RegisterUnit and UnregisterUnit modify.
		return m_units;
	}

	public bool HasHeadquarters()
	{
		foreach (Unit u in m_units)
		{
			if (u.m_type == UnitType.Headquarters)
				return true;
		}
		return false;
	}

	public void RecordCasualty(UnitType type)
	{
		int typeIndex = (int)type;
		// Out-of-range types are ignored silently, unlike ApplyUpgrade and GetUpgrade, which log
		// an error.
		if (typeIndex >= 0 && typeIndex < m_casualties.Length)
			++m_casualties[typeIndex];
	}

	public void RegisterUnit(Unit unit)
	{
		// Duplicate registrations are ignored.
		if (!m_units.Contains(unit))
		{
			m_units.Add(unit);

			// Store the headquarters
			if (unit.m_type == UnitType.Headquarters)
				m_headquarters = unit;
		}
	}

	public void UnregisterUnit(Unit unit)
	{
		if (m_units.Contains(unit))
			m_units.Remove(unit);
	}

	public bool UpgradesMaxed()
	{
		int levelSum = 0;
		for (int i = 0; i < (int)UpgradeType.NumTypes; ++i)
			levelSum += m_upgrades[i];
		// For example, 3 upgrade types with a max of 2 need a level sum of at least 6.
		return levelSum >= ((int)UpgradeType.NumTypes * m_maxUpgradeLevel);
	}
}
