namespace Bravanex.Web.UI
{
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Xml;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Configuration;
    using System.IO;
    using System;
    using Bravanex.Web.Configuration;
    using Bravanex.Web.Resources;
    using Bravanex.Web.Configuration.Collections;
    using Bravanex.Web.Reflection;
    using System.Reflection;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Hosting;
    using Bravanex.Web.Compression;
    using Bravanex.Web.UI.Theming.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Web.Caching;
    
    /// <summary>
    /// Css manager control
    /// </summary>
    [ParseChildren(true)]
    public class CssManager : Bravanex.Web.UI.Controls.WebControl
    {
        #region Fields
        #region Private

        /// <summary>
        /// Shared by every request and page in the app domain, and grows by one entry for each new
        /// id passed to RegisterInclude. volatile covers only the field reference; the list itself
        /// is read and written under its own lock.
        /// </summary>
        private static volatile List<IncludeElement> _dynamicIncludes = new List<IncludeElement>();
        /// <summary>
        /// Taken while a combined file is checked and built.
        /// </summary>
        private static readonly object _combineLock = new object();
        /// <summary>
        /// Ids of the includes this control links to, in the order they were added by markup or by
        /// RegisterReference.
        /// </summary>
        private readonly List<ResourceReference> _references = new List<ResourceReference>();
        private string combinedFileName;

        #endregion
        #endregion

        #region Properties
        #region Private

        /// <summary>
        /// Builds a fresh snapshot of the includes listed in configuration on every read.
        /// </summary>
        private static ReadOnlyCollection<IncludeElement> StaticIncludes
        {
            get
            {
                return new ReadOnlyCollection<IncludeElement>
                    (
                        Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Includes.
                                      Cast<IncludeElement>().ToList()
                    );
            }
        }

        internal static List<IncludeElement> DynamicIncludes
        {
            get
            {
                return _dynamicIncludes;
            }
        }

        /// <summary>
        /// Lookup order is static, then dynamic, then theme includes. Callers use Single on the
        /// result, so an id present in two pools makes their lookup throw.
        /// </summary>
        private ReadOnlyCollection<IncludeElement> AllIncludes
        {
            get
            {
                List<IncludeElement> allIncludes = new List<IncludeElement>();
                allIncludes.AddRange(StaticIncludes);
                // Read and written under the list's lock, as every request shares it.
                lock (DynamicIncludes)
                {
                    allIncludes.AddRange(DynamicIncludes);
                }
                allIncludes.AddRange(ThemeIncludes);
                return new ReadOnlyCollection<IncludeElement>(allIncludes);
            }
        }

        /// <summary>
        /// Common theme includes come first, then those of the current request's theme. The result
        /// is empty when the cache has no entries or neither key is present.
        /// </summary>
        private ReadOnlyCollection<IncludeElement> ThemeIncludes
        {
            get
            {
                List<IncludeElement> themeIncludes = new List<IncludeElement>();

                if (ThemeCache != null && ThemeCache.Count > 0)
                {
                    if (ThemeCache.ContainsKey("Common"))
                    {
                        themeIncludes.AddRange(ThemeCache["Common"]);
                    }

                    if (ThemeCache.ContainsKey(CurrentThemeId))
                    {
                        themeIncludes.AddRange(ThemeCache[CurrentThemeId]);
                    }
                }

                return new ReadOnlyCollection<IncludeElement>(themeIncludes);
            }
        }

        /// <summary>
        /// The dictionary lives in the application-wide cache, keyed by "Calipso." plus this
        /// class's name, and maps "Common" or a theme id to that theme's includes.
        /// </summary>
        private static IDictionary<string, IEnumerable<IncludeElement>> ThemeCache
        {
            get
            {
                // Cache.Add leaves an existing entry in place, so two requests racing through this
                // check end up sharing whichever dictionary was stored first.
                if (HostingEnvironment.Cache[String.Format("Calipso.{0}.ThemeCache", typeof(CssManager).Name)] == null)
                {
                        HostingEnvironment.Cache.Add(String.Format("Calipso.{0}.ThemeCache", typeof(CssManager).Name), 
                                                     new Dictionary<string, IEnumerable<IncludeElement>>(), 
                                                     null, 
                                                     System.Web.Caching.Cache.NoAbsoluteExpiration, 
                                                     System.Web.Caching.Cache.NoSlidingExpiration,
                                                     CacheItemPriority.High,
                                                     (key, value, reason) => 
                                                     { 
                                                         // When the entry leaves the cache, the callback
                                                         // refills the theme includes through
                                                         // CreateThemeCache, which reads this property again
                                                         // and so stores a new dictionary.
                                                         if (key == String.Format("Calipso.{0}.ThemeCache", typeof(CssManager).Name)) 
                                                             CreateThemeCache(); 
                                                     });
                }

                return (IDictionary<string, IEnumerable<IncludeElement>>)HostingEnvironment.Cache[String.Format("Calipso.{0}.ThemeCache", typeof(CssManager).Name)];
            }
        }

        #endregion
        #region Public

        /// <summary>
        /// Gets or sets the current theme id
        /// </summary>
        /// <value>Current theme id</value>
        public static string CurrentThemeId
        {
            get
            {
                // Without a value set earlier in this request, the configured default theme id is
                // stored through the internal setter and then returned.
                if (HttpContext.Current.Items[typeof(CssManager).Name + ".CurrentThemeId"] == null)
                {
                    CurrentThemeId = Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Theming.Themes.DefaultThemeId;
                }

                return (string)HttpContext.Current.Items[typeof(CssManager).Name + ".CurrentThemeId"];
            }
            internal set
            {
                HttpContext.Current.Items[typeof(CssManager).Name + ".CurrentThemeId"] = value;
            }
        }

        /// <summary>
        /// Theming counts as on whenever at least one theme is configured; the Common group alone
        /// does not turn it on.
        /// </summary>
        internal static bool ThemingEnabled
        {
            get
            {
                return Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Theming.Themes.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets the name of the combined file.
        /// </summary>
        /// <value>Name of the combined file.</value>
        public string CombinedFileName
        {
            get { return combinedFileName; }
            set { combinedFileName = value; }
        }

        /// <summary>
        /// Filled from inner markup through ParseChildren and PersistenceMode, and appended to by
        /// RegisterReference; the list has no duplicate check.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<ResourceReference> References
        {
            get { return _references; }
        }

        /// <summary>
        /// Per-request list of reference ids whose tag has already been written. It is shared by
        /// every CssManager on the page, so a reference listed on several controls is written once
        /// in debugging mode.
        /// </summary>
        private static List<string> AlreadyRegisteredReferences
        {
            get
            {
                if (HttpContext.Current.Items[typeof(CssManager).Name + ".AlreadyRegisteredReferences"] == null)
                {
                    HttpContext.Current.Items.Add(typeof(CssManager).Name + ".AlreadyRegisteredReferences", new List<string>());
                }
                return (List<string>)HttpContext.Current.Items[typeof(CssManager).Name + ".AlreadyRegisteredReferences"];
            }
        }
        #endregion
        #endregion

        #region Constructors

        #endregion

        #region Methods

        #region Private

        /// <summary>
        /// WriteFullEndElement makes the writer emit an explicit closing tag instead of a
        /// self-closing link element.
        /// </summary>
        private static void WriteStyleTag(XmlWriter writer, string source)
        {
            writer.WriteStartElement("link");
            writer.WriteAttributeString("rel", "stylesheet");
            writer.WriteAttributeString("type", "text/css");
            writer.WriteAttributeString("href", source);
            writer.WriteFullEndElement();
        }
        
        private IncludeElement GetThemeInclude(string refId)
        {
            // Single throws unless exactly one Common or current-theme include has this id.
            return ThemeIncludes.Single(include => include.Id == refId);
        }

        /// <summary>
        /// Writes one link to the merged file, then a separate link for each external URL,
        /// standalone or theme reference.
        /// </summary>
        private void CombineReferences(XmlWriter xmlWriter)
        {
            List<IncludeElement> themeReferences = new List<IncludeElement>();

            // Set only in the request that built the merged file; it selects how theme references
            // are collected below.
            bool recreate = false;

            string cachedCombinedFileName = FileNameUtility.ChangeVersionInName(Path.Combine(RuntimeEnvironment.CssCacheAbsolutePath, CombinedFileName),
                                                                          Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.CacheVersion);
                

            // The merged file is built only when no file exists yet for the current CacheVersion.
            // After that it is reused as is, so changed sources or a changed list of references
            // show up only once CacheVersion changes. One request at a time checks and builds it,
            // so a concurrent render waits for the whole file instead of creating it too.
            lock (_combineLock)
            if (!File.Exists(cachedCombinedFileName))
            {
                using (FileStream fileStream = File.Create(cachedCombinedFileName))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        IncludeElement tempInclude = null;
                        string fileSource = null;

                        // Standalone references are left out of the merge and are linked on their
                        // own further down.
                        foreach (ResourceReference reference in References.Where(reference => reference.Standalone == false))
                        {
                            if (!IsThemeInclude(reference.RefId))
                            {
                                // Ids already written in this request are not merged again.
                                if (!AlreadyRegisteredReferences.Contains(reference.RefId))
                                {
                                    // Throws unless exactly one include in all pools carries this
                                    // id.
                                    tempInclude = AllIncludes.Single(include => include.Id == reference.RefId);

                                    if (tempInclude.Kind != ResourceKind.ExternalUrl)
                                    {
                                        // Turns an app-absolute path such as "/css/a.css" into
                                        // "~/css/a.css" so MapPath can resolve it below.
                                        fileSource = VirtualPathUtility.ToAppRelative(AllIncludes.Single(include => include.Id == reference.RefId).Source);


                                        // Any result that does not start with '~' gets the prefix,
                                        // so MapPath always receives an app-relative path.
                                        if (VirtualPathUtility.ToAppRelative(fileSource).First() != '~')
                                        {
                                            fileSource = '~' + fileSource;
                                        }

                                        streamWriter.WriteLine(File.ReadAllText(HostingEnvironment.MapPath(fileSource)));
                                    }
                                    
                                    // The two blank lines are written even for external URLs,
                                    // whose content is never copied into the merged file.
                                    streamWriter.WriteLine();
                                    streamWriter.WriteLine();
                                }
                            }
                            else
                            {
                                themeReferences.Add(GetThemeInclude(reference.RefId));
                            }
                        }
                    }
                }

                // The using blocks above have already closed the file, so it can be read back and
                // overwritten with its compressed text.
                recreate = true;

                File.WriteAllText(cachedCombinedFileName,
                                  CssCompressor.Current.Compress(File.ReadAllText(cachedCombinedFileName)));
            }

            // Written on every render, whether or not the file was built in this request.
            WriteStyleTag(xmlWriter, VirtualPathUtility.Combine(RuntimeEnvironment.CssCacheRelativePath,
                                                                FileNameUtility.ChangeVersionInName(CombinedFileName,
                                                                Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.CacheVersion)));
            xmlWriter.WriteRaw("\n");

            // Single throws if a reference id matches no include or several. Theme references are
            // always registered as standalone through RegisterReference, so they are gathered here
            // as well.
            themeReferences.AddRange(References.Where(reference => AllIncludes.Single(some => some.Id == reference.RefId).Kind == ResourceKind.ExternalUrl || reference.Standalone == true).Select(reference => AllIncludes.Single(some => some.Id == reference.RefId)));
            // On the pass that builds the file, theme includes that are not standalone were
            // already collected in the loop above. On later passes the loop is skipped, so they
            // are collected here. Either way, theme includes get their own link tags and are never
            // merged.
            if (!recreate)
            {
                themeReferences.AddRange(References.Where(reference => !reference.Standalone && IsThemeInclude(reference.RefId)).Select(reference => GetThemeInclude(reference.RefId)));
            }

            foreach (IncludeElement include in themeReferences)
            {
                WriteStyleTag(xmlWriter, include.Source);
                xmlWriter.WriteRaw("\n");
            }
        }

        /// <summary>
        /// Source has the form "name,assembly". The part before the first comma names the embedded
        /// resource and the cached file, and the rest is the assembly to load. A Source without a
        /// comma makes Substring throw.
        /// </summary>
        private void SerializeEmbeddedInclude(IncludeElement include)
        {
            string fileName = include.Source.Substring(0, include.Source.IndexOf(','));
            string cacheFilePath = Path.Combine(RuntimeEnvironment.CssCacheAbsolutePath,fileName);

            // The cached copy is rewritten when debugging is enabled or when File.Exists on
            // fileName returns false.
            if (HttpContext.Current.IsDebuggingEnabled || !File.Exists(fileName))
            {
                string assemblyName = include.Source.Substring(include.Source.IndexOf(',') + 1);
                // Loads the assembly by name and reads the named embedded resource as text.
                string cssContent = Assembly.Load(assemblyName).GetEmbeddedResourceAsString(fileName);
                File.WriteAllText(FileNameUtility.ChangeVersionInName(cacheFilePath,
                                                                      Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.CacheVersion),
                                  cssContent);
            }

            // From here on the include points at the versioned copy in the CSS cache, served
            // through the relative cache URL.
            include.Source = VirtualPathUtility.Combine(RuntimeEnvironment.CssCacheRelativePath, FileNameUtility.ChangeVersionInName(fileName,
                                                                                                                 Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.CacheVersion));
        }

        #endregion

        #region Protected

        /// <summary>
        /// The base rendering runs first, so any output it writes comes before the link tags.
        /// </summary>
        protected override void RenderControl(XmlWriter writer)
        {
            base.RenderControl(writer);

            if (HttpContext.Current.IsDebuggingEnabled)
            {
                bool firstRender = true;
                foreach (ResourceReference reference in References)
                {
                    if (!AlreadyRegisteredReferences.Contains(reference.RefId))
                    {
                        if (firstRender)
                        {
                            // A single line break is written before the first new tag; nothing is
                            // written when every reference was already rendered.
                            writer.WriteRaw("\n");
                            firstRender = false;
                        }

                        // Checked ahead of Single so that a missing id produces this descriptive
                        // message rather than a generic one.
                        if (AllIncludes.Count(include => include.Id == reference.RefId) == 0)
                        {
                            throw new InvalidOperationException(string.Format("Trying to render a <link /> to the reference '{0}' but there is no include configured with this identifier", reference.RefId));
                        }

                        WriteStyleTag(writer, AllIncludes.Single(include => include.Id == reference.RefId).Source);

                        writer.WriteRaw("\n");

                        // Recorded after writing, so later controls in the same request skip this
                        // id.
                        AlreadyRegisteredReferences.Add(reference.RefId);
                    }
                }
            }
            else
            {
                // Without debugging every reference goes through the merged-file path, and
                // AlreadyRegisteredReferences is only read there.
                CombineReferences(writer);
            }
        }
        #endregion

        /// <summary>
        /// In both checks &amp;&amp; binds tighter than ||, so the current theme's list is
        /// consulted only when Common lacks the id. When theming is on and no entry exists for the
        /// current theme id, that indexer throws KeyNotFoundException.
        /// </summary>
        private bool IncludeExists(string id)
        {
            return AllIncludes.Count(include => include.Id == id) > 0 ||
                    ThemingEnabled && 
                    (ThemeCache.ContainsKey("Common") && ThemeCache["Common"].Count(include => include.Id == id) > 0 ||
                     ThemeCache[CurrentThemeId].Count(include => include.Id == id) > 0);
        }

        /// <summary>
        /// True only when theming is on and the id sits in the Common group or in the current
        /// request's theme.
        /// </summary>
        private bool IsThemeInclude(string id)
        {
            return ThemingEnabled && 
                   (ThemeCache.ContainsKey("Common") && ThemeCache["Common"].Count(include => include.Id == id) > 0 ||
                    ThemeCache[CurrentThemeId].Count(include => include.Id == id) > 0); 
        }

        /// <summary>
        /// Registers an include
        /// </summary>
        /// <param name="id">Include identifier</param>
        /// <param name="source">Inline url in the Webroot or an absolute URL</param>
        /// <param name="kind"><see cref="ResourceKind"/> of the include</param>
        public void RegisterInclude(string id, string source, ResourceKind kind)
        {
            // A duplicate id is ignored, so the first registration wins. The check and the add hold
            // the list's lock together.
            lock (DynamicIncludes)
            if (!IncludeExists(id))
            {
                IncludeElement include = new IncludeElement
                                       {
                                            Id = id,
                                            Source = source,
                                            Kind = kind
                                        };

                // Embedded resources are copied to the CSS cache and their Source is rewritten
                // before the include becomes visible to other requests.
                if (include.Kind == ResourceKind.Resource)
                {
                    SerializeEmbeddedInclude(include);
                }

                DynamicIncludes.Add(include);
            }
        }

        /// <summary>
        /// Adds a reference to this control only; it is rendered when this control renders. Calling
        /// it twice with one id adds two references.
        /// </summary>
        public void RegisterReference(string id, bool standalone = false)
        {
            // Theme includes are forced to standalone, so they always get their own link tag and
            // are never merged.
            if (IsThemeInclude(id))
            {
                standalone = true;
            }
            
            if (IncludeExists(id))
            {
                References.Add(new ResourceReference
                                    {
                                        RefId = id,
                                        Standalone = standalone
                                    });                
            }
            else
            {
                // Thrown for any id found in none of the pools, so includes must be registered
                // before they are referenced.
                throw new ArgumentOutOfRangeException("id", id, "Cannot register this CSS reference: there is no include corresponding to given reference identifier");
            }
        }

        /// <summary>
        /// Fills the theme dictionary under "Common" and under each theme's id. Dictionary.Add
        /// throws for a key that already exists, so each build expects a dictionary that lacks
        /// these keys.
        /// </summary>
        private static void CreateThemeCache()
        {
            ThemingElement theming = CalipsoSection.Current.CssManager.Theming;
            string cacheVirtualPath = HostingEnvironment.ApplicationVirtualPath;
            
            // The trailing slash makes Combine append CachePath beneath the application root; for
            // example, "/site" becomes "/site/", and with CachePath "cache/themes" the result is
            // "/site/cache/themes/".
            if (cacheVirtualPath.Last() != '/')
            {
                cacheVirtualPath += '/';
            }

            cacheVirtualPath = VirtualPathUtility.Combine(cacheVirtualPath, theming.CachePath);

            if (cacheVirtualPath.Last() != '/' && cacheVirtualPath.Last() != '\\')
            {
                cacheVirtualPath += '/';
            }

            // The Common group is loaded only when it has a BasePath; otherwise no "Common" key is
            // added.
            if (!String.IsNullOrEmpty(theming.Common.BasePath))
            {
                string basePath = VirtualPathUtility.Combine(cacheVirtualPath, theming.Common.BasePath);

                if (basePath.Last() != '/' && basePath.Last() != '\\')
                {
                    basePath += '/';
                }

                List<IncludeElement> commonIncludes = new List<IncludeElement>(theming.Common.Includes.Cast<IncludeElement>());
                // Each combine group becomes one File include whose name carries the group's
                // version.
                commonIncludes.AddRange(theming.Common.Combine.Cast<ReferenceGroupElement>().Select(group => new IncludeElement
                {
                    Id = group.Id,
                    Source = FileNameUtility.ChangeVersionInName(group.Source, group.Version),
                    Kind = ResourceKind.File
                }));
                
                foreach (IncludeElement include in commonIncludes)
                {
                    if (include.Kind == ResourceKind.File)
                    {
                        // Leading slashes are trimmed so Combine places the file beneath the
                        // Common base path instead of treating it as rooted. The Source is
                        // overwritten on the element itself.
                        include.Source = FileNameUtility.ChangeVersionInName(VirtualPathUtility.Combine(basePath, include.Source.TrimStart('/').TrimStart('\\')), include.Version);
                    }
                }

                ThemeCache.Add("Common", new ReadOnlyCollection<IncludeElement>(commonIncludes));
            }

            List<IncludeElement> tempIncludes = null;
            string tempBasePath = null;

            foreach (ThemeElement theme in Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Theming.Themes.Cast<ThemeElement>())
            {
                // Theme paths sit beneath the theme cache path. With a version,
                // ChangeVersionInName stamps the directory name itself before the trailing slash
                // is added.
                tempBasePath = VirtualPathUtility.Combine(cacheVirtualPath, theme.BasePath);
                
                if (!String.IsNullOrEmpty(theme.Version))
                {
                    tempBasePath = FileNameUtility.ChangeVersionInName(tempBasePath, theme.Version) + "/";
                }
                else
                {
                    tempBasePath += "/";
                }

                tempIncludes = new List<IncludeElement>();
                
                foreach (IncludeElement include in theme.Includes)
                {
                    if (include.Kind == ResourceKind.File)
                    {
                        // File includes are rebased onto the theme's directory in place on the
                        // configuration element; other kinds keep their Source.
                        include.Source = VirtualPathUtility.Combine(tempBasePath, include.Source);
                    }

                    tempIncludes.Add(include);
                }

                foreach (ReferenceGroupElement group in theme.Combine)
                {
                    // Each group's Source is rebased and trimmed like the Common files, and the
                    // group is then exposed as a File include with the group's id.
                    group.Source = VirtualPathUtility.Combine(tempBasePath, group.Source.TrimStart('/').TrimStart('\\'));

                    tempIncludes.Add(new IncludeElement
                    {
                        Id = group.Id,
                        Source = group.Source,
                        Kind = ResourceKind.File
                    });
                }

                // ToList stores a copy, so the Clear that follows leaves the stored collection
                // intact.
                ThemeCache.Add(theme.Id, new ReadOnlyCollection<IncludeElement>(tempIncludes.ToList()));

                tempIncludes.Clear();
            }
        }

        /// <summary>
        /// Builds the virtual folder of a theme. Single throws unless exactly one configured theme
        /// has this id.
        /// </summary>
        internal static string GetThemeVirtualPath(string themeId)
        {
            var theme = Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Theming.Themes.Cast<ThemeElement>().Single(one => one.Id == themeId);
            string basePath = theme.BasePath;

            if (basePath.Last() != '/' && basePath.Last() != '\\')
            {
                basePath += '/';
            }
            
            if (!String.IsNullOrEmpty(theme.Version))
            {
                int idx = basePath.LastIndexOfAny(new Char[] { '/', '\\' });
                if (idx == -1)
                {
                    idx = basePath.Length - 1;
                }
                // The version goes just before the final separator, so BasePath "blue" with
                // version "v2" becomes "blue/" and then "bluev2/".
                basePath = basePath.Insert(idx, theme.Version);
            }
            
            string cachePath = Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Theming.CachePath;

            if (cachePath.Last() != '/' && cachePath.Last() != '\\')
            {
                cachePath += '/';
            }

            // The cache path with a trailing separator is prefixed with a backslash and joined to
            // the theme folder.
            return VirtualPathUtility.Combine("\\" + cachePath, basePath);
        }

        /// <summary>
        /// Prepares the CSS cache once: the directory, the theme dictionary, and the cached copies
        /// of configured includes. It rewrites each include's Source to point at its cached copy or
        /// its app-rooted path.
        /// </summary>
        internal void Start()
        {
            if (!Directory.Exists(RuntimeEnvironment.CssCacheAbsolutePath))
            {
                Directory.CreateDirectory(RuntimeEnvironment.CssCacheAbsolutePath);
            }

            if (Bravanex.Web.Configuration.CalipsoSection.Current.CssManager.Theming.Themes.Count > 0)
            {
                CreateThemeCache();
            }

            string fileSource = null;
            string cacheFileName = null;
            string version = null;
            // Reads the section by the name "calipso" and rewrites the Source of the include
            // elements it returns.
            IncludeCollection includes = ((CalipsoSection)WebConfigurationManager.GetSection("calipso")).CssManager.Includes;

            foreach (IncludeElement include in includes)
            {
                switch (include.Kind)
                {
                    case ResourceKind.File:
                        // Joins the app path and Source and collapses "//", so the app "/" with
                        // "/css/site.css" gives "/css/site.css".
                        fileSource = (HostingEnvironment.ApplicationVirtualPath + include.Source).Replace("//", "/");

                        version = include.Version;

                        // An include without its own version falls back to the global
                        // CacheVersion.
                        if (string.IsNullOrEmpty(version))
                        {
                            version = CalipsoSection.Current.CssManager.CacheVersion;
                        }

                        if (!string.IsNullOrEmpty(version))
                        {
                            cacheFileName = Path.Combine(RuntimeEnvironment.CssCacheAbsolutePath, Path.GetFileName(fileSource));
                            cacheFileName = FileNameUtility.ChangeVersionInName(cacheFileName, version);
                            
                            // File.Copy without overwrite throws when the target exists, so any
                            // older copy is removed first.
                            if (File.Exists(cacheFileName))
                            {
                                File.Delete(cacheFileName);
                            }
                            
                            File.Copy(HostingEnvironment.MapPath(fileSource), cacheFileName);

                            include.Source = VirtualPathUtility.Combine(RuntimeEnvironment.CssCacheRelativePath, Path.GetFileName(cacheFileName));
                        }
                        else
                        {
                            // Without any version the file is served from its app-rooted location
                            // and no copy is made.
                            include.Source = fileSource;
                        }
                        break;
                    // Kinds other than File and Resource, such as external URLs, keep their
                    // configured Source.
                    case ResourceKind.Resource:
                        SerializeEmbeddedInclude(include);
                        break;
                }
            }
        }
        #endregion
    }
}
