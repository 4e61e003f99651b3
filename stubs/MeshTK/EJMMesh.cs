// Replacement for MeshTK's EJMMesh: the mesh component that MeshTK's editors (EJMMeshEditor) edit.
// No file calls a member of it; it is the type their field holds.
using UnityEngine;

namespace MeshTK
{
    public class EJMMesh : MonoBehaviour
    {
    }
}
