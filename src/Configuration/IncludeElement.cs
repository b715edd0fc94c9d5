using System;
using System.Collections.Generic;
using System.Configuration;
using Bravanex.Web.Resources;

namespace Bravanex.Web.Configuration
{
    /// <summary>
    /// One include. Combine groups refer to it by Id, Source is relative to its folder, and Version
    /// goes into the file or folder name. As comparer it matches on Id only.
    /// </summary>
    public sealed class IncludeElement : ConfigurationElement, IEqualityComparer<IncludeElement>
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [ConfigurationProperty("id")]
        public string Id
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        [ConfigurationProperty("source")]
        public string Source
        {
            // BuildThemesTask replaces this in memory with the versioned name, e.g. site.css with
            // version 2 becomes site.2.css, so later reads in the same run see that name.
            get { return (string)this["source"]; }
            set { this["source"] = value; }
        }

        /// <summary>
        /// Gets or sets the kind.
        /// </summary>
        /// <value>The kind.</value>
        [ConfigurationProperty("kind")]
        public Bravanex.Web.Resources.ResourceKind Kind
        {
            // Directory includes are renamed only when Version is set, while file includes are
            // always moved.
            get { return (Bravanex.Web.Resources.ResourceKind)this["kind"]; }
            set { this["kind"] = value; }
        }
        
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [ConfigurationProperty("version")]
        public string Version
        {
            // A missing or empty version leaves names unchanged.
            get { return (string)this["version"]; }
            set { this["version"] = value; }
        }
        
        /// <summary>
        /// Allows the code behind to set readonly attributes, like KeyProperty and ElementProperty
        /// </summary>
        /// <returns></returns>
        public override bool IsReadOnly()
        {
            // BuildThemesTask relies on this when it assigns Source.
            return false;
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>A String that represents the current Object.</returns>
        public override string ToString()
        {
            return Id;
        }

        #region IEqualityComparer<IncludeElement> Members

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T"/> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        bool IEqualityComparer<IncludeElement>.Equals(IncludeElement x, IncludeElement y)
        {
            // Ordinal, case-sensitive match on Id, while Source, Kind and Version are ignored.
            // Null arguments throw.
            return x.Id == y.Id;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        int IEqualityComparer<IncludeElement>.GetHashCode(IncludeElement obj)
        {
            // A null Id hashes to 0, which fits two null Ids comparing equal.
            return obj.Id == null ? 0 : obj.Id.GetHashCode();
        }

        #endregion
    }
}
