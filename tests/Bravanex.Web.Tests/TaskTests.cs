/*
 * Runs the build tasks over a throwaway copy of the example site, then reads back the files they
 * generate. Each test first changes the copy where it needs to, then calls RunTasks. It then
 * checks the theme output under Cache/Themes and the script resources under Scripts/Resources,
 * either by exact text or by a contained fragment.
 */
using System.IO;
using Xunit;

namespace Bravanex.Web.Tests
{
    // The two MSBuild tasks, run by xbuild on a copy of the example.
    public class TaskTests
    {
        [Fact]
        public void BuildThemesTaskVersionsAndCombinesTheThemes()
        {
            using (var site = new ExampleCopy(true))
            {
                // A common folder include with a version moves to a versioned folder.
                var webConfig = Path.Combine(site.Folder, "Web.config");
                // Inserts a Directory include for the common images folder, carrying version 2,
                // just ahead of the existing reset entry. The next two lines give that folder one
                // file to copy.
                File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<add id=\"reset\"", "<add id=\"images\" source=\"images\" kind=\"Directory\" version=\"2\" /><add id=\"reset\""));
                Directory.CreateDirectory(Path.Combine(site.Folder, "Themes/Common/images"));
                File.WriteAllText(Path.Combine(site.Folder, "Themes/Common/images/logo.svg"), "<svg/>");

                site.RunTasks();

                Assert.Equal("<svg/>", site.Read("Cache/Themes/Common/images.2/logo.svg"));
                var reset = site.Read("Themes/Common/reset.css");
                // The reset stylesheet is written only under its versioned name, never also under
                // its plain name.
                Assert.False(File.Exists(Path.Combine(site.Folder, "Cache/Themes/Common/reset.css")));
                Assert.Equal(reset, site.Read("Cache/Themes/Common/reset.2.css"));
                Assert.Equal(reset, site.Read("Cache/Themes/Common/common.3.css"));
                // A theme's combined file holds its own colors.css, a blank line, and then the
                // common reset. Blue is expected in a versioned folder and Green in a plain one.
                Assert.Equal(site.Read("Themes/Blue/colors.css") + "\n\n" + reset, site.Read("Cache/Themes/Blue.4/all.css"));
                Assert.Equal(site.Read("Themes/Green/colors.css") + "\n\n" + reset, site.Read("Cache/Themes/Green/all.css"));
            }
        }

        [Fact]
        public void BuildThemesTaskMinifiesInRelease()
        {
            using (var site = new ExampleCopy(false))
            {
                site.RunTasks();

                // With false passed to the copy, the same combined file comes out as minified CSS,
                // with no whitespace between rules.
                Assert.Equal("h1{color:#00f}html,body{padding:0}", site.Read("Cache/Themes/Blue.4/all.css"));
                Assert.Equal("html,body{padding:0}", site.Read("Cache/Themes/Common/reset.2.css"));
            }
        }

        [Fact]
        public void BuildJavaScriptResourcesTaskWritesEachCulture()
        {
            using (var site = new ExampleCopy(true))
            {
                site.RunTasks();

                // The en-US script registers the namespace first, then assigns the neutral
                // resources as a JSON object named after the resx file.
                Assert.Equal("$namespace.register(\"Bravanex.Web.Resources\"); \n\n $global.Bravanex.Web.Resources.Default = {\"Greeting\":\"Hello\",\"Farewell\":\"Goodbye\"};",
                    site.Read("Scripts/Resources/Default.en-US.1.js"));
                // The es-ES file carries the values from Default.es-ES.resx.
                Assert.Contains("Default = {\"Greeting\":\"Hola\",\"Farewell\":\"Adiós\"};", site.Read("Scripts/Resources/Default.es-ES.1.js"));
            }
        }

        [Fact]
        public void BuildJavaScriptResourcesTaskReadsFilePathsSeparatedBySemicolons()
        {
            using (var site = new ExampleCopy(true))
            {
                Directory.CreateDirectory(Path.Combine(site.Folder, "Scripts/Resources"));
                File.Copy(Path.Combine(site.Folder, "Resources/Default.resx"), Path.Combine(site.Folder, "Scripts/Resources/Extra.resx"));
                File.Copy(Path.Combine(site.Folder, "Resources/Default.es-ES.resx"), Path.Combine(site.Folder, "Scripts/Resources/More.resx"));
                // A page's neutral resources, and a path to a file elsewhere.
                File.Copy(Path.Combine(site.Folder, "Resources/Default.resx"), Path.Combine(site.Folder, "Scripts/Resources/Home.aspx.resx"));
                var other = Path.Combine(site.Folder, "Resources", "Other.resx");
                File.Copy(Path.Combine(site.Folder, "Resources/Default.resx"), other);

                // %3B is MSBuild's escape for a semicolon, so the whole list reaches the task as
                // one property. The bare names are the files copied into Scripts/Resources above,
                // and the last entry is an absolute path.
                site.RunTasks("/p:ResourceFilePaths=Extra.resx%3BMore.resx%3BHome.aspx.resx%3B" + other);

                Assert.Contains("Extra = {\"Greeting\":\"Hello\"", site.Read("Scripts/Resources/Extra.en-US.1.js"));
                // More.resx holds the Spanish values, yet its output is still written under en-US.
                Assert.Contains("More = {\"Greeting\":\"Hola\"", site.Read("Scripts/Resources/More.en-US.1.js"));
                // Home.aspx.resx keeps Home.aspx in the output file name, but the object itself is
                // named Home.
                Assert.Contains("Home = {\"Greeting\":\"Hello\"", site.Read("Scripts/Resources/Home.aspx.en-US.1.js"));
                Assert.Contains("Other = {\"Greeting\":\"Hello\"", site.Read("Scripts/Resources/Other.en-US.1.js"));
            }
        }
    }
}
