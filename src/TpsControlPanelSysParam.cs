/*
 * Control-panel page that lists the controller's configuration domains and their types, and loads,
 * saves or saves all configuration files. The constructor picks the starting directory for file
 * dialogs. If the controller is not in Motoron it also takes Cfg mastership, which Dispose
 * releases. OnLoad adds one View item per domain and shows the EIO domain; ViewItem_Click fills
 * the list with that domain's types, and the action item opens an instance page whose Closed event
 * collects restart flags. Loading runs in order: load-modes dialog, then file dialog, then
 * validate, optional reset and load, then a warm-restart prompt. Closing the page offers any
 * pending restart first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Settings;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
	/// <summary>
	/// TPageMaster for the Control Panel - System Parameters
	/// </summary>
	[
	TacControlPanelInfo("VIEWCPSP_TXT_TITLE",
	                    "VIEWCPSP_TXT_DESCRIPTION",
	                    "TpsControlPanelSysParam.dll",
	                    "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysParam", 
	                    ImagePath = @"\Tps\tpu-SysPar32.png",
			EnabledInSysFail = true
	)]
	[TacAttribute(TacContainerType.ControlPanel)]
	public class TpsControlPanelSysParam:TpsCtrlSysParMaster
	{
		#region menus and menuitems
		/// <summary>
		/// File menu and its items; InitializeComponent attaches them only as far as the rights and
		/// the view level allow, so some may never be shown.
		/// </summary>
		private MenuItem _miFile;
		private MenuItem _miFileLoad;
		private MenuItem _miFileSave;
		private MenuItem _miFileSaveAll;
		private MenuItem _miView;
		#endregion

		#region Private fields
		/// <summary>
		/// _ctrlHelper serves storage devices, rights, mastership and environment lookups and is
		/// disposed in Dispose; _cfgHelper supplies the domain list and validates and loads files.
		/// </summary>
		private Controller _ctrlHelper;
		private Cfg _cfgHelper;
		/// <summary>
		/// Starting directory of every file dialog. It is filled in this order: controller storage
		/// device name, then default path, then stored last path, then HOME. After a successful
		/// dialog choice it is replaced, unless the default path is in use.
		/// </summary>
		private string _lastDir = string.Empty;
		/// <summary>
		/// Compared against UASViewLevelTypes.FULL to decide whether items the user has no right to
		/// are still shown, wired to the access-denied handler.
		/// </summary>
		private string _uasViewLevel = string.Empty;
		/// <summary>
		/// True only after RequestMaster returned without an exception; Dispose releases Cfg
		/// mastership only when this is set.
		/// </summary>
		private bool _master;
		/// <summary>
		/// Both restart flags are ORed in from every closed instance page, so once true they stay
		/// true until the page closes; CancelItem_Click reads them.
		/// </summary>
		private bool _warmStartRequired;
		private bool _prgRestartRequired;
        /// <summary>
        /// Copied from the load-modes dialog when it closes with OK and consumed by
        /// LoadConfigFile_Closing for validation, reset and loading.
        /// </summary>
        private Controls.TpsCtrlLoadModes.LoadType _loadType;
        private CfgLoadMode _loadMode;
		/// <summary>
		/// Domain currently shown, set by ViewItem_Click; its Type feeds the Save menu text and the
		/// default save file name.
		/// </summary>
		private CfgDomainInfo _actInfo;
		private CfgTypeInfo _templateTypeInfo;
		private string _filterCfgFiles;
        /// <summary>
        /// When true, chosen directories are not remembered and _saveLastPathToXML stores nothing,
        /// so dialogs keep opening in the default path.
        /// </summary>
        private bool _useDefaultPath;

		/// <summary>
		/// The menu code treats a null grant as a missing right.
		/// </summary>
		Controller.Grant _grantBACKUP;
		Controller.Grant _grantCFG;
		TpsFPSystemSettings _tpsFPSystemSettings;
		FPConfigurationSysSettings _fpSysSettings;
        /// <summary>
        /// Non-null only while the load-modes dialog is open, which stops a second Load click from
        /// opening another one.
        /// </summary>
        private TpsCtrlLoadModes _tpsCtrlLoadModes;
        /// <summary>
        /// Page title captured in OnLoad before any view changes Text; used as the prefix of every
        /// later title.
        /// </summary>
        private string configName;
		private List<StorageDeviceInfo> _storageDevices;
		#endregion

		public TpsControlPanelSysParam()
		{
			try
			{
				// configure the dialog to be a masterpage
				// initialize helper classes

				_ctrlHelper = new Controller();
				_cfgHelper = new Cfg();
				_tpsFPSystemSettings = new TpsFPSystemSettings("");
				_fpSysSettings = new FPConfigurationSysSettings();

				// The first device of type Controller wins because of the break; with no such
				// device _lastDir stays empty until a later step fills it.
				_storageDevices = _ctrlHelper.GetStorageDevices();
				foreach (StorageDeviceInfo device in _storageDevices)
				{
					if (device.Type == StorageDeviceType.Controller)
					{
						_lastDir = device.Name.ToString();
						break;
					}
				}

				// Rights and view level are read before InitializeComponent because the menu
				// layout depends on them.
				_grantBACKUP = _ctrlHelper.CheckUASRights("UAS_BACKUP");
				_grantCFG = _ctrlHelper.CheckUASRights("UAS_CFG_WRITE");
				_uasViewLevel = _tpsFPSystemSettings.GetProperty("UASViewLevel", "level");

				InitializeComponent();
				ABBinit();

				// Mastership and the path lookups happen only outside Motoron. In Motoron _master
				// stays false, nothing is released on Dispose, and _lastDir keeps the storage
				// device name.
				if (_ctrlHelper.State != Controller.StateType.Motoron)
				{
					_ctrlHelper.RequestMaster(MastershipResource.Cfg);
					_master = true;
                    _useDefaultPath = _getDefaultPath();
                    if (!_useDefaultPath)
                    {
                        if (!_getLastPathFromXML())
                        {
                            // Reached only when neither a valid default path nor a valid stored
                            // last path exists.
                            _ctrlHelper.GetEnvVariable("HOME", ref this._lastDir);
                        }
                    }
                }


				// The file dialogs use this filter: a localized label, then the pattern that
				// limits the list to .cfg files.
				_filterCfgFiles = _tpsRM.GetString("VIEWCPSP_TXT_CONFIGFILE")
					+ "(*.cfg)| *.cfg";
				// Needed to find the panel in RobotStudio
				Name = "ConPanCfg";
			}
			catch(GeneralException geEx)
			{
                ExceptionHelp.ReThrowException(this, "TpsControlPanelSysParam", geEx);
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException(this, "TpsControlPanelSysParam", e);
			}
		}
		/// <summary>
		/// Builds the menu from the rights. With the CFG right, Load gets the real handler. Without
		/// it, Load appears only at FULL view level, wired to the access-denied handler. Without
		/// CFG and below FULL, the File menu is added only if the BACKUP right exists. Save and
		/// Save all follow the same pattern with BACKUP, and a separator comes before them only
		/// when Load is present. Example: no CFG, BACKUP granted, not FULL gives a File menu
		/// holding only the two save items.
		/// </summary>
		private void InitializeComponent()
		{
			// StartUp Icon
			Icon = _tpsRM.GetImage("tpu-SysPar16.png");

			// MainMenu
			Menu = new MainMenu();
			_miView = new MenuItem();
			_miFile = new MenuItem();
			_miFileLoad = new MenuItem();
			_miFileSave = new MenuItem();
			_miFileSaveAll = new MenuItem();

			// Set view to SmallIcon
			_lvItems.View = View.SmallIcon;

			// MainMenu-View
			_miView.Text = _tpsRM.GetString("VIEWCPSP_TXT_TOPICS");

			// MainMenu-File
			_miFile.Text = _tpsRM.GetString("VIEWCPSP_TXT_FILE");

            // MainMenu-File-Load
            _miFileLoad.Text = _tpsRM.GetString("VIEWCPSP_TXT_FILELOAD");
            if (_grantCFG == null)
            {
                if (this._uasViewLevel.Equals(UASViewLevelTypes.FULL.ToString()))
                {
                    Menu.MenuItems.Add(this._miFile);
                    _miFileLoad.Click += new EventHandler(uas_Click);

                    this._miFile.MenuItems.Add(this._miFileLoad);
                    this._miFile.PopUp += new EventHandler(_miFile_PopUp);
                }
                else if (this._grantBACKUP != null)
                {
                    Menu.MenuItems.Add(this._miFile);
                    this._miFile.PopUp += new EventHandler(_miFile_PopUp);
                }
            }
            else
            {
                Menu.MenuItems.Add(this._miFile);
                _miFileLoad.Click += new EventHandler(_miFileLoad_Click);

                this._miFile.MenuItems.Add(this._miFileLoad);
                this._miFile.PopUp += new EventHandler(_miFile_PopUp);
            }


			// MainMenu-File-SaveAll
			_miFileSaveAll.Text +=  _tpsRM.GetString("VIEWCPSP_TXT_FILESAVEALL");

            if (_grantBACKUP == null)
            {
                if (this._uasViewLevel.Equals(UASViewLevelTypes.FULL.ToString()))
                {
                    _miFileSave.Click += new EventHandler(uas_Click);
                    _miFileSaveAll.Click += new EventHandler(uas_Click);

                    _miFile.MenuItems.Add(new MenuItem("-"));

                    _miFile.MenuItems.Add(_miFileSave);
                    _miFile.MenuItems.Add(_miFileSaveAll);
                }
            }
            else
            {
                _miFileSave.Click += new EventHandler(_miFileSave_Click);
                _miFileSaveAll.Click += new EventHandler(_miFileSaveAll_Click);


                if (_grantCFG != null)
                {
                    this._miFile.MenuItems.Add(new MenuItem("-"));
                }
                this._miFile.MenuItems.Add(this._miFileSave);
                this._miFile.MenuItems.Add(this._miFileSaveAll);

            }


			Menu.MenuItems.Add(this._miView);

			// Take over some ActionItem properties
			ActionItemEnabled = true;
			ActionItem.Text = _tpsRM.GetString("VIEWCPSP_TXT_TOPIC_SHOWINST");
			ActionItem.Enabled = false;

			// Take over some CancelItem properties
			CancelItemEnabled = true;
			CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CLOSE");

			LabelItemType.Text = _tpsRM.GetString("VIEWCPSP_TXT_TOPIC_CURRENT:");
			LabelAction.Text = _tpsRM.GetString("VIEWCPSP_TXT_TOPIC_ACTION");
			LabelDescription.Text = _tpsRM.GetString("VIEWCPSP_TXT_TOPIC_DESC");
		}

		/// <summary>
		/// Gives the list view a fixed control name, alongside the page name set in the
		/// constructor.
		/// </summary>
		void ABBinit()
		{
			_lvItems.Name = "PanConCfgLV";
		}

        /// <summary>
        /// Returns true only when the configured default path is non-empty and exists as a
        /// directory. It then stores that path in _lastDir with a trailing '/' added when missing,
        /// e.g. "dir" becomes "dir/". Otherwise it returns false and leaves _lastDir unchanged.
        /// </summary>
        private bool _getDefaultPath()
        {
            bool retVal = false;
            try
            {
                string fp = this._fpSysSettings.DefaultPath;
                if (null != fp && string.Empty != fp)
                {
                    //This changes make to avoid any exception thrown later while saving the config file location.

                    using (FileSystem fileSystemHelper = new FileSystem())
                    {
                        if (fileSystemHelper.DirectoryExists(fp))
                        {
                            if (!fp.EndsWith("/"))
                            {
                                fp = fp + "/";
                            }
                            this._lastDir = fp;
                            retVal = true;
                        }
                    }


                }
            }

            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "_getDefaultPath", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getDefaultPath", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Same check as _getDefaultPath but on the stored last path; any exception is handled here
        /// and yields false, so the constructor falls back to HOME.
        /// </summary>
        private bool _getLastPathFromXML()
        {
            bool retVal = false;
            try
            {
                string lp = this._fpSysSettings.LastPath;
                if (null != lp && string.Empty != lp)
                {
                    using (FileSystem fileSystemHelper = new FileSystem())
                    {
                        if (fileSystemHelper.DirectoryExists(lp))
                        {
                            if (!lp.EndsWith("/"))
                            {
                                lp = lp + "/";
                            }
                            this._lastDir = lp;
                            retVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                ExceptionHelp.HandleException(this, "_getLastPathFromXML", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Persists _lastDir unless the default path is in use; called after each successful dialog
        /// choice and when the page closes.
        /// </summary>
        private void _saveLastPathToXML()
        {
            try
            {
                if (!this._useDefaultPath)
                {
                    this._fpSysSettings.SetAndStoreLastPath(this._lastDir);
                }
            }
            catch (Exception _eSaveLastPath)
            {
                ExceptionHelp.HandleException(
                    this, "_saveLastPathToXML",
                    _eSaveLastPath,
                    "Could not store last path in XML.");

                // On a failed store the directory falls back to HOME and that is stored instead;
                // this second store is outside the try, so its exceptions reach the caller's
                // handler.
                _ctrlHelper.GetEnvVariable("HOME", ref this._lastDir);
                _fpSysSettings.SetAndStoreLastPath(this._lastDir);
            }
        }

		#region EventHandlers

		// event handler for dummy uas
        private void uas_Click(object sender, EventArgs e)
        {
            // Shared handler for items shown at FULL view level without the matching right; it
            // only shows the access-denied message.
            try
            {
                // put up a dialog saying the function is not available
                GTPUMessageBox.Show(this, null,
                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
                    MessageBoxIcon.Information,
                    MessageBoxButtons.OK);
            }
            catch (Exception _eLoadConfigFile)
            {
                ExceptionHelp.GenerateException(this, "uas_Click", _eLoadConfigFile);
            }
        }

        #region Load
		private void _miFileLoad_Click(object sender, EventArgs e)
		{
		    try
		    {
		        // A non-null field means the dialog is already open, so repeated clicks do
		        // nothing; the Closed handler clears the field again.
		        if (_tpsCtrlLoadModes == null)
		        {
		            _tpsCtrlLoadModes = new TpsCtrlLoadModes();
		            _tpsCtrlLoadModes.Closing += _tpsCtrlLoadModes_Closing;
		            _tpsCtrlLoadModes.Closed += _tpsCtrlLoadModes_Closed;
		            _tpsCtrlLoadModes.ShowMe(this);
		        }
		    }
		    catch (Exception _eLoadConfigFile)
		    {
		        ExceptionHelp.GenerateException(this, "_miFileLoad_Click", _eLoadConfigFile);
		    }
		}

		/// <summary>
		/// Opens the file picker in _lastDir with the .cfg filter; its Closing handler does the
		/// loading and UICtrl_Closed disposes it.
		/// </summary>
		void LaunchFileDlg()
		{
			try
			{
				// prepare file dialog
				GTPUOpenFileDialog _ofd = new GTPUOpenFileDialog();
				_ofd.Filter = _filterCfgFiles;
				_ofd.InitialDirectory = _lastDir;
				_ofd.NameTextBoxEnabled = false;
				_ofd.Closing += new CancelEventHandler(LoadConfigFile_Closing);
				_ofd.Closed += new EventHandler(UICtrl_Closed);
				_ofd.ShowMe(this);
			}
			catch (Exception _eLoadConfigFile)
			{
				ExceptionHelp.
					GenerateException(this,
					"LaunchFileDlg",
					_eLoadConfigFile);
			}
		}

		/// <summary>
		/// Maps the GeneralException's HResult, read as ReturnCodeRobAPI, to a localized message
		/// and shows it over parent, which is the open file dialog. The four syntax codes share one
		/// message. Any other code fills the general-error text with the code's enum name, or its
		/// number when no name is defined.
		/// </summary>
		void HandleLoadError(TpsControl parent,
			GeneralException ex1,
			string title)
		{
			string message = string.Empty;

            switch ((ReturnCodeRobAPI)ex1.HResult)
            {
                case ReturnCodeRobAPI.CFG_STATE_FAIL:
                    // not e possible to modify and manipulate names when system is running

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_NAMEEXIST");
                    break;

                case ReturnCodeRobAPI.CFG_INCORRECT_FILENAME_OR_PATH:
                    // Specified path to the file might be incorrect

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_FILE_NOT_FOUND");
                    break;

                case ReturnCodeRobAPI.ERR_CFG_OUT_OF_MEMORY:
                    // Out of memory, Cannot read config file

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_CFG_OUTOFMEMORY");
                    break;

                case ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISSING_COMMA:
                case ReturnCodeRobAPI.ERR_CFG_SYNTAX_ILLEGAL_COMMA:
                case ReturnCodeRobAPI.ERR_CFG_SYNTAX_EMPTY_ATTR:
                case ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISS_END_OF_LINE:
                    // Syntax errors in the domain file

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_DATA_INCORRECT");
                    break;

                case ReturnCodeRobAPI.ERR_CFG_SYNTAX_ILLEGAL_ATTR_NO:
                    // value not in expected range

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_ATTR_OUT_OF_RANGE");
                    break;

                case ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISS_ATTR:
                    // missing attribute

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_INSTANCE_INVALID");
                    break;

                case ReturnCodeRobAPI.CFG_ATTRIBUTE_INVALID_LENGTH:
                    // attribute length not valid which is mentioned in the cfg file 

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_ATTRLENGTH_INVALID");
                    break;

                case ReturnCodeRobAPI.ERR_CFG_CFG_VERSION_ERROR:
                    // Attribute equal to the value not defined in cfg version 

                    message = _tpsRM.GetString("VIEWCPSP_TXT_E_CFG_VERSION");
                    break;

                default:
                    message = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_E_CFG_GENERAL_ERROR"),
                        (ReturnCodeRobAPI)ex1.HResult);
                    break;
            }

			GTPUMessageBox.Show(parent, null, message,
				title, MessageBoxIcon.Error, MessageBoxButtons.OK);
		}

		/// <summary>
		/// Acts only on OK. The directory is taken from the file name before the last '/':
		/// "a/b/x.cfg" gives index 3 and _lastDir "a/b". A name without '/' leaves the directory
		/// unchanged. The directory is stored even if the load then fails.
		/// </summary>
		void LoadConfigFile_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				GTPUOpenFileDialog _ofd = (GTPUOpenFileDialog)sender;
				if (_ofd.DialogResult == DialogResult.OK)
				{
					if (!_useDefaultPath)
					{
						int index = _ofd.FileName.LastIndexOf('/');
						if (index != -1)
						{
							_lastDir = _ofd.FileName.Substring(0, index);
							this._saveLastPathToXML();
						}
					}
					// first load config to ram
					try
					{
                        CfgDomainType predefinedType;
                        // Validation also reports the file's predefined domain type, which selects
                        // the domains reset below.
                        _cfgHelper.ValidateFile(_ofd.FileName, _loadMode, out predefinedType);

                        // In Load mode (delete, then load) every domain of the file's predefined type is reset
                        // before loading, so the file replaces that domain instead of merging into
                        // it. Validation runs first so a bad file fails before anything is reset.
                        if (_loadType == TpsCtrlLoadModes.LoadType.Load)
                        {
                            foreach (CfgDomainInfo info in _cfgHelper.Domains)
                            {
                                if (info.Type == predefinedType)
                                {
                                    using (CfgDomain cfg = new CfgDomain(info))
                                    {
                                        cfg.Reset();
                                    }
                                }
                            }
                        }

						// Loads with the same mode used for validation.
						_cfgHelper.LoadFile(_ofd.FileName, _loadMode);
					}
					catch (GeneralException _ex)
					{
						// Cancelling keeps the file dialog open so another file can be chosen, and
						// the return skips the restart prompt.
						HandleLoadError(_ofd, _ex, _tpsRM.GetString("VIEWCPSP_TXT_E_FILE_LOAD"));
						e.Cancel = true;
						return;
					}

					// the system can run with the new config, but are we upgrading the program too
					GTPUMessageBox.Show(this,
						new MessageBoxEventHandler(WarmStart_Ack),
						_tpsRM.GetString("VIEWCPSP_TXT_WARM_RESTART"),
						_tpsRM.GetString("VIEWCPSP_TXT_RESTART"),
						MessageBoxIcon.Question,
						MessageBoxButtons.YesNo);

				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "LoadConfigFile_Closing", ex);
			}
		}

        /// <summary>
        /// Answer handler of the warm-restart prompts. On Yes it restarts through a Controller of
        /// its own, disposed right after; the restart flags are not touched.
        /// </summary>
        protected void WarmStart_Ack(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    using (Controller CtrlHelper = new Controller())
                    {
                        CtrlHelper.Restart(Controller.RestartModeType.Warm);
                    }
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.HandleException(this, "WarmStart_Ack", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "WarmStart_Ack", ex);
            }
        }
        #endregion

        #region Save
		/// <summary>
		/// Suggests a file name from the shown domain's type, e.g. type EIO gives "EIO.cfg";
		/// SaveConfigFile_Closing writes the file.
		/// </summary>
		private void _miFileSave_Click(object sender, EventArgs e)
		{
			try
			{
				// prepare file dialog
				GTPUSaveFileDialog _sfd = new GTPUSaveFileDialog();
				_sfd.InitialDirectory = _lastDir;
				_sfd.Filter = _filterCfgFiles;
				_sfd.FileName = _actInfo.Type.ToString() + ".cfg";
				_sfd.Closing += new CancelEventHandler(SaveConfigFile_Closing);
				_sfd.Closed += new EventHandler(UICtrl_Closed);
				_sfd.ShowMe(this);
			}
			catch (Exception e1)
			{
				ExceptionHelp.GenerateException(this,
					"_miFileSave_Click",
					e1);
			}
		}

		/// <summary>
		/// Uses the same directory logic as loading, then saves the shown domain under the chosen
		/// name.
		/// </summary>
		void SaveConfigFile_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				GTPUSaveFileDialog _sfd = (GTPUSaveFileDialog)sender;
				if (_sfd.DialogResult == DialogResult.OK)
				{
					if (!_useDefaultPath)
					{
						int index = _sfd.FileName.LastIndexOf('/');
						if (index != -1)
						{
							_lastDir = _sfd.FileName.Substring(0, index);
							this._saveLastPathToXML();
						}
					}

					// save domain
					try
					{
						using (CfgDomain cfg = new CfgDomain(_actInfo))
						{
							cfg.SaveAs(_sfd.FileName);
						}
					}
					catch (GeneralException _ex)
					{
						// A bad path shows a message and keeps the dialog open. Any other
						// GeneralException goes through ReThrowException inside the outer try,
						// whose catch handles it.
						if ((ReturnCodeRobAPI.CFG_INCORRECT_FILENAME_OR_PATH
							== (ReturnCodeRobAPI)_ex.HResult))
						{
							// error writing file,
							// Specified path to the file might be incorrect
							GTPUMessageBox.Show(_sfd, null,
								_tpsRM.GetString("VIEWCPSP_TXT_E_SAVE"));
							e.Cancel = true;
						}
						else
						{
							ExceptionHelp.ReThrowException(this,
								"SaveConfigFile_Closing",
								_ex,
								"Inside");
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "SaveConfigFile_Closing", ex);
			}
		}
		
        /// <summary>
        /// Opens the save-all dialog on _lastDir; its Closing handler does the saving and its
        /// Closed handler disposes it.
        /// </summary>
        private void _miFileSaveAll_Click(object sender, EventArgs e)
		{
			try
			{
				// prepare dialog
				TpsCtrlSaveAllCfg _saveAllDialog = new TpsCtrlSaveAllCfg();
				_saveAllDialog.Icon = Icon;
				_saveAllDialog.Text = this.Text + " - "
					+ _tpsRM.GetString("VIEWCPSP_TXT_SACFG");
				_saveAllDialog.SelectedPath = _lastDir;
				_saveAllDialog.Closing += new CancelEventHandler(SaveAllConfig_Closing);
				_saveAllDialog.Closed += new EventHandler(SaveAllConfig_Closed);
				_saveAllDialog.ShowMe(this);
			}
			catch (Exception e1)
			{
				ExceptionHelp.GenerateException(this, 
					"_miFileSave_Click",
					e1);
			}
		}

		/// <summary>
		/// Disposes the save-all dialog once it has closed; a sender of another type is left alone.
		/// </summary>
		void SaveAllConfig_Closed(object sender, EventArgs e)
		{
			TpsCtrlSaveAllCfg saveAllDialog = null;
			try
			{
				saveAllDialog = sender as TpsCtrlSaveAllCfg;
			}
			catch (Exception _ex)
			{
				ExceptionHelp.
					HandleException(this, "SaveAllConfig_Closed", _ex);
			}
			finally
			{
				if (saveAllDialog != null)
				{
					saveAllDialog.Dispose();
				}
				saveAllDialog = null;
			}
		}

		/// <summary>
		/// On OK, all domains are handed to the dialog. Success remembers its chosen folder (unless
		/// the default path is in use); failure cancels, so the dialog stays open.
		/// </summary>
		void SaveAllConfig_Closing(object sender, CancelEventArgs e)
		{
			TpsCtrlSaveAllCfg saveAllDialog = null;
			try
			{
				saveAllDialog = sender as TpsCtrlSaveAllCfg;
				if (saveAllDialog != null)
				{
					if (saveAllDialog.DialogResult == DialogResult.OK)
					{
						if (saveAllDialog.SaveCfgDomains(_cfgHelper.Domains))
						{
							if (!_useDefaultPath)
							{
								_lastDir = saveAllDialog.SelectedPath;
								this._saveLastPathToXML();
							}
						}
						else
						{
							e.Cancel = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "SaveAllConfig_Closing", ex);
			}
		}
        #endregion

		/// <summary>
		/// Makes the clicked View item the only checked one and lists its domain's types, titled
		/// "configName - item". Types whose template entry contains a comma get a parent type from
		/// the text before the first comma. Example: type "X" with template "A,B" gets a copy named
		/// "A" whose Url has "X" replaced by "A".
		/// </summary>
		void ViewItem_Click(object sender, EventArgs e)
		{
			try
			{
				// set all menuitems to uncheckes
				foreach (MenuItem m in _miView.MenuItems)
				{
					m.Checked = false;
				}

				CfgMenuItem _miClicked = (CfgMenuItem)sender;

				// check the ones that has been clicked 
				_miClicked.Checked = true;

				_lvItems.Items.Clear();
				LabelItem.Text = _miClicked.Text;
				Text = configName + " - " + _miClicked.Text;

				using (CfgDomain cfgdom = new CfgDomain(_miClicked.Info))
				{
					for (int i = 0; i < cfgdom.Types.Length; i++)
					{
						ListViewItem li;

						// create a new item for the type of instance
						li = new ListViewItem(_tpsRM.GetString(cfgdom.Types[i].ResourceID));

                        // All three conditions must hold: the name is non-null, a template entry
                        // exists, and that entry contains a comma.
                        if ((cfgdom.Types[i].Name != null) && CfgDomain._dictTemplateType.ContainsKey(cfgdom.Types[i].Name) &&
                        (CfgDomain._dictTemplateType[cfgdom.Types[i].Name].IndexOf(',') != -1))
                        {
                            try
                            {
                                // CfgTypeInfo is a struct, so this is a copy of cfgdom.Types[i]:
                                // Name and Url change on the copy, which is stored as the listed
                                // type's ParentTypeOfDevice.
                                _templateTypeInfo = cfgdom.Types[i];
                                string arrStr = CfgDomain._dictTemplateType[cfgdom.Types[i].Name];
                                string[] arr = arrStr.Split(',');
                                string parentName = arr[0];
                                if (parentName != null)
                                {
                                    _templateTypeInfo.Name = parentName;
                                    _templateTypeInfo.Url = _templateTypeInfo.Url.Replace(cfgdom.Types[i].Name, parentName);
                                    cfgdom.Types[i].ParentTypeOfDevice = _templateTypeInfo;
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionHelp.HandleException(this, "ViewItem_Click update parent", ex);
                            }
                        }

						// The tag carries the type info that ActionItem_Click passes to the
						// instance page.
						li.Tag = cfgdom.Types[i];
						// This one resource text is replaced by a readable display name before the
						// item is added.
						if (li.Text == "ETHERNETIP_INTERNAL_DEVICE")
						{
							li.Text = "EtherNet/IP Internal Device";
						}
						_lvItems.Items.Add(li);
					}

					// Sorting runs once after all items are added.
					_lvItems.Sort();
				}

				// The list was just rebuilt with nothing selected, so the action stays disabled
				// until a tap selects an item.
				_actInfo = _miClicked.Info;
				ActionItem.Enabled = false;
			}
			catch (Exception _eViewItem_Click)
			{
				ExceptionHelp.HandleException(this, "ViewItem_Click", _eViewItem_Click);
			}
		}

		/// <summary>
		/// Shared Closed handler for file dialogs and instance pages. Only instance pages
		/// contribute restart flags. The sender is disposed in every case: through tempUI for an
		/// instance page, otherwise through the TpsControl cast.
		/// </summary>
		void UICtrl_Closed(object sender, EventArgs e)
		{
			TpsCtrlListInstances tempUI = null; 
			try
			{
				tempUI = sender as TpsCtrlListInstances;
				if (tempUI != null)
				{
					_prgRestartRequired = _prgRestartRequired || tempUI.ProgramRestartRequired;
					_warmStartRequired = _warmStartRequired || tempUI.WarmStartRequired;
				}

			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "UICtrl_Closed", ex);
			}
			finally
			{
				if (tempUI != null)
				{
					tempUI.Dispose();
					tempUI = null;
				}
				else
				{
					((TpsControl)sender).Dispose();
				}
			}
		}

        /// <summary>
        /// On OK the chosen mode and type are stored before the file dialog opens, because its
        /// Closing handler reads them.
        /// </summary>
        void _tpsCtrlLoadModes_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                GTPUMasterDialog_Input1 dialog = (GTPUMasterDialog_Input1)sender;
                if (dialog.DialogResult == DialogResult.OK)
                {
                    this._loadMode = this._tpsCtrlLoadModes.CfgLMode;
                    this._loadType = this._tpsCtrlLoadModes.LType;
                    this.LaunchFileDlg();
                }
            }
            catch (Exception _eLoadConfigFile)
            {
                ExceptionHelp.HandleException(this, "_tpsCtrlLoadModes_Closing", _eLoadConfigFile);
            }
        }

        /// <summary>
        /// Unhooks, disposes and clears the dialog so the next Load click creates a fresh one.
        /// </summary>
        void _tpsCtrlLoadModes_Closed(object sender, EventArgs e)
        {
            try
            {
                this._tpsCtrlLoadModes.Closed -= new EventHandler(_tpsCtrlLoadModes_Closed);
                this._tpsCtrlLoadModes.Dispose();
                this._tpsCtrlLoadModes = null;
            }
            catch (Exception _eLoadConfigFile)
            {
                ExceptionHelp.HandleException(this, "_tpsCtrlLoadModes_Closed", _eLoadConfigFile);
            }
        }

        /// <summary>
        /// Refreshes the Save item text each time the menu opens, formatting in the shown domain's
        /// type.
        /// </summary>
        private void _miFile_PopUp(object sender, EventArgs e)
        {
            this._miFileSave.Text = string.Format(this._tpsRM.GetString("VIEWCPSP_TXT_FILESAVE"), this._actInfo.Type);
        }

        /// <summary>
        /// A single tap enables the action only when an item is selected; a double tap opens the
        /// instance page as if the action were pressed.
        /// </summary>
        protected override void ListViewTap(bool singleTap)
        {
            try
            {
                if (singleTap)
                {
                    if (_lvItems.SelectedItem == null)
                        this.ActionItem.Enabled = false;
                    else
                        this.ActionItem.Enabled = true;
                }
                else // Double tap
                {
                    ActionItem_Click(this.ActionItem, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ListViewTap", ex);
            }
        }

		#endregion

        /// <summary>
        /// The IsDisposed guard makes a second call do nothing. Mastership is released before
        /// _ctrlHelper is disposed, because the release needs it; when _ctrlHelper is already gone,
        /// only a trace line is written.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            try
            {
                if (!this.IsDisposed)
                {
                    if( disposing )
                    {
                        if (_cfgHelper != null)
                        {
                            _cfgHelper.Dispose();
                            _cfgHelper = null;
                        }

                        if (_master)
                        {
                            if (_ctrlHelper != null)
                            {
                                _ctrlHelper.ReleaseMaster(MastershipResource.Cfg);
                            }
                            else
                            {
                                NetTrace.Write("[TpsControlPanelSysParam].Dispose: Can not release MastershipResource.Cfg!\n");
                            }
                        }

                        if (_ctrlHelper != null)
                        {
                            _ctrlHelper.Dispose();
                            _ctrlHelper = null;
                        }

                        if (_fpSysSettings != null)
                        {
                            _fpSysSettings.Dispose();
                            _fpSysSettings = null;
                        }
                    }
                    base.Dispose( disposing );
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

		/// <summary>
		/// Opens the instance list for the selected type, titled with the page title plus the item
		/// text; its Closed event goes to UICtrl_Closed, which collects restart flags.
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				// load a new page with the list of instances
				TpsCtrlListInstances tempUI =
					new TpsCtrlListInstances((CfgTypeInfo)_lvItems.SelectedItem.Tag);
				tempUI.Closed += new EventHandler(UICtrl_Closed);
				tempUI.Text = Text + " - " + _lvItems.SelectedItem.Text;
				tempUI.ShowMe(this);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			try
			{
                // The last directory is stored before any restart prompt or close, so it is kept
                // whatever the answer.
                this._saveLastPathToXML();

				// Closing is postponed when a restart is pending; the message box handlers close
				// the page afterwards, whatever the answer.
				if (_prgRestartRequired)
				{
					// A pending program restart takes precedence; a warm start is offered only
					// when no program restart is pending.
					GTPUMessageBox.Show(this,
						new MessageBoxEventHandler(ProgramRestart_Ack_Closing),
						_tpsRM.GetString("VIEWCPSP_TXT_PROGRAM_RESTART"),
						_tpsRM.GetString("VIEWCPSP_TXT_RESTART"),
						MessageBoxIcon.Question,
						MessageBoxButtons.YesNo);
				}
				else if (_warmStartRequired)
				{
					GTPUMessageBox.Show(this,
						new MessageBoxEventHandler(WarmStart_Ack_Closing),
						_tpsRM.GetString("VIEWCPSP_TXT_WARM_RESTART"),
						_tpsRM.GetString("VIEWCPSP_TXT_RESTART"),
						MessageBoxIcon.Information,
						MessageBoxButtons.YesNo);
				}
				else
				{
					base.CancelItem_Click(sender, e);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
			}
		}

        #region CancelItem_Click functions

        /// <summary>
        /// A program restart is done as a cold restart; the page closes afterwards whatever the
        /// answer.
        /// </summary>
        void ProgramRestart_Ack_Closing(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    using (Controller CtrlHelper = new Controller())
                    {
                        CtrlHelper.Restart(Controller.RestartModeType.Cold);
                    }
                }
                base.CancelItem_Click(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ProgramRestart_Ack_Closing", ex);
            }
        }

        /// <summary>
        /// Delegates the restart to WarmStart_Ack, then closes the page whatever the answer.
        /// </summary>
        void WarmStart_Ack_Closing(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    this.WarmStart_Ack(sender, e);
                }
                base.CancelItem_Click(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "WarmStart_Ack_Closing", ex);
            }
        }

        #endregion

		protected override void OnLoad(EventArgs e)
		{
			try
			{
                // Captured here, before ViewItem_Click changes Text, so titles never stack up.
                configName = Text;
				//Add menu for major types to main menu
				foreach (CfgDomainInfo info in _cfgHelper.Domains)
				{
					CfgMenuItem mi = new CfgMenuItem();
					mi.Text = _tpsRM.GetString(info.ResourceID);
					mi.Info = info;
					mi.Click += new EventHandler(ViewItem_Click);
					_miView.MenuItems.Add(mi);
					// The EIO domain is shown at start; if several domains had that type, the last
					// one would stay shown.
					if (info.Type == CfgDomainType.EIO)
					{
						ViewItem_Click(mi, EventArgs.Empty);
					}
				}
				// Runs after the View menu is filled.
				base.OnLoad(e);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.HandleException(this, "OnLoad", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnLoad", ex);
			}
		}

		#region CfgMenuItem class

		/// <summary>
		/// Menu item that carries the domain it stands for, read back by ViewItem_Click from the
		/// sender.
		/// </summary>
		private class CfgMenuItem : MenuItem
		{
            internal CfgDomainInfo Info;
		}


		#endregion
	}

}
