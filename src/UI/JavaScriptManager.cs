#region Using clauses

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;

using Bravanex.Web.Compression;
using Bravanex.Web.Configuration;
using Bravanex.Web.Resources;
using Bravanex.Web.Serialization;
using Bravanex.Web.Reflection;
using Bravanex.Web.UI.Controls;

#endregion

namespace Bravanex.Web.UI
{
    /// <summary>
    /// Client JavaScript scripts manager
    /// </summary>
    /// <remarks>
    /// <para>
    /// Scripts are registered "statically" through include.config, or "dynamically" throught this class.
    /// </para>
    /// <para>
    /// "Statically" registered files are always loaded, while "dynamically" registered files are only loaded if referenced.
    /// </para><para>
    /// Scripts are merged into a single file unless when Context.IsDebuggingEnabled is true; when in compressed mode script tag are rendered "live" in place.
    /// </para><para>
    /// Special rules apply for some client script: 
    /// 1. jQuery library and client plugins: loaded in place if not to be included in combined file (for example when loading is delegated to google)
    /// 2. resources included through {jQueryDependencyConventionPrefix}[AssemblyQualifiedResourceName] qualified name are merged without processing.
    /// </para>
    /// </remarks>
    [ParseChildren(true)]
    public class JavaScriptManager : WebControl
    {
        /// <summary>
        /// List of dynamic resources registered on init
        /// </summary>
        private static volatile ICollection<IncludeElement> _dynamicIncludes = new List<IncludeElement>();

        /// <summary>
        /// Taken while a combined file is checked and built
        /// </summary>
        private static readonly Object _combineLock = new Object();

        /// <summary>
        /// List of dynamically registered scripts
        /// </summary>
        private readonly List<ResourceReference> _references = new List<ResourceReference>();

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaScriptManager" /> class.
        /// </summary>
        public JavaScriptManager()
        {
        }

        /// <summary>
        /// Gets or sets file name for compressed combined file
        /// </summary>
        /// <value>The name of the combined file.</value>
        public String CombinedFileName { get; set; }

        /// <summary>
        /// Gets the list of resource references.
        /// </summary>
        /// <value>The resources.</value>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<ResourceReference> References
        {
            get { return _references; }
        }

        /// <summary>
        /// Gets the list of static includes.
        /// </summary>
        /// <value>The includes.</value>
        private static ReadOnlyCollection<IncludeElement> StaticIncludes
        {
            get
            {
                // web.config configuration may has been changed...
                return 
                    new ReadOnlyCollection<IncludeElement>((
                        (WebConfigurationManager.GetSection("calipso") as CalipsoSection)
                            .JavaScriptManager.Includes).Cast<IncludeElement>().ToList());
            }
        }

        /// <summary>
        /// Gets the list of dynamically registered includes.
        /// </summary>
        /// <value>The includes.</value>
        private ICollection<IncludeElement> DynamicIncludes
        {
            // This collection is static, so every instance and every request shares it. An include
            // registered once stays registered for the application's lifetime.
            get { return _dynamicIncludes; }
        }

        /// <summary>
        /// Gets the list of both dynamically and statically registered includes.
        /// </summary>
        /// <value>The includes.</value>'
        /// <remarks>
        /// invoked internallly from web.config configuration is changed
        /// </remarks>
        private ReadOnlyCollection<IncludeElement> AllIncludes
        {
            get
            {
                var all = new List<IncludeElement>();
                // Static includes are read from configuration on every access, so edits to
                // web.config are picked up without a restart.
                all.AddRange(StaticIncludes); // do not cache: web.config may have been changed...
                // Every request shares the dynamic list, so it is read and written under its lock.
                lock (DynamicIncludes)
                {
                    all.AddRange(DynamicIncludes);
                }
                return new ReadOnlyCollection<IncludeElement>(all);
            }
        }

        /// <summary>
        /// Gets the list of references allready registered for current request.
        /// </summary>
        /// <remarks>
        /// since JavaScriptManager object is instantiated on every request list is created on demand and stored in context
        /// </remarks>
        private static List<String> AlreadyRegisteredReferences
        {
            get
            {
                // Stored in HttpContext.Items, so all managers on one request share it and a
                // script linked by one is not linked again by another.
                if (HttpContext.Current.Items["JavaScriptManager.AlreadyRegisteredReferences"] == null)
                {
                    HttpContext.Current.Items.Add(
                        "JavaScriptManager.AlreadyRegisteredReferences",
                        new List<String>());
                }

                return HttpContext.Current.Items["JavaScriptManager.AlreadyRegisteredReferences"] as List<String>;
            }
        }

        /// <summary>
        /// Dictionary for on ready scripts create on request basis
        /// </summary>
        /// <value>The scripts.</value>
        private Dictionary<String, Tuple<Boolean, String>> Scripts
        {
            get
            {
                // Keyed by control ID, so two managers on a page keep separate script sets.
                String key = String.Concat("JavaScriptManager.", this.ID, ".Scripts");

                if (HttpContext.Current.Items[key] == null)
                {
                    HttpContext.Current.Items.Add(key, new Dictionary<String, Tuple<Boolean, String>>());
                }

                return HttpContext.Current.Items[key] as Dictionary<String, Tuple<Boolean, String>>;
            }
        }

        /// <summary>
        /// Gets the jQuery library dependency id according to application configuration.
        /// </summary>
        private static String jQueryDependencyId
        {
            get
            {
                return CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "jquery";
            }
        }

        /// <summary>
        /// Gets the jOOPL library dependency id according to application configuration.
        /// </summary>
        private static String jOOPLDependencyId
        {
            get
            {
                return CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "joopl";
            }
        }

        #region Overrides

        /// <summary>
        /// Overridden for hooking clean up methods.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        /// 
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Overridden for hooking initialization methods.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            RegisterClientScripts();
        }

        /// <summary>
        /// Renders the control to the specified HTML writer, injecting a call to
        /// CombineReferences() for current page references.
        /// </summary>
        /// <param name="writer"> The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the
        /// control content.</param>
        protected override void RenderControl(XmlWriter writer)
        {
            // Each after-load script is saved as a versioned cache file and then goes through the
            // normal include/reference path.
            if (Scripts.Count > 0)
            {
                // compress any javascript created when on app is being rendered
                // save them and register any reference

                String id = null, idFormat = (WebConfigurationManager.GetSection("calipso") as CalipsoSection).JavaScriptManager.AfterLoadConventionPrefix + "//{0}";
                String filePath = null;
                String fileName = null;
                foreach (var script in Scripts)
                {
                    fileName = FileNameUtility.ChangeVersionInName(
                        script.Key + ".js",
                        CalipsoSection.Current.JavaScriptManager.CacheVersion);

                    filePath = Path.Combine(RuntimeEnvironment.JsCacheAbsolutePath, fileName);

                    // In debug the file is rewritten on every render. Otherwise it is written only
                    // when missing, and an IOException leaves the existing file as it is.
                    if (HttpContext.Current.IsDebuggingEnabled ||
                        !File.Exists(filePath))
                    {
                        try
                        {
                            File.WriteAllText(filePath, script.Value.Item2);
                        }
                        catch (IOException)
                        {
                        }
                    }

                    // The id is the after-load prefix followed by "//" and the script key.
                    id = String.Format(idFormat, script.Key);

                    RegisterInclude(
                        id,
                        VirtualPathUtility.Combine(
                        RuntimeEnvironment.JsCacheRelativePath,
                        fileName),
                        ResourceKind.File);

                    RegisterReference(id, script.Value.Item1);
                }
            }

            if (HttpContext.Current.IsDebuggingEnabled)
            {
                IncludeElement include = null;
                Boolean firstScriptAdded = true;
                // In debug, the jQuery and jOOPL references are linked first and every other
                // reference follows in registration order.
                var includesRegistered =
                    References.Where(reference => reference.RefId == jQueryDependencyId || reference.RefId == jOOPLDependencyId)
                        .ToList();
                includesRegistered.AddRange(
                    References.Where(reference => reference.RefId != jQueryDependencyId && reference.RefId != jOOPLDependencyId));    
                foreach (var reference in includesRegistered)
                {
                    if (!AlreadyRegisteredReferences.Contains(reference.RefId))
                    {
                        include = AllIncludes.Single(some => some.Id == reference.RefId);

                        if (firstScriptAdded)
                        {
                            // A line feed is written before the first script element only.
                            writer.WriteRaw("\n");
                            firstScriptAdded = false;
                        }

                        WriteScriptElement(
                            writer,
                            include.Source);

                        // followed by a line feed
                        writer.WriteRaw("\n");

                        AlreadyRegisteredReferences.Add(reference.RefId);
                    }
                }
            }
            else
            {
                CombineReferences(writer);
            }


            // Script elements are written before the control's own markup.
            base.RenderControl(writer);

        }

        /// <summary>
        /// Writes external script element to writer output.
        /// </summary>
        /// <param name="writer">Xml writer</param>
        /// <param name="source">External script source (url)</param>
        private static void WriteScriptElement(XmlWriter writer, String source)
        {
            // "default js type" html 4.0 dependant ( http://www.w3.org/TR/REC-html40/interact/scripts.html#h-18.2.1 )
            writer.WriteStartElement("script");
            writer.WriteAttributeString("type", "text/javascript");
            writer.WriteAttributeString("src", source);
            writer.WriteFullEndElement();
        }

        #endregion

        /// <summary>
        /// Invokes internal methods to register Calipso client scripts
        /// </summary>
        private void RegisterClientScripts()
        {
            // Each of these ids carries the dependency prefix, so this call order becomes their
            // order at the head of References.
            RegisterjQuery();
            RegisterJson();
            RegisterSprintf();
            RegisterjOOPL();
            RegisterDomStorage();
            RegisterClientScriptControl();
            RegisterPageManager();
            RegisterPageContext();
        }

        private void RegisterjQuery()
        {
            // this script must be included either al least one of its external plugin is registered as external resource
            Boolean standalone = false;
            // jQuery becomes standalone as soon as any include is an external url. Those scripts
            // are linked separately and need jQuery linked on its own, not inside the combined
            // file.
            if (AllIncludes.Count(include => include.Kind == ResourceKind.ExternalUrl) > 0)
            {
                standalone = true;
            }
            RegisterReference(jQueryDependencyId, standalone);
        }

        private void RegisterSprintf()
        {
            RegisterInclude(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "sprintf", "Bravanex.Web.ClientScripts.sprintf.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "sprintf", false);
        }

        private void RegisterJson()
        {
            RegisterInclude(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "json", "Bravanex.Web.ClientScripts.json.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "json", false);
        }

        private void RegisterjOOPL()
        {
            RegisterInclude(jOOPLDependencyId, "Bravanex.Web.ClientScripts.joopl.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(jOOPLDependencyId, false);
        }

        private void RegisterDomStorage()
        {
            RegisterInclude(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "session-storage", "Bravanex.Web.ClientScripts.SessionStorage.class.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "session-storage", false);
        }

	    private void RegisterPageManager()
        {
            RegisterInclude(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "page-manager", "Bravanex.Web.UI.ClientScripts.PageManager.class.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "page-manager", false);
        }

        private void RegisterPageContext()
        {
            RegisterInclude(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "page-context", "Bravanex.Web.UI.ClientScripts.PageContext.class.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "page-context", false);
        }

        /// <summary>
        /// Registers main client script control reference
        /// </summary>
        private void RegisterClientScriptControl()
        {
            RegisterInclude(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "client-script-control", "Bravanex.Web.UI.Controls.ClientScripts.Control.class.js, Bravanex.Web", ResourceKind.Resource);
            RegisterReference(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "client-script-control", false);
        }

        /// <summary>
        /// Iterates over all includes in sorted references and either injects a script element referencing the merged 
        /// combined file or a script element pointing the requested remote script file.
        /// </summary>
        /// <param name="xmlWriter">Xml writer target output</param>
        private void CombineReferences(XmlWriter xmlWriter)
        {
            CalipsoSection calipsoSection =
                    WebConfigurationManager.GetSection("calipso") as CalipsoSection;

            // The combined file name gets the configured cache version, so a new version forces a
            // fresh build.
            String outputFileName = Path.Combine(RuntimeEnvironment.JsCacheAbsolutePath, FileNameUtility.ChangeVersionInName(CombinedFileName, CalipsoSection.Current.JavaScriptManager.CacheVersion));

            var resourceConventionPrefix = calipsoSection.JavaScriptManager.ResourceConventionPrefix.ToLower();

            // determine if jQuery is a standalone library or should be merged among other scripts
            var jQueryStandalone = References.Count(reference => reference.RefId.Contains(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix + "jquery") && reference.Standalone) > 0;

            // Standalone and resource-prefixed references are never merged. They are linked
            // separately after the combined file.
            var excludedReferences = References.Where(reference => reference.Standalone || reference.RefId.ToLower().StartsWith(resourceConventionPrefix))
                .Select(reference => reference.RefId)
                .ToList();

            // This query is deferred. It is enumerated once to build the file and again below to
            // mark the ids as registered.
            var combineReferences =
                References.Where(
                    reference =>
                        (!AlreadyRegisteredReferences.Contains(reference.RefId) && !excludedReferences.Contains(reference.RefId)));
           
            // compress only if file doesn't exist... One request at a time checks and builds it, so
            // a concurrent render waits for the whole file instead of creating it too.
            lock (_combineLock)
            if (!File.Exists(outputFileName))
            {
                using (var fileStream = File.Create(outputFileName))
                using (var outputStreamWriter = new StreamWriter(fileStream))
                {
                    IncludeElement relativeResource = null;
                    String sourcePath = null;

                    foreach (var reference in combineReferences)
                    {
                        if (!reference.Standalone)
                        {
                            // Only non-external includes are read from disk. External urls are
                            // linked rather than merged.
                            relativeResource =
                                AllIncludes.SingleOrDefault(include => include.Id == reference.RefId && include.Kind != ResourceKind.ExternalUrl);

                            if (relativeResource != null)
                            {
                                // The source is turned into an app-relative path starting with '~'
                                // so MapPath resolves it against the application root.
                                sourcePath = VirtualPathUtility.ToAppRelative(AllIncludes.Single(include => include.Id == reference.RefId).Source);

                                if (sourcePath.First() != '~')
                                {
                                    sourcePath = '~' + sourcePath;
                                }

                                outputStreamWriter.WriteLine(File.ReadAllText(HostingEnvironment.MapPath(sourcePath)));

                                outputStreamWriter.WriteLine();
                                outputStreamWriter.WriteLine();
                            }

                            // Written for every non-standalone reference, even one that
                            // contributed no text.
                            outputStreamWriter.WriteLine();
                        }

                    }
                }

                // The merged text is written first and then compressed in place, replacing the
                // uncompressed content.
                File.WriteAllText(
                    outputFileName,
                    JavaScriptCompressor.Current.Compress(File.ReadAllText(outputFileName)));
            }

            // Runs even when the combined file already existed and nothing was merged, so merged
            // ids are never linked again later in the request.
            AlreadyRegisteredReferences.AddRange(
                combineReferences.Select(reference => reference.RefId));

            // write combined file to output
            if(jQueryStandalone)
            {
                // jQuery is linked before the combined file so merged scripts that use it find it
                // loaded. It is then marked so the loop below skips it.
                var jQueryInclude = AllIncludes.Single(include => include.Id == jQueryDependencyId);

                WriteScriptElement(
                    xmlWriter,
                    jQueryInclude.Source);

                // followed by a line feed
                xmlWriter.WriteRaw("\n");

                AlreadyRegisteredReferences.Add(jQueryDependencyId);
            }

            WriteScriptElement(
                xmlWriter,
                VirtualPathUtility.Combine(RuntimeEnvironment.JsCacheRelativePath, FileNameUtility.ChangeVersionInName(CombinedFileName, CalipsoSection.Current.JavaScriptManager.CacheVersion)));

            // followed by a line feed
            xmlWriter.WriteRaw("\n");

            // write all excluded jQueryDependencyConventionPrefixed references & include
            List<IncludeElement> excludedJQueryDependenciesIncludes = 
                References
                    .Where(
                        reference =>
                            AllIncludes.Single(some => some.Id == reference.RefId).Kind ==
                            ResourceKind.ExternalUrl)
                    .Select(reference => AllIncludes.Single(some => some.Id == reference.RefId)).ToList();

            // Adds the includes of excluded references that are not external, which the list
            // holds already. They are written after external ones in include order, not reference
            // order.
            excludedJQueryDependenciesIncludes.AddRange(AllIncludes.Where(include => excludedReferences.Contains(include.Id) && include.Kind != ResourceKind.ExternalUrl));

            foreach (var include in excludedJQueryDependenciesIncludes)
            {
                // Skips jQuery only when it was already written ahead of the combined file.
                if(include.Id != jQueryDependencyId ||
                    !jQueryStandalone)
                {
                    WriteScriptElement(xmlWriter, include.Source);

                    // followed by a line feed
                    xmlWriter.WriteRaw("\n");
                }
            }
        }

        /// <summary>
        /// Serializes embedded resources includes as static file in js cache relative directory and transform the include source to be a file include
        /// </summary>
        /// <param name="include">Include to be serialized</param>
        private void SerializeEmbeddedResourceInclude(IncludeElement include)
        {
            // The source has the form "resource name, assembly name". Text before the first comma
            // is the resource name and file name, and text after it is the assembly.
            String fileName = include.Source.Substring(0, include.Source.IndexOf(','));
            String cacheFilePath = Path.Combine(RuntimeEnvironment.JsCacheAbsolutePath, fileName);

            if (HttpContext.Current.IsDebuggingEnabled ||
                !File.Exists(cacheFilePath))
            {
                var assemblyName = include.Source.Substring(include.Source.IndexOf(',') + 1);

                var resourceText = Assembly.Load(assemblyName).GetEmbeddedResourceAsString(fileName);

                File.WriteAllText(FileNameUtility.ChangeVersionInName(cacheFilePath, CalipsoSection.Current.JavaScriptManager.CacheVersion), resourceText);
            }

            // Source now points to the versioned cache file while Kind stays Resource.
            // CombineReferences then reads it from disk like a local file.
            include.Source = VirtualPathUtility.Combine(
                RuntimeEnvironment.JsCacheRelativePath,
                FileNameUtility.ChangeVersionInName(fileName, CalipsoSection.Current.JavaScriptManager.CacheVersion));
        }

        /// <summary>
        /// Registers external resource
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="source">External resource source (url)</param>
        /// <param name="kind">File, external url or embedded resource</param>
        public void RegisterInclude(String id, String source, ResourceKind kind)
        {
            // A duplicate id is silently ignored, so the first source registered under an id wins,
            // whether it came from the static includes or an earlier dynamic call. The check and
            // the add hold the list's lock together.
            lock (DynamicIncludes)
            if(AllIncludes.Count(include=>include.Id == id) == 0)
            {
                IncludeElement includeElement =
                    new IncludeElement
                        {
                            Id = id,
                            Source = source,
                            Kind = kind
                        };

                if (includeElement.Kind == ResourceKind.Resource)
                {
                    SerializeEmbeddedResourceInclude(includeElement);
                }
                else if (includeElement.Kind == ResourceKind.File)
                {
                    // For example, with application path "/shop", source "scripts/a.js" becomes
                    // "/shop/scripts/a.js". For a root application, "/" + "/" collapses to "/".
                    if (!includeElement.Source.StartsWith(HostingEnvironment.ApplicationVirtualPath))
                    {
                        includeElement.Source = VirtualPathUtility.Combine((HostingEnvironment.ApplicationVirtualPath + "/").Replace("//", "/"), includeElement.Source.TrimStart(new[] { '/' }));
                    }
                }

                DynamicIncludes.Add(includeElement);
            }
        }

        /// <summary>
        /// Registers a a JavaScript script reference dependency
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="standalone">False if should be merged in a single combined file</param>
        public void RegisterReference(String id, Boolean standalone = false)
        {
            // A reference is accepted only when exactly one include carries its id, so
            // RegisterInclude must run before RegisterReference; an unknown id throws
            // ArgumentOutOfRangeException. Includes are never removed, so the Single lookups on a
            // reference id elsewhere find a match.
            if(AllIncludes.Count(include=>include.Id == id) == 1)
            {
                ResourceReference reference =
                    new ResourceReference()
                    {
                        RefId = id,
                        Standalone = standalone
                    };

                // Ids containing the dependency prefix go right after the last prefixed reference,
                // or at the front when there is none. Dependencies therefore stay ahead of page
                // references, in the order they were registered.
                if (id.ToLower().Contains(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix.ToLower()))
                {
                    var index = References.LastRefIndex(CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix);

                    if (index < 0)
                    {
                        index = 0;
                    }
                    else
                    {
                        if (References[index].RefId.ToLower().Contains(
                            CalipsoSection.Current.JavaScriptManager.DependencyConventionPrefix.ToLower()))
                        {
                            index++;
                        }
                    }

                    if (index > References.Count)
                    {
                        References.Add(reference);
                    }
                    else
                    {
                        References.Insert(index, reference);
                    }
                }
                else if (id.ToLower().Contains(CalipsoSection.Current.JavaScriptManager.ResourceConventionPrefix.ToLower()))
                {
                    // just behind its tail ;-)
                    var index = References.LastIndexOf(reference);

                    if (References.Count > 0 && index >= 0)
                    {
                        References.Insert(index + 1, reference);
                    }
                    else
                    {
                        References.Add(reference);
                    }
                }
                else
                {
                    References.Add(reference);
                }

            }
            else
            {
                throw new ArgumentOutOfRangeException(
                    "id",
                    id,
                    "Cannot register this JavaScript reference: there is no include corresponding to given reference identifier");
            }
        }

        /// <summary>
        /// Registers client code which will be executed on "OnDocumentReady" event
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="codeText">Dynamic client code text</param>
        /// <param name="standalone">False if should be merged in a single combined file</param>
        public void RegisterAfterLoadScript(String id, String codeText, Boolean standalone = false)
        {
            // Dictionary.Add throws ArgumentException when the same id is registered twice for
            // this control in one request.
            Scripts.Add(id, Tuple.Create(standalone, codeText));
        }

        /// <summary>
        /// Registers representation of dynamic server object on client
        /// </summary>
        /// <param name="some">Object to be represented on client</param>
        /// <param name="clientTypeName">Type name on client</param>
        public void RegisterObject(Object some, String clientTypeName)
        {
            // A null object registers nothing.
            if (some != null)
            {
            	String scriptFileNameTemplate = FileNameUtility.ChangeVersionInName("{0}.clientObject.js", CalipsoSection.Current.JavaScriptManager.CacheVersion);
                String fileName = String.Format(scriptFileNameTemplate, clientTypeName);

                String scriptFilePath = Path.Combine(
                    RuntimeEnvironment.JsCacheAbsolutePath,
                    fileName
                    );

                if (Context.IsDebuggingEnabled ||
                    !File.Exists(scriptFilePath))
                {
                    try
                    {
                        // The file assigns the serialized JSON to the client name. For example,
                        // clientTypeName "app.user" yields "app.user = \n {...};".
                        File.WriteAllText(scriptFilePath, String.Format("{1} = \n {0};", JsonSerializer.Current.Serialize(some), clientTypeName));
                    }
                    catch (IOException)
                    {
                    }
                }

                // The include id depends only on the server type. Because RegisterInclude keeps
                // the first source registered under an id, a second client name for the same type
                // keeps the first file.
                String scriptIdentifier = String.Format("classes//clientObjects/{0}", some.GetType().FullName);

                RegisterInclude(scriptIdentifier,
                    VirtualPathUtility.Combine(
                    RuntimeEnvironment.JsCacheRelativePath,
                    fileName),
                    ResourceKind.File);

                RegisterReference(scriptIdentifier);
            }
        }
        
        /// <summary>
        /// Initializes the configuration file for scripts and styles
        /// </summary>
        internal void Start()
        {
            // The cache directory must exist before resources and combined files are written into
            // it.
            if (!Directory.Exists(RuntimeEnvironment.JsCacheAbsolutePath))
            {
                Directory.CreateDirectory(RuntimeEnvironment.JsCacheAbsolutePath);
            }

            // all includes coming from calipso must be relative to application

            foreach (IncludeElement include in 
                (WebConfigurationManager.GetSection("calipso") as CalipsoSection)
                    .JavaScriptManager.Includes)
            {
                switch (include.Kind)
                {
                    case ResourceKind.Resource:
                        SerializeEmbeddedResourceInclude(include);
                        break;
                    case ResourceKind.File:
                        // For example, "/shop" + "/scripts/a.js" gives "/shop/scripts/a.js". For a
                        // root application, "//scripts/a.js" collapses to "/scripts/a.js".
                        include.Source = (HostingEnvironment.ApplicationVirtualPath + include.Source).Replace("//", "/");
                        break;

                }
            }
        }
    }
}
