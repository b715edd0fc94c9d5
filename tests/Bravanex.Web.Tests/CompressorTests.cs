/*
 * Checks that CssCompressor.Current and JavaScriptCompressor.Current are built from the component
 * entries of a calipso section. That section is written into a fresh temporary folder, which is
 * then made the working directory, where RuntimeEnvironment looks when no web host runs. xUnit
 * creates a new instance for each test, so every test gets its own folder.
 */
using System;
using System.IO;
using Bravanex.Web.Compression;
using Xunit;

namespace Bravanex.Web.Tests
{
    // The compressors are resolved from the Web.config of the working folder, as inside MSBuild.
    public class CompressorTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _previous = Environment.CurrentDirectory;

        private void UseComponents(string components)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "Web.config"),
                "<configuration><configSections><section name=\"calipso\" type=\"Bravanex.Web.Configuration.CalipsoSection, Bravanex.Web\" /></configSections>"
                + "<calipso><components>" + components + "</components></calipso></configuration>");
            Environment.CurrentDirectory = _folder;
        }

        private static string Component(string id, string type, string implementation)
        {
            // For example, Component("CssCompressor", "Bravanex.Web.Compression.TextCompressor",
            // "Bravanex.Web.Compression.CssCompressor") gives an entry whose type and
            // implementation both name the Bravanex.Web assembly after a comma.
            return string.Format("<component id=\"{0}\" type=\"{1}, Bravanex.Web\" implementation=\"{2}, Bravanex.Web\" />", id, type, implementation);
        }

        public void Dispose()
        {
            // The old working directory is put back first, so the folder being deleted is no
            // longer the current one.
            Environment.CurrentDirectory = _previous;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ConfiguredCompressorsMinify()
        {
            UseComponents(
                Component("CssCompressor", "Bravanex.Web.Compression.TextCompressor", "Bravanex.Web.Compression.CssCompressor")
                + Component("JavaScriptCompressor", "Bravanex.Web.Compression.TextCompressor", "Bravanex.Web.Compression.JavaScriptCompressor"));

            // The CSS output keeps the comment and shortens #ff0000 to #f00; the JavaScript output
            // drops the line comment, the spaces and the final semicolon.
            Assert.Equal("/* red */a{color:#f00}", CssCompressor.Current.Compress("/* red */\na {\n  color: #ff0000;\n}\n"));
            Assert.Equal("var total=function(){return 1+2}", JavaScriptCompressor.Current.Compress("// sum\nvar total = function () {\n    return 1 + 2;\n};\n"));
        }

        [Fact]
        public void ComponentThatDoesNotFitItsTypeThrows()
        {
            // The first entry names FileNameUtility as the implementation, and the second declares
            // CssCompressor as the type for the JavaScript id; each Current access must throw.
            UseComponents(
                Component("CssCompressor", "Bravanex.Web.Compression.TextCompressor", "Bravanex.Web.FileNameUtility")
                + Component("JavaScriptCompressor", "Bravanex.Web.Compression.CssCompressor", "Bravanex.Web.Compression.CssCompressor"));

            Assert.Throws<InvalidOperationException>(() => CssCompressor.Current);
            Assert.Throws<InvalidOperationException>(() => JavaScriptCompressor.Current);
        }
    }
}
