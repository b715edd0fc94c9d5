$namespace.register("Bravanex.Web.UI.ClientScripts");

$global.Bravanex.Web.UI.ClientScripts.PageManager = function () {
};
