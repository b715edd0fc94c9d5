namespace Bravanex.Web.Compression
{
    /// <summary>
    /// Base class defining file text compressors.
    /// </summary>
    public abstract class TextCompressor
    {
        /// <summary>
        /// Performs compression on the specified string input.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <returns>The compressed string.</returns>
        public abstract string Compress(string input);
    }
}
