// Stand-in for Unity's engine, which these machines lack: cameras and what renders. The renderer
// itself is not rebuilt; textures are blank, and meshes, materials and emitters hold their state.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float nearClipPlane = 0.3f;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>The enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in Object.FindObjectsOfType(typeof(Camera)))
					if (camera.enabled && camera.gameObject.tag == "MainCamera")
						return camera;
				return null;
			}
		}

		// Orthographic: screen pixels (y up) map linearly onto the view, z is the depth from the
		// camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 local = new Vector3((position.x / Screen.width * 2 - 1) * orthographicSize * aspect,
				(position.y / Screen.height * 2 - 1) * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1) / 2 * Screen.width,
				(local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.rotation * Vector3.forward);
		}
	}

	/// <summary>Blank; only its size and name.</summary>
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];

		// As in Unity, the mesh keeps a copy of the coordinates it is given, so one array can fill
		// several meshes.
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		Component m_meshOwner;

		// Each filter gets its own copy of the mesh the first time it asks for it.
		public Mesh mesh
		{
			get
			{
				if (m_meshOwner != this && sharedMesh != null)
				{
					sharedMesh = new Mesh { name = sharedMesh.name, vertices = (Vector3[])sharedMesh.vertices.Clone(), uv = sharedMesh.uv };
					m_meshOwner = this;
				}
				return sharedMesh;
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;

		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
	}

	/// <summary>Particles are not simulated (nothing renders them); the emitter keeps whether it emits.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public bool enabled = true;
		public float maxEnergy;

		public void Emit() { }
		public void ClearParticles() { }
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	/// <summary>Nothing is heard: a source plays until its clip's length has passed.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool playOnAwake = true;
		float m_endTime = -1;

		public bool isPlaying { get { return clip != null && Time.time < m_endTime; } }

		public void Play() { m_endTime = clip == null ? -1 : Time.time + clip.length; }
		public void Stop() { m_endTime = -1; }

		public void PlayOneShot(AudioClip clip)
		{
			Host.s_oneShots.RemoveAll(shot => shot.Value <= Time.time);
			Host.s_oneShots.Add(new System.Collections.Generic.KeyValuePair<string, float>(clip.name, Time.time + clip.length));
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return SphereCast(ray, 0, out hit, distance); }

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float distance)
		{
			RaycastHit[] hits = SphereCastAll(ray, radius, distance);
			hit = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		/// <summary>
		/// Hits against the enabled box colliders of live objects, nearest first; boxes come from
		/// position and scale, grown by the radius.
		/// </summary>
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance)
		{
			System.Collections.Generic.List<RaycastHit> hits = new System.Collections.Generic.List<RaycastHit>();
			foreach (BoxCollider box in Object.FindObjectsOfType(typeof(BoxCollider)))
			{
				if (!box.enabled)
					continue;
				Vector3 scale = Vector3.Scale(box.transform.lossyScale, box.size);
				Vector3 half = new Vector3(Mathf.Abs(scale.x) / 2 + radius, Mathf.Abs(scale.y) / 2 + radius, Mathf.Abs(scale.z) / 2 + radius);
				Vector3 center = box.transform.position;
				float near = 0, far = distance;
				if (Slab(ray.origin.x, ray.direction.x, center.x - half.x, center.x + half.x, ref near, ref far)
					&& Slab(ray.origin.y, ray.direction.y, center.y - half.y, center.y + half.y, ref near, ref far)
					&& Slab(ray.origin.z, ray.direction.z, center.z - half.z, center.z + half.z, ref near, ref far))
					hits.Add(new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = box });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
		{
			if (Mathf.Abs(direction) < 1e-6f)
				return origin >= min && origin <= max;
			float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
			near = Mathf.Max(near, Mathf.Min(t1, t2));
			far = Mathf.Min(far, Mathf.Max(t1, t2));
			return near <= far;
		}
	}
}
