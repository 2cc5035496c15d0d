/*
 * Shows a list of configuration values for a parameter, lets the user pick one or type a new one,
 * and enables the action button once a value is chosen. The constructor fills the list with an
 * optional text-entry item, then each given value, and preselects the item whose value matches
 * preselectValue, appending that value as its own item if no listed value matches. List taps go
 * through ListViewTap: the text-entry item opens an AlphaPad, whose Closing and Closed handlers
 * refuse an empty OK and add the typed text as a new selected item. SelectedValue reads the chosen
 * item's value back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

//DRAVEVIO using
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Cfg;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
    internal class TpsCtrlItems : TpsCtrlSysParMaster
    {
        #region Private Objects

        private DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu _mainMenu1;
        private TpsCtrlInstance _ctrlInstance;

        #endregion

        #region Public Properties

        public string SelectedValue
        {
            get
            {
                try
                {
                    // Every item this class adds is a MyLVI, so the cast holds. With nothing
                    // selected, or when reading fails and GenerateException returns, the getter
                    // falls through to an empty string.
                    if (this._lvItems.SelectedItem != null)
                        return ((TpsCtrlInstance.MyLVI)this._lvItems.SelectedItem).VInfo.Value;
                }
                catch (System.Exception ex)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "SelectedValue", ex);
                }
                return string.Empty;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Contstructor
        /// </summary>
        /// <param name="ctrlInstance">TpsCtrlInstance in Master TpsCtrlView</param>
        /// <param name="values">The items to list</param>
        /// <param name="preselectValue">select value for listitem, for example the current param config value</param>
        /// <param name="showNew">true if there should be a new button present in the list</param>
        public TpsCtrlItems(TpsCtrlInstance ctrlInstance, CfgValueInfo[] values, string preselectValue, bool showNew)
        {
            try
            {
                this._ctrlInstance = ctrlInstance;
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();
                ABBinit();
                // The action button starts enabled only when a value is preselected; otherwise a
                // later selection or tap has to enable it.
                base.ActionItem.Enabled = (preselectValue != string.Empty);
                this.LabelItem.Text = preselectValue;
                // create new button?
                if (showNew)
                {
                    // The text-entry item goes in first, at the top of the list. ListViewTap
                    // recognises it by comparing against this same resource string, not by its
                    // index.
                    TpsCtrlInstance.MyLVI cNew = new TpsCtrlInstance.MyLVI();
                    cNew.Text = this._tpsRM.GetString("COMMON_TXT_FDLGABC");
                    this._lvItems.Items.Add(cNew);
                }

                // read items and add to listview
                foreach (CfgValueInfo valueInfo in values)
                {
                    TpsCtrlInstance.MyLVI item = new TpsCtrlInstance.MyLVI();
                    // empty item
                    if (CfgValueInfo.IsEmpty(valueInfo))
                    {
                        // label that the item is empty
                        item.Text = this._tpsRM.GetString("VIEWCPSP_TXT_ITEMS_NONE");
                    }
                    else
                    {
                        // Non-empty values are shown by their resource text rather than their raw
                        // value, while VInfo keeps the raw value that SelectedValue returns.
                        item.Text = this._tpsRM.GetString(valueInfo);
                    }
                    item.VInfo = valueInfo;
                    // Items that are not selectable are still listed, but disabled.
                    item.Enabled = valueInfo.Selectable;
                    this._lvItems.Items.Add(item);
                    // preselect item?
                    if (preselectValue != string.Empty)
                    {
                        // Example: values "A", "B", "C" with preselectValue "B" gives "B"
                        // selected, scrolled into view and the action button enabled. If several
                        // values match, the last match keeps the selection because each match
                        // overwrites SelectedIndex.
                        if (valueInfo.Value == preselectValue)
                        {
                            this._lvItems.SelectedIndex = item.Index;
                            base.ActionItem.Enabled = true;
                            this._lvItems.EnsureVisible(item.Index);
                        }
                    }
                }

                // add item to list if current value is not selectable from list
                if (preselectValue != string.Empty && this._lvItems.SelectedIndex == -1)
                {
                    // add item
                    TpsCtrlInstance.MyLVI cPreselect = new TpsCtrlInstance.MyLVI();
                    // Example: preselectValue "X" is not among the values, so an item with text
                    // "X" and a CfgValueInfo built from "X" is appended at the end and selected.
                    // The action button is already enabled by the earlier check on preselectValue.
                    cPreselect.Text = preselectValue;
                    cPreselect.VInfo = new CfgValueInfo(preselectValue);

                    this._lvItems.Items.Add(cPreselect);
                    // select item
                    this._lvItems.SelectedIndex = cPreselect.Index;
                    // make it visible
                    this._lvItems.EnsureVisible(cPreselect.Index);
                }

                // The selection handler is attached only when nothing is preselected and the list
                // has items, because only then is the action button still disabled.
                if (preselectValue == string.Empty && this._lvItems.Items.Count > 0)
                {
                    this._lvItems.SelectedIndexChanged += new EventHandler(_lvItems_SelectedIndexChanged);
                }
            }
            catch (GeneralException ge) { DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlItems", ge); }
            catch (System.Exception ex)
            {
                // Exceptions of type GeneralException are rethrown through ReThrowException, and
                // all other exceptions are passed to GenerateException.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlItems", ex);
            }
        }

        /// <summary>
        /// forms and controls
        /// </summary>
        private void InitializeComponent()
        {
            this._mainMenu1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            // _lvItems
            this._lvItems.View = System.Windows.Forms.View.SmallIcon;
            // _ch1
            this._ch1.Text = " ";
            // _ch2
            this._ch2.Text = " ";
            // MasterDialog
            this.Menu = this._mainMenu1;
            base.ActionItemEnabled = true;
            base.CancelItemEnabled = true;
            // master
            this.LabelDescription.Visible = false;
            //labels
            this.LabelItemType.Text = this._tpsRM.GetString("VIEWCPSP_TXT_ITEMS_VALUE:");
            this.LabelAction.Text = this._tpsRM.GetString("VIEWCPSP_TXT_ITEMS_ACTION");
        }

        private void ABBinit()
        {
            // Gives the list view a fixed control name.
            this._lvItems.Name = "ConPanCfgItemsLV";
        }
        #endregion

        #region events
        /// <summary>
        /// Event that is fired when user selects an item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _lvItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any selection change enables the action button; nothing disables it again.
                base.ActionItem.Enabled = true;
            }
            catch (GeneralException ge) { DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_lvItems_SelectedIndexChanged", ge); }
            catch (System.Exception ex) { DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_lvItems_SelectedIndexChanged", ex); }
        }

        #region alphaPad events
        private void APad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                AlphaPad apad = (AlphaPad)sender;
                if (apad.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // Pressing OK with empty text cancels the close, so the pad stays open; any
                    // other dialog result closes it normally.
                    e.Cancel = (apad.SelectedText == string.Empty);
                }
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "APad_Closing", ex);
            }
        }
        private void Apad_Closed(object sender, EventArgs e)
        {
            try
            {
                AlphaPad apad = (AlphaPad)sender;
                if (apad.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // On OK the typed text becomes a new item at the end of the list, holding a
                    // CfgValueInfo built from that text. It is selected, scrolled into view, and
                    // enables the action button.
                    TpsCtrlInstance.MyLVI item = new TpsCtrlInstance.MyLVI();
                    item.Text = apad.SelectedText;
                    item.VInfo = new CfgValueInfo(apad.SelectedText);
                    this._lvItems.Items.Add(item);
                    this._lvItems.SelectedIndex = item.Index;
                    this._lvItems.EnsureVisible(item.Index);
                    base.ActionItem.Enabled = true;
                }
                // The pad is disposed here whatever its result, since this handler is the last
                // place the class uses it.
                apad.Dispose();
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Apad_Closed", ex);
            }
        }

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// does the appropriate action when item have been selected with double tap or in multiselect mode
        /// </summary>
        protected override void ListViewTap(bool singleTap)
        {
            try
            {

                if (this._lvItems.SelectedItem.Text == this._tpsRM.GetString("COMMON_TXT_FDLGABC"))
                {
                    AlphaPad apad = new AlphaPad();
                    apad.Closing += new System.ComponentModel.CancelEventHandler(this.APad_Closing);
                    apad.Closed += new EventHandler(this.Apad_Closed);
                    apad.Text = this.Text;
                    // The outcome is handled by the Closing and Closed handlers attached above,
                    // not by code after this call.
                    apad.ShowMe(this);
                }
                else if (singleTap)
                {
                    // Enable action button
                    base.ActionItem.Enabled = true;
                }
                else // double tap
                {
                    // A double tap on an ordinary item runs the action button's click handler
                    // directly, as if the button had been pressed.
                    this.ActionItem_Click(base.ActionItem, EventArgs.Empty);
                }
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ListViewTap", ex);
            }
        }
        #endregion
    }
}
