using System;

namespace Galviren.Forms2
{
    /// <summary>
    /// Arguments of DriveDetectorEventHandler.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DriveDetectorEventArgs : EventArgs
    {
    }
}
