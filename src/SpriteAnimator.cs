/*
 * Plays frame-based sprite animations by rewriting the UVs of this object's mesh, and of an
 * optional "Shadow" child mesh, so they point at one rectangle of the material's main texture.
 * SetAnimation picks a strand by name and resets it to frame 0. Update then steps frames at a
 * fixed interval while the animator is not paused and its ObjectNode is active. Every change of
 * frame or flip goes through SetFrame. SetFrame turns the pixel rectangle into normalized UVs and
 * hands it to FillQuadUVs to lay out the four corners. GetFrameTextureRect computes a UV rectangle
 * for any named frame without touching the mesh.
 */
using UnityEngine;
public class SpriteAnimator : MonoBehaviour
{
	/// <summary>
	/// Searched by name in array order, so with duplicate names the first match wins.
	/// </summary>
	public AnimationStrand[] m_animations;

	protected Mesh m_mesh;
	protected MeshRenderer m_meshRenderer;
	protected Mesh m_shadowMesh;
	protected ObjectNode m_node;
	protected AnimationStrand m_currentStrand;
	protected int m_animFrame;
	/// <summary>
	/// Time.time when the current frame was applied; Update measures the frame interval from here.
	/// </summary>
	protected float m_animFrameTime;
	protected bool m_flipHorizontal;
	/// <summary>
	/// Normalized UV offsets set by SetOffsets; SetFrame adds them to every frame's origin.
	/// </summary>
	protected Vector2 m_textureOffset;
	protected Vector2 m_shadowOffset;
	protected bool m_hasStarted;
	protected bool m_isPaused;

	void Awake()
	{
		useGUILayout = false;
	}

	void Start()
	{
		// SetFrame can call Start before Unity does; this guard turns the later engine call into a
		// no-op.
		if (m_hasStarted)
			return;

		// MeshFilter.mesh gives this object its own mesh instance, so UV writes do not alter a
		// shared asset.
		m_mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		m_node = (ObjectNode)GetComponent(typeof(ObjectNode));

		// The shadow is an optional child object with its own mesh
		Transform shadow = transform.Find("Shadow");
		if (shadow != null)
			m_shadowMesh = ((MeshFilter)shadow.GetComponent(typeof(MeshFilter))).mesh;

		m_hasStarted = true;
	}

	void Update()
	{
		// Relies on the ObjectNode fetched in Start; frames stop advancing while the node is
		// inactive.
		if (m_isPaused || !m_node.isActive)
			return;

		// Each frame lasts duration divided by the frame count: a 1.0 s strand of 4 frames
		// advances every 0.25 s. At most one step happens per Update, so a long stall does not
		// skip frames.
		if (m_currentStrand != null && (Time.time - m_animFrameTime) >= m_currentStrand.duration / m_currentStrand.frames.Length)
		{
			int lastFrame = m_currentStrand.frames.Length - 1;
			// Looping strands wrap from the last frame to 0. Others hold the last frame and
			// re-apply it at each interval.
			if (m_currentStrand.loop)
				SetFrame((m_animFrame >= lastFrame) ? 0 : m_animFrame + 1);
			else
				SetFrame(Mathf.Min(m_animFrame + 1, lastFrame));
		}
	}

	public AnimationStrand GetCurrentAnimation()
	{
		return m_currentStrand;
	}

	public string GetCurrentAnimationName()
	{
		return (m_currentStrand != null) ? m_currentStrand.name : string.Empty;
	}

	public Rect GetCurrentFrameRect()
	{
		// Gives the pixel rectangle of the current frame, or an all-zero rect when no strand is
		// set.
		return (m_currentStrand != null) ? m_currentStrand.frames[m_animFrame] : new Rect(0, 0, 0, 0);
	}

	public Rect GetFrameTextureRect(string strandName, int frame, Vector2 offset)
	{
		int strandIndex = 0;
		while (strandIndex < m_animations.Length && m_animations[strandIndex].name != strandName)
			++strandIndex;

		if (strandIndex >= m_animations.Length)
		{
			Debug.LogWarning(name + " couldn't find requested animation '" + strandName + "'");
			return new Rect(0, 0, 0, 0);
		}

		AnimationStrand strand = m_animations[strandIndex];
		if (strand.frames.Length < 1)
		{
			Debug.LogError(name + "'s requested animation has zero frames");
			return new Rect(0, 0, 0, 0);
		}

		if (m_meshRenderer == null)
			m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));

		Texture texture = m_meshRenderer.sharedMaterial.mainTexture;
		// The frame argument must lie in 0..frames.Length-1.
		Rect frameRect = strand.frames[frame];
		// Converts pixel y (top-down) to UV y (bottom-up) using the frame's bottom edge. A frame
		// (64,0,32,32) on a 256x256 texture gives position (0.25, 0.875) and size (0.125, 0.125).
		Vector2 position = new Vector2(frameRect.x / texture.width, 1.0f - (frameRect.y + frameRect.height) / texture.height);
		// Positive pixel y moves down the image: an offset of (8,16) on that texture adds
		// (0.03125, -0.0625).
		position += new Vector2(offset.x / texture.width, -(offset.y / texture.height));
		Vector2 size = new Vector2(frameRect.width / texture.width, frameRect.height / texture.height);
		return new Rect(position.x, position.y, size.x, size.y);
	}

	public void Pause(bool tf)
	{
		m_isPaused = tf;
	}

	public void SetAnimation(string strandName)
	{
		int strandIndex = 0;
		while (strandIndex < m_animations.Length && m_animations[strandIndex].name != strandName)
			++strandIndex;

		if (strandIndex >= m_animations.Length)
		{
			Debug.LogWarning(name + " couldn't find requested animation '" + strandName + "'");
			return;
		}

		// Don't restart an animation that is already playing
		if (m_currentStrand != null && m_currentStrand.name == strandName)
			return;

		if (m_animations[strandIndex].frames.Length <= 0)
		{
			Debug.LogWarning(name + " couldn't set animation '" + strandName + "' because it contains zero frames");
			return;
		}

		// SetFrame(0) also restarts the frame timer.
		m_currentStrand = m_animations[strandIndex];
		SetFrame(0);
	}

	public void SetFlipHorizontal(bool tf)
	{
		m_flipHorizontal = tf;
		// Re-applies the current frame so the mirrored UVs show immediately.
		SetFrame(m_animFrame);
	}

	public void SetFrame(int index)
	{
		if (!m_hasStarted)
			Start();

		// Callers such as SetFlipHorizontal call it even before an animation has been set.
		if (m_currentStrand == null || m_currentStrand.frames.Length < 1)
		{
			Debug.LogError(name + "'s current animation doesn't have any frames defined!");
			return;
		}

		// The index is not clamped here; Update and SetAnimation keep it within
		// 0..frames.Length-1.
		m_animFrame = index;
		m_animFrameTime = Time.time;

		if (m_mesh == null)
			m_mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		if (m_meshRenderer == null)
			m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));

		// The mesh needs at least the four UV slots FillQuadUVs writes. The same array is refilled
		// for the shadow only after the main mesh has taken its copy.
		Vector2[] uvs = new Vector2[m_mesh.uv.Length];
		Texture texture = m_meshRenderer.sharedMaterial.mainTexture;
		Rect frameRect = m_currentStrand.frames[m_animFrame];
		// Unlike GetFrameTextureRect, the origin here is the frame's top edge and the height is
		// negative. Frame (64,0,32,32) on 256x256 gives origin (0.25, 1.0) and size (0.125,
		// -0.125).
		Vector2 position = new Vector2(frameRect.x / texture.width, 1.0f - frameRect.y / texture.height);
		Vector2 size = new Vector2(frameRect.width / texture.width, -(frameRect.height / texture.height));

		FillQuadUVs(uvs, position + m_textureOffset, size);
		m_mesh.uv = uvs;

		// The shadow shows the same frame shifted by its own offset.
		if (m_shadowMesh)
		{
			FillQuadUVs(uvs, position + m_shadowOffset, size);
			m_shadowMesh.uv = uvs;
		}
	}

	/// <summary>
	/// Only stores the offsets; they take effect at the next SetFrame call. A texture offset of
	/// (128,0) on a 256-wide texture shifts UVs by 0.5.
	/// </summary>
	public void SetOffsets(Vector2 textureOffset, Vector2 shadowOffset)
	{
		if (m_mesh == null)
			m_mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		if (m_meshRenderer == null)
			m_meshRenderer = (MeshRenderer)GetComponent(typeof(MeshRenderer));

		Texture texture = m_meshRenderer.sharedMaterial.mainTexture;
		// The y offsets are negated for the bottom-up flip, as in GetFrameTextureRect.
		m_textureOffset = new Vector2(textureOffset.x / texture.width, -(textureOffset.y / texture.height));
		m_shadowOffset = new Vector2(shadowOffset.x / texture.width, -(shadowOffset.y / texture.height));
	}

	// Writes the four corner coordinates of a quad, mirrored when flipped horizontally
	protected void FillQuadUVs(Vector2[] uvs, Vector2 origin, Vector2 size)
	{
		// With the earlier example, the unflipped corners are (0.25,0.875), (0.375,0.875),
		// (0.25,1.0) and (0.375,1.0). Flipping swaps the left and right x values within each pair.
		if (m_flipHorizontal)
		{
			uvs[0] = origin + new Vector2(size.x, size.y);
			uvs[1] = origin + new Vector2(0, size.y);
			uvs[2] = origin + new Vector2(size.x, 0);
			uvs[3] = origin;
		}
		else
		{
			uvs[0] = origin + new Vector2(0, size.y);
			uvs[1] = origin + new Vector2(size.x, size.y);
			uvs[2] = origin;
			uvs[3] = origin + new Vector2(size.x, 0);
		}
	}
}
