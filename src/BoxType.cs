/// <summary>
/// Kind of obstacle box. LevelView only keeps a field of this type; no kind is named yet.
/// </summary>
public enum BoxType
{
}
