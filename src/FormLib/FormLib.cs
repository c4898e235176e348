/*
 * Gives the controls of a form what the device's designer lacks: here a context menu, which opens
 * on a tap-and-hold on the device and on a right-click elsewhere.
 */
using System.Windows.Forms;

namespace FormLib
{
    public class FormLib
    {
        public FormLib(Form FormName, object B4PObject)
        {
        }

        public void AddContextMenu(Control Control, System.Windows.Forms.ContextMenu Menu)
        {
            Control.ContextMenu = Menu;
        }
    }
}
