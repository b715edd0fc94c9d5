using System.Configuration;

namespace Bravanex.Web.Configuration
{
    /// <summary>
    /// Collection keyed by Id, the value Component.Resolve matches on.
    /// </summary>
    public sealed class ComponentsElement : ConfigurationElementCollection
    {
        /// <summary>
        /// Creates a new element within the underlaying collection.
        /// </summary>
        /// <returns>
        /// New instance of the ComponentElement class.
        /// </returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ComponentElement();
        }
        
        /// <summary>
        /// Returns key for a specific element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The key.</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ComponentElement)element).Id;
        }
    }
}
