// Stand-in for the pendant's application framework: a window that loads the Configuration
// control panel page by its TacControlPanelInfo attribute, as the framework does.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.ControlPanel;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace Host
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DclBase.ControllerVariable)))
            {
                DclBase.ControllerUrl = CopySeed();
            }
            Form window = new Form();
            window.ClientSize = new Size(640, 480);
            window.FormBorderStyle = FormBorderStyle.FixedSingle;
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                GTPUMessageBox.Show(window, null, e.Exception.Message);
            };
            window.Load += delegate { Open(window); };
            Application.Run(window);
        }

        /// <summary>Copies the shipped controller seed to a fresh scratch folder and returns it.</summary>
        public static string CopySeed()
        {
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller");
            string folder = Path.Combine(Path.GetTempPath(), "controller-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                string target = folder + file.Substring(seed.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return folder;
        }

        /// <summary>Creates the page, titles it from its attribute and shows it in the window.</summary>
        public static TpsControlPanelSysParam Open(Form window)
        {
            TacControlPanelInfoAttribute info = typeof(TpsControlPanelSysParam).GetCustomAttribute<TacControlPanelInfoAttribute>();
            string title = new TpsResourceManager().GetString(info.Title);
            window.Text = title;
            TpsControlPanelSysParam page = new TpsControlPanelSysParam();
            page.Text = title;
            page.Closed += delegate
            {
                page.Dispose();
                window.Close();
            };
            page.ShowMe(window);
            return page;
        }
    }
}
