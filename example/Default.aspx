<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Scripts.RegisterAfterLoadScript("greet", "document.title = 'Example: ' + $global.Bravanex.Web.Resources.Default.Greeting;");
        Scripts.RegisterObject(new Dictionary<string, object> { { "theme", Bravanex.Web.UI.CssManager.CurrentThemeId } }, "pageSettings");
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Bravanex.Web example</title>
    <bn:CssManager ID="Styles" runat="server" CombinedFileName="example.css">
        <References>
            <bn:ResourceReference RefId="site" />
            <bn:ResourceReference RefId="print" />
            <bn:ResourceReference RefId="theme-all" />
        </References>
    </bn:CssManager>
</head>
<body>
    <form id="Main" runat="server">
        <h1>Bravanex.Web example</h1>
        <p>Sum service: POST /Sum.ashx/Add with proxyArgs=[1,2,3].</p>
        <bn:JavaScriptManager ID="Scripts" runat="server" CombinedFileName="example.js">
            <References>
                <bn:ResourceReference RefId="site" />
                <bn:ResourceReference RefId="calipso/resources/default" />
            </References>
        </bn:JavaScriptManager>
    </form>
</body>
</html>
