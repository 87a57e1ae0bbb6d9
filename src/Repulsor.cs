/*
 * Pushes apart overlapping boxes that share the same airborne state. Repulsors register with the
 * Scene while enabled and sit in a static 18 by 12 grid of unit cells centred on the origin.
 * AggregateRepulsionVectors adds the push from each overlapping box in the repulsor's own cell and
 * in its three nearest neighbour cells. Resort must be called after a repulsor moves so that its
 * cell stays current. Positions outside the grid are clamped into the edge cells.
 */
using UnityEngine;
using System.Collections.Generic;

public class Repulsor : MonoBehaviour
{
    /// <summary>
    /// The grid is shared by all repulsors and is built by the first Awake.
    /// </summary>
    private static List<Repulsor>[,] s_graph;
    private static float s_graphCellSize = 1;
    private static int s_graphCellsX = 18;
    private static int s_graphCellsY = 12;

    protected bool m_isActive = true;
    protected Scene m_scene;
    protected List<Repulsor> m_currentGraphCell;
    protected int m_currentGraphCellX;
    protected int m_currentGraphCellY;

    public Vector2 m_offset;
    public float m_width;
    public float m_height;
    public bool m_isAirborne;

    void Awake()
	{
        if (s_graph == null)
        {
            s_graph = new List<Repulsor>[s_graphCellsX, s_graphCellsY];
            for (int x = 0; x < s_graphCellsX; ++x)
            {
                for (int y = 0; y < s_graphCellsY; ++y)
                {
                    s_graph[x, y] = new List<Repulsor>();
                }
            }
        }
        Resort();

		useGUILayout = false;
		m_scene = Scene.GetInstance();
		if(m_scene == null) Debug.LogError(name + " couldn't find the Scene");
	}

	void OnDisable()
	{
        // OnEnable only re-registers with the Scene. The repulsor returns to the grid on the next
        // call to Resort or SetActive(true).
        m_scene.UnregisterRepulsor(this);
        if (m_currentGraphCell != null)
        {
            m_currentGraphCell.Remove(this);
            m_currentGraphCell = null;
        }
	}

	void OnEnable()
	{
		m_scene.RegisterRepulsor(this);
	}

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position + (Vector3)m_offset, new Vector3(m_width, m_height, 1));

        Vector3 cell = new Vector3(m_currentGraphCellX - s_graphCellsX / 2, m_currentGraphCellY - s_graphCellsY / 2, 0);
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(cell * s_graphCellSize + new Vector3(s_graphCellSize * 0.5f, s_graphCellSize * 0.5f, 0), new Vector3(s_graphCellSize, s_graphCellSize, 1));
    }

	public Vector2 AggregateRepulsionVectors()
	{
        Vector2 vector = Vector2.zero;
        Vector3 cellCenter = new Vector3(m_currentGraphCellX - s_graphCellsX / 2, m_currentGraphCellY - s_graphCellsY / 2, 0);
        cellCenter = cellCenter * s_graphCellSize + new Vector3(s_graphCellSize * 0.5f, s_graphCellSize * 0.5f, 0);
        

        Vector3 pos = transform.position;
        // Mathf.Sign returns 1 for zero, so a position on a cell's centre line searches toward the
        // positive side.
        int dirX = (int)Mathf.Sign(pos.x - cellCenter.x);
        int dirY = (int)Mathf.Sign(pos.y - cellCenter.y);

        // Each axis visits 0 and then dir, which gives 2 by 2 cells. For example, at (0.2, 0.7) in
        // cell (9, 6), whose centre is (0.5, 0.5), the cells visited are (9,6), (8,6), (9,7) and
        // (8,7).
        for (int x = 0; Mathf.Abs(x) <= 1; x += dirX)
        {
            for (int y = 0; Mathf.Abs(y) <= 1; y += dirY)
            {
                if (m_currentGraphCellX + x >= 0 && m_currentGraphCellX + x < s_graphCellsX &&
                    m_currentGraphCellY + y >= 0 && m_currentGraphCellY + y < s_graphCellsY)
                {
                    for (int i = 0; i < s_graph[m_currentGraphCellX + x, m_currentGraphCellY + y].Count; ++i)
                    {
                        Repulsor other = s_graph[m_currentGraphCellX + x, m_currentGraphCellY + y][i];
                        if (other != this)
                        {
                            vector += GetRepulsionVectorFor(other);
                        }
                    }
                }
            }
        }
		return vector;
	}
	
	public Vector2 GetRepulsionVectorFor(Repulsor other)
	{
        // Only this repulsor's own flag is checked here. Inactive repulsors are removed from the
        // grid by SetActive(false), so they are never visited as the other.
        if (!m_isActive || m_isAirborne != other.m_isAirborne)
		{
			return Vector2.zero;
		}

		Vector2 diffVector = (other.transform.position + (Vector3)other.m_offset) - (transform.position + (Vector3)m_offset);
		// This is an axis-aligned overlap test on the box centres. The result is a unit vector
		// pointing away from the other box; when both centres coincide, Unity's normalized returns
		// zero.
		if(Mathf.Abs(diffVector.x) < (m_width + other.m_width) * 0.5f && Mathf.Abs(diffVector.y) < (m_height + other.m_height) * 0.5f)
		{
			return -diffVector.normalized;
		}
		
		return Vector2.zero;
	}

    public void Resort()
    {
        Vector3 pos = transform.position;
        // For example, an x of -3.4 floors to -4 and then adds 9, giving cell 5. The result is
        // clamped to the range 0 to 17.
        int cellX = Mathf.Clamp((int)Mathf.Floor(pos.x / s_graphCellSize) + s_graphCellsX / 2, 0, s_graphCellsX - 1);
        int cellY = Mathf.Clamp((int)Mathf.Floor(pos.y / s_graphCellSize) + s_graphCellsY / 2, 0, s_graphCellsY - 1);
        // When the cell is unchanged, the method returns early and leaves the cell lists as they
        // are.
        if (m_currentGraphCell != null && cellX == m_currentGraphCellX && cellY == m_currentGraphCellY) return;

        if (m_currentGraphCell != null)
        {
            m_currentGraphCell.Remove(this);
            m_currentGraphCell = null;
        }

        s_graph[cellX, cellY].Add(this);
        m_currentGraphCell = s_graph[cellX, cellY];
        m_currentGraphCellX = cellX;
        m_currentGraphCellY = cellY;
    }

	public void SetActive(bool tf)
	{
		m_isActive = tf;
        if (m_isActive) Resort();
        else if (m_currentGraphCell != null)
        {
            m_currentGraphCell.Remove(this);
            m_currentGraphCell = null;
        }
	}
};
