/*
 * Drives a score popup: Setup sets the label text, derives a size and hold time from the score,
 * parents the popup to the main camera and starts a timer. Update then grows, holds, shrinks and
 * finally destroys it through ObjectManager, while event_RefreshObject restarts the timer with the
 * earlier size and pause.
 */
using UnityEngine;

public class ScoreEvent : MonoBehaviour
{
public float m_scaleDuration;
public int m_minScoreForSizing;
public int m_maxScoreForSizing;
public float m_minSize;
public float m_maxSize;
public float m_minPause;
public float m_maxPause;

protected float m_targetScale;
protected float m_startTime;
protected bool m_hasStarted;
protected float m_pauseDuration;
protected ObjectNode m_objectNode;

void Awake()
{
	useGUILayout = false;
}

void Start()
{
	m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
}

void Update()
{
	if (!m_objectNode.isActive)
		return;

	if (!m_hasStarted)
		return;
	
	// Elapsed time picks the phase: grow over m_scaleDuration, hold for m_pauseDuration, shrink
	// over another m_scaleDuration, then destroy.
	float dt = Time.time - m_startTime;
	if (dt < m_scaleDuration)
	{
				float scale = Mathf.Clamp(dt / m_scaleDuration, 0f, 1f);
				transform.localScale = Vector3.one * scale * m_targetScale;
	}
	else if ((dt > m_scaleDuration) && (dt <= (m_scaleDuration + m_pauseDuration)))
	{
				transform.localScale = Vector3.one * m_targetScale;
	}
	else if ((dt > (m_scaleDuration + m_pauseDuration)) && (dt <= (m_scaleDuration * 2f + m_pauseDuration)))
	{
				// Removing the grow and hold time restarts the fraction at 0, so the scale falls
				// from 1 to 0.
				float scale = 1 - Mathf.Clamp((dt - m_pauseDuration - m_scaleDuration) / m_scaleDuration, 0f, 1f);
				transform.localScale = Vector3.one * scale * m_targetScale;
	}
	else if (dt > ((m_scaleDuration*2f) + m_pauseDuration))
	{
				ObjectManager.DestroyObject(m_objectNode);
	}
}

public void SetPauseDuration(float duration)
{
	m_pauseDuration = duration;
}

public void Setup(int score, string message, float durationScale, bool hideScoreAmount)
{
	TextMesh label = (TextMesh)GetComponent(typeof(TextMesh));
	if (label == null)
	{
		Debug.LogError(name + " couldn't find its TextMesh");
		return;
	}
	
	if (message.Length>0)
	{
		if (hideScoreAmount)
			label.text = message;
		else
			label.text = message + "\n+" + score.ToString();
	}
	else
	{
		if (hideScoreAmount)
			label.text = string.Empty;
		else
			label.text = "+" + score.ToString();
	}
	
	// Zero scale hides the popup until Update begins growing it.
	transform.localScale = Vector3.zero;
	
	// Example: sizing range 10 to 110 and score 60 gives 50/100 = 0.5, so size and pause land
	// halfway between their limits.
	float scoreProgress = Mathf.Clamp(Mathf.Max(score - m_minScoreForSizing, 0f) / (m_maxScoreForSizing - m_minScoreForSizing), 0f, 1f);
	m_targetScale = m_minSize + (m_maxSize - m_minSize) * scoreProgress;
	m_pauseDuration = (m_minPause + (m_maxPause - m_minPause) * scoreProgress) * durationScale;
	m_startTime = Time.time;
	m_hasStarted = true;
	
	transform.parent = Camera.main.transform;
}

public void event_RefreshObject()
{
	m_startTime = Time.time;
	m_hasStarted = true;
}
}
