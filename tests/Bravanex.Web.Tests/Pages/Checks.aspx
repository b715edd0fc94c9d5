<%@ Page Language="C#" %>
<script runat="server">
    // A standalone external script and a theme include registered from code; ?missing=js or
    // ?missing=css references an id that no include has.
    protected void Page_Load(object sender, EventArgs e)
    {
        Scripts.RegisterInclude("maps", "https://maps.example.org/api.js", Bravanex.Web.Resources.ResourceKind.ExternalUrl);
        Scripts.RegisterReference("maps", true);
        Styles.RegisterReference("colors");

        if (Request.QueryString["missing"] == "js")
        {
            Scripts.RegisterReference("missing");
        }
        if (Request.QueryString["missing"] == "css")
        {
            Styles.References.Add(new Bravanex.Web.Resources.ResourceReference { RefId = "missing" });
        }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Checks</title>
    <bn:CssManager ID="Styles" runat="server" CombinedFileName="checks.css" />
</head>
<body>
    <form id="Main" runat="server">
        <bn:JavaScriptManager ID="Scripts" runat="server" CombinedFileName="checks.js" />
    </form>
</body>
</html>
