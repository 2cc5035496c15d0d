// Stand-in for the pendant's UI library: a view of the pendant's view stack, and the master
// dialog layout (title bar, header labels, main panel, command bar) that the pages build on.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class TpsControl : UserControl
    {
        public TpsControl()
        {
            Size = new Size(640, 480);
        }

        public event CancelEventHandler Closing;

        public event EventHandler Closed;

        public DialogResult DialogResult { get; set; }

        /// <summary>Puts this view on top of the parent's window, at the window's size.</summary>
        public void ShowMe(Control parent)
        {
            Form window = parent as Form ?? parent.FindForm();
            Bounds = window.ClientRectangle;
            window.Controls.Add(this);
            BringToFront();
            CreateControl();
        }

        /// <summary>Raises Closing, and unless it is cancelled, takes this view off and raises Closed.</summary>
        public void CloseMe()
        {
            if (Parent == null)
            {
                return;
            }
            CancelEventArgs e = new CancelEventArgs();
            if (Closing != null)
            {
                Closing(this, e);
            }
            if (!e.Cancel)
            {
                Parent.Controls.Remove(this);
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }
    }

    public class GTPUMasterDialog : TpsControl
    {
        readonly PictureBox _icon = new PictureBox();
        readonly Label _title = new Label();
        readonly Panel _mainPanel = new Panel();
        readonly FlowLayoutPanel _commandBar = new FlowLayoutPanel();

        public GTPUMasterDialog()
        {
            ActionItem = new MenuItem("OK");
            CancelItem = new MenuItem("Cancel");
            ActionItem.Click += delegate(object sender, EventArgs e) { ActionItem_Click(sender, e); };
            CancelItem.Click += delegate(object sender, EventArgs e) { CancelItem_Click(sender, e); };

            _title.Dock = DockStyle.Top;
            _title.Height = 28;
            _title.BackColor = Color.FromArgb(40, 60, 100);
            _title.ForeColor = Color.White;
            _title.Font = TpsFont.Font12b;
            _title.TextAlign = ContentAlignment.MiddleLeft;
            _title.Padding = new Padding(28, 0, 0, 0);
            _icon.Bounds = new Rectangle(6, 6, 16, 16);
            _title.Controls.Add(_icon);
            _commandBar.Dock = DockStyle.Bottom;
            _commandBar.Height = 44;
            _commandBar.BackColor = Color.Gainsboro;
            _mainPanel.Dock = DockStyle.Fill;
            Controls.Add(_mainPanel);
            Controls.Add(_commandBar);
            Controls.Add(_title);
        }

        public Image Icon
        {
            get { return _icon.Image; }
            set { _icon.Image = value; }
        }

        public MainMenu Menu { get; set; }

        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        public MenuItem ActionItem { get; private set; }

        public MenuItem CancelItem { get; private set; }

        public bool ActionItemEnabled { get; set; }

        public bool CancelItemEnabled { get; set; }

        /// <summary>Adds a header area above the main panel.</summary>
        protected void AddHeader(Control header)
        {
            Controls.Add(header);
            _title.SendToBack();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _title.Text = Text;
            base.OnTextChanged(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            if (Menu != null)
            {
                foreach (MenuItem item in Menu.MenuItems)
                {
                    AddCommand(item);
                }
            }
            if (ActionItemEnabled)
            {
                AddCommand(ActionItem);
            }
            if (CancelItemEnabled)
            {
                AddCommand(CancelItem);
            }
            base.OnLoad(e);
        }

        /// <summary>A command bar button that follows its menu item; with sub-items it pops them up.</summary>
        void AddCommand(MenuItem item)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Size = new Size(120, 38);
            button.Font = TpsFont.Font10b;
            EventHandler follow = delegate
            {
                button.Text = item.Text;
                button.Enabled = item.Enabled;
            };
            follow(item, EventArgs.Empty);
            item.Changed += follow;
            button.Disposed += delegate { item.Changed -= follow; };
            button.Click += delegate
            {
                if (item.MenuItems.Count == 0)
                {
                    item.PerformClick();
                    return;
                }
                item.OnPopUp();
                ContextMenuStrip popUp = new ContextMenuStrip();
                foreach (MenuItem sub in item.MenuItems)
                {
                    if (sub.Text == "-")
                    {
                        popUp.Items.Add(new ToolStripSeparator());
                        continue;
                    }
                    MenuItem target = sub;
                    ToolStripMenuItem entry = new ToolStripMenuItem(sub.Text);
                    entry.Enabled = sub.Enabled;
                    entry.Checked = sub.Checked;
                    entry.Click += delegate { target.PerformClick(); };
                    popUp.Items.Add(entry);
                    EventHandler close = delegate { popUp.Close(); };
                    target.Click += close;
                    popUp.Closed += delegate { target.Click -= close; };
                }
                popUp.Show(button, new Point(0, -popUp.PreferredSize.Height));
            };
            _commandBar.Controls.Add(button);
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            CloseMe();
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            CloseMe();
        }
    }

    public class GTPUMasterDialog_Input1 : GTPUMasterDialog
    {
        public GTPUMasterDialog_Input1()
        {
            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = 104;
            LabelItemType = NewLabel(header, new Rectangle(4, 2, 180, 26), TpsFont.Font10b);
            LabelItem = NewLabel(header, new Rectangle(184, 2, 452, 26), TpsFont.Font12b);
            LabelDescription = NewLabel(header, new Rectangle(4, 28, 632, 26), TpsFont.Font10);
            LabelAction = NewLabel(header, new Rectangle(4, 78, 632, 26), TpsFont.Font10b);
            AddHeader(header);
        }

        static TpsLabel NewLabel(Panel header, Rectangle bounds, Font font)
        {
            TpsLabel label = new TpsLabel();
            label.Bounds = bounds;
            label.Font = font;
            header.Controls.Add(label);
            return label;
        }

        public TpsLabel LabelItemType { get; private set; }

        public TpsLabel LabelItem { get; private set; }

        public TpsLabel LabelDescription { get; private set; }

        public TpsLabel LabelAction { get; private set; }
    }
}
