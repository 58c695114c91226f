namespace SATDataFileIO
{
    internal static class Module1
    {
        /// <summary>
        /// Non-zero when c is the first unit of a character that takes two UTF-16 units, so that
        /// SplitCSVLine passes the pair whole.
        /// </summary>
        public static int _ismbblead(char c)
        {
            return char.IsHighSurrogate(c) ? 1 : 0;
        }
    }
}
