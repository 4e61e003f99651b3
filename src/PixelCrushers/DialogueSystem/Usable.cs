/*
 * Delegate types for callbacks that receive the Usable being selected or deselected.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public delegate void SelectedUsableObjectDelegate(Usable usable);
    public delegate void DeselectedUsableObjectDelegate(Usable usable);
}
