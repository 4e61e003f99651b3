/// <summary>
/// The side a character is on. FactionUtils maps each to its row and column in FactionSettings.
/// </summary>
public enum Faction
{
    Neutral,
    Player,
    Companion,
    Guard,
    Bandit,
    TownNPC,
    Prey_FarmAnimal,
    Prey_SavanaAnimal,
    Predator_Wolf,
    Prey_ForestRodent,
    Predator_ForestAnimal,
    AggressiveAnimal,
    Predator_Dragon
}
