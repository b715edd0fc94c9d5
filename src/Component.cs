using System;
using System.Linq;
using Bravanex.Web.Configuration;

namespace Bravanex.Web
{
    // Metadata for built-in components:
    //
    // CssCompressor - TextCompressor - a CSS minifier based on the Microsoft Ajax Minifier
    // JavaScriptCompressor - TextCompressor - a JavaScript minifier based on the Microsoft Ajax Minifier

    /// <summary>
    /// Implements the lookup portion of the Service Locator pattern. Used to get instances of various services used in Calipso manager.
    /// Components are configured in the Web.config file and its implementation types are resolved internally by this class when requested.
    /// Components are always asked for by interface type to easy mocking and substitutes.
    /// </summary>
    internal static class Component
    {
        /// <summary>
        /// Single throws unless exactly one component has this id. TComponent must equal the
        /// configured type exactly, not a base of it. Type names follow Type.GetType rules, so
        /// types outside the calling assembly and mscorlib need assembly-qualified names. A new
        /// instance, made through a parameterless constructor, is returned on every call.
        /// </summary>
        internal static TComponent Resolve<TComponent>(string id) where TComponent : class
        {
            TComponent result = null;
            var component = (from element in RuntimeEnvironment.Components where element.Id == id select element).Single(); 
            var interfaceType = Type.GetType(component.TypeName);
            if (interfaceType != null && typeof(TComponent) == interfaceType)
            {
                var implementation = Type.GetType(component.ImplementationTypeName);
                if (implementation != null 
                    && interfaceType.IsAssignableFrom(implementation))
                {
                    result = (TComponent)Activator.CreateInstance(implementation);
                }
                else 
                {
                    throw new InvalidOperationException("Implementation does not inherit or implement the whole component type");
                }
            }
            else 
            {
                throw new InvalidOperationException("No implementation cloud be found");
            }

            return result;
        }
    }
}
