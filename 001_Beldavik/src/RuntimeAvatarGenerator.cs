using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds a character's avatar at run time and raises CharacterCreated once the avatar is there.
/// The customization area builds the avatar; this holds what the combat area listens to.
/// </summary>
public class RuntimeAvatarGenerator : MonoBehaviour
{
    public event UnityAction CharacterCreated;
}
