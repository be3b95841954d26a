// Stand-in for UnityEngine (Unity engine): Renderer, SpriteRenderer, LineRenderer, TextMesh, ParticleSystem and Light; plain data, nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[System.NonSerialized] bool ownMaterial;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Material; }
			set { m_Material = value; ownMaterial = false; }
		}

		/// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial && m_Material != null)
				{
					m_Material = new Material(m_Material);
					ownMaterial = true;
				}
				return m_Material;
			}
			set { m_Material = value; ownMaterial = true; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		static Material spritesDefault;

		public SpriteRenderer()
		{
			// A new sprite renderer uses the engine's default sprite material.
			if (spritesDefault == null)
				spritesDefault = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
			sharedMaterial = spritesDefault;
		}

		public Sprite sprite;
		public Color color = Color.white;
		public Vector2 size = Vector2.one;
		public bool flipX;
		public bool flipY;
	}

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];

		public Color startColor = Color.white;
		public Color endColor = Color.white;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < m_Positions.Length; i++)
				m_Positions[i] = positions[i];
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	/// <summary>Its modules are views on the system, as in Unity: setting a copy's property changes the system.</summary>
	public class ParticleSystem : Component
	{
		[SerializeField] bool m_EmissionEnabled = true;
		[SerializeField] float m_StartSpeed = 5f;
		[SerializeField] float m_StartLifetime = 5f;

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		// Emitted particles would only be drawn.
		public void Emit(EmitParams emitParams, int count)
		{
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled
			{
				get { return system.m_EmissionEnabled; }
				set { system.m_EmissionEnabled = value; }
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve startSpeed
			{
				get { return new MinMaxCurve(system.m_StartSpeed); }
				set { system.m_StartSpeed = value.constant; }
			}

			public MinMaxCurve startLifetime
			{
				get { return new MinMaxCurve(system.m_StartLifetime); }
				set { system.m_StartLifetime = value.constant; }
			}
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public float constant;
		}

		public struct EmitParams
		{
			public Vector3 position;
		}
	}

	public class Light : Behaviour
	{
	}
}
