// Stand-in for the Unity engine: the event system's types, written from the game's calls. UIBehaviour
// is the base of the UI components; the pointer handler interfaces are called with a PointerEventData
// when the host presses, releases, clicks or drags an object (Host.Click, Host.PointerDown,
// Host.Drag), as the event system would for a player's pointer: the pointer lands on
// the object, or on the nearest parent it reaches (see UIPointer), and each event goes to the nearest
// object from there up that has an active handler for it.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>The base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        internal BaseEventData() { }
    }

    /// <summary>What a pointer did: where it is on the screen, and through which camera it pressed.</summary>
    public class PointerEventData : BaseEventData
    {
        internal PointerEventData() { }

        /// <summary>The pointer's position in screen pixels.</summary>
        public Vector2 position { get; set; }

        /// <summary>The camera of the canvas the press landed on; none for an overlay canvas.</summary>
        public Camera pressEventCamera { get; internal set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>The event system's routing of a pointer: where it lands and which handlers hear it.</summary>
    internal static class UIPointer
    {
        // The object the pointer lands on: the target or the nearest parent it reaches.
        internal static GameObject Target(GameObject target, Vector2 position)
        {
            if (target == null || !target.activeInHierarchy) return null;
            for (Transform t = target.transform; t != null; t = t.m_parent)
            {
                if (Reaches(t, position)) return t.gameObject;
            }
            return null;
        }

        static bool Reaches(Transform target, Vector2 position)
        {
            if (!CanvasGroup.AllowRaycasts(target)) return false;
            for (Transform t = target; t != null; t = t.m_parent)
            {
                foreach (Component c in t.gameObject.m_components.ToArray())
                {
                    ICanvasRaycastFilter filter = c as ICanvasRaycastFilter;
                    if (filter == null || c.m_destroyed) continue;
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.isActiveAndEnabled) continue;
                    if (!filter.IsRaycastLocationValid(position, null)) return false;
                }
            }
            return true;
        }

        internal static void Execute<T>(GameObject from, Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform t = from.transform; t != null; t = t.m_parent)
            {
                var handlers = new List<Component>();
                foreach (Component c in t.gameObject.m_components)
                {
                    if (c is T && Receives(c)) handlers.Add(c);
                }
                if (handlers.Count == 0) continue;
                foreach (Component c in handlers)
                {
                    if (!Receives(c)) continue;
                    try
                    {
                        call((T)(object)c);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c);
                        if (Host.ThrowExceptions) throw;
                    }
                }
                return;
            }
        }

        static bool Receives(Component c)
        {
            if (c.m_destroyed || c.gameObject == null || !c.gameObject.activeInHierarchy) return false;
            Behaviour b = c as Behaviour;
            return b == null || b.enabled;
        }
    }
}
