using System.Windows.Forms;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Base form of the IPDect programs: their controls get one style.
    /// </summary>
    public class MyForm : Form
    {
        /// <summary>
        /// Gives the buttons of the controls (and of the controls inside them) the system style,
        /// and moves a control that the style pushed past the right edge of its parent back in.
        /// </summary>
        protected void CustomizeForm(Control.ControlCollection controls)
        {
            if (controls != null)
            {
                foreach (Control control in controls)
                {
                    ButtonBase button = control as ButtonBase;
                    if (button != null)
                    {
                        button.FlatStyle = FlatStyle.System;
                    }

                    if (control.Parent != null && control.Right > control.Parent.ClientSize.Width && control.Width < control.Parent.ClientSize.Width)
                    {
                        control.Left = control.Parent.ClientSize.Width - control.Width;
                    }

                    CustomizeForm(control.Controls);
                }
            }
        }
    }
}
