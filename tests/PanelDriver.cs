using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Tps.ControlPanel;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

/// <summary>
/// Builds the page as the host does, on a fresh copy of the controller seed, and drives it
/// through the stand-ins' own surfaces: the view on top, its command bar, list and text boxes.
/// </summary>
sealed class PanelDriver : IDisposable
{
    public readonly string Folder = Host.Program.CopySeed();
    public readonly Form Window = new Form();
    public readonly TpsControlPanelSysParam Page;
    readonly StringWriter _trace = new StringWriter();
    readonly TextWriter _stderr = Console.Error;

    /// <param name="prepare">Changes the seed copy, given its folder, before the controller loads it.</param>
    public PanelDriver(Action<string> prepare = null)
    {
        if (prepare != null)
        {
            prepare(Folder);
        }
        DclBase.ControllerUrl = Folder;
        Console.SetError(_trace);
        Window.ClientSize = new Size(640, 480);
        Window.Show();
        Page = Host.Program.Open(Window);
    }

    /// <summary>Edits an XML file of the controller folder.</summary>
    public static void EditXml(string file, Action<XElement> edit)
    {
        XDocument doc = XDocument.Load(file);
        edit(doc.Root);
        doc.Save(file);
    }

    /// <summary>Takes every user right away and sets the view level.</summary>
    public static Action<string> Revoke(string level)
    {
        return folder => EditXml(folder + "/settings.xml", settings =>
        {
            settings.Elements("Grant").Remove();
            settings.Element("UASViewLevel").SetAttributeValue("level", level);
        });
    }

    public string Trace { get { return _trace.ToString(); } }

    public string Home { get { return Folder + "/HOME"; } }

    public Control Top { get { return Window.Controls[0]; } }

    public T TopIs<T>() where T : Control
    {
        return Assert.IsAssignableFrom<T>(Top);
    }

    public static IEnumerable<Control> All(Control root)
    {
        return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    static void Press(Control scope, string text)
    {
        All(scope).OfType<System.Windows.Forms.Button>().First(b => b.Text == text).PerformClick();
    }

    /// <summary>Clicks the command bar button of the view on top.</summary>
    public void Command(string text)
    {
        Press(All(Top).OfType<FlowLayoutPanel>().First(), text);
    }

    /// <summary>Opens a pop-up of the command bar and clicks one of its entries.</summary>
    public void Menu(string menu, string entry)
    {
        Command(menu);
        MenuItem popUp = ((GTPUMasterDialog)Top).Menu.MenuItems.First(m => m.Text == menu);
        popUp.MenuItems.First(m => m.Text == entry).PerformClick();
    }

    public string MenuEntries(string menu)
    {
        Command(menu);
        MenuItem popUp = ((GTPUMasterDialog)Top).Menu.MenuItems.First(m => m.Text == menu);
        string entries = string.Join("|", popUp.MenuItems.Select(m => m.Text));
        popUp.MenuItems.First(m => m.Text != "-").PerformClick();
        return entries;
    }

    public string Message { get { return TopIs<GTPUMessageBox>().Text; } }

    /// <summary>Answers the message box on top.</summary>
    public void Answer(string button)
    {
        Press(TopIs<GTPUMessageBox>(), button);
    }

    public void Key(string key)
    {
        Press(All(Top).OfType<TpsCtrlNumPadWrapper>().First(), key);
    }

    public ListView List { get { return All(Top).OfType<ListView>().First(); } }

    /// <summary>The combo box shown foremost in the view on top.</summary>
    public System.Windows.Forms.ComboBox Combo
    {
        get { return All(Top).OfType<System.Windows.Forms.ComboBox>().First(c => c.Visible); }
    }

    public string[] ListTexts()
    {
        return List.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text).ToArray();
    }

    public string Row(string text)
    {
        return List.Items.Cast<System.Windows.Forms.ListViewItem>().First(i => i.Text == text).SubItems[1].Text;
    }

    public void Tap(string text, int taps = 1)
    {
        ListView list = List;
        DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item =
            list.Items.Cast<DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem>().First(i => i.Text == text);
        for (int i = 0; i < taps; i++)
        {
            list.Tap(item);
        }
    }

    /// <summary>Taps an item until the view on top changes: twice, or once when it was the last tapped.</summary>
    public void Activate(string text)
    {
        Control top = Top;
        Tap(text);
        if (Top == top)
        {
            Tap(text);
        }
    }

    /// <summary>Shows a type's instances, then opens one of them.</summary>
    public TpsCtrlInstance Open(string type, string instance)
    {
        Activate(type);
        Activate(instance);
        return TopIs<TpsCtrlInstance>();
    }

    /// <summary>Changes a row of the instance on top through the editor it opens.</summary>
    public void Edit(string row, string value)
    {
        Activate(row);
        if (Top is AlphaPad)
        {
            Type(value);
            return;
        }
        TopIs<TpsCtrlCfgParamEditor>();
        foreach (char key in value)
        {
            Key(key.ToString());
        }
        Key("OK");
        if (!(Top is GTPUMessageBox))
        {
            Command("OK");
        }
    }

    /// <summary>Picks a value in the inline combo box that a row opens.</summary>
    public void Pick(string row, string value)
    {
        Activate(row);
        System.Windows.Forms.ComboBox combo = Combo;
        combo.SelectedIndex = combo.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(value);
        Pump();
    }

    /// <summary>Types text into the alpha pad on top and taps its OK.</summary>
    public void Type(string text)
    {
        TopIs<AlphaPad>().SelectedText = text;
        Command("OK");
    }

    public void Pump()
    {
        for (int i = 0; i < 10; i++)
        {
            Application.DoEvents();
        }
    }

    static CfgTypeInfo TypeInfo(string type)
    {
        return new Cfg().Domains.SelectMany(d => new CfgDomain(d).Types).First(t => t.Name == type);
    }

    public static string[] Names(string type)
    {
        return new CfgType(TypeInfo(type)).Instances.Select(i => i.Name).ToArray();
    }

    public static string Value(string type, string instance, string parameter)
    {
        CfgInstance data = new CfgInstance(new CfgType(TypeInfo(type)).Instances.First(i => i.Name == instance));
        string value;
        data.GetParameter(data.Parameters.First(p => p.Name == parameter), out value);
        return value;
    }

    public void Dispose()
    {
        Console.SetError(_stderr);
        Window.Dispose();
        Directory.Delete(Folder, true);
    }
}
