using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Bravanex.Web.Configuration;

namespace Bravanex.Web
{
    /// <summary>
    /// The configured components and cache folders. Inside a web host they come from the site's
    /// calipso section; inside MSBuild, where no host runs, from the Web.config of the working
    /// folder, against which paths are then mapped.
    /// </summary>
    internal static class RuntimeEnvironment
    {
        private static CalipsoSection Section
        {
            get
            {
                return CalipsoSection.Current ?? (CalipsoSection)ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Environment.CurrentDirectory, "Web.config") },
                    ConfigurationUserLevel.None).GetSection("calipso");
            }
        }

        internal static IEnumerable<ComponentElement> Components
        {
            get { return Section.Components.Cast<ComponentElement>(); }
        }

        /// <summary>
        /// Absolute virtual path ending in '/', e.g. "~/Cache/Scripts" gives "/Cache/Scripts/".
        /// </summary>
        internal static string JsCacheRelativePath
        {
            get { return VirtualPathUtility.AppendTrailingSlash(VirtualPathUtility.ToAbsolute(Section.JavaScriptManager.CachePath)); }
        }

        internal static string CssCacheRelativePath
        {
            get { return VirtualPathUtility.AppendTrailingSlash(VirtualPathUtility.ToAbsolute(Section.CssManager.CachePath)); }
        }

        internal static string JsCacheAbsolutePath
        {
            get { return MapPath(Section.JavaScriptManager.CachePath); }
        }

        internal static string CssCacheAbsolutePath
        {
            get { return MapPath(Section.CssManager.CachePath); }
        }

        internal static string JsResourceAbsolutePath
        {
            get { return MapPath(Section.JavaScriptManager.ResourcePath); }
        }

        private static string MapPath(string virtualPath)
        {
            return HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath(virtualPath)
                : Path.Combine(Environment.CurrentDirectory, virtualPath.TrimStart('~', '/'));
        }
    }
}
