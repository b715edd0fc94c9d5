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
                site.RunTasks();

                var reset = site.Read("Themes/Common/reset.css");
                Assert.False(File.Exists(Path.Combine(site.Folder, "Cache/Themes/Common/reset.css")));
                Assert.Equal(reset, site.Read("Cache/Themes/Common/reset.2.css"));
                Assert.Equal(reset, site.Read("Cache/Themes/Common/common.3.css"));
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

                Assert.Equal("$namespace.register(\"Bravanex.Web.Resources\"); \n\n $global.Bravanex.Web.Resources.Default = {\"Greeting\":\"Hello\",\"Farewell\":\"Goodbye\"};",
                    site.Read("Scripts/Resources/Default.en-US.1.js"));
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

                site.RunTasks("/p:ResourceFilePaths=Extra.resx%3BMore.resx");

                Assert.Contains("Extra = {\"Greeting\":\"Hello\"", site.Read("Scripts/Resources/Extra.en-US.1.js"));
                Assert.Contains("More = {\"Greeting\":\"Hola\"", site.Read("Scripts/Resources/More.en-US.1.js"));
            }
        }
    }
}
