/// <summary>
/// How an EntryPoint track piece animates when the ship comes near.
/// </summary>
public enum EntryAnimation
{
    RotateAround,
    RotateLeft,
    RotateRight,
    RotateToZero,
    MoveTo
}
