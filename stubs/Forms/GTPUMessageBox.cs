// Stand-in for the pendant's UI library: its message box, a view on top of the window whose
// buttons close it and hand the answer to the caller's handler.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(DialogResult result, object state)
        {
            DialogResult = result;
            State = state;
        }

        public DialogResult DialogResult { get; private set; }

        public object State { get; private set; }
    }

    public class GTPUMessageBox : TpsControl
    {
        GTPUMessageBox(MessageBoxEventHandler handler, string text, string caption, MessageBoxIcon icon,
            MessageBoxButtons buttons, object state)
        {
            Text = text;
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = Color.WhiteSmoke;
            Label title = new Label { Text = caption, Dock = DockStyle.Top, Height = 28, Font = TpsFont.Font12b,
                BackColor = Color.FromArgb(40, 60, 100), ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft };
            PictureBox picture = new PictureBox { Bounds = new Rectangle(12, 44, 32, 32), Image = IconImage(icon) };
            Label message = new Label { Text = text, Bounds = new Rectangle(56, 40, 410, 130), Font = TpsFont.Font12 };
            Controls.Add(title);
            Controls.Add(picture);
            Controls.Add(message);
            DialogResult[] results = Results(buttons);
            for (int i = 0; i < results.Length; i++)
            {
                DialogResult result = results[i];
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.Text = result.ToString();
                button.Bounds = new Rectangle(470 - (results.Length - i) * 110, 190, 100, 36);
                button.Click += delegate
                {
                    DialogResult = result;
                    CloseMe();
                    if (handler != null)
                    {
                        handler(this, new MessageBoxEventArgs(result, state));
                    }
                };
                Controls.Add(button);
            }
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text)
        {
            Show(parent, handler, text, string.Empty, MessageBoxIcon.None, MessageBoxButtons.OK, null);
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Show(parent, handler, text, caption, icon, buttons, null);
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons, object state)
        {
            GTPUMessageBox box = new GTPUMessageBox(handler, text, caption, icon, buttons, state);
            box.ShowMe(parent);
            box.Bounds = new Rectangle((box.Parent.ClientSize.Width - 480) / 2, (box.Parent.ClientSize.Height - 240) / 2, 480, 240);
        }

        static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                default: return new[] { DialogResult.OK };
            }
        }

        static Image IconImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand: return SystemIcons.Hand.ToBitmap();
                case MessageBoxIcon.Question: return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Exclamation: return SystemIcons.Exclamation.ToBitmap();
                case MessageBoxIcon.Asterisk: return SystemIcons.Asterisk.ToBitmap();
                default: return null;
            }
        }
    }
}
