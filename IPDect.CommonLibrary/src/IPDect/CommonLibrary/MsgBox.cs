/*
 * Shows a message box through FormMsgBox while keeping MessageBox.Show's arguments and
 * DialogResult values. Show gets the results for the button set from Results and labels
 * FormMsgBox's buttons with their names in order. It then maps the position of the answered button
 * back to the result at the same position, and FormIcon picks the system icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlneTra.CommonLibrary;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Message box of the IPDect programs, shown with FormMsgBox: MessageBox.Show's buttons and
    /// results.
    /// </summary>
    public sealed class MsgBox
    {
        private MsgBox()
        {
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult[] results = Results(buttons);
            // Position i here pairs with position i of results; Results never gives more than
            // three, so every index into this array is in range.
            FormMsgBox.Buttons[] formButtons = new FormMsgBox.Buttons[] { FormMsgBox.Buttons.Button1, FormMsgBox.Buttons.Button2, FormMsgBox.Buttons.Button3 };

            using (FormMsgBox msgBox = new FormMsgBox())
            {
                for (int i = 0; i < results.Length; i++)
                {
                    // The button text is the enum name, e.g. "Abort", "Retry" and "Ignore" for
                    // AbortRetryIgnore; buttons beyond the result count are left unset.
                    msgBox.ButtonList[formButtons[i]] = results[i].ToString();
                }

                msgBox.Caption = caption;
                msgBox.FormIcon = FormIcon(icon);
                msgBox.Prompt = text;

                // FormMsgBox answers Yes, No or Cancel for its first, second or third button;
                // closing it without a button counts as the last button.
                int index = Array.IndexOf(formButtons, (FormMsgBox.Buttons)msgBox.ShowDialog(owner));
                // With AbortRetryIgnore, the second button gives index 1 and Retry, while an
                // answer not in formButtons gives -1 and falls to Ignore. With OK alone, every
                // answer gives OK.
                return results[index >= 0 && index < results.Length ? index : results.Length - 1];
            }
        }

        /// <summary>
        /// Stop and Hand share Error's value, Exclamation shares Warning's and Asterisk shares
        /// Information's, so those get icons too; None gives null.
        /// </summary>
        private static Icon FormIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }

        /// <summary>
        /// MessageBoxButtons.OK and any value not listed give OK alone.
        /// </summary>
        private static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    return new DialogResult[] { DialogResult.OK };
            }
        }
    }
}
