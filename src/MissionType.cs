/// <summary>
/// Daily mission kinds. MissionManager casts the shuffled values 0 to 5 to this type, and the
/// names must match the second column of Data/MissionData.
/// </summary>
public enum MissionType
{
    Distance,
    Orbs,
    NearMiss,
    Sector,
    Multiplier,
    Jump
}
