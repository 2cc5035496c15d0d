/*
 * Shows a dialog with three radio buttons that let the user choose how a configuration file is
 * loaded, and exposes the choice as two values: a dialog-level LoadType and the CfgLoadMode passed
 * to the configuration layer. The constructor fills the inherited labels from resources and then
 * builds the buttons. Each button's Click handler overwrites both fields together, so LType and
 * CfgLMode always reflect the last click. Both fields start at Replace, matching the button
 * checked initially, so reading the properties without any click yields that default.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;

namespace DRAVEVIO.Robotics.Tps.Controls
{
  /// <summary>
  /// The load modes dialog
  /// </summary>
  internal class TpsCtrlLoadModes : GTPUMasterDialog_Input1
  {
    /// <summary>
    /// Created in the constructor before InitializeComponent, which reads every button caption from
    /// it.
    /// </summary>
    private TpsResourceManager _tpsRM;
    #region enums
    /// <summary>
    /// The loadtypes to select
    /// </summary>
    public enum LoadType
    {
      /// <summary>
      /// Load type: remove old and existing parameters
      /// </summary>
      Load,
      /// <summary>
      /// New type: adds new parameters
      /// </summary>
      New,
      /// <summary>
      /// Replace type: any existing parameters in the file are used
      /// </summary>
      Replace
    }
    #endregion

    #region members
    private System.Windows.Forms.RadioButton _rbDeleteAndLoad = null;
    private System.Windows.Forms.RadioButton _rbAddNoReplace = null;
    private System.Windows.Forms.RadioButton _rbLoadAndReplace = null;

    /// <summary>
    /// Kept in step with _cfgLoadMode by OnRadioButton_Click; the Replace default must match the
    /// button that InitializeComponent checks.
    /// </summary>
    private LoadType _loadType = LoadType.Replace;
    private CfgLoadMode _cfgLoadMode = CfgLoadMode.Replace;
    #endregion

    #region constructors

    // The instance block
    /// <summary>
    /// Constructs a new instance of this class.
    /// Initializes the instance.
    /// </summary>
    public TpsCtrlLoadModes()
    {
      try
      {
        _tpsRM = new TpsResourceManager();
        this.Icon = _tpsRM.GetImage("tpu-SysPar16.png");
        this.Text = _tpsRM.GetString("VIEWCPSP_TXT_LOADPARTITLE");
        LabelDescription.Text = _tpsRM.GetString("VIEWCPSP_TXT_LOADPARDESCRIPTION");
        LabelItem.Text = string.Empty;
        LabelItemType.Text = string.Empty;
        LabelAction.Text = _tpsRM.GetString("VIEWCPSP_TXT_LOADPARACTION");

        // Runs after _tpsRM exists, because the button captions come from it.
        this.InitializeComponent();
      }
      catch (GeneralException ex)
      {
        // GeneralException goes to ReThrowException and any other exception to GenerateException,
        // the same split used in InitializeComponent.
        Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlLoadModes", ex);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlLoadModes", ex);
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// The loadtype to use when loading the configuration file.
    /// </summary>
    public LoadType LType
    {
      get
      {
        return _loadType;
      }
    }

    /// <summary>
    /// The loadmode to use when loading the configuration file.
    /// </summary>
    public CfgLoadMode CfgLMode
    {
      get
      {
        return _cfgLoadMode;
      }
    }
    #endregion

    #region override methods
    /// <summary>
    /// Cleans up any resources being used.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // The IsDisposed check keeps a second Dispose call from reaching base.Dispose again; the
      // buttons are disposed and nulled only when disposing is true.
      if (!this.IsDisposed)
      {
        if (disposing)
        {
          if (_rbDeleteAndLoad != null)
          {
            _rbDeleteAndLoad.Dispose();
          }
          _rbDeleteAndLoad = null;
          if (_rbAddNoReplace != null)
          {
            _rbAddNoReplace.Dispose();
          }
          _rbAddNoReplace = null;
          if (_rbLoadAndReplace != null)
          {
            _rbLoadAndReplace.Dispose();
          }
          _rbLoadAndReplace = null;
        }
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      try 
      {
        _rbDeleteAndLoad = new System.Windows.Forms.RadioButton();
        _rbAddNoReplace = new System.Windows.Forms.RadioButton();
        _rbLoadAndReplace = new System.Windows.Forms.RadioButton();

        _rbDeleteAndLoad.Size = new Size(MainPanel.Width - 30, 25);
        _rbDeleteAndLoad.Location = new Point(40, 30);
        _rbDeleteAndLoad.Font = TpsFont.Font12b;
        _rbDeleteAndLoad.Text = _tpsRM.GetString("VIEWCPSP_TXT_SELECTDELETEPARAMETERSFIRST");
        _rbDeleteAndLoad.Checked = false;
        _rbDeleteAndLoad.Click += new EventHandler(this.OnRadioButton_Click);

        _rbAddNoReplace.Size = _rbDeleteAndLoad.Size;
        _rbAddNoReplace.Location = new Point(_rbDeleteAndLoad.Left, _rbDeleteAndLoad.Bottom + 20);
        _rbAddNoReplace.Font = TpsFont.Font12b;
        _rbAddNoReplace.Text = _tpsRM.GetString("VIEWCPSP_TXT_SELECTNOREPLACE");
        _rbAddNoReplace.Checked = false;
        _rbAddNoReplace.Click += new EventHandler(this.OnRadioButton_Click);

        _rbLoadAndReplace.Size = _rbDeleteAndLoad.Size;
        _rbLoadAndReplace.Location = new Point(_rbAddNoReplace.Left, _rbAddNoReplace.Bottom + 20);
        _rbLoadAndReplace.Font = TpsFont.Font12b;
        _rbLoadAndReplace.Text = _tpsRM.GetString("VIEWCPSP_TXT_SELECTREPLACE");
        _rbLoadAndReplace.Checked = true;
        _rbLoadAndReplace.Click += new EventHandler(this.OnRadioButton_Click);

        MainPanel.Controls.Add(_rbDeleteAndLoad);
        MainPanel.Controls.Add(_rbAddNoReplace);
        MainPanel.Controls.Add(_rbLoadAndReplace);

        this.Menu = new Tps.Windows.Forms.MainMenu();
        this.ActionItemEnabled = true;
        this.CancelItemEnabled = true;
        this.ActionItem.Text = _tpsRM.GetString("VIEWCPSP_TXT_CMDLOAD");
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
    /// The OnOk event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void ActionItem_Click(object sender, EventArgs e)
    {
      try
      {
        base.ActionItem_Click(sender, e);
      }
      catch (Exception ex)
      {
        // Exceptions from the base action go to HandleException, not to the ReThrowException or
        // GenerateException pair used in the constructor.
        Dcl.ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
      }   
    }
    #endregion

    #region event handling
    private void OnRadioButton_Click(object sender, EventArgs e)
    {
      try
      {
        // Dispatch is by sender identity; LoadType.Load and LoadType.Replace both map to
        // CfgLoadMode.Replace, so only LType tells those two choices apart.
        if (sender.Equals(_rbDeleteAndLoad))
        {
          _loadType = LoadType.Load;
          _cfgLoadMode = CfgLoadMode.Replace;
        }
        else if (sender.Equals(_rbAddNoReplace))
        {
          _loadType = LoadType.New;
          _cfgLoadMode = CfgLoadMode.New;
        }
        else
        {
          // Any sender other than the first two buttons, including _rbLoadAndReplace, selects
          // Replace.
          _loadType = LoadType.Replace;
          _cfgLoadMode = CfgLoadMode.Replace;
        }
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.HandleException(this, "OnRadioButton_Click", ex);
      }

    }

    #endregion
  }
}
