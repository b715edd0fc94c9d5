// Stand-in for the Microsoft Ajax Minifier (Microsoft.Ajax.Utilities), which no package registry
// here serves. It holds only what Bravanex.Web calls and hands the work on to NUglify, whose
// settings carry the same names.
using System;
using NUglify;

namespace Microsoft.Ajax.Utilities
{
    public enum CssColor { Hex }

    public enum CssComment { All }

    public enum OutputMode { SingleLine }

    public enum EvalTreatment { MakeAllSafe }

    public enum BlockStart { SameLine }

    public sealed class CssSettings
    {
        public CssColor ColorNames { get; set; }
        public CssComment CommentMode { get; set; }
    }

    public sealed class CodeSettings
    {
        public bool RemoveUnneededCode { get; set; }
        public bool PreserveFunctionNames { get; set; }
        public bool MinifyCode { get; set; }
        public bool InlineSafeStrings { get; set; }
        public bool MacSafariQuirks { get; set; }
        public bool StripDebugStatements { get; set; }
        public OutputMode OutputMode { get; set; }
        public bool RemoveFunctionExpressionNames { get; set; }
        public EvalTreatment EvalTreatment { get; set; }
        public bool EvalLiteralExpressions { get; set; }
        public BlockStart BlocksStartOnSameLine { get; set; }
        public bool CollapseToLiteral { get; set; }
    }

    public sealed class Minifier
    {
        /// <summary>
        /// Unlike AjaxMin's Minifier, which keeps the errors it meets in its ErrorList, this stub
        /// returns only the Code of NUglify's result and drops any errors; MinifyJavaScript does
        /// the same.
        /// </summary>
        public string MinifyStyleSheet(string source, CssSettings settings)
        {
            return Uglify.Css(source, new NUglify.Css.CssSettings
            {
                ColorNames = Same<NUglify.Css.CssColor>(settings.ColorNames),
                CommentMode = Same<NUglify.Css.CssComment>(settings.CommentMode)
            }).Code;
        }

        public string MinifyJavaScript(string source, CodeSettings settings)
        {
            return Uglify.Js(source, new NUglify.JavaScript.CodeSettings
            {
                RemoveUnneededCode = settings.RemoveUnneededCode,
                PreserveFunctionNames = settings.PreserveFunctionNames,
                MinifyCode = settings.MinifyCode,
                InlineSafeStrings = settings.InlineSafeStrings,
                MacSafariQuirks = settings.MacSafariQuirks,
                StripDebugStatements = settings.StripDebugStatements,
                OutputMode = Same<NUglify.OutputMode>(settings.OutputMode),
                RemoveFunctionExpressionNames = settings.RemoveFunctionExpressionNames,
                EvalTreatment = Same<NUglify.JavaScript.EvalTreatment>(settings.EvalTreatment),
                EvalLiteralExpressions = settings.EvalLiteralExpressions,
                BlocksStartOnSameLine = Same<NUglify.BlockStart>(settings.BlocksStartOnSameLine),
                CollapseToLiteral = settings.CollapseToLiteral
            }).Code;
        }

        // The NUglify value of the same name.
        private static TEnum Same<TEnum>(Enum value)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value.ToString());
        }
    }
}
