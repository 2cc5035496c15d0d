// Stand-in for the pendant's application framework: the attributes by which it finds and loads
// a control panel page.
using System;

namespace DRAVEVIO.Robotics.Taf.Base
{
    public enum TacContainerType { ControlPanel }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacControlPanelInfoAttribute : Attribute
    {
        public TacControlPanelInfoAttribute(string title, string description, string assemblyName, string className)
        {
            Title = title;
        }

        /// <summary>Text id of the page title.</summary>
        public string Title { get; private set; }
        public string ImagePath { get; set; }
        public bool EnabledInSysFail { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType container)
        {
        }
    }
}
