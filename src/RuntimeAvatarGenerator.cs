using System.Collections.Generic;
using Beldavik.Customization;
using Beldavik.Saving;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds a character's avatar at run time and raises CharacterCreated once the avatar is there,
/// CharacterUpdated when it is rebuilt. An avatar is made of its gender, its customization and the
/// slots of what it wears; building its mesh from them is the renderer's part, so here they are
/// kept and the avatar is there at once. A character that nothing generates before it starts gets
/// the avatar it was set up with in the scene.
/// </summary>
public class RuntimeAvatarGenerator : MonoBehaviour
{
    public event UnityAction CharacterCreated;
    public event UnityAction CharacterUpdated;

    [SerializeField]
    private PlayerGender m_gender;
    [SerializeField]
    private List<AvatarSlot> m_slots = new List<AvatarSlot>();

    private CustomizationSaveData m_customization;
    private bool m_isCreated;

    private void Start()
    {
        if (!m_isCreated)
        {
            GenerateAvatar(m_gender, m_customization, m_slots);
        }
    }

    public void GenerateAvatar(PlayerGender gender, CustomizationSaveData customization, List<AvatarSlot> slots)
    {
        m_gender = gender;
        m_customization = customization;
        m_slots = slots;

        if (!m_isCreated)
        {
            m_isCreated = true;
            if (CharacterCreated != null)
            {
                CharacterCreated();
            }
        }
        else if (CharacterUpdated != null)
        {
            CharacterUpdated();
        }
    }
}
