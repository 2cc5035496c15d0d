// Stand-in for the pendant's UI library: its list, combo box, buttons, labels, fonts and
// alphanumeric pad, on the Windows Forms controls.
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>The pendant list: every tap of an enabled item raises ItemActivate.</summary>
    public class ListView : System.Windows.Forms.ListView
    {
        public ListView()
        {
            MultiSelect = false;
            HideSelection = false;
            FullRowSelect = true;
            Font = TpsFont.Font12;
            Items = new ItemCollection(this);
        }

        /// <summary>The items, as the pendant's list items.</summary>
        public new ItemCollection Items { get; private set; }

        public int ItemHeigth { get; set; }

        public bool ShowNumberOfItems { get; set; }

        public bool ShowSelection { get; set; }

        // Read from the items, as the selection lists stay empty until the list is shown.
        public ListViewItem SelectedItem
        {
            get { return base.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Selected); }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : SelectedItem.Index; }
            set
            {
                foreach (ListViewItem item in base.Items)
                {
                    item.Selected = item.Index == value;
                }
            }
        }

        public new void Sort()
        {
            System.Windows.Forms.ListViewItem[] sorted = base.Items.Cast<System.Windows.Forms.ListViewItem>()
                .OrderBy(i => i.Text, StringComparer.CurrentCulture).ToArray();
            base.Items.Clear();
            base.Items.AddRange(sorted);
        }

        /// <summary>A tap on an item: selects it and raises ItemActivate, unless it is disabled.</summary>
        public void Tap(ListViewItem item)
        {
            if (item.Enabled)
            {
                SelectedIndex = item.Index;
                base.OnItemActivate(EventArgs.Empty);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The whole row takes the tap, not only the item's text.
            ListViewItem item = base.Items.Cast<ListViewItem>().FirstOrDefault(i => e.Y >= i.Bounds.Top && e.Y < i.Bounds.Bottom);
            if (item != null)
            {
                Tap(item);
            }
        }

        protected override void OnItemActivate(EventArgs e)
        {
            // Activation comes from Tap only, so a double click does not activate twice.
        }

        public class ItemCollection : IEnumerable
        {
            readonly ListView _owner;

            internal ItemCollection(ListView owner)
            {
                _owner = owner;
            }

            public int Count
            {
                get { return _owner.BaseItems.Count; }
            }

            public ListViewItem this[int index]
            {
                get { return (ListViewItem)_owner.BaseItems[index]; }
            }

            public void Add(ListViewItem item)
            {
                _owner.BaseItems.Add(item);
            }

            public void Clear()
            {
                _owner.BaseItems.Clear();
            }

            public IEnumerator GetEnumerator()
            {
                return _owner.BaseItems.GetEnumerator();
            }
        }

        ListViewItemCollection BaseItems
        {
            get { return base.Items; }
        }
    }

    public class ListViewItem : System.Windows.Forms.ListViewItem
    {
        bool _enabled = true;

        public ListViewItem()
        {
            UseItemStyleForSubItems = false;
        }

        public ListViewItem(string text) : base(text)
        {
            UseItemStyleForSubItems = false;
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                ForeColor = value ? Color.Empty : SystemColors.GrayText;
            }
        }

        public void Dispose()
        {
            if (ListView != null)
            {
                Remove();
            }
        }
    }

    public class ColumnHeader : System.Windows.Forms.ColumnHeader
    {
    }

    public class ComboBox : System.Windows.Forms.ComboBox
    {
        public ComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Font = TpsFont.Font12;
        }
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; private set; }

        public object Value { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public class CheckBox : System.Windows.Forms.CheckBox
    {
    }

    public class Button : System.Windows.Forms.Button
    {
    }

    public class TpsLabel : Label
    {
    }

    public static class TpsFont
    {
        internal static readonly Font Font10 = new Font(FontFamily.GenericSansSerif, 10f);
        public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        internal static readonly Font Font12 = new Font(FontFamily.GenericSansSerif, 12f);
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
        public static readonly Font Font13 = new Font(FontFamily.GenericSansSerif, 13f);
    }

    /// <summary>The alphanumeric pad: edits SelectedText; OK and Cancel close it.</summary>
    public class AlphaPad : GTPUMasterDialog
    {
        readonly TextBox _text = new TextBox();

        public AlphaPad()
        {
            ActionItemEnabled = true;
            CancelItemEnabled = true;
            _text.Bounds = new Rectangle(20, 40, 600, 30);
            _text.Font = TpsFont.Font13;
            MainPanel.Controls.Add(_text);
        }

        public string SelectedText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _text.Focus();
        }
    }
}
