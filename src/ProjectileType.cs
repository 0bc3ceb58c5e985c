/// <summary>
/// Weapons the ship can fire.
/// </summary>
public enum ProjectileType
{
    GUN,
    LASER,
    MISSILE
}
