/*
 * Declares two event-handler delegate signatures, each taking the raising object and its own
 * event-arguments type.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace vbAccelerator.Components.Shell
{
    public delegate void SelectionChangedEventHandler( object sender, SelectionChangedEventArgs e );
    public delegate void ValidationFailedEventHandler( object sender, ValidationFailedEventArgs e );
}
