/// <summary>
/// The gender of the player's avatar.
/// </summary>
public enum PlayerGender
{
    Male,
    Female
}
