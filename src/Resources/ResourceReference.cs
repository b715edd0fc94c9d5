namespace Bravanex.Web.Resources
{
    /// <summary>
    /// A page's reference to an include, listed inside a manager's References.
    /// </summary>
    public sealed class ResourceReference
    {
        public string RefId { get; set; }

        /// <summary>
        /// False if the include should be merged in the combined file.
        /// </summary>
        public bool Standalone { get; set; }
    }
}
