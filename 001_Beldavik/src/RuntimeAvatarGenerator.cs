using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds a character's avatar at run time and raises CharacterCreated once the avatar is there,
/// CharacterUpdated when it is rebuilt. The customization area builds the avatar; this holds what
/// the combat and AI areas listen to.
/// </summary>
public class RuntimeAvatarGenerator : MonoBehaviour
{
    public event UnityAction CharacterCreated;
    public event UnityAction CharacterUpdated;
}
