using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Properties;
using Timer = System.Windows.Forms.Timer;

namespace Agilent.MassSpectrometry.DataAnalysis
{
  /// <summary>
  /// The icon and tooltip work shared by the parameter controls. A control's Tag is the key of
  /// the parameter it shows.
  /// </summary>
  public static class UIControlUtilities
  {
    /// <summary>
    /// Called once a new value has been taken: stops the warning timer and clears the warning a
    /// rejected value left on the control. Returns true when the control shows no warning.
    /// </summary>
    public static bool HandleWarnings(Timer timer, ErrorProvider warningProvider, Control control)
    {
      timer.Stop();
      warningProvider.SetError(control, string.Empty);
      return string.IsNullOrEmpty(warningProvider.GetError(control));
    }

    /// <summary>
    /// The warning timer ticks once.
    /// </summary>
    public static void HandleTimerEvent(Timer timer)
    {
      timer.Stop();
    }

    public static void SetToolTip(ToolTip toolTip, Control control, string text)
    {
      toolTip.SetToolTip(control, text);
    }

    public static void ClearIcons(Control control, ErrorProvider errorProvider, ErrorProvider changeProvider,
                                  ErrorProvider warningProvider, ToolTip toolTip)
    {
      errorProvider.SetError(control, string.Empty);
      changeProvider.SetError(control, string.Empty);
      warningProvider.SetError(control, string.Empty);
      SetToolTip(toolTip, control, string.Empty);
    }

    /// <summary>
    /// Shows the change icon when the parameter under the control's Tag differs from the original,
    /// with a tooltip naming originalValue; otherwise clears the change icon and tooltip.
    /// </summary>
    public static void CheckForChangedParamAndSetIcon(IParameterSet currentSet, IParameterSet originalSet, Control control,
                                                      ErrorProvider errorProvider, ErrorProvider changeProvider,
                                                      ErrorProvider warningProvider, string originalValue, ToolTip toolTip)
    {
      string key = control.Tag.ToString();
      if (currentSet[key].Equals(originalSet[key]))
      {
        changeProvider.SetError(control, string.Empty);
        SetToolTip(toolTip, control, string.Empty);
      }
      else
      {
        ClearIcons(control, errorProvider, changeProvider, warningProvider, toolTip);
        SetChangeIcon(control, changeProvider, originalValue, toolTip);
      }
    }

    /// <summary>
    /// Clears the icons of every button and puts the change icon on the checked one.
    /// </summary>
    public static void SetChangeIconForCheckedRadioBtns(RadioButton[] radioGroup, ErrorProvider errorProvider,
                                                        ErrorProvider changeProvider, ErrorProvider warningProvider,
                                                        string originalValue, ToolTip toolTip)
    {
      foreach (RadioButton radioButton in radioGroup)
      {
        ClearIcons(radioButton, errorProvider, changeProvider, warningProvider, toolTip);
        if (radioButton.Checked)
        {
          SetChangeIcon(radioButton, changeProvider, originalValue, toolTip);
        }
      }
    }

    private static void SetChangeIcon(Control control, ErrorProvider changeProvider, string originalValue, ToolTip toolTip)
    {
      string text = string.Format(CultureInfo.CurrentUICulture,
                                  BaseUtilities.GetResourceString("ReportEngine_ChangeWarning", true), originalValue);
      changeProvider.SetError(control, text);
      SetToolTip(toolTip, control, text);
    }

    /// <summary>
    /// For a valid set: clears the error and warning icons of each control whose Tag is one of keys.
    /// </summary>
    public static void SetErrorAndWarningProviderForControls(List<string> keys, List<Control> controls,
                                                             ErrorProvider errorProvider, ErrorProvider warningProvider)
    {
      foreach (Control control in controls)
      {
        if ((null != control.Tag) && keys.Contains(control.Tag.ToString()))
        {
          errorProvider.SetError(control, string.Empty);
          warningProvider.SetError(control, string.Empty);
        }
      }
    }

    /// <summary>
    /// When the parameter under the control's Tag is invalid, its error replaces the control's
    /// icons and tooltip and becomes errorInfo.
    /// </summary>
    public static void ProcessInvalidParameter(IParameterSet pSet, Control control, ErrorProvider errorProvider,
                                               ErrorProvider changeProvider, ErrorProvider warningProvider,
                                               ref string errorInfo, ToolTip toolTip)
    {
      Parameter parameter = pSet[control.Tag.ToString()];
      if (!parameter.IsValid)
      {
        ClearIcons(control, errorProvider, changeProvider, warningProvider, toolTip);
        errorProvider.SetError(control, parameter.ErrorMessage);
        SetToolTip(toolTip, control, parameter.ErrorMessage);
        errorInfo = parameter.ErrorMessage;
      }
    }
  }

  public static class EventHelper
  {
    /// <summary>
    /// Calls each subscriber of the event on a pool thread and returns at once. Does nothing
    /// for an event without subscribers.
    /// </summary>
    public static void FireEventAsynchronously(Delegate eventDelegate, object[] args)
    {
      if (null == eventDelegate)
      {
        return;
      }

      foreach (Delegate subscriber in eventDelegate.GetInvocationList())
      {
        Delegate target = subscriber;
        ThreadPool.QueueUserWorkItem(state => target.DynamicInvoke(args));
      }
    }
  }

  public static class BaseUtilities
  {
    /// <summary>
    /// The text under name in this library's resources, for the current UI culture when
    /// localized is true and the neutral text otherwise.
    /// </summary>
    public static string GetResourceString(string name, bool localized)
    {
      return Resources.ResourceManager.GetString(name, localized ? CultureInfo.CurrentUICulture : CultureInfo.InvariantCulture);
    }
  }
}
