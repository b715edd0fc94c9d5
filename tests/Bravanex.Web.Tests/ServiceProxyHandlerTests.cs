/*
 * Drives a ServiceProxyHandler subclass with no web server. Each fake request posts a form body
 * through HttpContext, and its answer is written into a StringWriter. The single test begins two
 * requests on one handler before ending either, then checks that each answer reaches its own
 * output.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Bravanex.Web.Tests
{
    // The handler is reusable, so a host may hand one instance several requests at once.
    public class ServiceProxyHandlerTests
    {
        /// <summary>
        /// Returns the arguments unchanged, so each answer shows which request's proxyArgs it came
        /// from.
        /// </summary>
        private sealed class EchoService : ServiceProxyHandler
        {
            private Task<object> Echo(object args)
            {
                return Task.FromResult(args);
            }
        }

        // A form POST to page, answered into output.
        private sealed class FormPost : SimpleWorkerRequest
        {
            private readonly byte[] _body;

            public FormPost(string page, string form, TextWriter output) : base("/", Path.GetTempPath(), page, "", output)
            {
                _body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Only the content type and length are faked; other headers come from
                // SimpleWorkerRequest. The length is a UTF-8 byte count, for example 11 for
                // "proxyArgs=1".
                return index == HeaderContentType ? "application/x-www-form-urlencoded"
                    : index == HeaderContentLength ? _body.Length.ToString() : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return _body;
            }

            /// <summary>
            /// Because the whole body is preloaded, the runtime reads the form from
            /// GetPreloadedEntityBody alone.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }
        }

        [Fact]
        public void ReusedHandlerEndsEachRequestItBegan()
        {
            var handler = new EchoService();
            var firstOutput = new StringWriter();
            var secondOutput = new StringWriter();
            var first = new HttpContext(new FormPost("Echo.ashx/Echo", "proxyArgs=1", firstOutput));
            var second = new HttpContext(new FormPost("Echo.ashx/Echo", "proxyArgs=2", secondOutput));

            // Both requests are begun before either is ended, so each IAsyncResult must lead
            // EndProcessRequest back to its own request.
            var firstResult = handler.BeginProcessRequest(first, null, null);
            var secondResult = handler.BeginProcessRequest(second, null, null);
            handler.EndProcessRequest(firstResult);
            handler.EndProcessRequest(secondResult);
            // Responses are buffered, so nothing reaches the writers before Flush.
            first.Response.Flush();
            second.Response.Flush();

            // Each JSON answer must be the number that its own form posted.
            Assert.Equal("1", firstOutput.ToString());
            Assert.Equal("2", secondOutput.ToString());
        }
    }
}
