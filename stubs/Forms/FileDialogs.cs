// Stand-in for the pendant's UI library: its file and folder dialogs, browsing the controller's
// folders (this machine's paths, with '/').
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Lists the folders and the files the filter takes; tapping a folder enters it, a file names it.</summary>
    public class GTPUFileDialog : GTPUMasterDialog
    {
        readonly Label _folderLabel = new Label();
        readonly ListView _entries = new ListView();
        readonly TextBox _name = new TextBox();
        readonly bool _foldersOnly;
        string _folder = "/";

        public GTPUFileDialog(bool foldersOnly)
        {
            _foldersOnly = foldersOnly;
            Filter = "*";
            ActionItemEnabled = true;
            CancelItemEnabled = true;
            _folderLabel.Bounds = new Rectangle(4, 4, 632, 24);
            _folderLabel.Font = TpsFont.Font10b;
            _entries.Bounds = new Rectangle(4, 30, 632, foldersOnly ? 340 : 300);
            _entries.View = View.Details;
            _entries.HeaderStyle = ColumnHeaderStyle.None;
            _entries.Columns.Add(string.Empty, 600);
            _entries.ItemActivate += delegate { Browse((string)_entries.SelectedItem.Tag); };
            _name.Bounds = new Rectangle(4, 338, 632, 28);
            _name.Font = TpsFont.Font12;
            _name.Visible = !foldersOnly;
            MainPanel.Controls.AddRange(new Control[] { _folderLabel, _entries, _name });
        }

        public string InitialDirectory
        {
            get { return _folder; }
            set { _folder = Folder(value); }
        }

        /// <summary>"Text|pattern": the files listed are those the pattern after '|' takes.</summary>
        public string Filter { get; set; }

        public bool NameTextBoxEnabled
        {
            get { return !_name.ReadOnly; }
            set { _name.ReadOnly = !value; }
        }

        public string FileName
        {
            get { return _folder.TrimEnd('/') + "/" + _name.Text; }
            set { _name.Text = Path.GetFileName(value); }
        }

        static string Folder(string path)
        {
            string folder = (path ?? string.Empty).TrimEnd('/');
            return folder.Length == 0 ? "/" : folder;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            List();
        }

        void Browse(string path)
        {
            if (Directory.Exists(path))
            {
                _folder = Folder(path);
                List();
            }
            else
            {
                _name.Text = Path.GetFileName(path);
            }
        }

        void List()
        {
            _folderLabel.Text = _folder;
            _entries.Items.Clear();
            if (!Directory.Exists(_folder))
            {
                return;
            }
            DirectoryInfo parent = Directory.GetParent(_folder);
            if (parent != null)
            {
                _entries.Items.Add(new ListViewItem("..") { Tag = parent.FullName });
            }
            foreach (string folder in Directory.GetDirectories(_folder).OrderBy(f => f))
            {
                _entries.Items.Add(new ListViewItem("[" + Path.GetFileName(folder) + "]") { Tag = folder });
            }
            if (!_foldersOnly)
            {
                string pattern = Filter.Substring(Filter.IndexOf('|') + 1).Trim();
                foreach (string file in Directory.GetFiles(_folder, pattern).OrderBy(f => f))
                {
                    _entries.Items.Add(new ListViewItem(Path.GetFileName(file)) { Tag = file });
                }
            }
        }
    }

    public class GTPUOpenFileDialog : GTPUFileDialog
    {
        public GTPUOpenFileDialog() : base(false)
        {
        }
    }

    public class GTPUSaveFileDialog : GTPUFileDialog
    {
        public GTPUSaveFileDialog() : base(false)
        {
        }
    }

    public class GTPUFolderBrowserDialog : GTPUFileDialog
    {
        public GTPUFolderBrowserDialog() : base(true)
        {
        }

        /// <summary>The folder shown, without a trailing '/'.</summary>
        public string SelectedPath
        {
            get { return InitialDirectory; }
            set { InitialDirectory = value; }
        }
    }
}
