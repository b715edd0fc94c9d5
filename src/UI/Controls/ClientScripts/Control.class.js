$namespace.register("Bravanex.Web.UI.Controls.ClientScripts");

$global.Bravanex.Web.UI.Controls.ClientScripts.Control = function () {
};
