/*
 * Minifies CSS with the Ajax Minifier. Current resolves the component with id "CssCompressor" from
 * configuration, which can be another TextCompressor type.
 */
using Microsoft.Ajax.Utilities;

namespace Bravanex.Web.Compression
{
    public sealed class CssCompressor : TextCompressor
    {
        // Gets the configured CSS compressor
        public static TextCompressor Current
        {
            // A new instance comes back on every access.
            get { return Component.Resolve<TextCompressor>("CssCompressor"); }
        }

        public override string Compress(string input)
        {
            var settings = new CssSettings() { ColorNames = CssColor.Hex, CommentMode = CssComment.All };
            return new Minifier().MinifyStyleSheet(input, settings);
        }
    }
}
