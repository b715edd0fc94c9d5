/*
 * Runs end-to-end checks against the example site served by Site. Through IClassFixture, each test
 * class starts one server that all of its tests share. Page pulls script and link addresses out of
 * the returned HTML in document order and reads the checked-in sources for comparison. The debug
 * class expects separate versioned files and the release class expects merged, minified ones. Both
 * classes also post to SumService or request Checks.aspx for error and registration cases.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Bravanex.Web.Tests
{
    internal static class Page
    {
        internal static string[] Scripts(string page)
        {
            // Only tags written as "<script " followed by a double-quoted src match. For example,
            // <script type="text/javascript" src="/Scripts/site.js"> gives /Scripts/site.js.
            return Regex.Matches(page, "<script [^>]*src=\"([^\"]*)\"").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
        }

        internal static string[] Styles(string page)
        {
            // The same rule applies to link tags and href, so any link element with an href
            // counts, not only style sheets.
            return Regex.Matches(page, "<link [^>]*href=\"([^\"]*)\"").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
        }

        internal static string Source(string path)
        {
            // Paths start from the folder that holds example, so "src/ClientScripts/joopl.js"
            // reads the library's own script rather than the copy.
            return File.ReadAllText(Path.Combine(ExampleCopy.Example, "..", path));
        }
    }

    // compilation debug="true": every script and style linked on its own.
    public class DebugSiteTests : IClassFixture<DebugSite>
    {
        private readonly DebugSite _site;

        public DebugSiteTests(DebugSite site)
        {
            _site = site;
        }

        [Fact]
        public void BuiltInScriptsComeAheadOfThePageAndStylesAreVersionedCopies()
        {
            var page = _site.Text("Default.aspx");

            // The external jQuery address comes first, then the library's scripts copied under
            // their resource names with version 1, then the page's own script, its resource script
            // and the two scripts the page wrote into the cache.
            Assert.Equal(new[]
            {
                "https://code.jquery.com/jquery-3.7.1.min.js",
                "/Cache/Scripts/Bravanex.Web.ClientScripts.joopl.1.js",
                "/Cache/Scripts/Bravanex.Web.ClientScripts.json.1.js",
                "/Cache/Scripts/Bravanex.Web.ClientScripts.sprintf.1.js",
                "/Cache/Scripts/Bravanex.Web.ClientScripts.SessionStorage.class.1.js",
                "/Cache/Scripts/Bravanex.Web.UI.Controls.ClientScripts.Control.class.1.js",
                "/Cache/Scripts/Bravanex.Web.UI.ClientScripts.PageManager.class.1.js",
                "/Cache/Scripts/Bravanex.Web.UI.ClientScripts.PageContext.class.1.js",
                "/Scripts/site.js",
                "/Scripts/Resources/Default.en-US.1.js",
                "/Cache/Scripts/pageSettings.clientObject.1.js",
                "/Cache/Scripts/greet.1.js"
            }, Page.Scripts(page));
            // The cached copies must equal their sources as text, with json taken from the json-js
            // package.
            Assert.Equal(Page.Source("src/ClientScripts/joopl.js"), _site.Text("Cache/Scripts/Bravanex.Web.ClientScripts.joopl.1.js"));
            Assert.Equal(Page.Source("src/node_modules/json-js/json2.js"), _site.Text("Cache/Scripts/Bravanex.Web.ClientScripts.json.1.js"));

            // Style files get their version before the extension, while the theme's version goes
            // on its folder name, Blue.4.
            Assert.Equal(new[] { "/Cache/Styles/site.5.css", "/Cache/Styles/print.7.css", "/Cache/Themes/Blue.4/all.css" }, Page.Styles(page));
            Assert.Equal(Page.Source("example/Styles/print.css"), _site.Text("Cache/Styles/print.7.css"));
        }

        [Fact]
        public void ManagersWriteNoByteOrderMark()
        {
            // The comparison is ordinal, so U+FEFF is found as a character rather than ignored by
            // culture rules.
            Assert.DoesNotContain("\uFEFF", _site.Text("Default.aspx"), System.StringComparison.Ordinal);
        }

        [Fact]
        public void AfterLoadScriptIsSavedAsACacheFile()
        {
            // The cache file is written while the page renders, so the page is requested first.
            _site.Text("Default.aspx");

            Assert.Equal("document.title = 'Example: ' + $global.Bravanex.Web.Resources.Default.Greeting;", _site.Text("Cache/Scripts/greet.1.js"));
        }

        [Fact]
        public void ServerObjectIsSavedAsJson()
        {
            _site.Text("Default.aspx");

            // The space and line break after the equals sign belong to the expected text; the
            // release build minifies them away.
            Assert.Equal("pageSettings = \n {\"theme\":\"blue\"};", _site.Text("Cache/Scripts/pageSettings.clientObject.1.js"));
        }

        [Fact]
        public void ThemeComesFromTheCookieElseTheDefault()
        {
            // The cookie names the theme in lower case. The Green folder has no version suffix,
            // while the default Blue folder carries .4.
            Assert.Contains("/Cache/Themes/Green/all.css", Page.Styles(_site.Text("Default.aspx", "theme=green")));
            Assert.Contains("/Cache/Themes/Blue.4/all.css", Page.Styles(_site.Text("Default.aspx")));
        }

        private HttpResponseMessage Post(string path, string proxyArgs)
        {
            // Sends proxyArgs as an application/x-www-form-urlencoded body.
            return _site.Client.PostAsync(path, new FormUrlEncodedContent(new Dictionary<string, string> { { "proxyArgs", proxyArgs } })).Result;
        }

        [Fact]
        public void ServiceMethodAnswersJson()
        {
            // SumService adds 1 + 2 + 3.5 as decimals to give 6.5, and its OnReceived sets the
            // media type checked here.
            var response = Post("Sum.ashx/Add", "[1,2,3.5]");

            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("6.5", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void NullProxyArgsPassNull()
        {
            // The JSON text null gives a null argument, which SumService turns into an empty array
            // that sums to 0.
            Assert.Equal("0", Post("Sum.ashx/Add", "null").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void PathThatNamesNoServiceMethodIsNotFound()
        {
            // Subtract names no method. OnReceived does exist on SumService but must not be
            // reachable as a service method.
            Assert.Equal(HttpStatusCode.NotFound, Post("Sum.ashx/Subtract", "[1]").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Post("Sum.ashx/OnReceived", "[1]").StatusCode);
        }

        [Fact]
        public void ReferenceWithNoIncludeFails()
        {
            // A reference to an id with no include must fail in both managers: scripts with
            // ArgumentOutOfRangeException, and styles with a message whose quotes the error page
            // encodes as &#39;.
            var script = _site.Get("Checks.aspx?missing=js");
            Assert.Equal(HttpStatusCode.InternalServerError, script.StatusCode);
            Assert.Contains("ArgumentOutOfRangeException", script.Content.ReadAsStringAsync().Result);

            var style = _site.Get("Checks.aspx?missing=css");
            Assert.Equal(HttpStatusCode.InternalServerError, style.StatusCode);
            Assert.Contains("the reference &#39;missing&#39; but there is no include", style.Content.ReadAsStringAsync().Result);
        }
    }

    // compilation debug="false": merged, minified files in the caches.
    public class ReleaseSiteTests : IClassFixture<ReleaseSite>
    {
        private readonly ReleaseSite _site;

        public ReleaseSiteTests(ReleaseSite site)
        {
            _site = site;
        }

        [Fact]
        public void PageLinksCombinedMinifiedFiles()
        {
            var page = _site.Text("Default.aspx");

            // The release build keeps jQuery and the resource script apart and merges the rest
            // into example.1.js.
            Assert.Equal(new[] { "https://code.jquery.com/jquery-3.7.1.min.js", "/Cache/Scripts/example.1.js", "/Scripts/Resources/Default.en-US.1.js" }, Page.Scripts(page));
            var scripts = _site.Text("Cache/Scripts/example.1.js");
            // The merged file has no line breaks, and the fragments show minified code, including
            // the page's server object.
            Assert.DoesNotContain("\n", scripts);
            Assert.Contains("var $global=this", scripts);
            Assert.Contains("function siteGreeting(name){return\"Hello, \"+name}", scripts);
            Assert.Contains("pageSettings={theme:\"blue\"}", scripts);

            Assert.Equal(new[] { "/Cache/Styles/example.5.css", "/Cache/Themes/Blue.4/all.css" }, Page.Styles(page));
            // The leading comment survives minification, and the print styles sit inside an @media
            // print block.
            Assert.Equal("/* The example site's style. */body{font-family:sans-serif;margin:2em}@media print{form{display:none}}", _site.Text("Cache/Styles/example.5.css"));
        }

        [Fact]
        public void ConcurrentFirstRequestsAllRenderThePage()
        {
            // No page of this site has run before the requests come in together.
            using (var site = new Site(false, "Scripts/site.js"))
            {
                // Polling the static Scripts/site.js rather than Default.aspx keeps the page
                // unrendered until now. The raised limit lets all 16 requests go out at once,
                // where the default allows two per host.
                ServicePointManager.FindServicePoint(site.Client.BaseAddress).ConnectionLimit = 16;
                var pages = Enumerable.Range(0, 16).Select(request => site.Client.GetAsync("Default.aspx")).ToArray();

                // Result blocks on each task. The follow-up requests then show that the server
                // still answers and that the merged caches were left complete.
                Assert.All(pages, page => Assert.Equal(HttpStatusCode.OK, page.Result.StatusCode));
                Assert.Equal(HttpStatusCode.OK, site.Get("Default.aspx").StatusCode);
                Assert.Contains("pageSettings={theme:\"blue\"}", site.Text("Cache/Scripts/example.1.js"));
                Assert.StartsWith("/* The example site's style. */body{", site.Text("Cache/Styles/example.5.css"));
            }
        }

        [Fact]
        public void ExternalStandaloneScriptIsLinkedOnce()
        {
            // Assert.Single with a value passes only if exactly one item equals it.
            Assert.Single(Page.Scripts(_site.Text("Checks.aspx")), "https://maps.example.org/api.js");
        }

        [Fact]
        public void ThemeIncludeRegisteredFromCodeIsLinkedOnceOnEveryRequest()
        {
            // The page is requested twice on the same server, so an include registered in code
            // must not pile up from one request to the next.
            Assert.Single(Page.Styles(_site.Text("Checks.aspx")), "/Cache/Themes/Blue.4/colors.css");
            Assert.Single(Page.Styles(_site.Text("Checks.aspx")), "/Cache/Themes/Blue.4/colors.css");
        }
    }
}
