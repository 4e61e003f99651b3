/*
 * Abstract base for mesh editors: it holds the target ejmmesh and two semi-transparent overlay
 * colours, blue by default and red for selection, and requires subclasses to draw scene GUI and
 * reload data.
 */
using UnityEngine;

namespace MeshTK
{
    public abstract class EJMMeshEditor
    {
        public EJMMesh ejmmesh;
        public Color DefaultColor = new Color(0, 0.2f, 1f, 0.95f);
        public Color SelectionColor = new Color(1, 0.25f, 0.25f, 0.9f);

        public abstract void DrawSceneGUI();

        public abstract void ReloadData();
    
    }
}
