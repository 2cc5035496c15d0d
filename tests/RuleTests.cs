/*
 * Xunit tests of the panel's rules and error paths, each on its own PanelDriver over a fresh seed
 * copy. Theories run one case per InlineData row: a faulty file, a load mode, a changed parameter
 * or a view level. Each test asserts the expected message, list or stored value, then checks that
 * the view on top stayed where a refusal should leave it. Several tests change the seed through
 * the driver's prepare callback before the controller loads it: language texts, a schema limit or
 * the settings grants. Stored values are read back through PanelDriver.Value and Names, which ask
 * the controller rather than the panel.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.ControlPanel;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Header, comment line and EIO_UNIT type line of an EIO file, so each case appends just one
    /// instance line.
    /// </summary>
    const string Unit = "EIO:CFG_1.0:1:0::\n#\nEIO_UNIT:\n    ";

    /// <summary>
    /// The Name flag without a value is a syntax error, a missing Name lacks a required parameter,
    /// Address 99 is out of range, and the unknown Colour parameter gives the controller's status
    /// text.
    /// </summary>
    [Theory]
    [InlineData(null, "The file was not found.")]
    [InlineData("XYZ:CFG_1.0:1:0::\n", "The file is not a configuration file of a known version and topic.")]
    [InlineData(Unit + "-Name -Address 3\n", "The file has a syntax error.")]
    [InlineData(Unit + "-Address 3\n", "An instance in the file lacks a required parameter.")]
    [InlineData(Unit + "-Name \"u1\" -Address 99\n", "A value in the file is out of range.")]
    [InlineData(Unit + "-Name \"u1\" -Colour 3\n", "The configuration could not be loaded: rrNotExist")]
    public void LoadFault_ShowsItsMessageAndKeepsTheDialogOpen(string content, string message)
    {
        using (PanelDriver p = new PanelDriver())
        {
            // With null content nothing is written, so bad.cfg does not exist.
            if (content != null)
            {
                File.WriteAllText(p.Home + "/bad.cfg", content);
            }
            p.Menu("File", "Load parameters");
            p.Command("Load...");
            p.TopIs<GTPUOpenFileDialog>().FileName = "bad.cfg";
            p.Command("OK");
            Assert.Equal(message, p.Message);
            p.Answer("OK");
            // After the message the open dialog is still on top, so the user can pick another
            // file.
            p.TopIs<GTPUOpenFileDialog>();
            // The seed's three units are unchanged, so the load stopped before storing anything.
            Assert.Equal(new[] { "board10", "board11", "PANEL" }, PanelDriver.Names("EIO_UNIT"));
        }
    }

    /// <summary>
    /// sample.cfg gives board10 Address 20 and adds board12; the seed has two signals. Skipping
    /// duplicates keeps 10, replacing takes 20, and deleting first leaves only the file's units and
    /// none of the signals.
    /// </summary>
    [Theory]
    [InlineData("Load parameters if no duplicates", "10", "board10|board11|PANEL|board12", 2)]
    [InlineData("Load parameters and replace duplicates", "20", "board10|board11|PANEL|board12", 2)]
    [InlineData("Delete existing parameters before loading", "20", "board10|board12", 0)]
    public void LoadMode_MergesTheFileAsChosen(string mode, string address, string units, int signals)
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("File", "Load parameters");
            // The mode's radio button is clicked before Load... opens the file dialog.
            PanelDriver.All(p.Top).OfType<RadioButton>().First(r => r.Text == mode).PerformClick();
            p.Command("Load...");
            p.TopIs<GTPUOpenFileDialog>().FileName = "sample.cfg";
            p.Command("OK");
            // No skips the warm start; the checks below read the controller directly.
            p.Answer("No");
            Assert.Equal(address, PanelDriver.Value("EIO_UNIT", "board10", "Address"));
            Assert.Equal(units, string.Join("|", PanelDriver.Names("EIO_UNIT")));
            Assert.Equal(signals, PanelDriver.Names("EIO_SIGNAL").Length);
        }
    }

    /// <summary>
    /// A signal's filter time asks nothing, a unit's address asks for a warm start and a task's
    /// entry routine for a program restart.
    /// </summary>
    [Theory]
    [InlineData("I/O System", "Signal", "di_start", "Filter Time", "5", null, null)]
    [InlineData("I/O System", "Unit", "board10", "Address", "12", "The changes take effect after a warm start. Restart now?", "Warm")]
    [InlineData("Controller", "Task", "T_ROB1", "Entry Routine", "start", "The changes take effect after a program restart. Restart now?", "Program")]
    public void ModifyOption_DecidesTheRestartQuestion(string topic, string type, string instance, string row, string value,
        string question, string restart)
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("Topics", topic);
            p.Open(type, instance);
            p.Edit(row, value);
            p.Command("OK");
            if (question != null)
            {
                Assert.Equal(question, p.Message);
                p.Answer("Yes");
                Assert.Contains("Controller restart: " + restart, p.Trace);
            }
            p.TopIs<TpsCtrlListInstances>();
            // With a question expected the check runs on an empty string and passes; only the
            // no-question case looks at the trace.
            Assert.DoesNotContain("Controller restart", question == null ? p.Trace : string.Empty);
        }
    }

    [Fact]
    public void InstanceList_NamesSafetyInstancesByTheirValuesAndHidesProtectedChannels()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("Topics", "Motion");
            p.Activate("Safety Chain");
            // Safety chain instances are listed by their values, here 0, 1 and TRUE_HIGH.
            Assert.Equal(new[] { "0", "1", "TRUE_HIGH" }, p.ListTexts());
            p.Command("Back");
            p.Menu("Topics", "Communication");
            p.Activate("Physical Channel");
            // Of the physical channels only COM2 is listed.
            Assert.Equal(new[] { "COM2" }, p.ListTexts());
        }
    }

    [Fact]
    public void DuplicateName_IsRefusedAndThePadStaysOpen()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Open("Unit", "board11");
            // Renaming board11 to board10 is refused while the alpha pad is still open.
            p.Edit("Name", "board10");
            Assert.Equal("The name board10 is already used by another instance of Unit.", p.Message);
            p.Answer("OK");
            p.TopIs<AlphaPad>();
            // The controller still holds the three original names.
            Assert.Equal(new[] { "board10", "board11", "PANEL" }, PanelDriver.Names("EIO_UNIT"));
        }
    }

    /// <summary>
    /// The first two cases fail the address and brake timeout rules; 1E is typed key by key on the
    /// numeric pad and gives the general out-of-range message.
    /// </summary>
    [Theory]
    [InlineData("I/O System", "Unit", "board10", "Address", "99", "The value 99 is not valid.")]
    [InlineData("Motion", "Brake", "brake_axis1", "Brake On Timeout", "5", "The brake timeout 5 is out of range.")]
    [InlineData("I/O System", "Unit", "board10", "Address", "1E", "The value is out of range.")]
    public void InvalidValue_GivesItsMessageAndTheEditorStaysOpen(string topic, string type, string instance, string row,
        string value, string message)
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("Topics", topic);
            p.Open(type, instance);
            // Edit skips the editor's OK when a message box is on top, so the editor is still open
            // after the answer.
            p.Edit(row, value);
            Assert.Equal(message, p.Message);
            p.Answer("OK");
            p.TopIs<TpsCtrlCfgParamEditor>();
        }
    }

    /// <summary>
    /// The second case renames the texts in the language file; the same refusal and the same
    /// message come up, so the rule does not rest on the displayed words.
    /// </summary>
    [Theory]
    [InlineData("Unit Trustlevel", "Required (0)", "Unit Startup State", "Deactivated")]
    [InlineData("Vertrauensstufe", "Erforderlich (0)", "Startzustand", "Deaktiviert")]
    public void IoUnit_RequiredUnitCannotStartDeactivated(string trustRow, string required, string startupRow, string deactivated)
    {
        string[] ids = { "TrustLevel", "Required", "StartupState", "Deactivated" };
        string[] words = { trustRow, required, startupRow, deactivated };
        using (PanelDriver p = new PanelDriver(folder => PanelDriver.EditXml(folder + "/RELEASE/language/en/syspar_texts.xml",
            texts =>
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    // Each id's top-level text element gets the given word as its value.
                    texts.Elements().First(e => (string)e.Attribute("resourceID") == ids[i]).Value = words[i];
                }
            })))
        {
            p.Open("Unit", "board10");
            // Pick selects the combo item by its text and pumps the message loop ten times so the
            // selection takes effect.
            p.Pick(trustRow, required);
            p.Pick(startupRow, deactivated);
            p.Command("OK");
            Assert.Equal("The unit board10 is required, so its startup state cannot be Deactivated.", p.Message);
            p.Answer("OK");
            // After the refusal the instance view stays open with both values as picked.
            p.TopIs<TpsCtrlInstance>();
        }
    }

    [Fact]
    public void InlineCombo_ShowsAndSetsBoolValues()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Open("Signal", "do_lamp");
            // Bool values are shown as Yes and No but stored as TRUE and FALSE.
            Assert.Equal("Yes", p.Row("Invert Physical Value"));
            p.Pick("Invert Physical Value", "No");
            // The stored value is read right after the pick, without pressing OK on the instance.
            Assert.Equal("FALSE", PanelDriver.Value("EIO_SIGNAL", "do_lamp", "Invert"));
        }
    }

    [Fact]
    public void ValueList_TakesANewValueFromTheAlphaPad()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Open("Signal", "di_start");
            p.Activate("Category");
            // Category opens a list of values; its "<Enter new value>" entry opens the alpha pad.
            p.TopIs<TpsCtrlItems>();
            p.Tap("<Enter new value>");
            p.Type("custom");
            // Type already pressed the pad's OK; this OK closes the value list.
            p.Command("OK");
            Assert.Equal("custom", p.Row("Category"));
            Assert.Equal("custom", PanelDriver.Value("EIO_SIGNAL", "di_start", "Category"));
        }
    }

    [Fact]
    public void ComAppLocalPath_GetsTheVolumeColon()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("Topics", "Communication");
            p.Open("Application Protocol", "app_ftp");
            p.Edit("Local Path", "usb");
            // The typed volume name is stored with a colon appended.
            Assert.Equal("usb:", PanelDriver.Value("COM_APP", "app_ftp", "LocalPath"));
        }
    }

    [Fact]
    public void CancelWithChanges_NoKeepsEditingAndYesRestoresTheCachedValues()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Open("Unit", "board10");
            p.Edit("Address", "12");
            p.Command("Cancel");
            // No to the discard question keeps the instance open with the edited 12.
            p.Answer("No");
            p.TopIs<TpsCtrlInstance>();
            Assert.Equal("12", p.Row("Address"));
            p.Command("Cancel");
            Assert.Equal("Discard the changes made to this instance?", p.Message);
            p.Answer("Yes");
            p.TopIs<TpsCtrlListInstances>();
            // Yes puts back the value cached when the instance opened, 10.
            Assert.Equal("10", PanelDriver.Value("EIO_UNIT", "board10", "Address"));
        }
    }

    [Theory]
    [InlineData("Unit", null, "Add", "EIO_UNIT")]
    [InlineData("DeviceNet Device Template", "DSQC651", "Create device", "DEVICENET_DEVICE")]
    public void CancelledAdd_DeletesTheNewInstance(string type, string template, string command, string created)
    {
        using (PanelDriver p = new PanelDriver())
        {
            // Names are taken before Add, as Add or Create device already stores NewInstance1.
            string[] before = PanelDriver.Names(created);
            p.Activate(type);
            if (template != null)
            {
                p.Tap(template);
            }
            p.Command(command);
            Assert.Contains("NewInstance1", PanelDriver.Names(created));
            p.Command("Cancel");
            // Cancel removes the new instance, so the names match the earlier list.
            Assert.Equal(before, PanelDriver.Names(created));
        }
    }

    [Fact]
    public void AddDevice_TemplateChoiceCopiesItsValues()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Activate("DeviceNet Device");
            p.Command("Add");
            // Add offers a combo of templates, <Default> first.
            System.Windows.Forms.ComboBox templates = p.Combo;
            Assert.Equal(new[] { "<Default>", "DSQC 651 Combi I/O", "DSQC 652 Digital I/O" },
                templates.Items.Cast<object>().Select(i => i.ToString()));
            // Index 2 picks DSQC 652 and fills its product code, 26.
            templates.SelectedIndex = 2;
            Assert.Equal("26", p.Row("Product Code"));
            p.Command("OK");
            p.Answer("No");
            // The new device is stored under the template's name, DSQC652, with its values.
            Assert.Equal("26", PanelDriver.Value("DEVICENET_DEVICE", "DSQC652", "ProductCode"));
        }
    }

    [Fact]
    public void CreateDevice_DefaultTemplateStartsAFreshInstance()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Activate("DeviceNet Device Template");
            p.Tap("DSQC651");
            p.Command("Create device");
            System.Windows.Forms.ComboBox templates = p.Combo;
            templates.SelectedIndex = 1;
            // Going back to <Default> resets Vendor ID to 0 and still leaves a single new instance
            // next to dn_board1.
            templates.SelectedIndex = 0;
            Assert.Equal("0", p.Row("Vendor ID"));
            Assert.Equal(new[] { "dn_board1", "NewInstance1" }, PanelDriver.Names("DEVICENET_DEVICE"));
        }
    }

    [Fact]
    public void CreateDevice_RefusedTemplateValueKeepsTheTemplateList()
    {
        // Lowering the device Address maximum to 20 in the schema makes the template's value fail
        // when the device is created.
        using (PanelDriver p = new PanelDriver(folder => PanelDriver.EditXml(folder + "/schema.xml", schema =>
            schema.Descendants("Type").First(t => (string)t.Attribute("name") == "DEVICENET_DEVICE")
                .Elements("Param").First(e => (string)e.Attribute("name") == "Address").SetAttributeValue("max", "20"))))
        {
            p.Activate("DeviceNet Device Template");
            p.Tap("DSQC651");
            p.Command("Create device");
            // The failure is reported and the template list stays on top.
            Assert.Equal("A device could not be created from DeviceNet Device Template.", p.Message);
            p.Answer("OK");
            p.Command("Add");
            // So Add on that list creates a new template rather than a device.
            Assert.Contains("NewInstance1", PanelDriver.Names("DEVICENET_DEVICE_TEMPLATE"));
        }
    }

    [Fact]
    public void Close_ProgramRestartAnsweredNoStillCloses()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("Topics", "Controller");
            p.Open("Task", "T_ROB1");
            p.Edit("Entry Routine", "start");
            p.Command("OK");
            p.Answer("No");
            p.Command("Back");
            p.Command("Close");
            Assert.Equal("The changes take effect after a program restart. Restart now?", p.Message);
            // No to the program restart still lets the panel close, and nothing is restarted.
            p.Answer("No");
            Assert.True(p.Window.IsDisposed);
            Assert.DoesNotContain("Controller restart", p.Trace);
        }
    }

    /// <summary>
    /// Without grants, the view level alone decides the page's menus and the instance list's first
    /// command.
    /// </summary>
    [Theory]
    [InlineData("FULL", "File|Topics", "Edit")]
    [InlineData("Advanced", "Topics", "Edit")]
    [InlineData("Information", "Topics", "View")]
    public void ViewLevel_DecidesTheMenusWithoutGrants(string level, string menus, string edit)
    {
        using (PanelDriver p = new PanelDriver(PanelDriver.Revoke(level)))
        {
            Assert.Equal(menus, string.Join("|", p.Page.Menu.MenuItems.Select(m => m.Text)));
            p.Activate("Unit");
            Assert.Equal(edit, ((GTPUMasterDialog)p.Top).Menu.MenuItems[0].Text);
        }
    }

    /// <summary>
    /// At full level the File menu is shown, but loading, adding and deleting are each refused with
    /// the same message.
    /// </summary>
    [Fact]
    public void NoGrants_AtFullLevelDenyLoadAddAndDelete()
    {
        using (PanelDriver p = new PanelDriver(PanelDriver.Revoke("FULL")))
        {
            const string denied = "You do not have the rights for this action.";
            p.Menu("File", "Load parameters");
            Assert.Equal(denied, p.Message);
            p.Answer("OK");
            p.Activate("Unit");
            p.Command("Add");
            Assert.Equal(denied, p.Message);
            p.Answer("OK");
            p.Tap("board10");
            p.Command("Delete");
            Assert.Equal(denied, p.Message);
            p.Answer("OK");
            // None of the refused actions changed the units.
            Assert.Equal(new[] { "board10", "board11", "PANEL" }, PanelDriver.Names("EIO_UNIT"));
        }
    }

    [Fact]
    public void SaveTopic_BadPathGivesItsMessageAndKeepsTheDialogOpen()
    {
        using (PanelDriver p = new PanelDriver())
        {
            p.Menu("File", "Save 'EIO' as");
            // The path is relative to a folder that does not exist, so the save fails.
            PanelDriver.All(p.Top).OfType<TextBox>().First().Text = "missing/EIO.cfg";
            p.Command("OK");
            Assert.Equal("The file could not be saved. Check the path.", p.Message);
            p.Answer("OK");
            // After the message the save dialog stays on top for another path.
            p.TopIs<GTPUSaveFileDialog>();
        }
    }
}
