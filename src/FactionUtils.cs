/// <summary>
/// Maps each Faction enum value to a fixed index from 0 to 12, which FactionSettings uses to pick
/// rows and columns in its per-faction tables, and sorts factions into prey or predator. Any value
/// not listed in the switch falls through to 0, the same index as Neutral. IsPrey and IsPredator
/// each test membership in a fixed set of three values, e.g. Predator_Wolf is a predator but
/// AggressiveAnimal is neither.
/// </summary>
public static class FactionUtils
{
    public static int GetFactionIndex(Faction faction)
    {
        switch (faction)
        {
            case Faction.Neutral: return 0;
            case Faction.Player: return 1;
            case Faction.Companion: return 2;
            case Faction.Guard: return 3;
            case Faction.Bandit: return 4;
            case Faction.TownNPC: return 5;
            case Faction.Prey_FarmAnimal: return 6;
            case Faction.Prey_SavanaAnimal: return 7;
            case Faction.Predator_Wolf: return 8;
            case Faction.Prey_ForestRodent: return 9;
            case Faction.Predator_ForestAnimal: return 10;
            case Faction.AggressiveAnimal: return 11;
            case Faction.Predator_Dragon: return 12;
        }

        return 0;
    }

    public static bool IsPrey(Faction faction)
    {
        return faction == Faction.Prey_FarmAnimal || 
               faction == Faction.Prey_SavanaAnimal || 
               faction == Faction.Prey_ForestRodent;
    }

    public static bool IsPredator(Faction faction)
    {
        return faction == Faction.Predator_Wolf || 
               faction == Faction.Predator_ForestAnimal || 
               faction == Faction.Predator_Dragon;
    }
}
