using System.Collections;
using TeamUtility.IO;
using UnityEngine;

/// <summary>
/// Hands the touch controls' input on to the player. The stick and the buttons that the player
/// and the horse read from the Input Manager (the move axes, "JumpDodgeKick", "HorseSpeedToggle",
/// or any button by name) are its remote axes and buttons: a touched button is down for one frame
/// of the manager's input. The other actions go to the player.
/// </summary>
public static class MobileInputAdapter
{
    /// <summary>
    /// The stick's lean: value is the axis, dir the side it leans to (-1, 0 or 1).
    /// </summary>
    public static void SetHorizontal(float value, float dir)
    {
        InputManager.SetRemoteAxisValue("Horizontal", value);
    }

    public static void SetVertical(float value, float dir)
    {
        InputManager.SetRemoteAxisValue("Vertical", value);
    }

    public static void Jump()
    {
        SimulateInput("JumpDodgeKick");
    }

    public static void HorseGalloping()
    {
        SimulateInput("HorseSpeedToggle");
    }

    public static void SimulateInput(string buttonName)
    {
        InputManager.SetRemoteButtonValue(buttonName, true);
        TaskManager.StartTask(ReleaseButton(buttonName, InputManager.frame));
    }

    private static IEnumerator ReleaseButton(string buttonName, int pressFrame)
    {
        while (InputManager.frame <= pressFrame)
        {
            yield return null;
        }
        InputManager.SetRemoteButtonValue(buttonName, false);
    }

    public static void Attack()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.Attack();
        }
    }

    public static void StartAttack()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.StartAttack();
        }
    }

    public static void EndAttack()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.EndAttack();
        }
    }

    public static void Dodge()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.Dodge();
        }
    }

    public static void SheatheWeapon()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.SheatheWeapon();
        }
    }

    public static void DismountHorse()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.DismountHorse();
        }
    }

    /// <summary>
    /// Plays the next class that is unlocked, in the order warrior, ranger, mage.
    /// </summary>
    public static void CycleClass()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            PlayerClassManager classManager = player.GetComponent<PlayerClassManager>();
            PlayerClassType type = classManager.CurrentClass.Type;
            for (int i = 0; i < (int)PlayerClassType.NumPlayerClasses; i++)
            {
                type = (PlayerClassType)(((int)type + 1) % (int)PlayerClassType.NumPlayerClasses);
                if (classManager.ChangeClass(type))
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Uses the current class's skill of that ID, if the player has it ready.
    /// </summary>
    public static void UseSkill(int skillID)
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.UseSkill(skillID);
        }
    }

    /// <summary>
    /// Interacts with what the player stands at.
    /// </summary>
    public static void Interact()
    {
        PlayerController player = PlayerController.GetInstance();
        if (player != null)
        {
            player.Interact();
        }
    }
}
