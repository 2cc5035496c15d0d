/*
 * A modal editor for one configuration parameter value, shown as a single "name :=" / value row
 * with an on-screen numeric keypad. After the constructor builds the command bar, list and keypad,
 * Init must run before ShowMe, because ShowMe and the keypad positioning read the row that Init
 * creates and selects. ShowMe lays a text box over the value cell and attaches the keypad to it.
 * When the keypad closes with OK, the text is checked as a float and copied into the row. Pressing
 * OK copies the row's value into NewValueAsString for the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using TextBox = System.Windows.Forms.TextBox;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
	internal class TpsCtrlCfgParamEditor : GTPUMasterDialog_Input1
	{
        #region Private data members
		private string	paramName = string.Empty;
		private string	paramValue = string.Empty;
        /// <summary>
        /// Holds the edited value only after the OK command runs; until then it stays empty, which
        /// NewValueAsString returns unchanged.
        /// </summary>
        private string _writtenValue = string.Empty;

        /// <summary>
        /// Caller-supplied name inserted into the description label by Init, so it must be set
        /// before Init to appear there.
        /// </summary>
        private string _dataName = string.Empty;
        
        /// <summary>
        /// Vertical distance between the dialog top and MainPanel, captured once in the constructor
        /// and added to a list row's top so the keypad text box lands on that row.
        /// </summary>
        private int	_lvYOffset;

        private System.Windows.Forms.TextBox   _numpadTextbox;
        private TpsCtrlNumPadWrapper       _numpad;

        private TpsResourceManager         _tpsRM;

        private ListViewItem               _selLVItem;
        /// <summary>
        /// The one row built by _displayCfgParamValue; kept so Dispose can release it.
        /// </summary>
        private ListViewItem               _litem = null;
        /// <summary>
        /// Row the keypad edits; _UpdateNumpad reads its bounds and value text, so it must be
        /// non-null before ShowMe or item activation.
        /// </summary>
        private ListViewItem               _active_listitem = null;
        private ListView                   _listview;
        private ColumnHeader               _colName;
        private ColumnHeader               _colValue;
	    #endregion

        #region Public Properties
        /// <summary>
        /// Reads _writtenValue, which only ActionItem_Click fills, so a cancelled dialog yields an
        /// empty string.
        /// </summary>
        internal string NewValueAsString
        {
            get { return _writtenValue; }
        }

        internal string DataName
        {
            get { return _dataName; }
            set { _dataName = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Setup order matters: the resource manager must exist before any text lookup, _lvYOffset
        /// is read before controls are added, and the command bar, list and keypad are created
        /// before any Init call uses them.
        /// </summary>
        public TpsCtrlCfgParamEditor()
		{
			try
			{
                _tpsRM = new TpsResourceManager();
                this.Icon	= _tpsRM.GetImage("tpu-rapidData16.png");

                this.Text = _tpsRM.GetString("VIEWCPSP_TXT_TITLE_EDITCP");

                LabelDescription.Text = "";

                LabelItemType.Text = _tpsRM.GetString("VIEWCPSP_TXT_PARM_NAME");
                LabelAction.Text = _tpsRM.GetString("VIEWRDA_TXT_DATAACTION");
                _lvYOffset = MainPanel.Top - Top;
                _initCmdBar();
                _initListview();
                _initNumPad();
                Name = "CfgPEditVal";
			}
			catch(GeneralException ex)
			{
                // GeneralException is passed to ReThrowException while any other exception goes to
                // GenerateException; every method here except the event handlers and Dispose
                // splits them the same way.
                ExceptionHelp.ReThrowException(this, "TpsCtrlCfgParamEditor", ex);
			}
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlCfgParamEditor", ex);
            }
		}

        /// <summary>
        /// Expects an item with at least two subitems: subitem 0 is the parameter name and subitem
        /// 1 its current value.
        /// </summary>
        public void Init(ListViewItem SelectedListViewItem)
		{
			try
			{
				
                _selLVItem = SelectedListViewItem;
                // Overrides the half-and-half split from _initListview; for a list 640 wide the
                // value column gets 640 - 250 = 390.
                _colName.Width = 250;
                _colValue.Width = _listview.Width - _colName.Width;
                _displayCfgParamValue(_selLVItem.SubItems[0].Text, _selLVItem.SubItems[1].Text);

                LabelDescription.Text = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_DATA_NAME"), _dataName);
                LabelItem.Text = _selLVItem.Text;

                // The row is selected only when enabled; if it is not, SelectedItem may stay unset
                // and later reads of it in _ApplyNewValues2Gui and ActionItem_Click go to their
                // catch blocks.
                if (_listview.Items[0].Enabled == true)
                {
                    _listview.SelectedIndex = 0;
                    _active_listitem = _listview.Items[0];
                }
                ActionItem.Enabled = true;
				
			}
			catch(GeneralException ex)
			{
                ExceptionHelp.ReThrowException(this, "Init", ex);
			}
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
		}

        /// <summary>
        /// Order matters: the base class shows the dialog, Update paints it, the text box is placed
        /// and filled from the active row, and the text is then written back into the selected row.
        /// </summary>
        public void ShowMe(Control newParent)
        {
            try
            {
                base.ShowMe(newParent);
                Update();
                _UpdateNumpad();
                _ApplyNewValues2Gui();
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Overlays a text box on the value cell of the active row and binds the keypad to it; with
        /// the widths from Init (250 and 390) the box is 387 wide at x = 257.
        /// </summary>
        private void _UpdateNumpad()
        {
            try
            {
                _numpadTextbox.Font = _listview.Font;
                _numpadTextbox.Size = new Size(_listview.Columns[1].Width - 3, _active_listitem.Bounds.Height);
                _numpadTextbox.Location = new Point(_listview.Columns[0].Width + 7,
                                    _active_listitem.Bounds.Top + _lvYOffset + 3);
                _numpadTextbox.Text = _active_listitem.SubItems[1].Text;
                _numpad.Target = _numpadTextbox;
                // Removing before adding keeps exactly one Closed subscription, since this method
                // runs again on every item activation.
                _numpad.Closed -= new EventHandler(_numpad_Closed);
                _numpad.Closed += new EventHandler(_numpad_Closed);
                _numpadTextbox.BringToFront();
                _numpad.BringToFront();
                // The current value is selected so the first keypad entry replaces it rather than
                // appending.
                _numpadTextbox.SelectAll();
                _numpadTextbox.Focus();
                _numpadTextbox.Visible = true;
                _numpad.Visible = true;

            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_UpdateNumpad", e);
            }
        }

        /// <summary>
        /// Writes the text box into the selected row first, then repositions and refills the text
        /// box from the newly active row.
        /// </summary>
        private void _UpdateGui()
        {
            try
            {
                _ApplyNewValues2Gui();
                _UpdateNumpad();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_UpdateGui", e);
            }
        }

        /// <summary>
        /// Copies the keypad text box into column 1 of the selected row; the layout suspend/resume
        /// brackets the change and Invalidate forces a repaint.
        /// </summary>
        private void _ApplyNewValues2Gui()
        {
            try
            {
                _listview.SuspendLayout();
                _listview.SelectedItem.SubItems[1].Text = _numpadTextbox.Text;
                _listview.ResumeLayout();
                _listview.Invalidate();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_ApplyNewValues2Gui", e);
            }
          
        }

        /// <summary>
        /// Clearing first means repeated calls always leave a single row, shown for example as
        /// "MaxVal :=" with its value, and that row becomes the active item.
        /// </summary>
        private void _displayCfgParamValue(string name, string value)
        {
            try
            {
                _listview.Items.Clear();
                _listview.SuspendLayout();
                _litem = new ListViewItem(name + " :=");
                _litem.SubItems.Add(value);
                _listview.Items.Add(_litem);
                _active_listitem = _listview.Items[0];
                _listview.ResumeLayout();
                _listview.Invalidate();
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "_displayCfgParamValue", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_displayCfgParamValue", ex);
            }
        }

        /// <summary>
        /// Both controls go behind the list so the updated row is visible, and only then is the
        /// result evaluated.
        /// </summary>
        private void _numpad_Closed(Object sender, EventArgs e)
        {
            try
            {
                _numpad.SendToBack();
                _numpadTextbox.SendToBack();
                _applyNumpadValue(_numpad.DialogResult);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, nameof(_numpad_Closed), ex);
            }
        }

        /// <summary>
        /// Non-OK results such as Cancel change nothing, so the row keeps its previous text.
        /// </summary>
        private void _applyNumpadValue(DialogResult dRes)
        {
            try
            {
                if (dRes == DialogResult.OK)
                {
                    // The keypad target is _numpadTextbox, so this is the same text that
                    // _ApplyNewValues2Gui later copies.
                    string valueString = _numpad.Target.Text;
                    // because of no localisation support on CE
                    if ((Environment.OSVersion.Platform != PlatformID.WinCE) && (valueString.IndexOf(',') != -1))
                    {
                        // Turns a decimal comma into a point, so "1,5" becomes "1.5" and parses
                        // under the invariant culture.
                        valueString = valueString.Replace(',', '.');
                    }

                    try
                    {
                        // The parsed number is discarded; the call only decides whether the text
                        // is accepted.
                        float.Parse(valueString, CultureInfo.InvariantCulture);
                    }
                    catch (Exception err) when (err is OverflowException || err is FormatException)
                    {
                        // A value outside float range (for example "1e39", beyond about 3.4e38), or
                        // text that is no number (for example "1E" or "-"), is rejected. The method
                        // returns before the list is updated, so the previous value stays.
                        GTPUMessageBox.Show(this, null, _tpsRM.GetString("NPWRPR_TXT_VALOOR"), Text, System.Windows.Forms.MessageBoxIcon.Stop, System.Windows.Forms.MessageBoxButtons.OK);
                        return;
                    }
                    // Reached only when the text parsed, so the row receives the accepted keypad
                    // text.
                    _ApplyNewValues2Gui();
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "_applyNumpadValue", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_applyNumpadValue", ex);
            }
        }
        
        /// <summary>
        /// Activating a row makes it the keypad target and reruns the write-back and overlay
        /// sequence.
        /// </summary>
        private void _OnListView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                _active_listitem = _listview.SelectedItem;
                _UpdateGui();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, nameof(_OnListView_ItemActivate), ex);
            }
        }

        /// <summary>
        /// Both controls are added to the dialog itself rather than MainPanel, which is why
        /// _lvYOffset is needed; they start hidden behind other controls until _UpdateNumpad brings
        /// them forward.
        /// </summary>
        private void _initNumPad()
        {
            try
            {
                _numpad = new TpsCtrlNumPadWrapper();
                _numpadTextbox = new TextBox();
                // Enables the exponent key, so entries such as "1e3" can be typed and then pass
                // the float check.
                _numpad.ExponentFormatButton = true;
                _numpadTextbox.Visible = false;
                _numpadTextbox.TextAlign = HorizontalAlignment.Left;
                Controls.Add(_numpad);
                Controls.Add(_numpadTextbox);
                _numpad.SendToBack();
                _numpadTextbox.SendToBack();

            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_initNumPad", e);
            }
        }

        /// <summary>
        /// The list fills MainPanel, and each column starts at half its width until Init resizes
        /// them.
        /// </summary>
        private void _initListview()
        {
            try
            {
                #region init Listview
                _listview = new ListView();
                _listview.Name = "CfgParEditVal";
                _listview.View = System.Windows.Forms.View.Details;
                _listview.ShowSelection = true;
                _listview.ShowNumberOfItems = true;
                _listview.ForeColor = System.Drawing.Color.Green;
                _listview.Size = MainPanel.Size;
                // Item activation is the hook that moves the keypad overlay to the activated row.
                _listview.ItemActivate += new EventHandler(_OnListView_ItemActivate);


                int headColumnWidth1 = _listview.Width / 2;

                _colName = new ColumnHeader();
                _colName.Width = headColumnWidth1;
                _colName.Text = _tpsRM.GetString("VIEWRDA_TXT_NAMEH");
                _listview.Columns.Add(_colName);

                _colValue = new ColumnHeader();
                _colValue.Width = headColumnWidth1;
                _colValue.Text = _tpsRM.GetString("VIEWRDA_TXT_VALUEH");
                _listview.Columns.Add(_colValue);
                #endregion
                MainPanel.Controls.Add(_listview);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_initListview", e);
            }
        }
 
        /// <summary>
        /// Sets up Cancel and OK commands with localized captions, both enabled from the start.
        /// </summary>
        private void _initCmdBar()
        {
            try
            {
                Menu = new MainMenu();

                CancelItemEnabled = true;
                CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
                CancelItem.Enabled = true;

                
                ActionItemEnabled = true;
                ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
                ActionItem.Enabled = true;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_initCmdBar", e);
            }
        }

        /// <summary>
        /// Copies the value before the base handler runs, so NewValueAsString is ready when the
        /// dialog closes.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            { 
                _writtenValue = _listview.SelectedItem.SubItems[1].Text;
                base.ActionItem_Click(this, e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActionItem_Click", ex);
            }
        }

        /// <summary>
        /// The IsDisposed guard makes repeated calls do nothing; managed children are released only
        /// when disposing is true, and each field is nulled afterwards so later code sees null
        /// rather than a disposed object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (Menu != null)
                        {
                            Menu.Dispose();
                            Menu = null;
                        }
                        if (_listview != null)
                        {
                            _listview.Dispose();
                            _listview = null;
                        }
                        if (_litem != null)
                        {
                            _litem.Dispose();
                            _litem = null;
                        }
                        if (_active_listitem != null)
                        {
                            _active_listitem.Dispose();
                            _active_listitem = null;
                        }
                        if (_numpadTextbox != null)
                        {
                            _numpadTextbox.Dispose();
                        }
                        _numpadTextbox = null;
                        if (_numpad != null)
                        {
                            _numpad.Dispose();
                        }
                        _numpad = null;
                    }
                    // The base class is disposed even when disposing is false, but never twice.
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here go to HandleException instead of being raised again.
                ExceptionHelp.HandleException(this, nameof(Dispose), ex);
            }
        }
        #endregion
    }
}
