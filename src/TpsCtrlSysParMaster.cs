using System;
using System.Collections;
using System.Xml;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using System.Drawing;



namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
	internal class SysParamResourceManager: TpsResourceManager
	{
		#region constants
		/// <summary>
		/// Contains a constant value for the classfilename, which is used when 
		/// generating exceptions.
		/// </summary>
		private const string classFileName = "SysParamResourceManager.cs";
		#endregion

		/// <summary>
		/// Collection of Hashtables. Each hashtable contains one file of resource id's
		/// </summary>
		static Hashtable _files;

		/// <summary>
		/// Collection of relative release paths
		/// </summary>
		static Hashtable _relPaths;
		
		/// <summary>
		/// Language of current resources
		/// </summary>
		static string _lang = "en";
		
		/// <summary>
		/// Release dir for current controller
		/// </summary>
		string _relPath="";

		/// <summary>
		/// Creates the shared caches for resource files and release paths.
		/// </summary>
		static SysParamResourceManager()
		{
			try
			{
				_files = new Hashtable();
				_relPaths = new Hashtable();
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(classFileName,"SysParamResourceManager",ge); 
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(classFileName,"SysParamResourceManager",e);
			}
		}


		/// <summary>
		/// Constructor for not localized ResourceManager
		/// </summary>
		public SysParamResourceManager()
		{
			try
			{
				// The release path is read from the controller once per controller URL and cached
				// for all instances; later instances for the same URL reuse it without contacting
				// the controller.
				if(_relPaths.ContainsKey(DclBase.ControllerUrl))
				{
					_relPath = (string)_relPaths[DclBase.ControllerUrl];
				}
				else
				{
					_relPath = string.Empty;
					using (Controller ctrl = new Controller())
					{
						ctrl.GetEnvVariable("RELEASE", ref _relPath);
					}
					// A trailing slash is appended so the cached value can be used directly as a
					// directory prefix; an empty RELEASE value becomes "/".
					_relPath += "/";
					_relPaths.Add(DclBase.ControllerUrl, _relPath);
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SysParamResourceManager", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "SysParamResourceManager", e);
			}
		}

		#region otherMethods
		XmlTextReader GetFile(string xmlFilePath)
		{
			XmlTextReader xmlReader = null;

			try
			{
				// The "<lang>" placeholder in the file path is replaced with the current language,
				// so one ResourceID file name serves every language.
				string path = xmlFilePath.Replace("<lang>", _lang);

				string fileName;
				int pos = path.LastIndexOf('/');
				if (pos != -1)
				{
					fileName = path.Substring(pos + 1);
				}
				else
				{
					fileName = path;
				}


				// On Windows CE the file is copied from the controller into /temp under its bare
				// file name and read from there; if a file with the same path already exists
				// locally no copy is made, and the reader opens that local file.
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					string tmpPath = string.Format("/temp/{0}", fileName);
					if (!System.IO.File.Exists(path))
					{
						using (FileSystem fs = new FileSystem())
						{
							fs.GetFileUsingPath(path, tmpPath);
						}
						path = tmpPath;
					}
				}

				xmlReader = new DclXmlTextReader(path);
				// Disabling the resolver keeps the reader from fetching external DTDs or entities
				// while parsing.
				xmlReader.XmlResolver = null;
				xmlReader.WhitespaceHandling = WhitespaceHandling.None;
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetFile", ge); 
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetFile", e);
			}
			

			return xmlReader;
		}

		private Hashtable ParseFile(string xmlFilePath)
		{
			Hashtable texts = new Hashtable();
			
			XmlTextReader xmlReader = null;

			try
			{
				xmlReader = GetFile(xmlFilePath);

				// Only the children of the root element are read; an empty root or a failed open
				// yields an empty table rather than an exception.
				if (xmlReader != null && xmlReader.IsStartElement() && !xmlReader.IsEmptyElement)
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType == XmlNodeType.Element || xmlReader.NodeType == XmlNodeType.Comment)
						{
							// Only Text elements are stored; ReadString leaves the reader on
							// </Text>, so the loop's Read() moves on to the next entry. Any other
							// element is read past up to its own end tag, so nested content is never
							// scanned, and a comment is left for the loop's Read() to pass.
							if (xmlReader.Name == "Text")
							{
								string id = xmlReader.GetAttribute("resourceID");
								// The first entry for a resource ID wins; later duplicates in the
								// same file are ignored.
								if (!texts.ContainsKey(id))
									texts.Add(id, xmlReader.ReadString());
							}
							else if (xmlReader.NodeType == XmlNodeType.Element)
								xmlReader.ReadSubtree().Close();
						}
						else if (xmlReader.NodeType == XmlNodeType.EndElement)
						{
						    // Reading stops at the root's end tag, so anything after the root
						    // element is not parsed.
						    break;
						}
					}
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ParseFile", ge); 
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ParseFile", e);
			}
			finally
			{
				if(xmlReader != null)
				{
					xmlReader.Close();
				}
			}

			return texts;
		}

		public string GetString(ResourceID resID)
		{
			string val = string.Empty;
			
			try
			{
				// Items without a file name or ID fall back to their ParentID without any file
				// access.
				if(resID.FileName == string.Empty || resID.ID == null)
				{
					return resID.ParentID;
				}

				Hashtable texts;
				// Each file is parsed once and its table cached for the life of the process, keyed
				// by the unexpanded file name, so a language change does not reload cached files.
				if(_files.ContainsKey(resID.FileName))
				{
					texts = (Hashtable)_files[resID.FileName];
				}
				else
				{
					texts = ParseFile(resID.FileName);
					_files.Add(resID.FileName, texts);
				}

				if(texts.Contains(resID.ID))
				{
					val = (string)texts[resID.ID];
				}

				// If resource id cannot be found on file also fall back on default resource loading
				val = val == string.Empty ? resID.ParentID : val;
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetString", ge); 
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetString",e );
			}

			return val;
		}

		public string GetString(CfgValueInfo valInfo)
		{
			string val = string.Empty;
			
			try
			{
				val = GetString(valInfo.ResourceID);
				// If neither the file nor ParentID gives a text, the raw configuration value is
				// shown instead.
				if (val == string.Empty || val == null)
				{
					val = valInfo.Value;
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetString", ge); 
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetString", e);
			}

			return val;
		}
		#endregion

	}

    /// <summary>
    /// TpsCtrlSysParMaster.
    /// </summary>
    public abstract class TpsCtrlSysParMaster : GTPUMasterDialog_Input1
    {

		#region constants
		/// <summary>
		/// Contains a constant value for the classfilename, which is used when 
		/// generating exceptions.
		/// </summary>
		private const string classFileName = "TpsCtrlSysParMaster.cs";
		#endregion
		
		#region protectedMembers
        /// <summary>
        /// The list view that holds items for the dialog ie. items that are possible to alter.
        /// </summary>
        protected internal ListView _lvItems = null;
		
        /// <summary>
        /// First column in the _lvItems.
        /// </summary>
        protected internal ColumnHeader _ch1 = null;
		
        /// <summary>
        /// Second column in the _lvItems.
        /// </summary>
        protected internal ColumnHeader _ch2 = null;
		
        internal SysParamResourceManager _tpsRM;
		
        /// <summary>
        /// Contains the selected item in the ListView.
        /// </summary>
        protected internal ListViewItem _selItem;
		
        /// <summary>
        /// Contains the combobox with the symbolic device names to choose between.
        /// </summary>
        internal MyComboBox _cbDeviceTemplates;
		
        /// <summary>
        /// Contains the label shown beside the template combobox.
        /// </summary>
        protected internal TpsLabel _lblTemplates;

		/// <summary>
		/// Activates a tap event in _lvItems.
		/// </summary>
		/// <param name="singleTap">True when the tapped item differs from the previously selected one.</param>
		protected abstract void ListViewTap(bool singleTap);
		#endregion
		
		/// <summary>
		/// Constructor.
		/// </summary>
        protected TpsCtrlSysParMaster()
		{
			try
			{
				// The resource manager is created before the controls so the release path is known
				// before any item text is loaded.
				_tpsRM = new SysParamResourceManager();
				
				// The template label and combo box are added to MainPanel before the list view, in
				// the same top-left area, and start hidden.
				PreInitializeComponent();
				InitializeComponent();

				this._selItem = null;		
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlSysParMaster", ge);    
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlSysParMaster", e);
			}
		}
		
		private void PreInitializeComponent()
		{
			
			_cbDeviceTemplates = new MyComboBox();
			_lblTemplates = new TpsLabel();

			_lblTemplates.Location = new Point(-1, -1);
			_cbDeviceTemplates.Location = new Point(280, -1);
			_lblTemplates.Size = new Size(280, 30);
			_cbDeviceTemplates.Size = new Size(360,30);

			this.MainPanel.Controls.Add(this._lblTemplates);
			this.MainPanel.Controls.Add(this._cbDeviceTemplates);

			_lblTemplates.Visible = false;
			_cbDeviceTemplates.Visible = false;
		}
		
		private void InitializeComponent() 
		{
			_lvItems = new ListView();
			_ch1 = new ColumnHeader();
			_ch2 = new ColumnHeader();

			_lvItems.Location = new Point(-1, -1);
			_lvItems.Size = new Size (640, 229);
			
			_lvItems.ItemHeigth = 30;			// Should be the same as the baseclass
			_lvItems.Columns.Add(this._ch1);
			_lvItems.Columns.Add(this._ch2);
			_lvItems.ForeColor = Color.Green;
			_lvItems.ShowNumberOfItems = true;
			_lvItems.ShowSelection = true;
			_lvItems.ItemActivate += new System.EventHandler(this._lvItems_ItemActivate);
			
			_ch1.Width = _lvItems.Width/2;
			_ch2.Width = _lvItems.Width/2;

			this.MainPanel.Controls.Add(this._lvItems);
		}
		
		private void _lvItems_ItemActivate(object sender, System.EventArgs e)
		{
			try
			{
				// singleTap is true when the activated item differs from the one remembered from
				// the previous activation; the first activation always counts as a single tap
				// because _selItem starts as null.
				ListViewTap(!_lvItems.SelectedItem.Equals(_selItem));
				_selItem = _lvItems.SelectedItem;
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "_lvItems_ItemActivate", ge);    
			}
			catch(Exception e1)
			{
				ExceptionHelp.HandleException(this, "_lvItems_ItemActivate", e1);   
			}
		}

    }
}
