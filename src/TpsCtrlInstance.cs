/*
 * Edits the parameters of one configuration instance as rows in a list view, for an existing
 * instance or for a new one that can be seeded from a device template or from copied values. The
 * constructor reads the write grant and view level, wraps and caches the instance, and fills the
 * template combo; OnLoad then calls ListParameters to build one row per readable parameter. Taps
 * open an inline combo, an items dialog, a numeric editor or an alpha pad, and every accepted
 * value passes through ChangeParam, which validates, writes, records the name in _dirty and
 * relists. Apply checks required inputs and cross-parameter rules and may offer a restart, while
 * Cancel and Dispose write the cached data back when changes are still pending.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;


namespace DRAVEVIO.Robotics.Tps.ControlPanel
{

	/// <summary>
	///    Control panel view for editing the parameters of a configuration instance.
	/// </summary>
	internal class TpsCtrlInstance : TpsCtrlSysParMaster
	{
		/// <summary>
		/// Parameter name compared in ChangeParam to choose the brake-specific invalid-value
		/// message over the generic one.
		/// </summary>
		private const string _brakeOnTimeout = "brake_on_timeout";
		#region Instance fields
		//	Controls
		DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu _mainMenu1;
		/// <summary>
		/// Inline drop-down for parameters with fewer than 15 predefined values; ListViewTap adds
		/// it to MainPanel over the tapped row, and _cbValues_Paint detaches it again once it has
		/// closed.
		/// </summary>
		MyComboBox _cbValues;
		System.Windows.Forms.ImageList _imageList;

		//	Dcl
		CfgInstance _instance;
        /// <summary>
        /// First instance of the class type; its parameter list defines which values a template
        /// copies and where display labels are found. It is only set for new instances of
        /// templatable types, which are also the only case where the template combo has entries.
        /// </summary>
        private CfgInstance _mainParentInstance;

		//	helpers
		Hashtable _dirty;
		bool _newInstance = false;
		/// <summary>
		/// Starts equal to newInstance (see the end of the constructor) and otherwise only turns
		/// true in ChangeParam.
		/// </summary>
		bool _warmStartRequired = false;
		/// <summary>
		/// Turns true in ChangeParam once any accepted change has ModifyOptions OnNextStartup; it
		/// is never reset to false afterwards.
		/// </summary>
		bool _prgRestartRequired = false;
		/// <summary>
		/// Null when the user lacks the UAS_CFG_WRITE right; rows are then disabled and the action
		/// label is blank.
		/// </summary>
		Grant _grantCFG;
		/// <summary>
		/// Parameter of the row last double tapped; stored in _cbValues.Tag so the combo handler
		/// knows it was opened by a tap.
		/// </summary>
		internal CfgParameterInfo _pInfo;
		TpsCtrlCfgParamEditor _cfgParamEditValue;
		/// <summary>
		/// Read only when the default template entry is chosen, to delete and recreate the
		/// instance.
		/// </summary>
		public CfgType _typeData;
		string _uasViewLevel = string.Empty;
		/// <summary>
		/// Value of the Name parameter from the last ListParameters pass; the template reset uses
		/// it to delete the instance by name.
		/// </summary>
		string _instanceName = string.Empty;

		/// <summary>
		/// Value and parent ID of the last TransferOutputOffset or TransferInputOffset parameter
		/// seen by ListParameters; ChangeParam passes both to every SetParameter. "-1" and an empty
		/// type remain when no such parameter was listed.
		/// </summary>
		string _tempDeviceOffsetValue = "-1";
		string _tempDeviceOffsetType = string.Empty;

		#endregion

		#region Constructors
		/// <summary>
		/// newInstance selects the new-instance layout, template list and warm-start default. All
		/// failures are routed to ExceptionHelp instead of leaving the constructor directly.
		/// </summary>
		public TpsCtrlInstance(CfgInstanceInfo iInfo, bool newInstance)
		{
			try
			{
				// The controller is only used to check the right and is disposed straight away.
				using (Controller controller = new Controller())
				{
					_grantCFG = controller.CheckUASRights( "UAS_CFG_WRITE" );
				}
				TpsFPSystemSettings settings = new TpsFPSystemSettings( string.Empty );
				_uasViewLevel = settings.GetProperty( "UASViewLevel", "level" );

				_instance = new CfgInstance(iInfo);
                // Template label and combo are made visible and the list is moved and resized
                // here, before InitializeComponent runs.
                if (newInstance)
                {
                    // Show templates only for templatable instances of device type.
                    // Refer mapping of templatable parameter ResourceID types and resource file entries in CfgDomain.cs
                    if (iInfo.TypeInfo.Name != null)
                    {
                        string sName = iInfo.TypeInfo.Name;
                        // A key in _dictTemplateType marks the type as templatable; its value also
                        // tells which parameter labels each template.
                        if (CfgDomain._dictTemplateType.ContainsKey(sName))
                        {
                            _lblTemplates.Visible = true;
                            _cbDeviceTemplates.Visible = true;
                            _lblTemplates.Text = _tpsRM.GetString("VIEWCPSP_TXT_TEMPLATE");
                            // Moves the parameter list down to 30 pixels and sets its height to
                            // 194 so the template row fits above it.
                            _lvItems.Location = new Point(-1, 30);//move items listbox down a bit.
                            _lvItems.Size = new Size(640, 194); //extend items listbox a bit.
                        }
                    }
                }

            InitializeComponent();
            ABBinit();

				_newInstance = newInstance;
                if (_newInstance)
                {
                    _imageList = new System.Windows.Forms.ImageList();
                    _imageList.Images.Add(_tpsRM.GetImage("tpu-rapidEditor16.png"));
                    _lvItems.SmallImageList = _imageList;
                    //If instance is being added show the desctiption of aditional lines required.
                    LabelDescription.Height = LabelDescription.Height * 2;
                    // The description label is doubled in height for the longer new-instance text.
                    LabelDescription.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_DESC_NEW");
                    // The parent device type supplies the template instances, and the class type's
                    // first instance becomes _mainParentInstance.
                    if (CfgDomain._dictTemplateType.ContainsKey(iInfo.TypeInfo.Name))
                    {
                        CfgTypeInfo deviceParentTypeInfo = (CfgTypeInfo)iInfo.TypeInfo.ParentTypeOfDevice;
                        CfgTypeInfo classInfo = iInfo.TypeInfo;
                        
                        CfgType deviceParentType = new CfgType(deviceParentTypeInfo);
                        CfgType classType = new CfgType(classInfo);

                        CfgInstanceInfo deviceParentInstanceInfo = classType.Instances[0];

                        _mainParentInstance = new CfgInstance(deviceParentInstanceInfo);

                        if (deviceParentType == null)
                        {
                            return;
                        }
                        // The handler is detached while the combo is filled, so selecting index 0
                        // below does not run the template reset; it is attached again at the end.
                        _cbDeviceTemplates.SelectedIndexChanged -= new EventHandler(_cbDeviceTemplates_SelectedIndexChanged);
                        _cbDeviceTemplates.Items.Clear();
                        // Index 0 is the default entry, a plain string; the handler treats index 0
                        // as a reset to a fresh instance, and Dispose skips it because it is not a
                        // ComboBoxItem.
                        _cbDeviceTemplates.Items.Add("<" + _tpsRM.GetString("VIEWFPSYS_TXT_BACKGROUND_DEFAULT") + ">");

                        foreach (CfgInstanceInfo instInfo in deviceParentType.Instances)
                        {
                            CfgInstance inst = new CfgInstance(instInfo);
                                try
                                {
                                    string sDisplayNameInList = string.Empty;
                                    if (iInfo.TypeInfo.Name != null)
                                    {
                                        string sName = iInfo.TypeInfo.Name;
                                        if (CfgDomain._dictTemplateType.ContainsKey(sName))
                                        {
                                            // The dictionary value is comma separated and its
                                            // second field names the parameter that labels each
                                            // template; for a value "a,b" the label comes from
                                            // parameter "b". A value without a comma leaves the
                                            // label empty, so the template is skipped.
                                            if (CfgDomain._dictTemplateType[sName].IndexOf(',') != -1)
                                            {
                                                string[] arrLabels = CfgDomain._dictTemplateType[sName].Split(',');
                                                string strLabel = arrLabels[1];
                                                sDisplayNameInList = GetParameterNameForListing(strLabel, inst);
                                                
                                            }
                                        }
                                        // Templates without a label are skipped; inst stays
                                        // non-null, so the finally block disposes it.
                                        if (sDisplayNameInList == null || sDisplayNameInList.Trim().Length==0)
                                            {
                                                continue;
                                            }
                                        // The combo item takes ownership of the template instance;
                                        // clearing inst keeps the finally block from disposing it,
                                        // and Dispose of this view releases it later.
                                        _cbDeviceTemplates.Items.Add(new ComboBoxItem(sDisplayNameInList, inst));
                                        // The combo keeps the template for its choice; Dispose
                                        // releases it.
                                        inst = null;
                                    }
                                }
                                finally
                                {
                                    if (inst != null)
                                    {
                                        inst.Dispose();
                                    }
                                }
                        }
                        // Starts on the default entry while the handler is still detached.
                        _cbDeviceTemplates.SelectedIndex = 0;
                        _cbDeviceTemplates.SelectedIndexChanged += new EventHandler(_cbDeviceTemplates_SelectedIndexChanged);
                    }
                }
                else if (!_instance.Info.WriteEnabled)
                {
                    // A read-only instance gets the read-only text and no edit icons, since no
                    // image list is attached.
                    LabelDescription.Text = _tpsRM.GetString("VIEWCPSP_TXT_READONLYDESC");
                }
                else
                {
                    // An existing writable instance shows no description but does get the edit
                    // icon image list.
                    LabelDescription.Text = string.Empty;
                    _imageList = new System.Windows.Forms.ImageList();
                    _imageList.Images.Add(_tpsRM.GetImage("tpu-rapidEditor16.png"));
                    _lvItems.SmallImageList = _imageList;
                }

                //if UAS grant is not available hide UI
                if (_grantCFG == null || !(_instance.Info.WriteEnabled))
                {
                    LabelAction.Text = string.Empty;
                }
                else
                {
                    LabelAction.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_ACTION");
                }

				_cbValues = new MyComboBox();

				// Snapshot of the current values; WriteCashedData later writes this snapshot back
				// on cancel, on a failed add check and in Dispose.
				_instance.CashData();
				_dirty = new Hashtable();

                // The name row is hidden for controller and task runtime infos and for new
                // instances.
                if ((iInfo.InstanceType == RobObjectInfoType.controllerRuntimeInfo) ||
					(iInfo.InstanceType == RobObjectInfoType.taskRuntimeInfo) ||
					newInstance)
				{
					LabelItem.Visible = false;
					LabelItemType.Visible = false;
				}
				else
                {
                    //instead of scope instance file name w.r.t to local path is displayed now.
                    LabelItemType.Text = _tpsRM.GetString("VIEWCPSP_TXT_INST_NAME:");
                    LabelItem.Text = iInfo.Name;

				}

				_prgRestartRequired = false;
				// A new instance always starts with a warm start required, so Apply offers a
				// restart unless nothing reaches that branch.
				this._warmStartRequired = newInstance;

				this.Name = "ConPanCfgIns";
			}
			catch(GeneralException bex)
			{
				// GeneralException goes to ReThrowException and any other exception to
				// GenerateException, the same split used across this class.
				ExceptionHelp.ReThrowException(this, "TpsCtrlInstance", bex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlInstance", ex);
			}
		}

    /// <summary>
    /// Looks up the parameter of _mainParentInstance named parameterLabel and reads that parameter
    /// from the template instance. It returns the template's value, or an empty string when no
    /// parameter matches or the template lacks it (rrNotExist); other errors go to ExceptionHelp.
    /// </summary>
    private string GetParameterNameForListing(string parameterLabel, CfgInstance inst)
        {
            try
            {
            string strInfo = string.Empty;
                foreach (CfgParameterInfo param_info in _mainParentInstance.Parameters)
                {
                    if (param_info.Name.Equals(parameterLabel))
                    {
                        try
                        {
                            inst.GetParameter(param_info, out strInfo);
                            return strInfo;
                            
                        }
                        catch (GeneralException gex)
                        {
                            if (gex.HResult != (int)ReturnCodeRobAPI.rrNotExist)
                            {
                                ExceptionHelp.ReThrowException(this, "GetParameterNameForListing", gex);
                            }                            
                            // Stops at the first name match even when the template lacks that
                            // parameter, so later parameters with the same name are never tried.
                            break;
                        }
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetParameterNameForListing", gex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetParameterNameForListing", ex);
            }
            return "";

        }
    
        /// <summary>
        /// A real template copies every parameter of _mainParentInstance that the template has into
        /// _instance, marks each as changed and relists. The default entry instead deletes the
        /// instance by its listed name and replaces it with a freshly created, freshly cached one.
        /// </summary>
        private void _cbDeviceTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_cbDeviceTemplates.SelectedIndex != 0 && _cbDeviceTemplates.SelectedItem != null)
            {
                ComboBoxItem item = (ComboBoxItem)_cbDeviceTemplates.Items[_cbDeviceTemplates.SelectedIndex];
                CfgInstance inst = (CfgInstance)item.Value;
                if (inst != null)
                {
                    try
                    {
                        // Cleared first so that only values copied from this template show as
                        // changed.
                        _dirty.Clear();
                        foreach (CfgParameterInfo parentParamInfo in _mainParentInstance.Parameters)
                        {
                            CfgParameterInfo pInfo = parentParamInfo;
                            string strInfo = string.Empty;
                            try
                            {
                                inst.GetParameter(pInfo, out strInfo);
                            }
                            catch (GeneralException gex)
                            {
                                if (gex.HResult != (int)ReturnCodeRobAPI.rrNotExist)
                                {
                                    ExceptionHelp.ReThrowException(this, "_cbDeviceTemplates_SelectedIndexChanged", gex);
                                }
                                // A parameter the template lacks is skipped; the instance keeps
                                // its current value.
                                continue;
                            }
                            string strMsg = string.Empty;
                            string strCaption = string.Empty;
                            try
                            {
                                _instance.SetParameter(ref pInfo, strInfo);
                                if (!_dirty.ContainsKey(pInfo.Name))
                                {
                                    _dirty.Add(pInfo.Name, null);
                                }
                            }
                            catch (GeneralException gex)
                            {
                                ReturnCodeRobAPI ret = (ReturnCodeRobAPI)gex.HResult;
                                // A duplicate value takes the parameter out of the change set.
                                // Only a Name parameter with ModifyOptions None produces a
                                // message, which is shown and stops copying the remaining
                                // parameters; any other duplicate is skipped and copying goes on.
                                if (ret == ReturnCodeRobAPI.rrDuplicateString)
                                {
                                    if (pInfo.ModifyOptions == CfgParameterInfo.ModifyOptionsType.None && pInfo.Name == "Name")
                                        strMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_NAME_INVALID"), strInfo, _tpsRM.GetString(_instance.Info.TypeInfo.ResourceID));
                                    if (_dirty.ContainsKey(pInfo.Name))
                                    {
                                        _dirty.Remove(pInfo.Name);
                                    }
                                }
                            }
                            if (strMsg != string.Empty)
                            {
                                GTPUMessageBox.Show(this, null, strMsg, strCaption, MessageBoxIcon.Error, MessageBoxButtons.OK);
                                return;
                            }
                        }
                        // Relists with no row selected so the copied values show in blue.
                        ListParameters("");
                    }
                    catch (GeneralException gex)
                    {
                        ExceptionHelp.ReThrowException(this, "TpsCtrlInstance", gex);
                    }
                    catch (System.Exception ex)
                    {
                        ExceptionHelp.GenerateException(this, "TpsCtrlInstance", ex);
                    }
                }
            }
            else
            {
                _typeData.DeleteInstance(_instanceName);
                CfgInstanceInfo iInfo;
                _typeData.CreateInstance(out iInfo);
                // The old instance is disposed before the replacement is wrapped and cached, so a
                // later cancel restores the fresh values.
                _instance.Dispose();
                _instance = new CfgInstance(iInfo);
                _instance.CashData();
                _dirty.Clear();
                this.ListParameters("");
            }
        }

		/// <summary>
		/// Opens an existing instance for editing.
		/// </summary>
		public TpsCtrlInstance(CfgInstanceInfo iInfo) : this(iInfo, false)
		{
		}

		/// <summary>
		/// Chains with newInstance true, so the copy is always handled as a new instance. Every
		/// parameter except Name gets the value of the same-named entry in copyParameters, or an
		/// empty string when none exists.
		/// </summary>
		public TpsCtrlInstance(CfgInstanceInfo iInfo, bool newInstance, Dictionary<CfgParameterInfo, string> copyParameters) : this(iInfo, true)
		{
			try
			{

				CfgParameterInfo[] parameters = _instance.Parameters;
				// Copied values are not added to _dirty, so they are not shown in blue.
				_dirty.Clear();

				for (int i = 0; i < parameters.Length; i++)
				{
					string val = string.Empty;

					CfgParameterInfo currentPInfo = parameters[i];
					if(!currentPInfo.Name.Equals("Name"))
					{
						val = GetValueFromDictionary( copyParameters, currentPInfo);
						_instance.SetParameter(ref currentPInfo, val);
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlInstance", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlInstance", ex);
			}
		}

		/// <summary>
		/// Matches by parameter name, not by key identity, and returns the first match; with no
		/// match it returns an empty string.
		/// </summary>
		private string GetValueFromDictionary(Dictionary<CfgParameterInfo, string> copyParameters, CfgParameterInfo paraInfo)
		{

			foreach(KeyValuePair<CfgParameterInfo, string> key in copyParameters)
			{
				if(key.Key.Name.Equals(paraInfo.Name))
				{
					return key.Value;
				}
			}

			return string.Empty;
		}
		#endregion
		#region Public properties

		/// <summary>
		/// Name from the instance info, not the value currently in the Name row.
		/// </summary>
		internal string InstanceName
		{
			get
			{
				return _instance.Info.Name;
			}

		}

		internal bool ProgramRestartRequired
		{
			get
			{
				return _prgRestartRequired;
			}
		}

		internal bool WarmStartRequired
		{
			get
			{
				return _warmStartRequired;
			}
		}

		#endregion


		#region Help methods

		/// <summary>
		/// Sets the two column headers, attaches the menu and enables both the action and cancel
		/// items.
		/// </summary>
		void InitializeComponent()
		{
			// _mainMenu1
			_mainMenu1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

			// _lvItems
			_lvItems.View = View.Details;

			// _ch1
			_ch1.Text = _tpsRM.GetString("VIEWCPSP_TXT_PARAM_NAME");

			// _ch2
			_ch2.Text = _tpsRM.GetString("VIEWCPSP_TXT_VALUE");

			// TpsCtrlInstance
			Menu = _mainMenu1;
			ActionItemEnabled = true;
			CancelItemEnabled = true;

		}

		/// <summary>
		/// Only gives the list view its control name.
		/// </summary>
		void ABBinit()
		{
			_lvItems.Name="ConPanCfgInsLV";
		}

		/// <summary>
		/// Resolves a stored string to the CfgValueInfo shown in a row. BOOL values match a
		/// predefined value exactly or by mapping "TRUE" to "1" or "-1" and "FALSE" to "0". Other
		/// types return an empty info for empty input, then compare per type, and otherwise fall
		/// back to the raw string. Any exception goes to GenerateException.
		/// </summary>
		CfgValueInfo GetValueInfo(ref CfgParameterInfo pInfo, string value)
		{
			CfgValueInfo vInfo = new CfgValueInfo("");
			try
			{
				if(pInfo.ValueType == CfgParameterInfo.ValuesType.BOOL)
				{
					foreach(CfgValueInfo vi in _instance.GetPredefinedValues(ref pInfo))
					{
						if(vi.Value == value)
						{
							return vi;
						}
						else if(vi.Value == "1" && value == "TRUE")	{ return vi; }
						else if(vi.Value == "-1" && value == "TRUE"){ return vi; }
						else if(vi.Value == "0" && value == "FALSE"){ return vi; }
					}
				}
				else
				{
					if(value == null || value == string.Empty)
					{
						return vInfo;
					}
					// Candidates come from GetPredefinedValue for this value, not from the full
					// predefined list.
					foreach(CfgValueInfo vi in _instance.GetPredefinedValue(ref pInfo, value))
					{
						if(pInfo.ValueType == CfgParameterInfo.ValuesType.INTEGER)
						{
							if(vi.Value != null)
							{
								// Takes a predefined value consisting only of letters and digits
								// that equals the input string exactly.
								if(((Regex.IsMatch(vi.Value, "^[a-zA-Z]+$") ||
									(Regex.IsMatch(vi.Value, "^[a-zA-Z0-9]+$"))) && (vi.Value == value)))
								{
									return vi;
								}
							}
							else
							{
								int int1;
								int int2;
								int1 = int.Parse(vi.Value);
								int2 = int.Parse(value);
								if(int1 == int2)
								{
									return vi;
								}
							}
						}
						else if(pInfo.ValueType == CfgParameterInfo.ValuesType.REAL)
						{
							float float1;
							float float2;

							// Both sides are parsed with the invariant culture, so "2.50" and
							// "2.5" match whatever the UI culture is.
							float1 = float.Parse(vi.Value, NumberFormatInfo.InvariantInfo);
							float2 = float.Parse(value, NumberFormatInfo.InvariantInfo);
							if(float1 == float2)
							{
								return vi;
							}
						}
						else
						{
							if(vi.Value == value)
							{
								return vi;
							}
						}
					}
					// For a new instance, when no candidate matched and the parameter is not
					// AlphaNum, the first predefined value returned for the input is written to
					// the instance, marked changed and shown.
					if(_newInstance && pInfo.ValueSupport != CfgParameterInfo.ValuesSupportType.AlphaNum)
					{
						try
						{
							CfgValueInfo[] cvi;
							cvi = _instance.GetPredefinedValue(ref pInfo, value);
							if (cvi != null && cvi.Length > 0)
                            {
								_instance.SetParameter(ref pInfo, cvi[0].Value);
								if(!_dirty.ContainsKey(pInfo.Name))
								{
									_dirty.Add(pInfo.Name, null);
								}
								return cvi[0];
							}
						}
						catch(GeneralException gex)
						{
							// rrNotExist and rrDuplicateString are ignored here, and the raw
							// string is used instead.
							if (gex.HResult != (int)ReturnCodeRobAPI.rrNotExist &&
								gex.HResult != (int)ReturnCodeRobAPI.rrDuplicateString)
							{
								ExceptionHelp.HandleException(this, "GetValueInfo", gex);
							}
						}
						catch(System.Exception ex)
						{
							ExceptionHelp.HandleException(this, "GetValueInfo", ex);
						}
					}
				}
				// With no predefined match the raw string becomes the value, so the row shows what
				// is stored.
				vInfo = new CfgValueInfo(value);

			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetValueInfo", ex);
			}
			return vInfo;
		}

		/// <summary>
		/// Rebuilds every row from the instance and reselects the row whose parameter name equals
		/// selParam; an empty name selects nothing. As side effects it refreshes _instanceName and
		/// the transfer offset fields that ChangeParam relies on.
		/// </summary>
		private void ListParameters(string selParam)
		{
			string strInfo;			
			try
			{				
				_lvItems.Items.Clear();
				CfgParameterInfo[] pInfoAll = _instance.Parameters;
				MyLVI lviSel = null;

				for(int i=0; i<pInfoAll.Length; i++)
				{
					CfgParameterInfo pInfo = pInfoAll[i];
					MyLVI lvi = new MyLVI();
					// The row label is the parameter's resource text, not its internal name.
					lvi.Text = _tpsRM.GetString(pInfo.ResourceID);
					strInfo = string.Empty;
					try
					{
						_instance.GetParameter(pInfo, out strInfo);

						if (pInfo.ResourceID.ParentID == "TransferOutputOffset" || pInfo.ResourceID.ParentID == "TransferInputOffset" )
						{
							_tempDeviceOffsetValue = strInfo;
							_tempDeviceOffsetType = pInfo.ResourceID.ParentID;
						}
					}
					catch(GeneralException gex)
					{
						if (gex.HResult != (int)ReturnCodeRobAPI.rrNotExist)
						{
							ExceptionHelp.ReThrowException(this, "ListParameters", gex);
						}
						// A parameter the instance does not have (rrNotExist) gets no row; any
						// other read error is rethrown.
						continue;
					}

					lvi.VInfo = GetValueInfo(ref pInfo, strInfo);
					if(pInfo.Name.ToUpper() == "NAME")
					{
						_instanceName = strInfo;
					}
					lvi.Tag = pInfo;
					// The value column shows the resource text for the resolved value, while VInfo
					// keeps the raw value for comparisons.
					lvi.SubItems.Add(_tpsRM.GetString(lvi.VInfo));
					// Image index 0 marks required, modifiable parameters with the edit icon.
					if (_instance.IsInputRequired(ref pInfo) &&
						pInfo.ModifyOptions != CfgParameterInfo.ModifyOptionsType.None)
					{
						lvi.ImageIndex = 0;
					}
					// Parameters changed in this session show their value in blue.
					if(_dirty.Contains(pInfo.Name))
					{
						lvi.SubItems[1].ForeColor = Color.Blue;
					}

                    // The row is disabled when the parameter cannot be modified, the instance is
                    // read-only, the write grant is missing, or it is the Name row of a type that
                    // does not allow adding and removing instances.
                    if (pInfo.ModifyOptions == CfgParameterInfo.ModifyOptionsType.None ||
                        _instance.Info.WriteEnabled == false || _grantCFG == null ||
                        (pInfo.Name.ToUpper() == "NAME" && !_instance.Info.TypeInfo.AddRemoveInstance))
                    {
						lvi.Enabled = false;
					}
					if(pInfo.Name == selParam)
					{
						lviSel = lvi;
					}

					_lvItems.Items.Add(lvi);
				}

				// Restores the selection after relisting and scrolls it into view so the edited
				// row stays visible.
				if(lviSel != null)
				{
					_selItem = lviSel;
					lviSel.Selected = true;
					_lvItems.EnsureVisible(lviSel.Index);
					_lvItems.SelectedIndex = lviSel.Index;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "ListParameters", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ListParameters", ex);
			}
		}

		/// <summary>
		/// Once the drop-down has closed, the handler detaches itself and removes the combo from
		/// its parent, so the combo disappears until the next tap adds it again.
		/// </summary>
		private void	_cbValues_Paint(object sender, EventArgs e)
		{
			try
			{
				if(!_cbValues.DroppedDown)
				{
					_cbValues.InternalPaint -= new EventHandler(_cbValues_Paint);
					_cbValues.Parent = null;
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_cbValues_Paint", ex);
			}
		}


		#region LVItemDialogs

		/// <summary>
		/// The pad starts with the displayed value and uses the row label as its title.
		/// APad_Closing validates the result, and TpsControl_Closed disposes the pad.
		/// </summary>
		private void OpenAlphaPad()
		{
			try
			{
				AlphaPad ap = new AlphaPad();

				ap.SelectedText = _lvItems.SelectedItem.SubItems[1].Text;

				ap.Closing += new System.ComponentModel.CancelEventHandler(APad_Closing);
				ap.Closed += new System.EventHandler(TpsControl_Closed);
				ap.Text = _lvItems.SelectedItem.Text;  // set information text (Chinese text too long)
				//	Items dialog.
				ap.ShowMe(this);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OpenAlphaPad", ex);
			}

		}

		//	Alpha pad closing eventhandler
		private void APad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				AlphaPad	ap;
				MyLVI		lvi;

				lvi = (MyLVI)_lvItems.SelectedItem;

				if(lvi != null)
				{
					ap  = (AlphaPad)sender;

					// Only OK with changed text is applied; setting e.Cancel when ChangeParam
					// rejects the value keeps the pad open for correction.
					if(ap.DialogResult == DialogResult.OK)
					{
						if(ap.SelectedText != lvi.SubItems[1].Text)
						{
							//	Change value.
							e.Cancel = !ChangeParam(ap, lvi, ap.SelectedText);
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "APad_Closing", ex);
			}
		}

		//	Close Event Handler
		private void TpsControl_Closed(object sender, EventArgs e)
		{
			try
			{
				// Shared close handler that disposes the alpha pad or items dialog that raised it.
				TpsControl ctrl = (TpsControl)sender;
				ctrl.Dispose();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "TpsControl_Closed", ex);
			}
		}

		/// <summary>
		/// Yes writes the cached original values back to an existing instance and clears the change
		/// set before the base cancel runs. No keeps the view open with its changes.
		/// </summary>
		private void Cancel_Ack(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.Yes)
				{
					// Only an existing instance has stored data to restore; for a new one the
					// change set is simply dropped.
					if(!_newInstance)
					{
						_instance.WriteCashedData();
					}
					_dirty.Clear();
					base.CancelItem_Click(base.CancelItem, EventArgs.Empty);
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "Cancel_Ack", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Cancel_Ack", ex);
			}
		}

		#endregion

		/// <summary>
		/// The handler detaches itself first so later programmatic changes do not reenter;
		/// ListViewTap attaches it again on the next tap. A non-null Tag means the combo was opened
		/// by a tap. The "enter new value" entry opens the alpha pad, while any other item is
		/// applied and clears Tag.
		/// </summary>
		private void _cbValues_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				//	Remove event handler
				_cbValues.SelectedIndexChanged -= new EventHandler(_cbValues_SelectedIndexChanged);
				if(_cbValues.Tag != null)
				{
					if(_cbValues.SelectedItem != null)
					{
						if(_cbValues.SelectedItem.ToString() == _tpsRM.GetString("COMMON_TXT_FDLGABC"))
						{
							OpenAlphaPad();
						}
						else
						{
							MyLVI lvi;
							lvi = (MyLVI)_lvItems.SelectedItem;
							ChangeParam(this, lvi, ((MyComboBoxItem)_cbValues.SelectedItem).Info.Value);
							_cbValues.Tag = null;

						}
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_cbValues_SelectedIndexChanged", ex);
			}
		}

		/// <summary>
		/// Returns false to keep the calling dialog open. It normalizes the value (falling back to
		/// the raw text), does nothing when it equals the stored value, checks overlap and
		/// validity, writes with the transfer offset context and maps error codes to messages. On
		/// success it records the change, updates the restart flags and relists with the row
		/// reselected.
		/// </summary>
		private bool ChangeParam(TpsControl	parent, MyLVI item, string newValue)
		{
			bool f_OK = true;
			try
			{
				string strNewValue = string.Empty;
				CfgParameterInfo pInfo = (CfgParameterInfo)item.Tag;

				try
				{
					// If AdjustValueString throws, the input is used unchanged and the exception
					// is only traced.
					strNewValue = CfgInstance.AdjustValueString(pInfo, newValue);
				}
				catch (Exception ex)
				{
					strNewValue = newValue;

					ExceptionHelp.TraceHandledSystemExceptions(this, "ChangeParam", ex, "Failed to adjust value. Try with parameter newValue! "); 
				}

				// READ-ONLY features for UAS
				bool readOnlyParameter = ( _instance.Info.TypeInfo.Name == "COM_APP" && pInfo.Name == "LocalPath" );

				// Compared with the stored raw value, not the displayed text, so an unchanged
				// value causes no write and returns true.
				if(item.VInfo.Value != strNewValue)
				{
					string strMsg = string.Empty;
					string strDesc = string.Empty;
					MessageBoxIcon errorIcon = MessageBoxIcon.Error;

					//	check for instance export control run-time reconfigurable
					//	they will throw an exception if they do not satisfy all
					//	the control options they provide.
					if(!ValidateOverlapInstancesDelete(item)) {return false;}

					// An invalid value uses the Hand icon and the brake message when the parameter
					// is brake_on_timeout.
					if(!_instance.IsValidValue(ref pInfo, strNewValue))
					{
						errorIcon = MessageBoxIcon.Hand;
						if (pInfo.Name.Equals(_brakeOnTimeout))
						{
							strMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_BRAKE_INVALID"), strNewValue);
						}
						else
						{
							strMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_INVALID"), strNewValue);
						}
					}
					else
					{
						try
						{
							// For removable unit, we will use file sellection dialog to selct the COM_APP's local path and the result will be
							// a full path, we need to append a ':' to complete the VOLUME NAME
							if (readOnlyParameter && !strNewValue.Trim().EndsWith(":"))
							{
								strNewValue = strNewValue + ":";
							}
							_instance.SetParameter(ref pInfo, strNewValue , _tempDeviceOffsetType, _tempDeviceOffsetValue);
						}
						catch(GeneralException gex)
						{
							ReturnCodeRobAPI ret = (ReturnCodeRobAPI)gex.HResult;
							// Missing access rights use the Asterisk icon and the access-denied
							// text as both message and caption.
							if (ret == ReturnCodeRobAPI.rrNoAccRights)
							{
								// Service provider returned, set error icon and message
								errorIcon = MessageBoxIcon.Asterisk;
								strMsg = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
								strDesc = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
							}
							else if(ret == ReturnCodeRobAPI.rrDuplicateString)
							{
								// A duplicate value reports the value together with the type's
								// resource name.
								strMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_NAME_INVALID"), strNewValue, _tpsRM.GetString(_instance.Info.TypeInfo.ResourceID));
							}
							else if(ret == ReturnCodeRobAPI.rrFSOtherError)
							{
								strMsg =  _tpsRM.GetString("VIEWCPSP_TXT_MASTER_ERROR");
							}
							else
							{
								if (pInfo.Name.Equals(_brakeOnTimeout))
								{
									strMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_BRAKE_INVALID"), strNewValue);
								}
								else
								{
									strMsg = string.Format(_tpsRM.GetString("VIEWCPSP_TXT_PARAM_INVALID"), strNewValue);
								}
							}
						}
					}

					if(strMsg != string.Empty)
					{
						GTPUMessageBox.Show(parent, null, strMsg, strDesc, errorIcon, MessageBoxButtons.OK);
						f_OK = false;
					}

					if(f_OK)
					{
						if(!_dirty.ContainsKey(pInfo.Name))
						{
							_dirty.Add(pInfo.Name, null);
						}
						// Both flags only accumulate: one OnNextStartup change keeps a program
						// restart required even after later changes of other kinds.
						this._prgRestartRequired = this._prgRestartRequired || (pInfo.ModifyOptions == CfgParameterInfo.ModifyOptionsType.OnNextStartup);
						this._warmStartRequired = this._warmStartRequired || (pInfo.ModifyOptions == CfgParameterInfo.ModifyOptionsType.OnWarmStart);

						ListParameters(pInfo.Name);
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "ChangeParam", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ChangeParam", ex);
			}
			return f_OK;
		}

		//	Items dialog closing eventhandler
		private void Items_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				TpsCtrlItems tpu;
				MyLVI		lvi;

				lvi = (MyLVI)_lvItems.SelectedItem;

				if(lvi != null)
				{
					CfgParameterInfo pInfo = (CfgParameterInfo)lvi.Tag;
					tpu = (TpsCtrlItems)sender;

					// Same rule as for the alpha pad: only OK with changed text is applied, and a
					// rejected value keeps the items dialog open.
					if(tpu.DialogResult == DialogResult.OK)
					{
						if(tpu.SelectedValue != lvi.SubItems[1].Text)
						{
							//	Change value.
							e.Cancel = !ChangeParam(tpu, lvi, tpu.SelectedValue);
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Items_Closing", ex);
			}
		}

		/// <summary>
		/// The editor is initialized from the selected row and the instance name, and kept in a
		/// field so Dispose can release it if the view closes first; its closing and closed events
		/// validate and dispose it.
		/// </summary>
		private void OpenNumPadDialog()
		{
			try
			{
				_cfgParamEditValue = new TpsCtrlCfgParamEditor();
				_cfgParamEditValue.DataName = InstanceName;
				_cfgParamEditValue.Init(_selItem);

				_cfgParamEditValue.Closing += new System.ComponentModel.CancelEventHandler(NumPadDialog_Closing);
				_cfgParamEditValue.Closed += new EventHandler(NumPadDialog_Closed);
				this._cfgParamEditValue.ShowMe(this);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "OpenNumPadDialog", ex);
			}
		}

		//	NumPad dialog closing eventhandler
		private void NumPadDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				MyLVI		lvi = (MyLVI)_lvItems.SelectedItem;

				if(lvi != null)
				{
					CfgParameterInfo pInfo = (CfgParameterInfo)lvi.Tag;
					TpsCtrlCfgParamEditor numPad  = (TpsCtrlCfgParamEditor)sender;

					if(numPad.DialogResult == DialogResult.OK)
					{
						// Compares the editor's text with the displayed row text before calling
						// ChangeParam.
						if(numPad.NewValueAsString != lvi.SubItems[1].Text)
						{
							//	Change value.
							e.Cancel = !ChangeParam(numPad, lvi, numPad.NewValueAsString);
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "NumPadDialog_Closing", ex);
			}
		}

		//	Close Event Handler
		private void NumPadDialog_Closed(object sender, EventArgs e)
		{
			try
			{
				TpsCtrlCfgParamEditor ctrl = (TpsCtrlCfgParamEditor)sender;
				ctrl.Dispose();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "NumPadDialog_Closed", ex);
			}
		}

		/// <summary>
		/// Returns true for an EIO_UNIT whose trust level is "Required" while its startup state
		/// is "Deactivated". Rows are found by their parameter names and compared by their values,
		/// so the check holds in every language.
		/// </summary>
		private bool _checkIOUnitParam()
		{
			bool bFlag = false;
			string strTrustLevel = string.Empty;
			string strStartup = string.Empty;
			try
			{
				// Startup is never to be set to deactivated on a Required unit
				if(_instance.Info.TypeInfo.Name == "EIO_UNIT")
				{
					// Reads VInfo from the listed rows, so the check uses the values from the last
					// ListParameters pass; without a TrustLevel row the result is false.
					foreach (ListViewItem lvi in _lvItems.Items)
					{
						if(((CfgParameterInfo)lvi.Tag).Name=="TrustLevel")
						{
							strTrustLevel = ((MyLVI)lvi).VInfo.Value;
							break;
						}
					}
					if(strTrustLevel == "Required")
					{
						foreach (ListViewItem lvi in _lvItems.Items)
						{
							if(((CfgParameterInfo)lvi.Tag).Name=="StartupState")
							{
								strStartup = ((MyLVI)lvi).VInfo.Value;
								break;
							}
						}	
						if(strStartup == "Deactivated")
						{
							bFlag = true;
						}
					}	
				}
				
			}

			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_checkIOUnitParam", ex);
			}
			return bFlag;

		}

		#endregion


		#region Overridable methods
		//	Tap in ListView
		protected override void ListViewTap(bool singleTap)
		{
			try
			{
				if(!singleTap)
				{
					// Double taps edit when the write grant exists, or when it is missing and the
					// configured view level is not the Advanced level; single taps are ignored.
					if ( (_grantCFG != null) || ( (null == _grantCFG) &&  !(UASViewLevelTypes.Advanced.ToString().Equals( _uasViewLevel )) ) )
					{
						MyLVI		item;

						item = (MyLVI)_lvItems.SelectedItem;

						// Detached while the combo is refilled and preset, so neither step applies
						// a value.
						_cbValues.SelectedIndexChanged -= new EventHandler(_cbValues_SelectedIndexChanged);

						//	Is lvi selected?
						if(item != null)
						{
							_pInfo = (CfgParameterInfo)item.Tag;
							CfgValueInfo[] vis = _instance.GetPredefinedValues(ref this._pInfo);
							// A typed value is offered unless the parameter only accepts
							// predefined values.
							bool bCustomEntryPossible = (_pInfo.ValueSupport != CfgParameterInfo.ValuesSupportType.PredefinedOnly);

							//	Check if there are predefined values.
							if(vis.Length > 0)
							{
								// Fewer than 15 predefined values use the inline combo; 15 or more
								// open the TpsCtrlItems dialog.
								if(vis.Length < 15)
								{
									//	Get info from listview
									Rectangle rec = item.Bounds;
									//	Determine forms position.
									_cbValues.Location=new Point(_lvItems.Columns[0].Width+2, rec.Top);
									_cbValues.Size = new Size(_lvItems.Columns[1].Width - 2,	rec.Height);
									_cbValues.Tag = this._pInfo;
									//	Fill the combobox
									_cbValues.Items.Clear();
									// Index of the current value among the combo entries, counting
									// the "enter new value" entry at position 0 when present. With
									// that entry and the current value as the second selectable
									// value, the index is 2.
									int selectedIndex = -1;

									if(bCustomEntryPossible)
									{
										//	Add 'enter new value'
										_cbValues.Items.Add(_tpsRM.GetString("COMMON_TXT_FDLGABC"));
									}

									foreach(CfgValueInfo ivi in vis)
									{
										// Values marked not selectable are left out of the combo.
										if(ivi.Selectable)
										{
											_cbValues.Items.Add( new MyComboBoxItem(_tpsRM, ivi));
											if(item.VInfo.Value!=string.Empty)
											{
												//	Reset the number indicating the selected item.
												if(ivi.Value == item.VInfo.Value)
												{
													selectedIndex = _cbValues.Items.Count -1;
												}
											}
										}
									}

									for(int j=0;j<_cbValues.Items.Count;j++)
									{
										// Any entry longer than 35 characters moves the combo 95
										// pixels left and widens it by 95.
										if(_cbValues.Items[j].ToString().Length>35)
										{
											_cbValues.Location = new Point(_lvItems.Columns[0].Width-95, rec.Top);
											_cbValues.Size = new Size(_lvItems.Columns[1].Width + 95, rec.Height);
										}
									}

									if(selectedIndex != -1)
									{
										_cbValues.SelectedIndex = selectedIndex;
									}
									_cbValues.SelectedIndexChanged += new EventHandler(_cbValues_SelectedIndexChanged);
									//	Show combobox
									MainPanel.Controls.Add(_cbValues);
									_cbValues.BringToFront();

									// The combo opens dropped down, and the paint handler removes
									// it once it closes.
									_cbValues.DroppedDown = true;
									_cbValues.InternalPaint += new EventHandler(_cbValues_Paint);
								}
								else //create dialog
								{
									TpsCtrlItems tpu = new TpsCtrlItems(this, vis, item.VInfo.Value, bCustomEntryPossible);
									tpu.Text = _instance.Info.Name + " - " + _lvItems.SelectedItem.Text;  // added more information to the dialog

									tpu.Closing += new System.ComponentModel.CancelEventHandler(Items_Closing);
									//	Close event handler
									tpu.Closed += new EventHandler(TpsControl_Closed);
									//	Items dialog.
									tpu.ShowMe(this);
								}
							}

							//if number/real value or string is not allowed try num/alpha pad dialog to edit the value.
							else if(_pInfo.ValueType == CfgParameterInfo.ValuesType.REAL || _pInfo.ValueType == CfgParameterInfo.ValuesType.INTEGER)
							{
								OpenNumPadDialog();
							}
							else
							{
									OpenAlphaPad();
							}
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ListViewTap", ex);
			}
		}

		//	DISPOSE
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!base.IsDisposed)
				{
					if( disposing )
					{
						// An existing instance closed with changes still pending gets its cached
						// data written back under edit mastership; Apply clears the change set
						// first, so accepted edits are kept. A failure here is only traced.
						if(_dirty != null && _dirty.Keys.Count > 0 && !_newInstance && _instance != null)
						{
							bool isMastershipAcquired=false;
							Controller controller=new Controller();
							try
							{
								controller.RequestMaster(MastershipResource.Edit);
                                isMastershipAcquired = true;

								_instance.WriteCashedData();
							}
							catch(Exception except)
							{
								// This is not an error condition so just log the exception.
								ExceptionHelp.TraceHandledSystemExceptions(this, "Dispose", except);
							}
							finally
							{
								if( controller != null )
								{
									// Mastership is released only if it was acquired, and the
									// controller is disposed in every case.
									if( isMastershipAcquired )
									{
										controller.ReleaseMaster(MastershipResource.Edit);
									}
									controller.Dispose();
									controller=null;
								}
							}
						}
						if(_instance != null)
						{
							_instance.Dispose();
							_instance = null;
						}
						if(_mainParentInstance != null)
						{
							_mainParentInstance.Dispose();
							_mainParentInstance = null;
						}
						// Template instances owned by combo items are disposed here; the default
						// string entry is skipped.
						foreach(object template in _cbDeviceTemplates.Items)
						{
							if(template is ComboBoxItem)
							{
								((CfgInstance)((ComboBoxItem)template).Value).Dispose();
							}
						}
						if(_cbValues != null)
						{
							_cbValues.Dispose();
							_cbValues = null;
						}
						if(_cfgParamEditValue != null)
						{
							_cfgParamEditValue.Dispose();
							_cfgParamEditValue = null;
						}

					}
					base.Dispose( disposing );
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}

		protected override void OnLoad (EventArgs e)
		{
			try
			{
                // Rows are built on load, after construction and any copying from copyParameters.
                ListParameters(string.Empty);
				base.OnLoad(e);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "OnLoad", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnLoad", ex);
			}
		}

		/// <summary>
		/// Only when an existing instance's first row is edited does it ask IsValidInstanceDelete
		/// about the name in LabelItem; every other case passes.
		/// </summary>
		private bool ValidateOverlapInstancesDelete(MyLVI item)
		{
			if(!_newInstance)
			{
				if(item.Index == 0)
				{
					if(!_instance.IsValidInstanceDelete(false, this.LabelItem.Text))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Takes the instance name from the first row named Name or Shelf, falling back to the
		/// instance info name, and asks IsValidInstanceAdd. An empty name, which includes an empty
		/// list, fails the check.
		/// </summary>
		private bool ValidateOverlapInstancesAdd()
		{
			string strInstanceName = string.Empty;
			if(_lvItems.Items.Count > 0)
			{
				//	find name parameter
				for(int j=0; j<=_lvItems.Items.Count-1;j++)
				{
					CfgParameterInfo pInfo = (CfgParameterInfo)this._lvItems.Items[j].Tag;
					if(pInfo.Name == "Name" || pInfo.Name == "Shelf")
					{
						strInstanceName = _lvItems.Items[j].SubItems[1].Text;
						break;
					}
				}

				if(strInstanceName == string.Empty)
				{
					strInstanceName = _instance.Info.Name;
				}
			}

			if(strInstanceName == string.Empty)
			{
				return false;
			}

			if(!_instance.IsValidInstanceAdd(true, strInstanceName))   
			{
				return false;
			}

			return true;
		}


		#region Apply / cancel
		/// <summary>
		/// Runs in order: the required-input check, the EIO_UNIT trust and startup check, then the
		/// overlap check, then the restart prompts. The first failing row is selected and scrolled
		/// into view before returning.
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				if(_newInstance)
				{
					// check if all are required?
					foreach(ListViewItem lvi in _lvItems.Items)
					{
						CfgParameterInfo pInfo = (CfgParameterInfo)lvi.Tag;
						// For a new instance, a required modifiable parameter must have been
						// changed in this session. A row that cannot be modified instead requires
						// the Name parameter to be in the change set.
						if(pInfo.ModifyOptions != CfgParameterInfo.ModifyOptionsType.None)
						{
							if( _instance.IsInputRequired(ref pInfo) && 
								!_dirty.ContainsKey(pInfo.Name))
							{
								GTPUMessageBox.Show(
									this,
									null,
									string.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_PARAMREQUIRED"), lvi.Text));
								_selItem = lvi;
								lvi.Selected = true;
								_lvItems.SelectedIndex = lvi.Index;
								_lvItems.EnsureVisible(_lvItems.SelectedIndex);
								return;
							}
						}
						else if(!_dirty.ContainsKey("Name"))
						{
							GTPUMessageBox.Show(
								this,
								null,
								string.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_PARAMREQUIRED"), "Name"));
							_selItem = lvi;
							lvi.Selected = true;
							_lvItems.SelectedIndex = lvi.Index;
							_lvItems.EnsureVisible(_lvItems.SelectedIndex);
							return;
						}
					}
				}
				else
				{
					// For an existing instance, a required modifiable row fails only when its
					// displayed value is empty.
					foreach(ListViewItem lvi in _lvItems.Items)
					{
						CfgParameterInfo pInfo = (CfgParameterInfo)lvi.Tag;
						if(pInfo.ModifyOptions != CfgParameterInfo.ModifyOptionsType.None)
						{
							if(_instance.IsInputRequired(ref pInfo))
							{
								if(lvi.SubItems[1].Text == null || lvi.SubItems[1].Text == string.Empty)
								{
									GTPUMessageBox.Show(
										this,
										null,
										string.Format(_tpsRM.GetString("VIEWCPSP_TXT_INST_PARAMREQUIRED"), lvi.Text));
									_selItem = lvi;
									lvi.Selected = true;
									_lvItems.SelectedIndex = lvi.Index;
									_lvItems.EnsureVisible(_lvItems.SelectedIndex);
									return;
								}
							}
						}
					}
				}

				//	check for iounit parameters not matching dependency
				if(_checkIOUnitParam())
				{
					GTPUMessageBox.Show(
                        this,null,
				        string.Format(_tpsRM.GetString("VIEWCPSP_TXT_IOUNIT_ERRGMSG"),_instance.Info.Name),
						_tpsRM.GetString("VIEWCPSP_TXT_CFG_ERRMSG"),
                        MessageBoxIcon.Error,
                        MessageBoxButtons.OK);
					return;
				}

				//	check for instance export control run-time reconfigurable
				//	they will throw an exception if they do not satisfy all
				//	the control options they provide.
					if(!ValidateOverlapInstancesAdd())
					{
						// A failed add check restores an existing instance, drops the change set
						// and returns without closing.
						if(!_newInstance)
						{
							_instance.WriteCashedData();
						}
						_dirty.Clear();
						return;
					}

				// A program restart takes precedence over a warm start, and only one prompt is
				// shown.
				if(_prgRestartRequired)
				{
				 GTPUMessageBox.Show(this, new MessageBoxEventHandler(ProgramRestart_Ack),
										_tpsRM.GetString("VIEWCPSP_TXT_PROGRAM_RESTART"),
										_tpsRM.GetString("VIEWCPSP_TXT_RESTART"),
										MessageBoxIcon.Question, MessageBoxButtons.YesNo);
				}
				else if(_warmStartRequired)
				{
					GTPUMessageBox.Show(this, new MessageBoxEventHandler(WarmStart_Ack),
										_tpsRM.GetString("VIEWCPSP_TXT_WARM_RESTART"),
										_tpsRM.GetString("VIEWCPSP_TXT_RESTART"),
										MessageBoxIcon.Asterisk, MessageBoxButtons.YesNo);
				}
				else
				{
					CloseWithChanges();
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}

		}

		/// <summary>
		/// Yes performs a warm restart; with either answer the view closes with the changes kept.
		/// </summary>
		protected void WarmStart_Ack(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.Yes)
				{
					using(Controller controller=new Controller())
					{
						controller.Restart(Controller.RestartModeType.Warm);
					}
				}
				CloseWithChanges();
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "WarmStart_Ack", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "WarmStart_Ack", ex);
			}
		}

		/// <summary>
		/// Yes performs a program restart; with either answer the view closes with the changes
		/// kept.
		/// </summary>
		protected void ProgramRestart_Ack(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.Yes)
				{
					using(Controller controller=new Controller())
					{
						controller.Restart(Controller.RestartModeType.Program);
					}
				}
				CloseWithChanges();
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "ProgramRestart_Ack", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ProgramRestart_Ack", ex);
			}
		}

		/// <summary>
		/// The change set is cleared before the base apply, so Dispose does not write the cached
		/// originals back over the accepted values.
		/// </summary>
		protected void CloseWithChanges()
		{
			try
			{
				_dirty.Clear();
				base.ActionItem_Click(base.ActionItem, EventArgs.Empty);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CloseWithChanges", ex);
			}
		}

		/// <summary>
		/// Only asks for confirmation when changes exist; otherwise it cancels straight away.
		/// </summary>
		protected override void CancelItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(_dirty.Keys.Count > 0)
				{
					GTPUMessageBox.Show(
						this,
						new MessageBoxEventHandler(Cancel_Ack),
                        _tpsRM.GetString("VIEWCPSP_TXT_CHANGES_OVERWRITE"),
						_tpsRM.GetString("COMMON_TXT_WARNING"),
						MessageBoxIcon.Question,
						MessageBoxButtons.YesNo);
				}
				else
				{
					base.CancelItem_Click(base.CancelItem, EventArgs.Empty);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
			}
		}

		#endregion
		#endregion
		#region Internal Classes
		//	Internal class for ListViewItem
		internal class MyLVI : ListViewItem
		{
			/// <summary>
			/// Value resolved by GetValueInfo. Its Value is the raw stored string used for
			/// comparisons, while the subitem shows its resource text.
			/// </summary>
			CfgValueInfo _vInfo;

			public CfgValueInfo VInfo
			{
				get
				{
					return _vInfo;
				}
				set
				{
					_vInfo = value;
				}
			}
		}
		#endregion
	}
}
