using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Threading.Tasks;
using Bravanex.Web.Serialization;

namespace Bravanex.Web
{
    /// <summary>
    /// Service Proxy Handler Class
    /// </summary>
    public abstract class ServiceProxyHandler : IHttpAsyncHandler
    {
        public bool IsReusable {
            get {
                return true;
            }
        }

        /// <summary>
        /// 准备：间接重写此方法以截入执行逻辑
        /// </summary>
        /// <param name="context">HttpContext</param>
        protected virtual void OnPrepare( HttpContext context )
        {

        }
        /// <summary>
        /// 完成：间接重写此方法以截出执行逻辑
        /// </summary>
        /// <param name="context">HttpContext</param>
        protected virtual void OnReceived( HttpContext context, object result )
        {

        }
        /// <summary>
        /// Http 请求被处理
        /// </summary>
        /// <param name="context">提供对处理当前 Web 请求所需的各个对象的引用的 HttpContext 对象</param>
        public void ProcessRequest( HttpContext context )
        {
            var serviceMethodName = context.Request.PathInfo;

            // PathInfo "/GetItems" gives the method name "GetItems". Only non-public instance
            // methods are searched, so public members cannot be reached by path.
            var methodInfo=this.GetType().GetMethod(serviceMethodName.TrimStart('/'), BindingFlags.NonPublic| BindingFlags.Instance);

            // The method must be declared in a subclass, not be a property accessor, return
            // Task<object> and take exactly one parameter; anything else yields 404.
            if (!IsServiceMethod(methodInfo))
                throw new HttpException(404, "Not Found");

            OnPrepare(context);

            // Output written in OnPrepare is discarded here.
            context.Response.Clear();

            var proxyArgs = HttpUtility.UrlDecode(context.Request.Form["proxyArgs"]);

            object args = null;
            // The literal text "null" passes a null argument instead of deserializing.
            if (proxyArgs != "null")
                args = JsonSerializer.Current.Deserialize(proxyArgs);

            object result = null;
            var tasks = new Task[] {
                ( ( Task<object> )methodInfo.Invoke(this, new []{args }) ).
                    ContinueWith(
                    task => result=task.Result) };

            // Blocks until the continuation has stored the result, so OnReceived and the response
            // see it. If the service task faults, reading task.Result throws and WaitAll surfaces
            // that as an AggregateException.
            Task.WaitAll(tasks);

            OnReceived(context, result);

            context.Response.Write(JsonSerializer.Current.Serialize(result));
        }

        private static bool IsServiceMethod( MethodInfo methodInfo )
        {
            return methodInfo != null
                && !methodInfo.IsSpecialName
                && methodInfo.DeclaringType != typeof(ServiceProxyHandler)
                && typeof(ServiceProxyHandler).IsAssignableFrom(methodInfo.DeclaringType)
                && methodInfo.ReturnType == typeof(Task<object>)
                && methodInfo.GetParameters().Length == 1;
        }
        /// <summary>
        /// Http 请求已异步地进入
        /// </summary>
        /// <param name="context">提供对处理当前 Web 请求所需的各个对象的引用的 HttpContext 对象</param>
        /// <param name="cb">请求处理完成（成功或一场完成）时调用的回调函数 </param>
        /// <param name="extraData">传递给异步处理程序使用的提供附加数据的对象</param>
        public IAsyncResult BeginProcessRequest( HttpContext context, AsyncCallback cb, object extraData )
        {
            // A local delegate per request: the handler is reusable, so requests may overlap on
            // one instance.
            Action requestAction = () => ProcessRequest(context);

            return requestAction.BeginInvoke(cb, extraData);
        }
        /// <summary>
        /// Http 请求异步处理完毕
        /// </summary>
        /// <param name="result">异步请求的支持状态</param>
        public void EndProcessRequest( IAsyncResult result )
        {
            // Any exception from ProcessRequest is rethrown here. The delegate that began the
            // request comes with its result.
            ((Action)((AsyncResult)result).AsyncDelegate).EndInvoke(result);

        }
    }
}
