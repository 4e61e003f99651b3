using UnityEngine;

namespace Beldavik.UI
{
	/// <summary>
	/// Attached to a <see cref="UnityEngine.UI.Graphic"> to ignore raycasts for user input.
	/// </summary>
    public class GraphicIgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
    {
        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // Rejecting every point lets clicks pass through to graphics underneath.
            return false;
        }
    }
}
