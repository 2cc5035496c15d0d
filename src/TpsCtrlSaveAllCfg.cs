/*
 * Lets the user pick a target folder and writes each given configuration domain into it as a file
 * named after the domain type with a .cfg suffix, optionally inside a SYSPAR subfolder. The
 * constructor finds the first fixed drive to seed the path boxes. The browse dialog or the
 * SelectedPath setter changes _tbPath, and OnCbSyspar_CheckedChanged then recomputes _tbSavedAt,
 * which SaveCfgDomains uses as the write location. If matching files exist and overwriting has not
 * been confirmed, SaveCfgDomains shows a yes/no box and returns false without writing; a Yes in
 * SaveAll_Ack sets _overWriteAck and closes the dialog, and a later call deletes the old files
 * before saving.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;

using DRAVEVIO.Robotics;

using TextId = DRAVEVIO.Robotics.Tps.Resources.TextId;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
  /// <summary>
  /// Dialog for saving all configuration domains to a folder.
  /// </summary>
  internal class TpsCtrlSaveAllCfg : GTPUMasterDialog
  {
    /// <summary>
    /// Name of the first fixed storage device, used as the starting text of both path boxes; stays
    /// empty when the controller lists none.
    /// </summary>
    string _fixedDriveName = string.Empty;

    #region members

    private Label _lblInfo=null;
    private Label _lblPath=null;
    private TextBox _tbPath=null;
    private Tps.Windows.Forms.Button _btnBrowse=null;
    private Label _lblSavedAt=null;
    private TextBox _tbSavedAt=null;
    private Tps.Windows.Forms.CheckBox _cbSyspar;
    /// <summary>
    /// Set only by a Yes answer in SaveAll_Ack and never cleared here, so once it is set, later
    /// SaveCfgDomains calls on this instance remove and rewrite existing files without asking.
    /// </summary>
    private bool _overWriteAck=false;
    private TpsResourceManager _tpsRM;
    List<StorageDeviceInfo> _storageDevices;
    Dcl.Controller _dclController;
    #endregion

    #region constructors

    // The instance block
    /// <summary>
    /// Constructs a new instance of this class.
    /// Initializes the instance.
    /// </summary>
    public TpsCtrlSaveAllCfg()
    {
      try
      {
		_tpsRM = new TpsResourceManager();

        _dclController = new Dcl.Controller();

        // Picks the first fixed drive as the default target; if none is listed, _fixedDriveName
        // stays empty and the paths start as "/SYSPAR".
        _storageDevices = _dclController.GetStorageDevices();

        foreach (StorageDeviceInfo devInfo in _storageDevices)
        {
            if (devInfo.Type == StorageDeviceType.FIXED_DRIVE)
            {
                _fixedDriveName = devInfo.Name.ToString();
                break;
            }
        }

        // Must run after _fixedDriveName is known, because the path text boxes are filled from it.
        InitializeComponent();
      }
      catch (GeneralException ex)
      {
        Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlSaveAllCfg", ex);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlSaveAllCfg", ex);
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// The path to save the cfg files at.
    /// </summary>
    public string SelectedPath
    {
      get
      {
        // Returns the folder text, which ends with a slash once it has been set through this
        // setter or the browse dialog.
        return _tbPath.Text;
      }
      set
      {
        _tbPath.Text = value;
        // Appends a slash only when it is missing, so 'A' and 'A/' both become 'A/'; the
        // recalculation then sets the save location to 'A/SYSPAR/' when the checkbox is checked,
        // or to 'A/' when it is not.
        if(!_tbPath.Text.EndsWith("/"))
        {
          _tbPath.Text += "/";
        }

        OnCbSyspar_CheckedChanged(this, EventArgs.Empty);
      }
    }
    #endregion

    #region methods
    /// <summary>
    /// Function will save all the given domains to the selected folder.
    /// </summary>
    /// <param name="domains"></param>
    /// <returns></returns>
    /// <remarks>Note that false is returned if the user has to confirm overwriting existing files.</remarks>
    public bool SaveCfgDomains(CfgDomainInfo[] domains)
    {
      try
      {
        using (FileSystem fs = new FileSystem())
        {
          fs.CurrentDirectory = _tbSavedAt.Text;

          // With the SYSPAR option on, _tbSavedAt is created when no directory named _tbPath
          // followed by SYSPAR exists.
          if (_cbSyspar.Checked)
          {
            if (!fs.DirectoryExists(_tbPath.Text + "SYSPAR"))
            {
              fs.CreateDirectory(_tbSavedAt.Text);
            }
          }
          DclFileInfo[] files;
          fs.GetFiles(".", out files);

          // The conflict check runs only when the listing is non-null and has more than two
          // entries; otherwise the files are written without any check.
          if (files != null && files.Length > 2)
          {
            if (_overWriteAck == false)
            {
              // The first listed file whose name equals a domain's type plus .cfg triggers the
              // confirmation box and an immediate false return, so nothing is written on this
              // call.
              for (int i = 0; i < files.Length; i++)
              {
                for (int j = 0; j < domains.Length; j++)
                {
                  if (files[i].Name == domains[j].Type.ToString() + ".cfg")
                  {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(SaveAll_Ack), string.Format(_tpsRM.GetString("VIEWCPSP_TXT_SAVE_OVERWRITE"), _tbSavedAt.Text), _tpsRM.GetString("VIEWCPSP_TXT_SACFG"), MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo);
                    return false;
                  }
                }
              }
            }
            else
            {
              // After confirmation, each domain's existing file under the save location is removed
              // before SaveAs writes it again.
              for (int i = 0; i < domains.Length; i++)
              {
                if(fs.FileExists(string.Format("{0}{1}.cfg", _tbSavedAt.Text, domains[i].Type.ToString())))
                {
                  fs.RemoveFile(_tbSavedAt.Text + domains[i].Type.ToString() + ".cfg");
                }
              }
            }
          }

          foreach (CfgDomainInfo domainInfo in domains)
          {
            CfgDomain d = new CfgDomain(domainInfo);
            try
            {
              // For a domain whose Type prints as X and a save location of A/SYSPAR/, this writes
              // A/SYSPAR/X.cfg.
              d.SaveAs(_tbSavedAt.Text + domainInfo.Type.ToString() + ".cfg");
            }
            finally
            {
              // The finally disposes each CfgDomain even when SaveAs throws, before the exception
              // reaches the outer handlers.
              if (d != null)
              {
                d.Dispose();
              }
            }
          }
        }
      }
      catch (GeneralException ex)
      {
        Dcl.ExceptionHelp.ReThrowException(this, "SaveCfgDomains", ex);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.GenerateException(this, "SaveCfgDomains", ex);
      }
      // Also returns true for an empty domain array, in which case nothing is written.
      return true;
    }
    #endregion

    #region event handling

    /// <summary>
    /// Creates and lays out the controls of the dialog.
    /// </summary>
    private void InitializeComponent()
    {
      try
      {
        _lblInfo = new Label();
        _cbSyspar = new DRAVEVIO.Robotics.Tps.Windows.Forms.CheckBox();
        _lblPath = new Label();
        _tbPath = new TextBox();
        _btnBrowse = new Tps.Windows.Forms.Button();
        _lblSavedAt = new Label();
        _tbSavedAt = new TextBox();

        this.Menu = new Tps.Windows.Forms.MainMenu();
        this.ActionItemEnabled = true;
        this.ActionItem.Text = _tpsRM.GetString("COMMON_TXT_SAVE");
        this.CancelItemEnabled = true;

        _lblInfo.Size = new Size(576, 50);
        _lblInfo.Location = new Point(32, 32);
        _lblInfo.Font = TpsFont.Font12b;
        _lblInfo.Text = _tpsRM.GetString("VIEWCPSP_TXT_SAINFO");

        _cbSyspar.Location = new Point(32, 158);
        _cbSyspar.CheckStateChanged += new EventHandler(OnCbSyspar_CheckedChanged);
        _cbSyspar.Text = _tpsRM.GetString("VIEWCPSP_TXT_SACREATESP");
        _cbSyspar.Width = 608;

        _lblPath.Size = new Size(576, 20);
        _lblPath.Location = new Point(32, 198);
        _lblPath.Font = TpsFont.Font10b;
        _lblPath.Text = _tpsRM.GetString("VIEWCPSP_TXT_SACFGPATH");

        _tbPath.Size = new Size(448, 28);
        _tbPath.Location = new Point(32, 218);
        _tbPath.Font = TpsFont.Font13;
        _tbPath.TextAlign = HorizontalAlignment.Left;
        _tbPath.ReadOnly = true;
        _tbPath.BackColor = Color.White;
        _tbPath.Text = _fixedDriveName;

        _btnBrowse.Size = new Size(128, 28);
        _btnBrowse.Location = new Point(_tbPath.Right, _tbPath.Top);
        _btnBrowse.Text = "...";
        _btnBrowse.Click += new EventHandler(OnBtnBrowse_Click);

        _lblSavedAt.Size = new Size(576, 20);
        _lblSavedAt.Location = new Point(32, 254);
        _lblSavedAt.Font = TpsFont.Font10b;
        _lblSavedAt.Text = _tpsRM.GetString("VIEWCPSP_TXT_SACFGPATHAT");

        _tbSavedAt.Size = new Size(576, 28);
        _tbSavedAt.Location = new Point(32, 274);
        _tbSavedAt.Font = TpsFont.Font13;
        _tbSavedAt.TextAlign = HorizontalAlignment.Left;
        _tbSavedAt.ReadOnly = true;
        _tbSavedAt.BackColor = Color.White;
        _tbSavedAt.Text = _fixedDriveName + "/SYSPAR";

        MainPanel.Controls.Add(_lblInfo);
        MainPanel.Controls.Add(_cbSyspar);
        MainPanel.Controls.Add(_lblPath);
        MainPanel.Controls.Add(_tbPath);
        MainPanel.Controls.Add(_btnBrowse);
        MainPanel.Controls.Add(_lblSavedAt);
        MainPanel.Controls.Add(_tbSavedAt);
      }
      catch (GeneralException ex)
      {
        Dcl.ExceptionHelp.ReThrowException(this, "InitializeComponent", ex);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
      }
    }

    /// <summary>
    /// The event occuring after overwriting files or not
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SaveAll_Ack(object sender, MessageBoxEventArgs e)
    {
      // Only Yes acts, recording consent and calling CloseMe; No, Cancel and any other result
      // leave the flag false and the dialog open.
      switch (e.DialogResult)
      {
        case DialogResult.Yes:
          _overWriteAck = true;
          this.CloseMe();
          break;
        case DialogResult.Cancel:
          break;
        case DialogResult.No:
          break;
        default:
          break;
      }
    }
    /// <summary>
    /// The event occurring when the browse button is pressed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnBtnBrowse_Click(object sender, EventArgs e)
    {
      try
      {
        GTPUFolderBrowserDialog dlg = new GTPUFolderBrowserDialog();
        // The browser starts at the current folder; its result is handled in
        // OnFolderBrowser_Closed, which is subscribed before ShowMe.
        dlg.SelectedPath = _tbPath.Text;
        dlg.Closed += new EventHandler(this.OnFolderBrowser_Closed);
        dlg.ShowMe(this);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.HandleException(this, "OnBtnBrowse_Click", ex);
      }
    }

    /// <summary>
    /// The event occurring when closing the browse dialog
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFolderBrowser_Closed(object sender, EventArgs e)
    {
      GTPUFolderBrowserDialog dlg = null;
      try
      {
        dlg = sender as GTPUFolderBrowserDialog;
        if (dlg != null)
        {
          if (dlg.DialogResult == DialogResult.OK)
          {
            // The appended slash lets OnCbSyspar_CheckedChanged and SaveCfgDomains add SYSPAR/ or
            // a file name directly.
            _tbPath.Text = dlg.SelectedPath + "/";
            OnCbSyspar_CheckedChanged(this, EventArgs.Empty);
          }
        }
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.HandleException(this, "OnFolderBrowser_Closed", ex);
      }
      finally
      {
        // The browser is disposed here whatever its result, so OnBtnBrowse_Click does not keep a
        // reference to it.
        if (dlg != null)
        {
          dlg.Dispose();
        }
        dlg = null;
      }
    }

    /// <summary>
    /// The event occurring with cb syspar is checked or not.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCbSyspar_CheckedChanged(object sender, EventArgs e)
    {
      try
      {
        // This is the single place that derives the save location from the path box; it runs on
        // checkbox changes, from the SelectedPath setter, and after browsing.
        if (_cbSyspar.Checked)
        {
          _tbSavedAt.Text = _tbPath.Text + "SYSPAR/";
        }
        else
        {
          _tbSavedAt.Text = _tbPath.Text;
        }
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.HandleException(this, "OnCbSyspar_CheckedChanged", ex);
      }
    }
    #endregion
    #region overrides

    /// <summary>
    /// Cleans up any resources being used.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      try
      {
        // The IsDisposed guard makes a repeated Dispose call do nothing; the controls are released
        // and nulled only when disposing is true.
        if (!this.IsDisposed)
        {
          if (disposing)
          {
            if (_lblInfo != null)
            {
              _lblInfo.Dispose();
            }
            _lblInfo = null;
            if (_lblPath != null)
            {
              _lblPath.Dispose();
            }
            _lblPath = null;
            if (_tbPath != null)
            {
              _tbPath.Dispose();
            }
            _tbPath = null;
            if (_btnBrowse != null)
            {
              _btnBrowse.Dispose();
            }
            _btnBrowse = null;
            if (_lblSavedAt != null)
            {
              _lblSavedAt.Dispose();
            }
            _lblSavedAt = null;
            if (_tbSavedAt != null)
            {
              _tbSavedAt.Dispose();
            }
            _tbSavedAt = null;
            if (_cbSyspar != null)
            {
              _cbSyspar.Dispose();
            }
            _cbSyspar = null;
          }
          base.Dispose(disposing);
        }
      }
      catch (GeneralException ex)
      {
        Dcl.ExceptionHelp.ReThrowException(this, "Dispose", ex);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.GenerateException(this, "Dispose", ex);
      }
    }
    #endregion
  }
  
}
