using System;

using DRAVEVIO.Robotics.Dcl.Cfg;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
  /// <summary>
  /// This class is used in the ItemsComboBox.Items. 
  /// Contains a CfgValueInfo object that is translated to readable text when ToString is called
  /// </summary>
  internal class MyComboBoxItem
  {
    /// <summary>
    /// The CfgValueInfo object
    /// </summary>
    public CfgValueInfo Info;
    private SysParamResourceManager _tpsRM;
    /// <summary>
    /// Constructs a new instance of this class.
    /// Initializes the instance.
    /// </summary>
    /// <param name="tpsRM"></param>
    /// <param name="info"></param>
    public MyComboBoxItem(SysParamResourceManager tpsRM, CfgValueInfo info)
    {
      this.Info = info;
      this._tpsRM = tpsRM;
    }

    /// <summary>
    /// Returns a string representing the contents of the CfgValueInfo object
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      string result = string.Empty;
      try
      {
        // An empty value is shown with the resource text for "none" instead of being looked up as
        // a value.
        if(CfgValueInfo.IsEmpty(this.Info))
        {
          result = this._tpsRM.GetString("VIEWCPSP_TXT_ITEMS_NONE");
        }
        else
        {
          // The resource manager turns the value into text for display, so the combobox shows
          // translated entries rather than raw values.
          result = this._tpsRM.GetString(this.Info);
        }
      }
      catch (GeneralException ex)
      {
        Dcl.ExceptionHelp.ReThrowException(this, "ToString", ex);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.GenerateException(this, "ToString", ex);
      }
      // Empty when the lookup fails and the handlers return without throwing.
      return result;
    }
  }
}
