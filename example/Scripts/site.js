// The example site's own script.
function siteGreeting(name) {
    return "Hello, " + name;
}
