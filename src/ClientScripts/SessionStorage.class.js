$namespace.register("Bravanex.Web.ClientScripts");

$global.Bravanex.Web.ClientScripts.SessionStorage = function () {
};
