/// <summary>
/// A component that deals the damage of an attack (a projectile's or a body part's) and credits
/// it to the attacker.
/// </summary>
public interface IAttackStatus
{
    void SetAttacker(Character attacker);
}
