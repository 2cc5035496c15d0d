/*
 * Xunit tests that each build the panel on a fresh copy of the controller seed through PanelDriver
 * and drive it as a user would, by tapping list items, pressing command bar buttons and menu
 * entries, and answering message boxes. Each test asserts on what the view on top shows, then
 * reads the controller's stored data back through PanelDriver.Value and Names to check that the
 * change reached it. Restarts are checked through Trace, which collects what is written to
 * Console.Error while the driver lives. Disposing the driver deletes its scratch folder, so no
 * test sees another's changes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Tps.ControlPanel;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

/// <summary>One test for each job of the panel, driven as a user drives it.</summary>
public class JobTests
{
    [Fact]
    public void OpenPanel_ShowsEioTypesSortedAndEveryTopicInTheViewMenu()
    {
        using (PanelDriver p = new PanelDriver())
        {
            // Same passes only when the page itself is the window's first control, so no dialog is
            // stacked over it.
            Assert.Same(p.Page, p.Top);
            Assert.Equal("Configuration - I/O System", p.Page.Text);
            // The seven I/O System types come out in alphabetical order of their displayed texts.
            Assert.Equal(new[] { "DeviceNet Device", "DeviceNet Device Template", "EtherNet/IP Device",
                "EtherNet/IP Device Template", "EtherNet/IP Internal Device", "Signal", "Unit" }, p.ListTexts());
            // MenuEntries joins the pop-up's entries with "|", then clicks the first entry that is
            // not a separator, here I/O System, so the pop-up closes without changing the topic.
            Assert.Equal("I/O System|Communication|Motion|Controller", p.MenuEntries("Topics"));
        }
    }

    [Fact]
    public void SwitchTopic_ListsItsTypesAndNamesItInTheSaveEntry()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("Topics", "Motion");
            Assert.Equal(new[] { "Brake", "Safety Chain" }, p.ListTexts());
            Assert.Equal("Configuration - Motion", p.Page.Text);
            // The File pop-up names the topic by its short name: MOC for Motion, EIO for I/O
            // System.
            Assert.Contains("Save 'MOC' as", p.MenuEntries("File"));
        }
    }

    [Fact]
    public void ShowInstances_ListsThemAndBackReturns()
    {
        using (PanelDriver p = new PanelDriver())
        {
            // A single tap only selects Unit; Show All then opens its instance list, whereas
            // Activate would tap until the view changes.
            p.Tap("Unit");
            p.Command("Show All");
            p.TopIs<TpsCtrlListInstances>();
            Assert.Equal(new[] { "board10", "board11", "PANEL" }, p.ListTexts());
            // Back removes the instance list, so the page is again the window's first control.
            p.Command("Back");
            Assert.Same(p.Page, p.Top);
        }
    }

    [Fact]
    public void EditInstance_NumericEditorChangesTheValue()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Open("Unit", "board10");
            // Address opens the numeric editor, so Edit presses the keys 2 and 5 and the pad's OK,
            // then the editor's OK because no message box came up.
            p.Edit("Address", "25");
            Assert.Equal("25", p.Row("Address"));
            p.Command("OK");
            // No skips the warm start, yet the controller read below already finds the new
            // address.
            p.Answer("No");
            p.TopIs<TpsCtrlListInstances>();
            // Value builds a new Cfg and reads the parameter from the controller, not from the
            // panel's list.
            Assert.Equal("25", PanelDriver.Value("EIO_UNIT", "board10", "Address"));
        }
    }

    [Fact]
    public void AddInstance_RefusesOkUntilRequiredRowsAreEdited()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Activate("Unit");
            p.Command("Add");
            p.TopIs<TpsCtrlInstance>();
            // OK is refused while the required Name row is still empty, and the instance view
            // stays on top.
            p.Command("OK");
            Assert.Equal("The parameter 'Name' must be given a value.", p.Message);
            p.Answer("OK");
            // Name opens the alpha pad, so Edit types the text there instead of pressing keys.
            p.Edit("Name", "board20");
            p.Command("OK");
            p.Answer("Yes");
            Assert.Contains("Controller restart: Warm", p.Trace);
            Assert.Contains("board20", p.ListTexts());
            // Address was never edited, so the stored instance keeps 0.
            Assert.Equal("0", PanelDriver.Value("EIO_UNIT", "board20", "Address"));
        }
    }

    [Fact]
    public void DeleteInstance_AsksRemovesAndAsksForWarmStart()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Activate("Unit");
            p.Tap("board11");
            p.Command("Delete");
            Assert.Equal("Delete the instance 'board11' of Unit?", p.Message);
            p.Answer("Yes");
            Assert.Equal("The changes take effect after a warm start. Restart now?", p.Message);
            // The deletion is stored before this question; answering No leaves the warm start
            // pending, as the Close test shows.
            p.Answer("No");
            Assert.Equal(new[] { "board10", "PANEL" }, p.ListTexts());
            Assert.DoesNotContain("board11", PanelDriver.Names("EIO_UNIT"));
        }
    }

    [Fact]
    public void CreateDevice_FromTemplateCarriesItsValues()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Activate("DeviceNet Device Template");
            p.Tap("DSQC651");
            p.Command("Create device");
            p.TopIs<TpsCtrlInstance>();
            // Vendor ID 75 here and ProductCode 25 below are never edited, so both come from the
            // DSQC651 template.
            Assert.Equal("75", p.Row("Vendor ID"));
            p.Edit("Name", "dn_new");
            p.Command("OK");
            p.Answer("No");
            Assert.Equal("25", PanelDriver.Value("DEVICENET_DEVICE", "dn_new", "ProductCode"));
        }
    }

    [Fact]
    public void LoadParameters_LoadsTheFileAndAsksForWarmStart()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("File", "Load parameters");
            p.TopIs<TpsCtrlLoadModes>();
            p.Command("Load...");
            // The load modes view comes first; Load... opens the file dialog in Home, and setting
            // FileName stands for typing the name.
            GTPUOpenFileDialog dialog = p.TopIs<GTPUOpenFileDialog>();
            Assert.Equal(p.Home, dialog.InitialDirectory);
            dialog.FileName = "sample.cfg";
            p.Command("OK");
            p.Answer("Yes");
            Assert.Contains("Controller restart: Warm", p.Trace);
            // The default mode leaves board10 with the file's Address 20 and adds board12; the
            // mode that skips duplicates would keep 10 (see RuleTests).
            Assert.Equal("20", PanelDriver.Value("EIO_UNIT", "board10", "Address"));
            Assert.Contains("board12", PanelDriver.Names("EIO_UNIT"));
        }
    }

    [Fact]
    public void SaveTopic_WritesAFileThatLoadsBack()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("File", "Save 'EIO' as");
            // The save dialog proposes Home plus the topic's short name and .cfg.
            Assert.Equal(p.Home + "/EIO.cfg", p.TopIs<GTPUSaveFileDialog>().FileName);
            p.Command("OK");
            Assert.Same(p.Page, p.Top);
            string saved = File.ReadAllText(p.Home + "/EIO.cfg");
            Assert.StartsWith("EIO:CFG_1.0:", saved);
            Assert.Contains("-Name \"board11\"", saved);
        }
    }

    [Fact]
    public void SaveAll_WritesEveryTopicIntoSysparAndAsksBeforeOverwriting()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("File", "Save all as");
            p.TopIs<TpsCtrlSaveAllCfg>();
            // The dialog's first check box is checked before each Save; the files are then
            // expected in Home's SYSPAR folder.
            PanelDriver.All(p.Top).OfType<System.Windows.Forms.CheckBox>().First().CheckState = CheckState.Checked;
            p.Command("Save");
            string syspar = p.Home + "/SYSPAR/";
            Assert.Equal(new[] { "EIO.cfg", "MOC.cfg", "SIO.cfg", "SYS.cfg" },
                Directory.GetFiles(syspar).Select(Path.GetFileName).OrderBy(f => f));
            // Writing "stale" lets the later asserts tell whether each answer rewrote the file.
            File.WriteAllText(syspar + "SYS.cfg", "stale");
            p.Menu("File", "Save all as");
            PanelDriver.All(p.Top).OfType<System.Windows.Forms.CheckBox>().First().CheckState = CheckState.Checked;
            p.Command("Save");
            // The question comes up because SYSPAR already holds the four files from the first
            // save.
            Assert.Equal("Files in " + syspar + " will be overwritten. Continue?", p.Message);
            p.Answer("No");
            // No keeps the Save all dialog open and writes nothing.
            p.TopIs<TpsCtrlSaveAllCfg>();
            Assert.Equal("stale", File.ReadAllText(syspar + "SYS.cfg"));
            p.Command("Save");
            p.Answer("Yes");
            Assert.Same(p.Page, p.Top);
            Assert.StartsWith("SYS:CFG_1.0:", File.ReadAllText(syspar + "SYS.cfg"));
        }
    }

    [Fact]
    public void Close_AsksForThePendingRestartAndStoresTheLastFolder()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Activate("Unit");
            p.Tap("board11");
            p.Command("Delete");
            p.Answer("Yes");
            // No to the warm start leaves it pending until the panel closes.
            p.Answer("No");
            p.Command("Back");
            // Close on the page asks the pending restart question again.
            p.Command("Close");
            Assert.Equal("The changes take effect after a warm start. Restart now?", p.Message);
            p.Answer("Yes");
            Assert.Contains("Controller restart: Warm", p.Trace);
            // The host's Closed handler disposes the page and closes the window.
            Assert.True(p.Window.IsDisposed);
            // No file dialog was used, so the stored LastPath is Home, where the file dialogs
            // start.
            Assert.Equal(p.Home, (string)XDocument.Load(p.Folder + "/settings.xml").Root.Element("FPConfiguration").Attribute("LastPath"));
        }
    }

    [Fact]
    public void UserRights_WithoutGrantsAtInformationLevelOnlyViews()
    {
        // Revoke removes every Grant element and sets the view level to Information before the
        // controller loads.
        using (PanelDriver p = new PanelDriver(PanelDriver.Revoke("Information")))
        {
            Assert.Equal(new[] { "Topics" }, p.Page.Menu.MenuItems.Select(m => m.Text));
            p.Activate("Unit");
            p.Tap("board10");
            // At this level the instance list's first command reads View instead of Edit.
            p.Command("View");
            Assert.Equal("You are not allowed to change parameters. Tap OK to view them.", p.Message);
            p.Answer("OK");
            p.TopIs<TpsCtrlInstance>();
            Assert.All(p.List.Items.Cast<DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem>(), row => Assert.False(row.Enabled));
        }
    }

    [Fact]
    public void Texts_ComeFromTheLanguageFileElseFromTheNames()
    {
        // The language file is changed before loading: SAFETY_CHAIN loses its text, a comment goes
        // before SIO, and a Group holding a second EIO_UNIT text goes ahead of the real one.
        using (PanelDriver p = new PanelDriver(folder => PanelDriver.EditXml(folder + "/RELEASE/language/en/syspar_texts.xml",
            texts =>
            {
                texts.Elements().First(e => (string)e.Attribute("resourceID") == "SAFETY_CHAIN").Remove();
                texts.Elements().First(e => (string)e.Attribute("resourceID") == "SIO").AddBeforeSelf(new XComment(" communication "));
                texts.Elements().First(e => (string)e.Attribute("resourceID") == "EIO_UNIT")
                    .AddBeforeSelf(new XElement("Group", new XElement("Text", new XAttribute("resourceID", "EIO_UNIT"), "Nested")));
            })))
        {
            // Communication still shows although a comment now stands before the SIO text.
            Assert.Contains("Communication", p.MenuEntries("Topics"));
            // Open finds Unit only if the nested "Nested" text did not replace the top-level one.
            p.Open("Unit", "board10");
            Assert.Equal("Default (3)", p.Row("Unit Trustlevel"));
            Assert.Equal("Activated", p.Row("Unit Startup State"));
            Assert.Equal("Type of Unit", p.List.Items[1].Text);
            // Cancel with no changes returns straight to the instance list, and Back to the page.
            p.Command("Cancel");
            p.Command("Back");
            p.Menu("Topics", "Motion");
            // Without its text, the safety chain type is listed by its id.
            Assert.Equal(new[] { "Brake", "SAFETY_CHAIN" }, p.ListTexts());
        }
    }
}
