namespace Galviren
{
    /// <summary>
    /// Value 4 is unused; Undefined is 999, well outside the real item types.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ItemType
    {
        /// <summary>
        /// Normal selling item
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Any text item
        /// </summary>
        TextItem = 2,

        /// <summary>
        /// Separator (line item)
        /// </summary>
        SeparatorItem = 3,
        
        /// <summary>
        /// TotalSumar  
        /// </summary>
        TotalSumar = 5,

        /// <summary>
        /// Logo
        /// </summary>
        Logo = 6,
        Undefined=999
    }
}
