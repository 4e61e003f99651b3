/// <summary>
/// Hands the touch controls' input on to the player.
/// </summary>
public static class MobileInputAdapter
{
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
