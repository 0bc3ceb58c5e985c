namespace Bingo
{
    /// <summary>
    /// Messenger tags for the replay recorder.
    /// </summary>
    public enum RecordEvent
    {
        RESUMERECORD
    }
}
