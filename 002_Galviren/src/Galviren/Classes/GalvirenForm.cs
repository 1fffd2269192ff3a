/*
 * Form base whose overridable LoadIcon sets the icon to IcoGalvirenG when GlobalGalviren.Embedded
 * is true and to IcoGalviren otherwise.
 */
using System.Management;
using System.Windows.Forms;

namespace Galviren.Classes
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GalvirenForm : Form
    {
        public virtual void LoadIcon()
        {
            this.Icon = GlobalGalviren.Embedded
                          ? Galviren.Properties.Resources.IcoGalvirenG
                          : Galviren.Properties.Resources.IcoGalviren;
        }
    }
}
