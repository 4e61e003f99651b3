// The host's part of the engine's stand-in, for the UI: not the engine's API, but what a player's
// pointer and keyboard would do through the event system (clicks, presses, drags, typing).
// Where the pointer lands and which handlers hear it is the event system's routing, in EventSystems.cs.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Clicks the object as a player would: a pointer down, up and click at its position on the screen.</summary>
        public static void Click(GameObject target)
        {
            if (target == null) return;
            Vector2 position = target.transform.position;
            GameObject hit = UIPointer.Target(target, position);
            if (hit == null) return;
            PointerEventData data = PointerEvent(position);
            UIPointer.Execute<IPointerDownHandler>(hit, h => h.OnPointerDown(data));
            UIPointer.Execute<IPointerUpHandler>(hit, h => h.OnPointerUp(data));
            UIPointer.Execute<IPointerClickHandler>(hit, h => h.OnPointerClick(data));
        }

        /// <summary>Presses the pointer on the object at a screen position.</summary>
        public static void PointerDown(GameObject target, Vector2 position)
        {
            GameObject hit = UIPointer.Target(target, position);
            if (hit == null) return;
            PointerEventData data = PointerEvent(position);
            UIPointer.Execute<IPointerDownHandler>(hit, h => h.OnPointerDown(data));
        }

        /// <summary>Drags the pointer, pressed on the object, from one screen position to another: one OnDrag with the new position.</summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            GameObject hit = UIPointer.Target(target, from);
            if (hit == null) return;
            PointerEventData data = PointerEvent(to);
            UIPointer.Execute<IDragHandler>(hit, h => h.OnDrag(data));
        }

        /// <summary>Types into the field and submits it, as a player would: the text changes (onValueChanged), then onEndEdit; nothing while the field can't be used.</summary>
        public static void Type(InputField field, string text)
        {
            if (field == null || !field.Usable) return;
            field.text = text;
            field.onEndEdit.Invoke(field.text);
        }

        /// <summary>A pointer event at a screen position, as the event system makes one, for methods wired to pointer events by hand.</summary>
        public static PointerEventData PointerEvent(Vector2 position)
        {
            var data = new PointerEventData();
            data.position = position;
            return data;
        }
    }
}
