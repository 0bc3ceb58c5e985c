namespace Unity.IO.Compression
{
    /// <summary>
    /// The bytes still to be compressed: Count bytes of Buffer from StartIndex on.
    /// </summary>
    internal class DeflateInput
    {
        internal byte[] Buffer { get; set; }

        internal int Count { get; set; }

        internal int StartIndex { get; set; }

        internal void ConsumeBytes(int n)
        {
            StartIndex += n;
            Count -= n;
        }
    }
}
