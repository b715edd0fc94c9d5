// $global is the global object; $namespace.register("A.B.C") makes the nested objects A, A.B
// and A.B.C on it, keeping those that exist, and returns the last.
var $global = this;

var $namespace = {
    register: function (path) {
        var current = $global;
        var names = path.split(".");

        for (var i = 0; i < names.length; i++) {
            if (!current[names[i]]) {
                current[names[i]] = {};
            }

            current = current[names[i]];
        }

        return current;
    }
};
