/*
 * Sums the posted numbers as decimals in Add, where a null argument counts as an empty array, and
 * sets the response type to JSON in OnReceived.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Bravanex.Web;

// POST /Sum.ashx/Add with proxyArgs=[1,2,3] answers 6; with proxyArgs=null, 0.
public class SumService : ServiceProxyHandler
{
    private Task<object> Add(object args)
    {
        return Task.FromResult<object>(((object[])args ?? new object[0]).Sum(number => System.Convert.ToDecimal(number)));
    }

    protected override void OnReceived(HttpContext context, object result)
    {
        context.Response.ContentType = "application/json";
    }
}
