using UnityEngine;

/// <summary>
/// Terrain / shader sector setter. It's required for parallax mapping.
/// </summary>
[ExecuteInEditMode]
public class TerrainSectorMaterialEnforcer : MonoBehaviour
{
	/// <summary>
	/// The terrain component.
	/// </summary>
	[SerializeField]
	private Terrain m_terrain;

	/// <summary>
	/// The material template.
	/// </summary>
	[SerializeField]
	private Material m_materialTemplate;

	/// <summary>
	/// The number of sectors on the X and Z axis.
	/// </summary>
	[SerializeField]
	private Vector2 m_sectorCount;

	/// <summary>
	/// The position this terrain sits on the (X, Z) sector grid.
	/// </summary>
	[SerializeField]
	private Vector2 m_sectorPosition;

	/// <summary>
	/// The material instance to use.
	/// </summary>
	private Material m_materialInstance;

	//////////////////////////////////////////////////////////////////

	private void Start()
	{
		// Runs in edit mode too because of ExecuteInEditMode, so the terrain gets its own material
		// in the editor.
		EnsureMaterial();
		UpdateMaterialParameters();
	}

	private void OnDestroy()
	{
		DestroyMaterial();
	}

	/// <summary>
	/// Destroys and removes the template instance.
	/// </summary>
	private void DestroyMaterial()
	{
		if (m_materialInstance != null)
		{
			// Only the copy made here is destroyed, never the shared template asset.
			if (Application.isPlaying)
			{
				Object.Destroy(m_materialInstance);
			}
			else
			{
				Object.DestroyImmediate(m_materialInstance);
			}
		}

		if (m_terrain != null)
		{
			// Clearing the template keeps the terrain from holding a destroyed material.
			m_terrain.materialTemplate = null;
		}
	}

	/// <summary>
	/// Ensures we have a copy of the material template.
	/// </summary>
	private void EnsureMaterial()
	{
		if (m_terrain != null)
		{
			if (m_terrain.materialType != Terrain.MaterialType.Custom)
			{
				m_terrain.materialType = Terrain.MaterialType.Custom;
			}

			// A new copy is made when none exists or when the terrain's template was changed from
			// outside.
			if (m_materialInstance == null || m_terrain.materialTemplate != m_materialInstance)
			{
				if (m_materialTemplate != null)
				{
					m_materialInstance = Instantiate<Material>(m_materialTemplate);
					// The vector packs the sector as (position x, position z, count x, count z),
					// for example (1, 0, 4, 4) for the second sector of a 4 x 4 grid.
					m_materialInstance.SetVector("_Sector", new Vector4(m_sectorPosition.x, m_sectorPosition.y, m_sectorCount.x, m_sectorCount.y));
					m_terrain.materialTemplate = m_materialInstance;
				}
				else
				{
					m_terrain.materialTemplate = null;
				}
			}
		}
	}

	/// <summary>
	/// Sends material properties to the material instance.
	/// </summary>
	private void UpdateMaterialParameters()
	{
		if (m_materialInstance != null)
		{
			// Copies the current sector values onto a material that already exists, with no new
			// copy made.
			m_materialInstance.SetVector("_Sector", new Vector4(m_sectorPosition.x, m_sectorPosition.y, m_sectorCount.x, m_sectorCount.y));
		}
	}

	/// <summary>
	/// Menu command that throws away the current copy and makes a new one, for after the template
	/// or sector values change.
	/// </summary>
	[ContextMenu("Enforce Material")]
	private void EnforceMaterial()
	{
		DestroyMaterial();
		EnsureMaterial();
	}

	private void Reset()
	{
		m_terrain = this.GetComponent<Terrain>();
		// A one by one grid at the origin means the terrain covers the whole grid.
		m_sectorCount = Vector2.one;
		m_sectorPosition = Vector2.zero;
	}
}
