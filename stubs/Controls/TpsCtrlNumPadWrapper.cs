// Stand-in for the pendant's keypad control: its keys type into the Target text box; OK and
// Cancel set DialogResult and raise Closed.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Builds a four by four key grid. Digit, minus and point keys replace the selection in Target,
    /// which must be set first. The back key deletes the selection or the preceding character. OK
    /// or Cancel sets DialogResult and raises Closed, and E starts disabled.
    /// </summary>
    public class TpsCtrlNumPadWrapper : UserControl
    {
        readonly System.Windows.Forms.Button _exponent;

        public TpsCtrlNumPadWrapper()
        {
            Size = new Size(232, 236);
            BackColor = Color.Gainsboro;
            BorderStyle = BorderStyle.FixedSingle;
            string[] keys = { "7", "8", "9", "<-", "4", "5", "6", "-", "1", "2", "3", "E", "0", ".", "OK", "Cancel" };
            for (int i = 0; i < keys.Length; i++)
            {
                string key = keys[i];
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.Text = key;
                button.Font = TpsFont.Font10b;
                button.Bounds = new Rectangle(4 + (i % 4) * 56, 4 + (i / 4) * 57, 54, 54);
                button.Click += delegate { Press(key); };
                Controls.Add(button);
                if (key == "E")
                {
                    _exponent = button;
                }
            }
            _exponent.Enabled = false;
        }

        public event EventHandler Closed;

        public TextBox Target { get; set; }

        public bool ExponentFormatButton
        {
            get { return _exponent.Enabled; }
            set { _exponent.Enabled = value; }
        }

        public DialogResult DialogResult { get; private set; }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
            {
                Location = new Point(Parent.ClientSize.Width - Width - 4, Parent.ClientSize.Height - Height - 48);
                Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            }
        }

        void Press(string key)
        {
            if (key == "OK" || key == "Cancel")
            {
                DialogResult = key == "OK" ? DialogResult.OK : DialogResult.Cancel;
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
            else if (key == "<-")
            {
                if (Target.SelectionLength == 0 && Target.SelectionStart > 0)
                {
                    Target.Select(Target.SelectionStart - 1, 1);
                }
                Target.SelectedText = string.Empty;
            }
            else
            {
                Target.SelectedText = key;
            }
        }
    }
}
