/*
 * Attributes pass localized text to the standard display-name, description and category
 * attributes. Each one resolves its resource name through Country.GetStringOrEmpty inside its
 * constructor call.
 */
using Galviren.Core;
using System.ComponentModel;

namespace Galviren
{
    #region LocalizedDisplayName
    class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string resourceName)
            : base(Country.GetStringOrEmpty(resourceName))
        {
        }
        /// <summary>
        /// The prefix is added unchanged before the looked-up text, so prefix "A" and text "B" give
        /// "AB".
        /// </summary>
        public LocalizedDisplayNameAttribute(string prefix, string resourceName)
            : base(prefix + Country.GetStringOrEmpty(resourceName))
        {
        }
    }

    class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string resourceName)
            : base(Country.GetStringOrEmpty(resourceName))
        {
        }
    }

    class LocalizedCategoryAttribute : CategoryAttribute
    {
        public LocalizedCategoryAttribute(string resourceName)
            : base(Country.GetStringOrEmpty(resourceName))
        {
        }
        /// <summary>
        /// Works like the prefixed display-name constructor, joining the prefix to the looked-up
        /// category text.
        /// </summary>
        public LocalizedCategoryAttribute(string prefix, string resourceName)
            : base(prefix + Country.GetStringOrEmpty(resourceName))
        {
        }
    }

    #endregion
}
