namespace Daldevel.Utils
{
    /// <summary>
    /// Orders byte arrays (row versions) byte by byte, the first byte weighing most; a shorter
    /// array that is a prefix of a longer one comes first, and null comes before anything.
    /// </summary>
    public static class ByteArrayComparer
    {
        public static int CompareArray(byte[] first, byte[] second)
        {
            if (first == null)
            {
                return second == null ? 0 : -1;
            }

            if (second == null)
            {
                return 1;
            }

            for (var i = 0; i < first.Length && i < second.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return first[i] < second[i] ? -1 : 1;
                }
            }

            return first.Length.CompareTo(second.Length);
        }
    }
}
