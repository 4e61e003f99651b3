using Beldavik.Saving;
using UnityEngine;

/// <summary>
/// Configurable control for the view distance. To work correctly, this script should be added to the camera
/// where specified.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ViewDistanceController : MonoBehaviour
{
	private Camera m_camera;

	private void Awake()
	{
		m_camera = GetComponent<Camera>();
		RefreshViewDistance();
	}

	public void RefreshViewDistance()
	{
		// The current far clip plane is the fallback, so with no saved "ViewDistance" the camera
		// keeps its Inspector value.
		m_camera.farClipPlane = SaveSystem.GlobalState.Get("ViewDistance", m_camera.farClipPlane);
	}
}
