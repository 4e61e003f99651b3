using UnityEngine;

/// <summary>
/// Scene trigger marker. This code must be on the same game object as the BoxCollider or SphereCollider for it to work.
/// The component helps identify triggers in a visible way.
/// </summary>
public class TriggerMarker : MonoBehaviour
{
	/// <summary>
	/// Marker color.
	/// </summary>
	[SerializeField]
	private Color m_color;

	/// <summary>
	/// Determine if the triggers should be drawn in the editor.
	/// </summary>
	[SerializeField]
	public bool m_drawGizmo;

	/// <summary>
	/// Determines if the trigger should be visualized as a solid cube or sphere or as a wireframe. This setting has
	/// no effect if DrawGizmo is false.
	/// </summary>
	[SerializeField]
	public bool m_drawSolidGizmo;

    /// <summary>
    /// Reset to defaults.
    /// </summary>
	private void Reset()
	{
		// Pink at about half opacity, so solid markers still show what is behind them.
		m_color = new Color32(229, 102, 223, 122);
		m_drawGizmo = true;
		m_drawSolidGizmo = true;
	}

	/// <summary>
	/// Callback to draw gizmos that are pickable and always drawn.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (m_drawGizmo)
		{
			// Both kinds are checked, so an object with a box and a sphere collider draws two
			// markers.
			BoxCollider boxCollider = this.GetComponent<BoxCollider>();
			SphereCollider sphereCollider = this.GetComponent<SphereCollider>();

			if (boxCollider != null)
			{
				DrawBoxTriggerMarker(boxCollider);

			}

			if (sphereCollider != null)
			{
				DrawSphereTriggerMarker(sphereCollider);
			}
		}
	} 

	/// <summary>
	/// Helper method to draw the specified trigger collider.
	/// </summary>
	/// <param name="collider">The trigger collider whose dimensions will be used to draw the gizmo.</param>
	private void DrawBoxTriggerMarker(BoxCollider collider)
	{
		Color oldGizmoColor = Gizmos.color;
		Matrix4x4 oldMatrix = Gizmos.matrix;

		Gizmos.color = m_color;
		// The object's matrix is used because collider center and size are in local space, so
		// rotation and scale show in the marker.
		Gizmos.matrix = this.transform.localToWorldMatrix;

		if (m_drawSolidGizmo)
		{
			Gizmos.DrawCube(collider.center, collider.size);
		}
		else
		{
			Gizmos.DrawWireCube(collider.center, collider.size);
		}

		// The previous color and matrix are put back so other gizmo code is not changed by this
		// one.
		Gizmos.color = oldGizmoColor;
		Gizmos.matrix = oldMatrix;
	}

	/// <summary>
	/// Helper method to draw the specified trigger collider.
	/// </summary>
	/// <param name="collider">The trigger collider whose dimensions will be used to draw the gizmo.</param>
	private void DrawSphereTriggerMarker(SphereCollider collider)
	{
		Color oldGizmoColor = Gizmos.color;
		Matrix4x4 oldMatrix = Gizmos.matrix;

		Gizmos.color = m_color;
		// The sphere radius is drawn in local space, so with uneven scale the marker can differ
		// from the collider Unity uses.
		Gizmos.matrix = this.transform.localToWorldMatrix;

		if (m_drawSolidGizmo)
		{
			Gizmos.DrawSphere(collider.center, collider.radius);
		}
		else
		{
			Gizmos.DrawWireSphere(collider.center, collider.radius);
		}

		Gizmos.color = oldGizmoColor;
		Gizmos.matrix = oldMatrix;
	}
}
