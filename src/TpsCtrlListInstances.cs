/*
 * Lists the instances of one configuration type and offers edit, add, delete and, for the
 * DEVICENET and ETHERNETIP template types, a create device action that copies a template's
 * parameters into a new device instance. The constructor reads the view level and the
 * UAS_CFG_WRITE grant, builds the menu from them and wraps the given type in _typeData, which
 * every later action uses. OnLoad fills the list, and taps on it enable or disable the menu items.
 * Add and create device make the instance first and then open a TpsCtrlInstance dialog; its Closed
 * handler keeps or removes that instance, folds the dialog's restart flags into this screen's
 * flags, refreshes the list and disposes the dialog. Delete asks for confirmation, deletes,
 * refreshes and offers a warm restart.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Controls;

using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using TpsListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
  internal class TpsCtrlListInstances : TpsCtrlSysParMaster
  {
    /// <summary>
    /// Becomes true once any edit or add dialog that closes with OK reports a program restart, and
    /// nothing here resets it.
    /// </summary>
    internal bool ProgramRestartRequired
    {
      get { return _prgRestartRequired; }
    }
    /// <summary>
    /// Set by OK-closed edit or add dialogs that report a warm start, and by every confirmed
    /// delete.
    /// </summary>
    internal bool WarmStartRequired
    {
      get { return _warmStartRequired; }
    }

    /// <summary>
    /// Owned by this screen and disposed in Dispose. Create device and Delete_Ack_Add replace it
    /// for a moment with a device type and then restore it.
    /// </summary>
    private CfgType _typeData;
    private MenuItem _miEdit;
    private MenuItem _miAdd;
    private MenuItem _miDelete;
    private MenuItem _miCreateDevice;
    private bool _warmStartRequired = false;
    private bool _prgRestartRequired = false;
    private ImageList _imageList;
    /// <summary>
    /// A null grant is treated as having no write right: every action handler checks it before it
    /// changes anything.
    /// </summary>
    private Grant _grantCFG;
    private string _uasViewLevel = string.Empty;

    /// <summary>
    /// The view level and the grant are read before InitializeComponent and AddToUI because both
    /// decide menu texts and handlers from them. The controller is used only for this check and is
    /// disposed at once.
    /// </summary>
    public TpsCtrlListInstances(CfgTypeInfo typeInfo)
    {
      try
      {
        using (Controller controller = new Controller())
        {
          TpsFPSystemSettings systemSettings = new TpsFPSystemSettings(string.Empty);
          _uasViewLevel = systemSettings.GetProperty("UASViewLevel", "level");
          _grantCFG = controller.CheckUASRights("UAS_CFG_WRITE");
        }
        InitializeComponent();
        ABBinit();
        _typeData = new CfgType(typeInfo);
        // Must come after InitializeComponent, which creates _miAdd; ListInstances and ListViewTap
        // never touch this item again.
        _miAdd.Enabled = typeInfo.AddRemoveInstance;
        // Runs after _typeData is set because AddToUI reads the type name from it.
        AddToUI();

        LabelItem.Text = _tpsRM.GetString(typeInfo.ResourceID);

        Name = "ConPanCfgListIns";
      }
      catch (GeneralException ex)
      {ExceptionHelp.ReThrowException(this, "TpsCtrlListInstances", ex);}
      catch (Exception ex)
      {ExceptionHelp.GenerateException(this, "TpsCtrlListInstances", ex);}
    }
    private void AddToUI()
    {
      try
      {
        _miCreateDevice = new MenuItem();
        // True when a grant exists or the view level is not Information, the same test
        // InitializeComponent uses; with no grant at Information level the item keeps no text or
        // handler and is never added to the menu.
        if ((_grantCFG != null) || (_grantCFG == null && !UASViewLevelTypes.Information.ToString().Equals(_uasViewLevel)))
        {
          _miCreateDevice.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_CREATEDEVICE");
          _miCreateDevice.Click += new EventHandler(_miCreateDevice_Click);
          
          // The item is created for every type so that ListInstances and ListViewTap can set
          // Enabled without a null check, but only the two template types show it.
          if (_typeData.Info.Name.Equals("DEVICENET_DEVICE_TEMPLATE") || _typeData.Info.Name.Equals("ETHERNETIP_DEVICE_TEMPLATE"))
          {
            Menu.MenuItems.Add(_miCreateDevice);
          }
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.ReThrowException(this, "TpsCtrlListInstances", ex);}
      catch (Exception ex)
      {ExceptionHelp.GenerateException(this, "TpsCtrlListInstances", ex);}
    }

    /// <summary>
    /// The image order matters: index 0 marks write-enabled instances and index 1 write-protected
    /// ones, and the menu enabling logic tests ImageIndex == 0.
    /// </summary>
    private void InitializeComponent()
    {
      _imageList = new ImageList();
      _imageList.Images.Add(_tpsRM.GetImage("tpu-rapidEditor16.png"));
      _imageList.Images.Add(_tpsRM.GetImage("login_16.png"));
      _lvItems.View = View.SmallIcon;
      _lvItems.SmallImageList = _imageList;

      _ch1.Text = _tpsRM.GetString("VIEWCPSP_TXT_NAME");
      _ch2.Text = _tpsRM.GetString("VIEWCPSP_TXT_WRITEPROT");
      
      _miEdit = new MenuItem();
      _miAdd = new MenuItem();
      _miDelete = new MenuItem();
      if ((_grantCFG != null) || (_grantCFG == null && !UASViewLevelTypes.Information.ToString().Equals(_uasViewLevel)))
      {
        _miEdit.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_EDIT");
        _miEdit.Click += new EventHandler(_miEdit_Click);

        _miAdd.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_ADD");
        _miAdd.Click += new EventHandler(_miAdd_Click);

        _miDelete.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_DEL");
        _miDelete.Click += new EventHandler(_miDelete_Click);
      }
      else if (_grantCFG == null && UASViewLevelTypes.Information.ToString().Equals(_uasViewLevel))
      {
        _miEdit.Text = _tpsRM.GetString("COMMON_TXT_VIEW");
        _miEdit.Click += new EventHandler(_miEdit_Click);
      }

      this.Menu = new MainMenu();
      ActionItemEnabled = true;
      ActionItem.Text = _tpsRM.GetString("VIEWCPSP_TXT_GOBACK");

      this.Menu.MenuItems.Add(_miEdit);
      this.Menu.MenuItems.Add(_miAdd);
      this.Menu.MenuItems.Add(_miDelete);

      LabelItemType.Text = _tpsRM.GetString("VIEWCPSP_TXT_TYPE_CURRENT:");
      LabelAction.Text = _tpsRM.GetString("VIEWCPSP_TXT_TYPE_ACTION");
      LabelDescription.Text = String.Empty;
    }
    private void ABBinit()
    {
      _lvItems.Name = "ConPanCfgListInsLV";
    }

    /// <summary>
    /// Rebuilds the whole list from _typeData.Instances and selects the item whose instance name
    /// equals name. All three action items are disabled first and enabled again only if a match is
    /// found, so an unmatched or empty name leaves nothing selected and the actions off.
    /// </summary>
    private void ListInstances(string name)
    {
      try
      {
        _miEdit.Enabled = false;
        _miDelete.Enabled = false;
        _miCreateDevice.Enabled = false;

        int i = 0;
        string ins = String.Empty;
        _lvItems.Items.Clear ();
        TpsListViewItem itemToSelect = null;
        foreach (CfgInstanceInfo instInfo in _typeData.Instances)
        {
          TpsListViewItem item = null;

          // Safety instances are labelled with their first two parameter values joined by an
          // underscore, for example "A" and "B" give "A_B"; with fewer than two parameters the
          // label is the instance name followed by "_".
          if (instInfo.InstanceType == RobObjectInfoType.Safety ||
            instInfo.InstanceType == RobObjectInfoType.ROT_SafetyBoard)
          {
            string p1Name = instInfo.Name;
            string p2Name = String.Empty;
            using (CfgInstance parentIns = new CfgInstance(instInfo))
            {
              CfgParameterInfo[] parInfo = parentIns.Parameters;
              if (parInfo != null && parInfo.Length > 1)
              {
                parentIns.GetParameter(parInfo[0], out p1Name);
                parentIns.GetParameter(parInfo[1], out p2Name);
              }
            }
            ins = p1Name +"_"+ p2Name ;
            // A label that equals TRUE_LOW or FALSE_LOW in any letter case is replaced by a
            // running counter, so the first such instance shows "0" and the next "1".
            if (ins.ToUpper ().Equals ("TRUE_LOW") || ins.ToUpper().Equals ("FALSE_LOW"))
            {
              ins = i.ToString();
              i ++;
            }
            item = new TpsListViewItem(ins);

          }
          else
          {
            // Write-protected COM_PHY_CHANNEL instances are skipped entirely, so they can never be
            // selected, edited or deleted here.
            if (!instInfo.WriteEnabled)
            {
              if (instInfo.TypeInfo.Name == "COM_PHY_CHANNEL")
              {
                continue;
              }
            }
            item = new TpsListViewItem(instInfo.Name);
          }
          // The icon index doubles as the write-enabled flag that the delete and create device
          // checks read back.
          item.ImageIndex = instInfo.WriteEnabled ? 0 : 1;
          // Every handler recovers the instance by casting SelectedItem.Tag back to
          // CfgInstanceInfo.
          item.Tag = instInfo;
          _lvItems.Items.Add(item);
          // Matching uses the instance name, not the shown label, so safety items with composed
          // labels can still be reselected.
          if (instInfo.Name == name)
          {
            itemToSelect = item;
          }
        }
        if (itemToSelect != null)
        {
          itemToSelect.Selected = true;
          _lvItems.EnsureVisible (itemToSelect.Index);
          _lvItems.SelectedIndex = itemToSelect.Index;

          _miEdit.Enabled = _lvItems.SelectedItem != null;
          // Delete and create device need a write-enabled item and a type that allows adding and
          // removing instances.
          _miDelete.Enabled = _miEdit.Enabled && _lvItems.SelectedItem.ImageIndex == 0 && _typeData.Info.AddRemoveInstance;
          _miCreateDevice.Enabled = _miEdit.Enabled && _lvItems.SelectedItem.ImageIndex == 0 && _typeData.Info.AddRemoveInstance;
        }
      }
      catch (Exception ex)
      {ExceptionHelp.GenerateException(this, "ListInstances", ex);}
    }

   

    /// <summary>
    /// Reads every parameter value of the selected template instance, creates a new instance under
    /// the template's parent device type and opens a dialog prefilled with those values. Types
    /// other than the two templates stop after the values are read.
    /// </summary>
    private void _miCreateDevice_Click(object sender, EventArgs e)
    {
      try
      {
        Dictionary<CfgParameterInfo, string> parameterList = new Dictionary<CfgParameterInfo, string>();
        try
        {
          if (_grantCFG == null)
          {
            GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
          }
          else
          {
            CfgInstanceInfo instInfo = (CfgInstanceInfo)_lvItems.SelectedItem.Tag;
            CfgInstance instance = new CfgInstance(instInfo);
            CfgParameterInfo[] parameterInfo = instance.Parameters;

            foreach (CfgParameterInfo parInfo in parameterInfo)
            {
              string valueString = String.Empty;
              instance.GetParameter(parInfo, out valueString);
              parameterList.Add(parInfo, valueString);
            }
            // Released before the new instance is made; only the copied values are used from here
            // on.
            instance.Dispose();

            if (instInfo.TypeInfo.Name.Equals("DEVICENET_DEVICE_TEMPLATE") ||
              instInfo.TypeInfo.Name.Equals("ETHERNETIP_DEVICE_TEMPLATE"))
            {
              CfgTypeInfo dtDevTypeInfo = (CfgTypeInfo)instInfo.TypeInfo.ParentTypeOfDevice;
              // The new device's type links back to the template type, whose instances its
              // dialog offers as templates.
              dtDevTypeInfo.ParentTypeOfDevice = instInfo.TypeInfo;

              // The template's own type is swapped out for the parent device type so that
              // CreateInstance makes the new instance under the device type, not under the
              // template. The field is put back before ShowMe, and when the creation fails, so
              // this screen keeps listing template instances.
              CfgType realTypeData = _typeData;
              _typeData = new CfgType(dtDevTypeInfo);
              TpsCtrlInstance instUI = null;
              try
              {
                _typeData.CreateInstance(out instInfo);
                instUI = new TpsCtrlInstance(instInfo, true, parameterList);
                // As for Add, the dialog gets the device type, which its template choice needs.
                instUI._typeData = _typeData;
                instUI.Closed += new EventHandler(instUI_Add_Closed);
                instUI.Text = this.Text + " - " + _tpsRM.GetString("VIEWCPSP_TXT_INST_CREATEDEVICE");
              }
              finally
              {
                // Without a dialog to hand it to, the device type is released here; the dialog's
                // is released when it closes.
                if (instUI == null)
                {
                  _typeData.Dispose();
                }
                _typeData = realTypeData;
              }

              // Reached only when the dialog was built; if CreateInstance or the dialog
              // constructor throws, the finally has already restored _typeData and the exception
              // goes to the catch below.
              instUI.ShowMe(this);
            }
          }
        }
        catch (GeneralException ex)
        {
          string msg = String.Empty;
          string header = String.Empty;
          MessageBoxIcon type = MessageBoxIcon.None;

          // Missing access rights are reported as access denied. Any other GeneralException is
          // shown as a creation error for this type.
          if (ex.HResult == (int)ReturnCodeRobAPI.rrNoAccRights)
          {
            msg = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
            header = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
            type = MessageBoxIcon.Asterisk;
          }
          else
          {
            // _typeData is the template type again by now, so the error message names the type
            // this screen lists.
            msg = String.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_CREATEDEVICE_ERROR"), _tpsRM.GetString(_typeData.Info.ResourceID));
            type = MessageBoxIcon.Hand;
          }
          GTPUMessageBox.Show(this, null, msg, header, type, MessageBoxButtons.OK);
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "_miCreateDevice_Click", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "_miCreateDevice_Click", ex);}
    }

    /// <summary>
    /// Without a grant the user gets an OK/Cancel notice and View_Ack opens the dialog only on OK.
    /// Safety instances get the screen title alone because their list label is composed, not their
    /// name.
    /// </summary>
    private void _miEdit_Click(object sender, EventArgs e)
    {
      try
      {
        if (_grantCFG == null)
        {
          GTPUMessageBox.Show(this, new MessageBoxEventHandler(View_Ack), _tpsRM.GetString("VIEWCPSP_EDIT_UASINFO"), _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Asterisk, MessageBoxButtons.OKCancel);
        }
        else
        {
          TpsCtrlInstance instUI = new TpsCtrlInstance((CfgInstanceInfo)_lvItems.SelectedItem.Tag);
          instUI.Closed += new EventHandler(instUI_Edit_Closed);
          CfgInstanceInfo tempInstInfo = (CfgInstanceInfo)_lvItems.SelectedItem.Tag;
          if (tempInstInfo.InstanceType == RobObjectInfoType.Safety ||
              tempInstInfo.InstanceType == RobObjectInfoType.ROT_SafetyBoard)
          {
            instUI.Text = this.Text;
          }
          else
          {
            instUI.Text = this.Text + " - " + _lvItems.SelectedItem.Text;
          }
          instUI.ShowMe(this);
        }
      }
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "_miEdit_Click", ex);}
    }

    /// <summary>
    /// Repeats the granted branch of _miEdit_Click once the user accepts the access notice.
    /// </summary>
    private void View_Ack(object sender, MessageBoxEventArgs e)
    {
      try
      {
        if (e.DialogResult == DialogResult.OK)
        {
          TpsCtrlInstance instUI = new TpsCtrlInstance((CfgInstanceInfo)_lvItems.SelectedItem.Tag);
          instUI.Closed += new EventHandler(instUI_Edit_Closed);
          CfgInstanceInfo tempInstInfo = (CfgInstanceInfo)_lvItems.SelectedItem.Tag;
          if (tempInstInfo.InstanceType == RobObjectInfoType.Safety ||
              tempInstInfo.InstanceType == RobObjectInfoType.ROT_SafetyBoard)
          {
            instUI.Text = this.Text;
          }
          else
          {
            instUI.Text = this.Text + " - " + _lvItems.SelectedItem.Text;
          }
          instUI.ShowMe(this);
        }
      }
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "View_Ack", ex);}
    }

    /// <summary>
    /// The instance is created in the configuration before the dialog opens; if the dialog closes
    /// without OK, instUI_Add_Closed removes it through Delete_Ack_Add. The dialog shares this
    /// screen's _typeData, so its Closed handler must not dispose that one.
    /// </summary>
    private void _miAdd_Click(object sender, EventArgs e)
    {
      try
      {
        try
        {
          if (_grantCFG == null)
          {
            GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
          }
          else
          {
            CfgInstanceInfo info;
            _typeData.CreateInstance(out info);
            TpsCtrlInstance instUI = new TpsCtrlInstance(info, true);
            instUI._typeData = _typeData;
            instUI.Closed += new EventHandler(instUI_Add_Closed);
            instUI.Text = this.Text + " - " + _tpsRM.GetString("VIEWCPSP_TXT_INST_NEW");
            instUI.ShowMe(this);
          }
        }
        catch (GeneralException ex)
        {
          string msg = String.Empty;
          string header = String.Empty;
          MessageBoxIcon type = MessageBoxIcon.None;

          if (ex.HResult == (int)ReturnCodeRobAPI.rrNoAccRights)
          {
            msg = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
            header = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
            type = MessageBoxIcon.Asterisk;
          }
          else
          {
            msg = String.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_ADD_ERROR"), _tpsRM.GetString(_typeData.Info.ResourceID));
            type = MessageBoxIcon.Hand;
          }
          GTPUMessageBox.Show(this, null, msg, header, type, MessageBoxButtons.OK);
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "_miAdd_Click", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "_miAdd_Click", ex);}
    }

    /// <summary>
    /// The warning text leaves the name empty for safety instances, whose names the list does not
    /// show, but the real instance name is always passed as the state that Delete_Ack deletes.
    /// </summary>
    private void _miDelete_Click(object sender, EventArgs e)
    {
      string instName = String.Empty;
      try
      {
        if (_grantCFG == null)
        {
          GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
        }
        else
        {
          CfgInstanceInfo instInfo = (CfgInstanceInfo)_lvItems.SelectedItem.Tag;
          if (instInfo.InstanceType != RobObjectInfoType.Safety &&
              instInfo.InstanceType != RobObjectInfoType.ROT_SafetyBoard)
          {
            instName = instInfo.Name;
          }
          GTPUMessageBox.Show(this,
                          new MessageBoxEventHandler(Delete_Ack),
                          String.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_DEL_WRN"), instName, _tpsRM.GetString(_typeData.Info.ResourceID)),
                          _tpsRM.GetString("COMMON_TXT_WARNING"),
                          MessageBoxIcon.Warning,
                          MessageBoxButtons.YesNo,
                          instInfo.Name);
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "_miDelete_Click", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "_miDelete_Click", ex);}
    }

    /// <summary>
    /// Removes an instance made for an add or create device dialog that closed without OK. An empty
    /// name does nothing. After the delete the list is rebuilt around the instance at the current
    /// selection; with no selection (index -1) it is not rebuilt.
    /// </summary>
    private void Delete_Ack_Add(string name)
    {
      try
      {
          if (name != string.Empty)
          {
            // Instances of template types, keys of CfgDomain._dictTemplateType, are first deleted
            // through the template type itself.
            if (CfgDomain._dictTemplateType.ContainsKey(_typeData.Info.Name))
            {
              try
              {
                _typeData.DeleteInstance(name);
              }
              catch (Exception)
              {
                // If deleting through the template type throws, the delete is retried on the
                // parent device type. This covers instances made by Create device, which live
                // under that parent. _typeData is swapped for the call and restored afterwards,
                // even when the delete fails.
                CfgTypeInfo typeInfo = (CfgTypeInfo)_typeData.Info.ParentTypeOfDevice;
                CfgType tempType = _typeData;
                _typeData = new CfgType(typeInfo);
                try
                {
                  _typeData.DeleteInstance(name);
                }
                finally
                {
                  _typeData.Dispose();
                  _typeData = tempType;
                }
              }
            }
            else
            {
            _typeData.DeleteInstance(name);
            }
            int index = _lvItems.SelectedIndex;
            if (index >= 0)
            {
              string selItem = string.Empty;
              if (_lvItems.Items[index].Tag != null)
              {
                CfgInstanceInfo instInfo = (CfgInstanceInfo)_lvItems.Items[index].Tag;
                selItem = instInfo.Name;
              }
              ListInstances(selItem);
            }
          }
      }
      catch (GeneralException ex)
      {
        string msg = string.Empty;
        string header = string.Empty;
        MessageBoxIcon type = MessageBoxIcon.None;

        if (ex.HResult == (int)ReturnCodeRobAPI.rrNoAccRights)
        {
          msg = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
          header = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
          type = MessageBoxIcon.Asterisk;
        }
        else
        {
          msg = String.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_DEL_ERROR"));
          type = MessageBoxIcon.Hand;
        }
        GTPUMessageBox.Show(this, null, msg, header, type, MessageBoxButtons.OK);
      }
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "Delete_Ack_Add", ex);}
    }

    /// <summary>
    /// The instance to select afterwards is picked before deleting, because the rebuild changes
    /// indexes: deleting index 3 selects the item at 2, deleting index 0 selects the item at 1, and
    /// with a single item nothing is selected.
    /// </summary>
    private void Delete_Ack(object sender, MessageBoxEventArgs e)
    {
      try
      {
        if (e.DialogResult == DialogResult.Yes)
        {
          string name = (string)e.State;
          try
          {
            string instance = String.Empty;
            if (_lvItems.Items.Count >1)
            {
              int index;
              if (_lvItems.SelectedIndex != 0)
              {
                index = _lvItems.SelectedIndex - 1;
              }
              else
              {
                index = 1;
              }
              
              if (_lvItems.Items[index].Tag != null)
              {
                CfgInstanceInfo instInfo = (CfgInstanceInfo)_lvItems.Items[index].Tag;
                instance= instInfo.Name;
              }
            }
            // Only internal-domain types are validated first; a GeneralException from the check
            // skips the delete and is shown below like a failed delete.
            if (_typeData.Info.DomainInfo.Type == CfgDomainType.Internal)
            {
              _typeData.ValidateInstanceDelete(name);
            }
            _typeData.DeleteInstance(name);
            
            ListInstances(instance);
            // Set before the prompt, so it stays true even when the user declines the restart.
            _warmStartRequired = true;
            GTPUMessageBox.Show(this, new MessageBoxEventHandler(WarmStart_Ack), _tpsRM.GetString("VIEWCPSP_TXT_WARM_RESTART"), _tpsRM.GetString("VIEWCPSP_TXT_RESTART"), MessageBoxIcon.Asterisk, MessageBoxButtons.YesNo);
          }
          catch (GeneralException ex)
          {
            string msg = string.Empty;
            string header = string.Empty;
            MessageBoxIcon type = MessageBoxIcon.None;

            if (ex.HResult == (int)ReturnCodeRobAPI.rrNoAccRights)
            {
              msg = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
              header = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
              type = MessageBoxIcon.Asterisk;
            }
            else
            {
              msg = String.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_DEL_ERROR"));
              type = MessageBoxIcon.Hand;
            }
            GTPUMessageBox.Show(this, null, msg, header, type, MessageBoxButtons.OK);
          }
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "Delete_Ack", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "Delete_Ack", ex);}
    }

    /// <summary>
    /// The flags are ORed so an earlier true is never lost. The list is rebuilt to reselect the
    /// edited instance, and the dialog is disposed whatever its result.
    /// </summary>
    private void instUI_Edit_Closed(object sender, EventArgs e)
    {
      try
      {
        TpsCtrlInstance instUI = (TpsCtrlInstance)sender;
        try
        {
          if (instUI.DialogResult == DialogResult.OK)
          {
            _prgRestartRequired = _prgRestartRequired || instUI.ProgramRestartRequired;
            _warmStartRequired = _warmStartRequired || instUI.WarmStartRequired;
            ListInstances(instUI.InstanceName);
          }
        }
        finally
        {
          instUI.Dispose();
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "instUI_Edit_Closed", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "instUI_Edit_Closed", ex);}
    }

    /// <summary>
    /// OK keeps the new instance; any other result removes it again, so a canceled add or create
    /// device leaves no instance behind.
    /// </summary>
    private void instUI_Add_Closed(object sender, EventArgs e)
    {
      try
      {
        TpsCtrlInstance instUI = (TpsCtrlInstance)sender;
        try
        {
          if (instUI.DialogResult == DialogResult.OK)
          {
            _prgRestartRequired = _prgRestartRequired || instUI.ProgramRestartRequired;
            _warmStartRequired = _warmStartRequired || instUI.WarmStartRequired;
            ListInstances(instUI.InstanceName);
          }
          else
          {
            Delete_Ack_Add(instUI.InstanceName);
          }
        }
        finally
        {
          // Create device hands the dialog a device type of its own; Add hands it this screen's.
          if (instUI._typeData != _typeData)
          {
            instUI._typeData.Dispose();
          }
          instUI.Dispose();
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "instUI_Add_Closed", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "instUI_Add_Closed", ex);}
    }

    /// <summary>
    /// A single tap repeats the enabling rule of ListInstances for the new selection; a double tap
    /// acts as Edit, access notice included.
    /// </summary>
    protected override void ListViewTap(bool singleTap)
    {
      try
      {
        if (singleTap)
        {
          _miEdit.Enabled = _lvItems.SelectedItem != null;
          _miDelete.Enabled = _miEdit.Enabled && _lvItems.SelectedItem.ImageIndex == 0 && _typeData.Info.AddRemoveInstance;
          _miCreateDevice.Enabled = _miEdit.Enabled && _lvItems.SelectedItem.ImageIndex == 0 && _typeData.Info.AddRemoveInstance;
        }
        else
        {
          _miEdit_Click(_miEdit, EventArgs.Empty);
        }
      }
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "ListViewTap", ex);}
    }


    /// <summary>
    /// The IsDisposed guard and nulling the field keep _typeData from being disposed twice.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (!IsDisposed)
        {
          if (disposing)
          {
            if (_typeData != null)
            {
              _typeData.Dispose();
              _typeData = null;
            }
          }
          base.Dispose(disposing);
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "Dispose", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "Dispose", ex);}
    }

    protected override void OnLoad(EventArgs e)
    {
      try
      {
        // An empty name normally matches no instance, so the list opens with nothing selected and
        // the edit, delete and create device items disabled until a tap.
        ListInstances(String.Empty);
        base.OnLoad(e);
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "OnLoad", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "OnLoad", ex);}
    }
    /// <summary>
    /// Only Yes restarts: a controller made for the call issues a warm restart and is disposed
    /// right after.
    /// </summary>
    protected void WarmStart_Ack(object sender, MessageBoxEventArgs e)
    {
      try
      {
        if (e.DialogResult == DialogResult.Yes)
        {
          using (DRAVEVIO.Robotics.Dcl.Controller myController = new DRAVEVIO.Robotics.Dcl.Controller())
          {
            myController.Restart(Controller.RestartModeType.Warm);
          }
        }
      }
      catch (GeneralException ex)
      {ExceptionHelp.HandleException(this, "WarmStart_Ack", ex);}
      catch (Exception ex)
      {ExceptionHelp.HandleException(this, "WarmStart_Ack", ex);}
    }
  }
}
