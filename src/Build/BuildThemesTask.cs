/*
 * Copies the configured CSS themes into a fresh cache folder and writes combined, versioned bundle
 * files there, as an MSBuild task. Execute reads the project's Web.config with the same section
 * classes the site uses. It then works in a fixed order: clear the cache, copy and rename the
 * common files, write the common bundles, copy each theme into a versioned folder and write its
 * bundles. When compilation debug is off, it finally minifies every .css file in the cache in
 * place. Include Source values are changed in memory only, so the later steps find the renamed
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Utilities;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Web.Configuration;
using Bravanex.Web.Configuration;
using Bravanex.Web.Resources;
using Bravanex.Web.Compression;
using Bravanex.Web.UI.Theming.Configuration;

namespace Bravanex.Web.Build
{
    public sealed class BuildThemesTask : Task
    {
        /// <summary>
        /// Folder of the project file being built. Every configured relative path is resolved
        /// against it, not against the process working directory that the assembly resolver uses.
        /// </summary>
        private string CurrentDirectory { get { return Path.GetDirectoryName(this.BuildEngine.ProjectFileOfTaskNode); } }

        /// <summary>
        /// Returns true whenever it runs to the end, including when no themes are configured; an
        /// exception from any step ends the build step instead.
        /// </summary>
        public override bool Execute()
        {
            // Resolves Bravanex.Web from the Bin folder under the process working directory, so the
            // section types that Web.config names can load during the build. The handler is
            // removed at the end of the run.
            ResolveEventHandler resolve = (sender, args) =>
            {
                // Matches on a substring of the full assembly name, so any requested assembly
                // whose name contains this text gets the same Bin file.
                if (args.Name.Contains("Bravanex.Web"))
                {
                    return Assembly.LoadFrom(Environment.CurrentDirectory + @"\Bin\Bravanex.Web.dll");
                } 
                else 
                {
                    // Returning null leaves the request to the runtime's normal failure path.
                    return null;
                }
            };
            AppDomain.CurrentDomain.AssemblyResolve += resolve;

            // Web.config is opened through an exe-style file map because the build runs outside a
            // web host.
            var map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = Path.Combine(CurrentDirectory, "Web.config");
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

            var calipso = (CalipsoSection)configuration.GetSection("calipso");
            var systemWebGroup = (SystemWebSectionGroup)configuration.GetSectionGroup("system.web");

            // With no themes, nothing on disk is touched and only the resolver is removed.
            if (calipso.CssManager.Theming.Themes.Count > 0)
            {
                // Delete theme cache folder each time
                var fileSystem = new Microsoft.VisualBasic.Devices.Computer().FileSystem;
                
                // Example: project folder C:\Site with cachePath "Cache" gives C:\Site\Cache.
                var cachePathAbsolute = Path.Combine(CurrentDirectory, calipso.CssManager.Theming.CachePath);
                if (!Directory.Exists(cachePathAbsolute))
                {
                    Directory.CreateDirectory(cachePathAbsolute);    
                } 
                else 
                {
                    // Cleanup folder
                    fileSystem.DeleteDirectory(cachePathAbsolute, 
                        Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
                    // Recreated empty, so files from an earlier build never reach the bundles or
                    // the minifier.
                    Directory.CreateDirectory(cachePathAbsolute);
                }

                var common = calipso.CssManager.Theming.Common;
                var configuredTheming = calipso.CssManager.Theming;
                
                // Trailing backslashes are trimmed so the last-segment split below does not yield
                // an empty name.
                var configuredThemeBasePath = Path.Combine(CurrentDirectory, configuredTheming.BasePath).TrimEnd('\\');

                var commonBasePath = common.BasePath.TrimEnd('\\');

                // configuredThemeBasePath is already absolute, so Path.Combine discards
                // CurrentDirectory here. Example: themes "Themes" and common "Common\" give
                // C:\Site\Themes\Common.
                var commonAbsoluteCompletePath = Path.Combine(CurrentDirectory, Path.Combine(configuredThemeBasePath, commonBasePath));

                // The output folder is named after the last segment of the common base path. For
                // example, "Shared\Common" becomes C:\Site\Cache\Common.
                var absoluteCommonOutputPath = Path.Combine(CurrentDirectory, calipso.CssManager.Theming.CachePath,
                    commonBasePath.Split(Path.DirectorySeparatorChar).Last());

                Directory.CreateDirectory(absoluteCommonOutputPath);
                // The target folder was just created inside an empty cache, so no file collides
                // during the copy.
                fileSystem.CopyDirectory(commonAbsoluteCompletePath, absoluteCommonOutputPath);

                string absoluteCommonIncludePath = null;

                // Copy Common Includes and version
                foreach (var include in common.Includes.Cast<IncludeElement>())
                {
                    // && binds tighter than ||, so a directory include needs a version and a file
                    // include is always handled. A file with an empty version keeps its name,
                    // because ChangeVersionInName returns it unchanged.
                    if (include.Kind == ResourceKind.Directory && !string.IsNullOrEmpty(include.Version) || include.Kind == ResourceKind.File)
                    {
                        absoluteCommonIncludePath = Path.Combine(absoluteCommonOutputPath, include.Source);
                        // Only the copy in the cache is renamed, a folder as a folder. Source is
                        // updated in memory and never saved, so bundle reads below find the
                        // versioned name.
                        if (include.Kind == ResourceKind.Directory)
                        {
                            Directory.Move(absoluteCommonIncludePath, FileNameUtility.ChangeVersionInName(absoluteCommonIncludePath, include.Version));
                        }
                        else
                        {
                            File.Move(absoluteCommonIncludePath, FileNameUtility.ChangeVersionInName(absoluteCommonIncludePath, include.Version));
                        }

                        // Change the path of include in config to point at version instead
                        // This way we omit changing the include file declaration
                        include.Source = FileNameUtility.ChangeVersionInName(include.Source, include.Version);
                    }
                }

                // One buffer is reused for every bundle and cleared after each write. It is keyed
                // by path, so two includes that map to the same key in one group make Add throw
                // ArgumentException.
                var outputFiles = new Dictionary<string, string>();

                // Build common combine bundles
                foreach (var combinationGroup in common.Combine.Cast<ReferenceGroupElement>())
                {
                    // Includes are taken in the order of the Includes collection, not in the order
                    // of the group's references. Unknown reference ids are ignored.
                    foreach (var include in from include in common.Includes.Cast<IncludeElement>()
                                            where combinationGroup.Cast<ReferenceElement>().Select(reference => reference.ReferenceId)
                                            .Contains(include.Id)
                                            select include)
                    {
                        outputFiles.Add(Path.Combine(commonAbsoluteCompletePath, include.Source), 
                            File.ReadAllText(Path.Combine(absoluteCommonOutputPath, include.Source)));
                    }

                    // Common bundles get the version in their own file name. Example: "all.css"
                    // with version "4" is written as "all.4.css".
                    File.WriteAllText(FileNameUtility.ChangeVersionInName(
                        Path.Combine(absoluteCommonOutputPath, combinationGroup.Source), 
                        combinationGroup.Version),
                        string.Join("\n\n", outputFiles.Values.ToArray()));
                    outputFiles.Clear();
                }

                string absoluteThemeVersionPath = null;

                // Build Themes
                foreach (var theme in configuredTheming.Themes.Cast<ThemeElement>())
                {
                    // The theme folder carries the version. Example: C:\Site\Cache with BasePath
                    // "Blue" and version "3" becomes C:\Site\Cache\Blue.3.
                    absoluteThemeVersionPath = FileNameUtility.ChangeVersionInName(
                        Path.Combine(cachePathAbsolute, theme.BasePath),
                        theme.Version);

                    // The overwrite flag lets files replace earlier copies, for example when two
                    // themes resolve to the same folder.
                    fileSystem.CopyDirectory(Path.Combine(configuredThemeBasePath, theme.BasePath), 
                        absoluteThemeVersionPath, true);

                    // Build theme combine bundles
                    foreach (var combinationGroup in theme.Combine.Cast<ReferenceGroupElement>())
                    {
                        // Theme parts are read from the versioned copy, not from the source themes
                        // folder.
                        foreach (var include in from include in theme.Includes.Cast<IncludeElement>()
                                                where combinationGroup.Cast<ReferenceElement>().Select(reference => reference.ReferenceId)
                                                .Contains(include.Id)
                                                select include)
                        {
                            outputFiles.Add(Path.Combine(absoluteThemeVersionPath, include.Source),
                                File.ReadAllText(Path.Combine(absoluteThemeVersionPath, include.Source)));
                        }

                        // A theme group may also reference common include ids. Their text comes
                        // from the common cache copy, already under versioned names.
                        foreach (var include in from include in common.Includes.Cast<IncludeElement>()
                                         where combinationGroup.Cast<ReferenceElement>().Select(reference => reference.ReferenceId)
                                         .Contains(include.Id)
                                         select include)
                        {
                            outputFiles.Add(Path.Combine(absoluteThemeVersionPath, include.Source),
                                File.ReadAllText(Path.Combine(absoluteCommonOutputPath, include.Source)));
                        }

                        // Theme bundle names stay unversioned, because the enclosing folder is
                        // versioned.
                        File.WriteAllText(Path.Combine(absoluteThemeVersionPath, combinationGroup.Source),
                            string.Join("\n\n", outputFiles.Values.ToArray()));
                        outputFiles.Clear();
                    }
                }

                // Release builds only; this covers the copied files as well as the bundles.
                if (!systemWebGroup.Compilation.Debug)
                {
                    foreach (var cssFile in new DirectoryInfo(cachePathAbsolute).GetFiles("*.css", SearchOption.AllDirectories))
                    {
                        // CssCompressor.Current resolves a new compressor for every file.
                        File.WriteAllText(cssFile.FullName, 
                            CssCompressor.Current.Compress(File.ReadAllText(cssFile.FullName)));
                    }
                }
            }

            // Removed so the resolver does not outlive this run in the build process.
            AppDomain.CurrentDomain.AssemblyResolve -= resolve;
            return true;
        }
    }
}
