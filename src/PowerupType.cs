/// <summary>
/// Power-up kinds. Powerup casts its child index to this type, so the first three follow the
/// child order of the Powerup prefab (Jump last); the rest are status infos only.
/// </summary>
public enum PowerupType
{
    Invincible,
    Magnet,
    Jump,
    Boost,
    NearMiss,
    Overtake
}
