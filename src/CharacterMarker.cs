/*
 * Holds a character's marker volume (center, radius, height), a gizmo toggle and two colors, each
 * exposed through a plain get/set property, and draws them in the Scene view. Reset restores the
 * default values, and OnDrawGizmos draws a box in the object's local space plus a forward arrow.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterMarker : MonoBehaviour {

    [SerializeField] Vector3 m_center;
    public Vector3 Center {
        get {
            return m_center;
        }
        set {
            m_center = value;
        }
    }

    [SerializeField] float m_radius;
    public float Radius {
        get {
            return m_radius;
        }
        set {
            m_radius = value;
        }
    }

    [SerializeField] float m_height;
    public float Height {
        get {
            return m_height;
        }
        set {
            m_height = value;
        }
    }

    [SerializeField] bool m_drawGizmo = true;

    /// <summary>
    /// FormerlySerializedAs lets colors saved under the old name m_color still load into this
    /// field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("m_color")] Color m_markerColor = new Color32(48, 210, 56, 150); //Green

    [SerializeField] Color m_arrowColor = new Color32(210, 48, 56, 150); //Red

    //For some reason when you change script inspector colors remain red, so we need to manually update it in the editor.
    private void Reset() {
        m_markerColor = new Color32(48, 210, 56, 150);
        m_arrowColor = new Color32(210, 48, 56, 150);
        m_center = new Vector3(0f, 0.92f, 0f);
        m_radius = 0.3f;
        m_height = 1.7f;
        m_drawGizmo = true;
    }

    public Color MarkerColor {
        get {
            return m_markerColor;
        }
        set {
            m_markerColor = value;
        }
    }

    public Color ArrowColor {
        get {
            return m_arrowColor;
        }
        set {
            m_arrowColor = value;
        }
    }

    public bool DrawGizmo {
        get {
            return m_drawGizmo;
        }
        set {
            m_drawGizmo = value;
        }
    }

    void OnDrawGizmos() {
        Color col = Gizmos.color;
        Gizmos.color = m_markerColor;
        // The toggle hides only the box; the arrow below is drawn either way.
        if(m_drawGizmo) {
            Matrix4x4 prevMat = Gizmos.matrix;
            Gizmos.matrix = this.transform.localToWorldMatrix;
            // Width and depth are the diameter: with the Reset defaults, radius 0.3 and height 1.7
            // give a 0.6 by 1.7 by 0.6 box.
            Gizmos.DrawCube(m_center, new Vector3(m_radius * 2f, m_height, m_radius * 2f));
            // Restoring the matrix keeps later gizmos out of this object's local space.
            Gizmos.matrix = prevMat;
        }
        // The arrow starts m_radius ahead of position plus m_center along forward and is 0.75
        // units long.
        Utility.GizmoDrawArrow(this.transform.position + m_center + this.transform.forward * m_radius, this.transform.forward * 0.75f, m_arrowColor, 0.5f, 20f);
        Gizmos.color = col;
    }

}
