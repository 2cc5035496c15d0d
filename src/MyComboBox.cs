using System;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
	/// <summary>
	/// Combobox that raises an event when it is painted.
	/// </summary>
	internal class MyComboBox : Tps.Windows.Forms.ComboBox
	{
    /// <summary>
    /// Simulates a tag in the combobox. Used to add user data to an item inside the combobox.
    /// </summary>
    public object Tag;

    /// <summary>
    /// Constructs a new instance of this class.
    /// Initializes the instance.
    /// </summary>
    public MyComboBox()
		{
      // Tag starts null; it holds caller data and is not used by the control itself.
      this.Tag = null;
    }

    /// <summary>
    /// Occurs when the setting of the item contents in the control is completed
    /// </summary>
    /// <remarks>Used to check for ComboBox.SelectedIndex end of settings</remarks>
    public event EventHandler InternalPaint;

    #region overrides

    /// <summary>
    /// Raises the Paint event, intercepts the call and updates the contents in the ListBox
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      try
      {
        // Raised before the base paint so subscribers can act on the list contents, for example a
        // SelectedIndex that is only final once painting starts.
        if (this.InternalPaint != null)
        {
          InternalPaint(this, EventArgs.Empty);
        }

        // Any exception from a subscriber is handled in the catch below, so base painting is
        // skipped for that pass.
        base.OnPaint(e);
      }
      catch (Exception ex)
      {
        Dcl.ExceptionHelp.HandleException(this, "OnPaint", ex);
      }
    }
    #endregion
    }
}
