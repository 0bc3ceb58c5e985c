/// <summary>
/// Quest paths, cast from the path index: 0 MASTERY (turn speed), 1 POWER (unlocks the jump
/// power-up), 2 DESTRUCTION (upgrades the weapon).
/// </summary>
public enum QuestType
{
    Ability,
    Upgrades,
    Parts
}
