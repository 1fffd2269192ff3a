using Galviren.Classes.ProcessingData;
using System.Runtime.InteropServices;

namespace JalbeTia
{
    /// <summary>
    /// Class pairs an <see cref="EmbeddedCash"/> with its <see cref="XmlTask"/>.
    /// </summary>
    [ComVisible(false)]
    public class EmbeddedXmlTask
    {
        /// <summary>
        /// Instance of <see cref="EmbeddedCash"/>.
        /// </summary>
        public EmbeddedCash EmbeddedCash { get; set; }

        /// <summary>
        /// <see cref="XmlTask"/> that parent has.
        /// </summary>
        public XmlTask XmlTask { get; set; }
    }
}
