/*
 * Follows the standard (sender, args) event shape, with DriveDetectorEventArgs carrying the event
 * data.
 */
namespace Galviren.Forms2
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);
}
