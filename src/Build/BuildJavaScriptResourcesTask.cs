using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bravanex.Web.Configuration;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Bravanex.Web.Resources;
using Bravanex.Web.Serialization;

namespace Bravanex.Web.Build
{
    // Reason: Task must be serializeable
    [Serializable]
    public sealed class BuildJavaScriptResourcesTask : Task
    {
        /// <summary>
        /// The given paths are the path to .Resx files seperatetd by a semicolon. Example: 
        /// </summary>
        /// <remarks>
        /// In Visual Studio, right-click on project and choose properties. In the following click on build events and in the "Post-build event command-line" write the following and remove remarks: 
        /// 
        /// 
        /// <Bravanex.Web Path="$(ProjectDir)Resources" ApplicationPath="." Filter="*.en*.resx*" />
        /// </remarks>
        public string FilePaths { get; set; }

        /// <summary>
        /// Folder of the invoking project file, where Web.config and the .csproj are read from.
        /// </summary>
        private string CurrentDirectory => Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode);

        public override bool Execute()
        {
            // Loads any assembly whose name contains "Bravanex.Web" from Bin under the working
            // directory, and other requests fall through. The handler is removed at the end of the
            // run.
            ResolveEventHandler resolve = (sender, args) =>
            {
                if (args.Name.Contains("Bravanex.Web")) return Assembly.LoadFrom(Environment.CurrentDirectory + "\\Bin\\Bravanex.Web.dll");
                return null;
            };
            AppDomain.CurrentDomain.AssemblyResolve += resolve;

            var configurationFile = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(CurrentDirectory, "Web.config") };
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(configurationFile, ConfigurationUserLevel.None);             
            var configurationSection = (CalipsoSection)configuration.GetSection("calipso");

            System.Diagnostics.Trace.WriteLine("Building ResX files into JSON files...");

            string[] filePaths = null;
            if (FilePaths != null)
                filePaths = FilePaths.Split(';');

            // Uses the first .csproj here and keeps Content items whose Include ends exactly in
            // ".resx", made absolute against the project folder.
            List<string> resourceFilesPath = XDocument.Load(new DirectoryInfo(Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode))
                                       .GetFiles("*.csproj")
                                       .First().FullName)
                                       .Descendants(XName.Get("Content", "http://schemas.microsoft.com/developer/msbuild/2003"))
                                       .Where(content => System.IO.Path.GetExtension(content.Attribute("Include").Value) == ".resx")
                                       .Select(content => System.IO.Path.Combine(Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode), content.Attribute("Include").Value))
                                       .ToList();

            string cultureString; // (e.g.. "en-US")
            string jsResourceFilePath;
            string jsResourceObjectString;
            // Only a last part of two letters, with or without a region, counts as a culture
            // suffix, e.g. "Default.en-US" or "Default.en", but not "Default.aspx".
            string cultureStringPattern = @"((\.[a-zA-Z]{2}-[a-zA-Z]{2})|(\.[a-zA-Z]{2}))$";
            if (filePaths != null && filePaths.Length > 0)
            {
                foreach (var filePath in filePaths)
                {
                    // Relative entries, bare file names among them, are read from the JavaScript
                    // output folder, and absolute ones as given.
                    resourceFilesPath.Add(System.IO.Path.Combine(RuntimeEnvironment.JsResourceAbsolutePath, filePath));
                }
            }

            if (!Directory.Exists(RuntimeEnvironment.JsResourceAbsolutePath))
                Directory.CreateDirectory(RuntimeEnvironment.JsResourceAbsolutePath);

            jsResourceFilePath = null;
            jsResourceObjectString = null;
            cultureString = string.Empty;
            // Each file, e.g. /Resources/Default.en-US.resx.
            foreach (var file in resourceFilesPath)
            {
                // Names without a culture suffix take the Web.config UI culture, while suffixed
                // names already carry their own.
                if (!System.Text.RegularExpressions.Regex.IsMatch(System.IO.Path.GetFileNameWithoutExtension(file), cultureStringPattern))
                {
                    cultureString = ((System.Web.Configuration.SystemWebSectionGroup)ConfigurationManager.OpenMappedExeConfiguration(configurationFile, ConfigurationUserLevel.None).GetSectionGroup("system.web")).Globalization.UICulture;
                }
                else
                {
                    cultureString = string.Empty;
                }

                // "Default.resx" with UI culture "en-US" gives "Default.en-US.js", while
                // "Default.en-US.resx" gives "Default.en-US..js", collapsed to "Default.en-US.js".
                jsResourceFilePath = System.IO.Path.Combine(RuntimeEnvironment.JsResourceAbsolutePath, string.Format("{0}.{1}.js", System.IO.Path.GetFileNameWithoutExtension(file), cultureString)).Replace("..", ".");
                System.Diagnostics.Trace.WriteLine(string.Format("Building: {0} into {1}.", jsResourceFilePath, file));

                // Both extensions are stripped, so every culture of "Default" registers as
                // Resources.Default.
                jsResourceObjectString = string.Format("$namespace.register(\"Bravanex.Web.Resources\"); \n\n $global.Bravanex.Web.Resources.{0} = {1};", System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(file)), JsonSerializer.Current.Serialize(ResXUtility.GetStringResources(file)));
                // Write only when no file exists at the unversioned path or its whole text
                // differs.
                if (!System.IO.File.Exists(jsResourceFilePath) || (System.IO.File.Exists(jsResourceFilePath) && jsResourceObjectString != System.IO.File.ReadAllText(jsResourceFilePath)))
                {
                    // The written name carries the cache version from the "calipso" section.
                    System.IO.File.WriteAllText(FileNameUtility.ChangeVersionInName(jsResourceFilePath, configurationSection.JavaScriptManager.CacheVersion), jsResourceObjectString);
                }
            }

            AppDomain.CurrentDomain.AssemblyResolve -= resolve;
            return true;
        }

        readonly System.Threading.AutoResetEvent autoReset = new System.Threading.AutoResetEvent(false);
    }
}
