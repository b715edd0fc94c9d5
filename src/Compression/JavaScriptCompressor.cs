/*
 * Minifies JavaScript with the Ajax Minifier. Current resolves the "JavaScriptCompressor"
 * component, so configuration decides which TextCompressor runs.
 */
using Microsoft.Ajax.Utilities;

namespace Bravanex.Web.Compression
{
    public sealed class JavaScriptCompressor : TextCompressor
    {
        // Gets the configured JavaScript compressor
        public static TextCompressor Current 
        {
            get { return Component.Resolve<TextCompressor>("JavaScriptCompressor"); }
        }

        public override string Compress(string input)
        {
            // Debug statements are stripped and eval code is handled as MakeAllSafe. The output is
            // written as a single line.
            var settings = new CodeSettings()
            {
                RemoveUnneededCode = true,
                PreserveFunctionNames = false,
                MinifyCode = false,
                InlineSafeStrings = true,
                MacSafariQuirks = true,
                StripDebugStatements = true,
                OutputMode = OutputMode.SingleLine,
                RemoveFunctionExpressionNames = true,
                EvalTreatment = EvalTreatment.MakeAllSafe,
                EvalLiteralExpressions = true,
                BlocksStartOnSameLine = BlockStart.SameLine,
                CollapseToLiteral = true
            };
            
            return new Minifier().MinifyJavaScript(input, settings);
        }
    }
}
