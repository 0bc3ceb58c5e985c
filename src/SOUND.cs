/// <summary>
/// Audio groups: the folder under Resources/Audio that AudioManager loads a clip from.
/// </summary>
public static class SOUND
{
    public const string SFX_BATTLE = "SFX_Battle";
}
