// Stand-in for the pendant's UI library: the menu of a view, shown by GTPUMasterDialog as its
// command bar.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class MainMenu : Component
    {
        public MainMenu()
        {
            MenuItems = new Collection<MenuItem>();
        }

        public Collection<MenuItem> MenuItems { get; private set; }
    }

    public class MenuItem : Component
    {
        string _text = string.Empty;
        bool _enabled = true;

        public MenuItem()
        {
            MenuItems = new Collection<MenuItem>();
        }

        public MenuItem(string text) : this()
        {
            _text = text;
        }

        public event EventHandler Click;

        public event EventHandler PopUp;

        /// <summary>Raised when Text or Enabled change, so the command bar follows them.</summary>
        internal event EventHandler Changed;

        public Collection<MenuItem> MenuItems { get; private set; }

        public bool Checked { get; set; }

        public string Text
        {
            get { return _text; }
            set { _text = value; OnChanged(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnChanged(); }
        }

        void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        internal void OnPopUp()
        {
            if (PopUp != null)
            {
                PopUp(this, EventArgs.Empty);
            }
        }

        public void PerformClick()
        {
            if (Enabled && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}
