/*
 * Applies a one-level team upgrade when its unit joins a team, then plays a pickup animation. On
 * the first Update where the unit has a team, Update raises that team's level, scores the pickup
 * and works out where the matching HUD icon sits in the world. Later frames spin the object for
 * m_spinTime, then slide it to that icon while shrinking it over m_lerpTime, and finally bump the
 * icon and kill the unit. event_RefreshObject clears the applied flag so a recycled object runs
 * the sequence again.
 */
using UnityEngine;

public class Upgrade : MonoBehaviour
{
	public	UpgradeType		m_upgradeType;
	
	public	float			m_spinTime;
	public	float			m_spinRevs;

	protected bool			m_upgradeApplied;

	protected	float			m_animStartTime;
	protected	Vector3			m_lerpStartPos;
	protected	Vector3			m_lerpTargetPos;
	public		float			m_lerpTime;
	
	protected	Unit			m_unit;
	protected	Scene			m_scene;

	void Awake()
	{
		useGUILayout = false;
	}
	
	void Start()
	{
		m_unit = (Unit)GetComponent(typeof(Unit));
		
		if (m_unit == null)
		{
			Debug.LogError(name + " couldn't find an attached Unit");
			return;
		}
		
		m_scene = (Scene) GameObject.FindObjectOfType(typeof(Scene));
	}
	
	void Update()
	{
		// The team can still be null for a few frames, because Unit assigns it deferred, so the
		// upgrade waits here.
		if (! m_upgradeApplied)
		{
			Team team = m_unit.GetTeam();
			if (team != null)
			{
				int prevLevel = team.GetUpgrade(m_upgradeType);
				team.ApplyUpgrade(m_upgradeType, 1);
				m_upgradeApplied = true;
				
				m_animStartTime	= Time.time;
				m_lerpStartPos = transform.position;
				
				// calculate target position
				Rect hudRect = new Rect(0, 0, 0, 0);
				// The scene's first team uses HUD slot 0 and any other team uses slot 1.
				int hudIndex = (team == m_scene.GetTeams()[0] ? 0 : 1);
				switch (m_upgradeType)
				{
					case UpgradeType.Weapon:
						hudRect = m_scene.m_upgradesWeaponIconRect[hudIndex];
						break;
					case UpgradeType.Armor:
						hudRect = m_scene.m_upgradesArmorIconRect[hudIndex];
						break;
					case UpgradeType.Production:
						hudRect = m_scene.m_upgradesProductionIconRect[hudIndex];
						break;
				}
				// HUD rects are in 1024x768 GUI space with y pointing down, so y is flipped (a
				// rect spanning y 10..30 gives 748). Z is the distance from the camera, so
				// ScreenToWorldPoint lands at the object's depth.
				Vector3 hudRectCenter = new Vector3(hudRect.xMin + hudRect.width/2, 768 - (hudRect.yMin + hudRect.height/2), transform.position.z - Camera.main.transform.position.z);
				hudRectCenter = Vector3.Scale(hudRectCenter, new Vector3(Screen.width/1024.0f, Screen.height/768.0f, 1.0f));
				m_lerpTargetPos = Camera.main.ScreenToWorldPoint(hudRectCenter);
				
				// score!
				if (prevLevel < team.m_maxUpgradeLevel)
				{
					// Reached only when this pickup started below the cap. Once all upgrades are
					// maxed, the bonus is 5000 if the other team is also maxed and 1000 otherwise.
					if (team.UpgradesMaxed())
					{
						Team otherTeam = Scene.GetInstance().GetOtherTeam(team);
						if (otherTeam.UpgradesMaxed())
						{
							Scene.GetInstance().Score(5000, transform.position+new Vector3(0,transform.localScale.y, 0), "MASTER OF RESEARCH!");
							AudioMixer.PlaySound("Research Bonus");
							CameraShake.AddKick(3, 1);
						}
						else
						{
							Scene.GetInstance().Score(1000, transform.position+new Vector3(0,transform.localScale.y, 0), "RESEARCH BONUS!");
							AudioMixer.PlaySound("Research Bonus");
							CameraShake.AddKick(3, 1);
						}
					}
					else if (team.GetUpgrade(m_upgradeType) == team.m_maxUpgradeLevel)
					{
						Scene.GetInstance().Score(500, transform.position+new Vector3(0,transform.localScale.y, 0), "MAX "+m_upgradeType.ToString().ToUpper());
					}
					else
					{
						Scene.GetInstance().Score(0, transform.position+new Vector3(0,transform.localScale.y, 0), m_upgradeType.ToString().ToUpper() + " +" + team.GetUpgrade(m_upgradeType), true, 1.0f);
					}
				}
			}
		}
		else
		{
			if (Time.time - m_animStartTime < m_spinTime)
			{
				// Spreads m_spinRevs full turns over m_spinTime; for example, 2 turns in 1 s is
				// 720 degrees per second.
				float revDegrees = m_spinRevs * 360 / m_spinTime * Time.deltaTime;
				transform.Rotate(new Vector3(0, revDegrees, 0), Space.Self);
			}
			else if (Time.time - m_animStartTime < m_spinTime + m_lerpTime)
			{
				// reset rotation
				transform.rotation = Quaternion.identity;
				
				// Runs from 0 to 1 across m_lerpTime, while the scale drops from 1 to 0.
				float lerp = (Time.time - (m_animStartTime + m_spinTime)) / m_lerpTime;
				transform.position = Vector3.Lerp(m_lerpStartPos, m_lerpTargetPos, lerp);
				transform.localScale = new Vector3(1 - lerp, 1 - lerp, 1 - lerp);
			}
			else
			{
				m_scene.BumpUpgradeHudIcon(m_upgradeType, m_unit.GetTeam());
				m_unit.Kill(Vector3.zero);
			}
		}
	}
	
	public void event_DisableObject()
	{
	}
	
	public void event_RefreshObject()
	{
		m_upgradeApplied = false;
		m_animStartTime = Time.time;
		m_lerpStartPos = transform.position;
		m_lerpTargetPos = transform.position;
		transform.localScale = Vector3.one;
	}
}
