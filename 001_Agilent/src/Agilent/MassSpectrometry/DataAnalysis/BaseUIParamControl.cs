using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.MassSpectrometry.DataAnalysis
{
  /// <summary>
  /// Raised when the user has started to edit a value that is not yet taken into the current set.
  /// </summary>
  public delegate void ParamControlPartialDataEventHandler(object sender, EventArgs e);

  /// <summary>
  /// An original parameter set and the current set edited against it.
  /// </summary>
  public struct PSetReferences
  {
    public IParameterSet OriginalPSet { get; set; }
    public IParameterSet CurrentPSet { get; set; }
  }

  /// <summary>
  /// What a host uses to drive a control that edits parameter sets.
  /// </summary>
  public interface IParamControl
  {
    /// <summary>
    /// Setting it fills the control from the sets.
    /// </summary>
    PSetReferences[] ParameterSets { get; set; }
    IParameterSet CurrentParameterSet { get; set; }
    IParameterSet OriginalParameterSet { get; set; }
    bool ShowErrorProviderIcons { get; set; }

    /// <summary>
    /// The text of the last invalid value found.
    /// </summary>
    string ErrorMessage { get; }

    bool AreParameterSetsEqual();
    bool IsCurrentSetValid();

    /// <summary>
    /// Sets the current sets to their defaults.
    /// </summary>
    void Default();

    /// <summary>
    /// Sets the current sets back to the original values.
    /// </summary>
    void Reset();

    void ForceValidation();

    event ParamControlPartialDataEventHandler PartialDataChangeEvent;
  }

  /// <summary>
  /// Base of the parameter controls: the icon providers, tooltip and warning timer, and the work
  /// over the parameter sets that needs no knowledge of the derived control's layout.
  /// </summary>
  public class BaseUIParamControl : UserControl
  {
    #region Member Variables

    private readonly IContainer m_Components = new Container();

    /// <summary>
    /// Marks a value that differs from the original.
    /// </summary>
    protected ErrorProvider m_ChangeProvider;
    protected ErrorProvider m_ErrorProvider;
    protected ErrorProvider m_WarningProvider;

    /// <summary>
    /// Started when a warning is shown; see UIControlUtilities.HandleWarnings.
    /// </summary>
    protected Timer m_Timer;
    protected ToolTip m_ToolTip;

    protected PSetReferences[] m_PSets;
    protected string m_ErrorInfo = string.Empty;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Runs before the derived control's designer code, which initialises the providers.
    /// </summary>
    public BaseUIParamControl()
    {
      m_ChangeProvider = new ErrorProvider(m_Components);
      m_ChangeProvider.Icon = SmallIcon(SystemIcons.Information);
      m_ChangeProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
      m_ErrorProvider = new ErrorProvider(m_Components);
      m_WarningProvider = new ErrorProvider(m_Components);
      m_WarningProvider.Icon = SmallIcon(SystemIcons.Warning);
      m_Timer = new Timer(m_Components);
      m_Timer.Interval = 3000;
      m_ToolTip = new ToolTip(m_Components);
    }

    /// <summary>
    /// The icon at the 16 pixels of the error icon, made from a bitmap, since some platforms have
    /// system icons in one large size only.
    /// </summary>
    private static Icon SmallIcon(Icon icon)
    {
      return Icon.FromHandle(new Bitmap(icon.ToBitmap(), 16, 16).GetHicon());
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_Components.Dispose();
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Functions over the parameter sets

    protected bool AreAllParameterSetsEqual()
    {
      foreach (PSetReferences pSets in m_PSets)
      {
        if ((null != pSets.CurrentPSet) && !pSets.CurrentPSet.Equals(pSets.OriginalPSet))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns true when any current value changed.
    /// </summary>
    protected bool SetParameterSetsToDefault()
    {
      bool changed = false;
      foreach (PSetReferences pSets in m_PSets)
      {
        if (null != pSets.CurrentPSet)
        {
          changed |= pSets.CurrentPSet.SetToDefault();
        }
      }

      return changed;
    }

    /// <summary>
    /// Copies the original values into the current sets; returns true when any value changed.
    /// </summary>
    protected bool ResetUIControl()
    {
      bool changed = false;
      foreach (PSetReferences pSets in m_PSets)
      {
        if ((null != pSets.CurrentPSet) && (null != pSets.OriginalPSet))
        {
          changed |= pSets.CurrentPSet.CopyFrom(pSets.OriginalPSet);
        }
      }

      return changed;
    }

    /// <summary>
    /// Validates every current set. When all are valid the last error message is cleared.
    /// </summary>
    protected bool AreCurrentSetsValid()
    {
      bool isValid = true;
      foreach (PSetReferences pSets in m_PSets)
      {
        if (null != pSets.CurrentPSet)
        {
          isValid &= pSets.CurrentPSet.Validate();
        }
      }

      if (isValid)
      {
        m_ErrorInfo = string.Empty;
      }

      return isValid;
    }

    /// <summary>
    /// Validates the current sets and sets the error icon of every control whose Tag names a
    /// parameter: shown for an invalid one, cleared for a valid one.
    /// </summary>
    protected void DoForcedValidation()
    {
      AreCurrentSetsValid();
      MarkInvalidParameters(Controls);
    }

    private void MarkInvalidParameters(Control.ControlCollection controls)
    {
      foreach (Control control in controls)
      {
        string key = control.Tag as string;
        if (!string.IsNullOrEmpty(key))
        {
          foreach (PSetReferences pSets in m_PSets)
          {
            Parameter parameter = (null == pSets.CurrentPSet) ? null : pSets.CurrentPSet[key];
            if ((null != parameter) && parameter.IsValid)
            {
              m_ErrorProvider.SetError(control, string.Empty);
            }
            else if (null != parameter)
            {
              UIControlUtilities.ProcessInvalidParameter(pSets.CurrentPSet, control, m_ErrorProvider, m_ChangeProvider,
                                                         m_WarningProvider, ref m_ErrorInfo, m_ToolTip);
            }
          }
        }

        MarkInvalidParameters(control.Controls);
      }
    }

    #endregion
  }
}
