/// <summary>
/// Moves a fired projectile; it knows its attacker so it never hits the one who fired it.
/// </summary>
public interface IProjectileController
{
    void SetAttacker(Character attacker);
}
