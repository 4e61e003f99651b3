/*
 * Map button for one fast-travel destination, created and recycled through an object pool. Its
 * Button click is re-raised as the Clicked event carrying this instance, and the pool callbacks
 * switch the GameObject on and off.
 */
using Beldavik.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    /// <summary>
    /// Represents point on schematic map to travel to previous prepared point
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class UIFastTravelPoint : MonoBehaviour, IPoolable<UIFastTravelPoint>
    {
        public event UnityEngine.Events.UnityAction<UIFastTravelPoint> Expired;
        public event UnityEngine.Events.UnityAction<UIFastTravelPoint> Clicked;

        public FastTravelPoint FastTravelPoint { get; set; }

        void Awake()
        {
            Button button = GetComponent<Button>();
            // The lambda checks Clicked at click time, so handlers added after Awake still receive
            // clicks.
            button.onClick.AddListener(() =>
            {
                if (Clicked != null) Clicked(this);
            });

            FastTravelPoint = null;
        }

        #region Poolable Events
        public void OnPooledInstanceCreated()
        {
        }

        public void OnPooledInstanceRestored()
        {
            gameObject.SetActive(true);
        }

        public void OnPooledInstanceFreed()
        {
            // Freeing only deactivates the object; FastTravelPoint keeps its value until the owner
            // sets it again.
            gameObject.SetActive(false);
        }
        #endregion // Poolable Events
    }
}
