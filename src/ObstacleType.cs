/// <summary>
/// Kind of obstacle layout. LevelView only keeps a field of this type; no kind is named yet.
/// </summary>
public enum ObstacleType
{
}
