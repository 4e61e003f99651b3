using UnityEngine;

namespace Beldavik.Customization
{
    /// <summary>
    /// A part of an avatar's body or of what it wears (an asset, loaded by its path). Its mesh is the
    /// renderer's part: nothing of it is held here.
    /// </summary>
    public class AvatarSlot : ScriptableObject
    {
    }
}
