/*
 * While the left mouse button is held, casts a ray from the camera through the cursor against the
 * ground layers; a hit moves the marker there and stores the point as the AI rig's "destination",
 * and a miss hides the marker.
 */
using UnityEngine;

namespace Beldavik.Tests
{
  public class AIMoveToClick : MonoBehaviour
  {
    public Camera mainCamera;
    public RAIN.Core.AIRig aiRig;
    public Transform clickMarker;
    public LayerMask groundMask;

    void Start()
    {
      // The marker stays hidden until the first ground hit.
      clickMarker.gameObject.SetActive(false);
    }

    void Update()
    {
      if (Input.GetMouseButton(0))
      {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, groundMask))
        {
          clickMarker.gameObject.SetActive(true);
          clickMarker.position = hitInfo.point;
          aiRig.AI.WorkingMemory.SetItem<Vector3>("destination", hitInfo.point);
        }
        else
        {
          clickMarker.gameObject.SetActive(false);
        }
      }
    }
  }
}
