namespace Bravanex.Web.Resources
{
    /// <summary>
    /// What an include's Source names. File comes first, so an include without kind is a file.
    /// </summary>
    public enum ResourceKind
    {
        File,
        Directory,
        ExternalUrl,
        Resource
    }
}
