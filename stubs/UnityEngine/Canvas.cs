// Stand-in for the Unity engine: Canvas, CanvasGroup, RectTransformUtility and ICanvasRaycastFilter,
// written from the game's calls. A CanvasGroup keeps its alpha and flags; when one of them changes
// it sends OnCanvasGroupChanged to the scripts of its object and of its children, and its flags
// govern, for its object and the children, whether widgets may be used (interactable) and whether
// the pointer reaches them (blocksRaycasts), up to a group that ignores its parent groups.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>The root of a UI; drawing is not done, so it only brings the UI's derived values up to date.</summary>
    public sealed class Canvas : Behaviour
    {
        /// <summary>Brings the UI up to date now: each active scroll view sizes its scrollbars.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (ScrollRect scrollRect in Engine.Active<ScrollRect>()) scrollRect.UpdateScrollbars();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;
        bool m_interactable = true;
        bool m_blocksRaycasts = true;
        bool m_ignoreParentGroups;

        public float alpha
        {
            get { return m_alpha; }
            set
            {
                if (m_alpha == value) return;
                m_alpha = value;
                Changed();
            }
        }

        public bool interactable
        {
            get { return m_interactable; }
            set
            {
                if (m_interactable == value) return;
                m_interactable = value;
                Changed();
            }
        }

        public bool ignoreParentGroups
        {
            get { return m_ignoreParentGroups; }
            set
            {
                if (m_ignoreParentGroups == value) return;
                m_ignoreParentGroups = value;
                Changed();
            }
        }

        void Changed()
        {
            if (!m_enabled || m_gameObject == null || !m_gameObject.activeInHierarchy) return;
            Notify(m_gameObject);
        }

        // The scripts of the object and of its active children hear it; one not yet awake has
        // nothing to update, and reads the groups itself when it needs them.
        static void Notify(GameObject go)
        {
            if (go.m_destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_destroyed || !b.m_awoken) continue;
                Engine.Call(b, "OnCanvasGroupChanged");
            }
            foreach (Transform child in go.transform.m_children.ToArray()) Notify(child.gameObject);
        }

        /// <summary>Whether the groups over the object (its own, then its parents', up to one that ignores its parents) let its widgets be used.</summary>
        internal static bool AllowInteraction(Transform from) { return Allow(from, g => g.m_interactable); }

        /// <summary>Whether the groups over the object let the pointer reach it.</summary>
        internal static bool AllowRaycasts(Transform from) { return Allow(from, g => g.m_blocksRaycasts); }

        static bool Allow(Transform from, Func<CanvasGroup, bool> flag)
        {
            for (Transform t = from; t != null; t = t.m_parent)
            {
                bool stop = false;
                foreach (Component c in t.gameObject.m_components)
                {
                    CanvasGroup group = c as CanvasGroup;
                    if (group == null || group.m_destroyed || !group.m_enabled) continue;
                    if (!flag(group)) return false;
                    if (group.m_ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }
    }

    /// <summary>A component that decides whether a pointer at a screen point hits its object.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rectangle's local space. Without a camera (an overlay canvas) a
        /// screen pixel is a world unit at the rectangle's depth; with one, the camera's ray through the point
        /// meets the rectangle's plane. False when that ray misses the plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                Vector3 normal = rect.rotation * Vector3.back;
                float facing = Vector3.Dot(ray.direction, normal);
                if (Mathf.Abs(facing) < 1e-6f) return false;
                float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
                if (distance < 0f) return false;
                world = ray.GetPoint(distance);
            }
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
