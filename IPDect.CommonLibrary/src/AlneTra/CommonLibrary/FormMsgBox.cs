/*
 * Runs a modal message box with up to three caller-labelled buttons: callers fill ButtonList,
 * Prompt, Caption, FormIcon and ButtonDefault, then call ShowDialog. On Load, each non-empty entry
 * in ButtonList becomes a visible button, the buttons grow to fit their text and are centred, and
 * a button labelled "Cancel" also answers Escape. Each button click sets a DialogResult whose
 * number equals the matching Buttons value, so ShowDialog can cast it straight back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IPDect.CommonLibrary;

namespace AlneTra.CommonLibrary
{
    public partial class FormMsgBox : MyForm
    {
        /// <summary>
        /// Values mirror DialogResult numbers so the cast in ShowDialog works; Unknown is 0, the
        /// same number as DialogResult.None.
        /// </summary>
        public enum Buttons
        {
            Unknown = 0,
            Button1 = (int)DialogResult.Yes,
            Button2 = (int)DialogResult.No,
            Button3 = (int)DialogResult.Cancel,
            // The names LocationBuilder uses for the first two buttons.
            Button6 = Button1,
            Button7 = Button2
        };

        private const int ButtonSpacing = 6;
        private const string CancelText = "Cancel";

        private Dictionary<Buttons, string> buttonList = new Dictionary<Buttons, string>();
        private string caption;
        private Buttons defaultButton = Buttons.Button1;
        private Icon formIcon;

        public FormMsgBox()
        {
            InitializeComponent();

            // All three keys must exist because Load reads them with the indexer, and an empty
            // string keeps that button hidden. A null value set by a caller would throw on its
            // Length check in Load.
            buttonList.Add(Buttons.Button1, string.Empty);
            buttonList.Add(Buttons.Button2, string.Empty);
            buttonList.Add(Buttons.Button3, string.Empty);
            caption = General.AppTitle;
        }

        public Buttons ButtonDefault
        {
            get { return defaultButton; }
            set { defaultButton = value; }
        }

        public Dictionary<Buttons, string> ButtonList
        {
            get { return buttonList; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public Icon FormIcon
        {
            get { return formIcon; }
            set { formIcon = value; }
        }

        public string Prompt
        {
            get { return LabelPrompt.Text; }
            set { LabelPrompt.Text = value; }
        }

        /// <summary>
        /// Shows the box and answers the button that closed it.
        /// </summary>
        public new Buttons ShowDialog()
        {
            return (Buttons)base.ShowDialog();
        }

        private void ButtonFirst_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void ButtonSecond_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Close();
        }

        private void ButtonThird_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void CheckIfCancelButton(Button btn)
        {
            // Makes Escape press this button. If more than one button reads "Cancel", the one
            // checked last in Load wins.
            if (btn.Text.Equals(CancelText, StringComparison.InvariantCultureIgnoreCase))
            {
                CancelButton = btn;
            }
        }

        private void DetermineButtonsHeight()
        {
            float buttonsHeight;

            // Must run after Load has set the button texts, since the measurement uses them and
            // wraps at each button's width.
            buttonsHeight = GetTextHeight();
            // Grows in 10-pixel steps, and grows the form by the same amount so the buttons keep
            // their place. Example: a measured height of 30 against 24 gives one step, to 34, and
            // the form gets 10 taller.
            while (buttonsHeight > ButtonFirst.Height)
            {
                ButtonThird.Height = ButtonSecond.Height = ButtonFirst.Height += 10;
                Height += 10;
            }
        }

        private void DetermineButtonsPosition()
        {
            int widgetsWidth;

            widgetsWidth = 0;
            // Counts a button only while every button before it is visible. Example: two visible
            // buttons give 72 + 72 + 6 = 150 before centring.
            if (ButtonFirst.Visible)
            {
                widgetsWidth += ButtonFirst.Width;

                if (ButtonSecond.Visible)
                {
                    widgetsWidth += ButtonSecond.Width + ButtonSpacing;

                    if (ButtonThird.Visible)
                    {
                        widgetsWidth += ButtonThird.Width + ButtonSpacing;
                    }
                }
            }

            // Uses the outer Width, not ClientSize. The second and third buttons are placed after
            // the first whether or not they are visible.
            ButtonFirst.Left = (Width - widgetsWidth)/2;
            ButtonSecond.Left = ButtonFirst.Left + ButtonFirst.Width + ButtonSpacing;
            ButtonThird.Left = ButtonSecond.Left + ButtonSecond.Width + ButtonSpacing;
        }


        private void FrmMsgBox_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so focus returns to the default button each time the box
            // regains focus. Unknown focuses nothing here.
            switch (defaultButton)
            {
                case Buttons.Button1:
                    ButtonFirst.Focus();
                    break;

                case Buttons.Button2:
                    ButtonSecond.Focus();
                    break;

                case Buttons.Button3:
                    ButtonThird.Focus();
                    break;
            }
        }

        private void FrmMsgBox_Load(object sender, EventArgs e)
        {
            // A null caption would throw here, whereas an empty one falls back to the application
            // title.
            if (caption.Length > 0)
            {
                Text = caption;
            }
            else
            {
                Text = General.AppTitle;
            }

            if (buttonList[Buttons.Button1].Length > 0)
            {
                ButtonFirst.Text = buttonList[Buttons.Button1];
                ButtonFirst.Visible = true;
                CheckIfCancelButton(ButtonFirst);
            }

            if (buttonList[Buttons.Button2].Length > 0)
            {
                ButtonSecond.Text = buttonList[Buttons.Button2];
                ButtonSecond.Visible = true;
                CheckIfCancelButton(ButtonSecond);
            }

            if (buttonList[Buttons.Button3].Length > 0)
            {
                ButtonThird.Text = buttonList[Buttons.Button3];
                ButtonThird.Visible = true;
                CheckIfCancelButton(ButtonThird);
            }

            DetermineButtonsHeight();
            DetermineButtonsPosition();
            CustomizeForm(Controls);
        }

        private void FrmMsgBox_Paint(object sender, PaintEventArgs e)
        {
            Icon icon;

            if (formIcon != null)
            {
                // Draws a 40 by 40 copy at (10, 10), left of the prompt label, which starts at x =
                // 54. The copy and its bitmap are disposed after each paint.
                using (icon = new Icon(formIcon, 40, 40))
                using (Bitmap bitmap = icon.ToBitmap())
                {
                    e.Graphics.DrawImage(bitmap, new Point(10, 10));
                }
            }
        }

        private float GetTextHeight()
        {
            Graphics g;
            SizeF size;
            SizeF size2;
            SizeF size3;

            float maxHeight;

            maxHeight = 0;

            g = CreateGraphics();
            // Hidden buttons are measured as well, using their designer text.
            size = g.MeasureString(ButtonFirst.Text, ButtonFirst.Font, ButtonFirst.Width);
            size2 = g.MeasureString(ButtonSecond.Text, ButtonSecond.Font, ButtonSecond.Width);
            size3 = g.MeasureString(ButtonThird.Text, ButtonThird.Font, ButtonThird.Width);

            maxHeight = Math.Max(Math.Max(size.Height, size2.Height), size3.Height);

            return maxHeight;
        }
    }
}
