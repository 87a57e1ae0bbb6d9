/*
 * Stretches a quad into a shadow whose far edge is offset by a direction and length, then orients
 * the object by which way that offset points.
 */
using UnityEngine;
public class SpriteShadow : MonoBehaviour
{
	protected Mesh m_mesh;
	protected Vector2 m_angle;
	protected float m_length ;

	void Awake()
	{
		useGUILayout = false;
	}

	void Start()
	{
		// A spawner that set the angle and length before Start has fetched the mesh already.
		if (m_mesh == null)
			SetAngleAndLength(new Vector2(1.0f, 1.0f), 1.0f);
	}

	public void SetAngleAndLength(Vector2 angle, float length)
	{
		m_angle = angle;
		m_length = length;
		UpdateMesh();
	}

	protected void UpdateMesh()
	{
		if (m_mesh == null)
			m_mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;

		// Angle (1,1) with length 1 gives roughly (0.707, 0.707), which is added to the bottom
		// corners at (±0.5, -0.5).
		Vector3 vectorLine = (Vector3)m_angle.normalized * m_length;
		Vector3[] meshVertices = new Vector3[4];
		meshVertices[0] = new Vector3(0.5f, -0.5f);
		meshVertices[1] = new Vector3(-0.5f, -0.5f);
		meshVertices[2] = meshVertices[0] + vectorLine;
		meshVertices[3] = meshVertices[1] + vectorLine;
		m_mesh.vertices = meshVertices;
		// Upward offsets get a 180° Y rotation with normal scale; all others keep identity
		// rotation and are mirrored on x.
		transform.rotation = (vectorLine.y > 0) ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;
		transform.localScale = (vectorLine.y > 0) ? new Vector3(1, 1, 1) : new Vector3(-1, 1, 1);
	}
}
