/*
 * Inserts a version into a file or folder name. With no version, the name comes back unchanged.
 */
using System.IO;

namespace Bravanex.Web
{
    public static class FileNameUtility
    {
        public static string ChangeVersionInName(string fileName, string version)
        {
            if (!string.IsNullOrEmpty(version))
            { 
                if (Path.HasExtension(fileName))
                {
                    // Example: "site.css" with version "2" gives "site.2" plus ".css", which is
                    // "site.2.css".
                    return string.Format("{0}{1}", Path.ChangeExtension(fileName, version), Path.GetExtension(fileName));
                }
                else
                {
                    // The added slash makes GetDirectoryName return the whole path. Example:
                    // "scripts" with version "2" gives "scripts.2".
                    fileName = fileName + '/';
                    return string.Format("{0}.{1}", Path.GetDirectoryName(fileName), version);
                }
            } 
            else 
            {
                return fileName;
            }
        }   
    }
}
