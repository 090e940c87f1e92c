/*
 * Provides a WinForms editor where the user picks a report engine (Excel grid or XSL), a template
 * folder, and one template per report kind, and writes each choice into a bound template-selection
 * parameter set. The ParameterSets setter takes in that set and a reporting-type set.
 * PopulateUIControl then fills the combos from the templates found in the folder and selects the
 * stored names, and change icons and validation are refreshed afterwards. Combo, textbox, browse
 * and radio events write back into the current set and repeat the icon and validation steps.
 * Handlers are detached during each repopulation so that programmatic changes do not flow back
 * into the set. The original sets are the baseline for the change icons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using Agilent.MassSpectrometry.DataAnalysis.Properties;

namespace Agilent.MassSpectrometry.DataAnalysis
{
  public partial class ReportTemplateSelectionControl : BaseUIParamControl, IParamControl
  {
    #region Constants for template file extensions

    /// <summary>
    /// Template file extensions. The grid engine lists .xltx when that file exists and otherwise
    /// .xlt, the XSL engine lists only existing .xslt files, and the acquisition-method combo
    /// matches stored names against .rdlc.
    /// </summary>
    private const string REPORT_TEMPLATES_EXTENSION = ".xlt";
    private const string REPORT_TEMPLATES_2007_EXTENSION = ".xltx";
    private const string REPORT_TEMPLATES_RDL_EXTENSION = ".rdlc";
    private const string XSLReportTemplateExtension = ".xslt";

    #endregion

    #region Member Variables

    /// <summary>
    /// Template-selection sets received through ParameterSets: the original is the baseline for
    /// change icons, and the current one receives every edit.
    /// </summary>
    private PSetReportTemplateSelection m_OriginalParamSet;
    private PSetReportTemplateSelection m_CurrentParamSet;

    /// <summary>
    /// Reporting-type sets whose Engine is kept equal to the template set's engine, both on load
    /// and when the radio buttons change.
    /// </summary>
    private PSetReportingType m_originalReportTypePSet;
    private PSetReportingType m_currentReportTypePSet;

    /// <summary>
    /// Only stored and returned through IParamControl.ShowErrorProviderIcons; no other member here
    /// reads it.
    /// </summary>
    private bool m_ShowErrorProviderIcons = true;

    /// <summary>
    /// Limits the partial-data event to one firing per typing session; the ParameterSets setter
    /// clears it so the next keypress fires again.
    /// </summary>
    private bool m_EventRaised = false;
    /// <summary>
    /// Parameter keys and the controls bound to them. ValidateCurrentParameterSet hands both lists
    /// to the shared helper when the set is valid; the keys include the XSL variants that the
    /// combos switch to.
    /// </summary>
    private List<string> m_ListOfKeys = new List<string>();
    private List<Control> m_ListOfControls = new List<Control>();

    #endregion

    #region Constructors and Destructors

    // Constructor
    public ReportTemplateSelectionControl()
    {
      // Order matters: the designer must create the controls before
      // AssociateControlsWithParameters can tag them.
      InitializeComponent();
      AssociateControlsWithParameters();
      // This two-slot array replaces the one made in AssociateControlsWithParameters. Slot 0 holds
      // the template-selection pair and slot 1 the reporting-type pair, as filled by the
      // ParameterSets setter.
      m_PSets = new PSetReferences[2];
    }

    #endregion

    #region IParamControl members

    /// <summary>
    /// Delegates to the base class's forced validation.
    /// </summary>
    void IParamControl.ForceValidation()
    {
      DoForcedValidation();
    }

    ///<summary>
    /// setter function as well that needs to Populate the control
    ///</summary>
    PSetReferences[] IParamControl.ParameterSets
    {
      // Returns the two-slot array built by the setter, not the array that was passed in.
      get
      {
        return m_PSets;
      }

      set
      {
        // A null assignment is ignored and leaves the control as it was.
        if (null != value)
        {
          // Each reference is matched by the runtime type of its original set, so the order of
          // references only matters for the engine sync below.
          foreach (PSetReferences pSetReference in value)
          {
            // Get the template selection pset.
            PSetReportTemplateSelection pSet = pSetReference.OriginalPSet as PSetReportTemplateSelection;
            // A pair is taken only when both its original and current sets have the expected type;
            // otherwise that reference is skipped for this type.
            if (null != pSet)
            {
              PSetReportTemplateSelection pSetCurrent = pSetReference.CurrentPSet as PSetReportTemplateSelection;
              if (null != pSetCurrent)
              {
                // A later matching reference in the same array overwrites an earlier one.
                m_OriginalParamSet = pSet;
                m_CurrentParamSet = pSetCurrent;
                m_PSets[0].OriginalPSet = m_OriginalParamSet;
                m_PSets[0].CurrentPSet = m_CurrentParamSet;
              }
            }

            // Get the reporting type pset.
            PSetReportingType reportTypePSet = pSetReference.OriginalPSet as PSetReportingType;
            if (null != reportTypePSet)
            {
              PSetReportingType reportTypePSetCurrent = pSetReference.CurrentPSet as PSetReportingType;
              // The engine sync below reads m_CurrentParamSet and m_OriginalParamSet, so a
              // template-selection pair must already be stored, either earlier in this array or by
              // an earlier assignment.
              if (null != reportTypePSetCurrent)
              {
                // The reporting-type engine is overwritten from the template set, so the template
                // set's engine is what the UI shows.
                m_originalReportTypePSet = reportTypePSet;
                m_currentReportTypePSet = reportTypePSetCurrent;
                m_PSets[1].OriginalPSet = m_originalReportTypePSet;
                m_PSets[1].CurrentPSet = m_currentReportTypePSet;

                //Sync up the template engines.
                m_currentReportTypePSet.Engine = m_CurrentParamSet.PSetAvailableReportTemplates.Engine;
                m_originalReportTypePSet.Engine = m_OriginalParamSet.PSetAvailableReportTemplates.Engine;
              }
            }
          }

          // SetDisplayLabels reads slot 0, so it must run after the loop. Populating comes before
          // tagging the radio buttons because SetRadiobuttonTag reads their Checked state.
          SetDisplayLabels();
          PopulateUIControl();
          SetRadiobuttonTag();
          CheckForChangesAndSetIcon();
          ValidateCurrentParameterSet();

          // A fresh load starts a new typing session for the partial-data event.
          m_EventRaised = false;
        }
      }
    }

    /// <summary>
    /// Delegates to the base class comparison of the stored parameter-set references.
    /// </summary>
    bool IParamControl.AreParameterSetsEqual()
    {
      Trace.WriteLine(typeof(ReportTemplateSelectionControl), "ReportTemplateSelectionControl::Function AreParameterSetsEqual Entered");
      return AreAllParameterSetsEqual();
    }

    void IParamControl.Default()
    {
      Trace.WriteLine(typeof(ReportTemplateSelectionControl), "ReportTemplateSelectionControl::Function Default Entered");

      // The UI is refreshed only if the base class reports that the sets were changed to their
      // defaults.
      if (SetParameterSetsToDefault())
      {
        PopulateUIControl();
        // Clears error icons before recomputing so that stale errors from the previous values do
        // not remain.
        ResetErrorState();
        CheckForChangesAndSetIcon();
        ValidateCurrentParameterSet();
      }
    }

    /// <summary>
    /// Text built up by the ProcessInvalidParameter calls in ValidateCurrentParameterSet.
    /// </summary>
    string IParamControl.ErrorMessage
    {
      get
      {
        return m_ErrorInfo;
      }
    }

    bool IParamControl.IsCurrentSetValid()
    {
      Trace.WriteLine(typeof(ReportTemplateSelectionControl), "ReportTemplateSelectionControl::Function IsCurrentSetValid Entered");
      // Delegates to the base class check over the stored sets.
      return AreCurrentSetsValid();
    }

    void IParamControl.Reset()
    {
      Trace.WriteLine(typeof(ReportTemplateSelectionControl), "ReportTemplateSelectionControl::Function Reset Entered");

      // Same refresh sequence as Default, run only when the base reset reports success.
      if (ResetUIControl())
      {
        PopulateUIControl();
        ResetErrorState();
        CheckForChangesAndSetIcon();
        ValidateCurrentParameterSet();
      }
    }

    /// <summary>
    /// This control edits two sets at once, so single-set access always throws; callers must use
    /// ParameterSets.
    /// </summary>
    IParameterSet IParamControl.CurrentParameterSet
    {
      get
      {
        throw new NotSupportedException();
      }

      set
      {
        throw new NotSupportedException();
      }
    }

    IParameterSet IParamControl.OriginalParameterSet
    {
      get
      {
        throw new NotSupportedException();
      }

      set
      {
        throw new NotSupportedException();
      }
    }

    bool IParamControl.ShowErrorProviderIcons
    {
      get
      {
        return m_ShowErrorProviderIcons;
      }

      set
      {
        m_ShowErrorProviderIcons = value;
      }
    }

    /// <summary>
    /// Backing field behind the explicit accessors; ThrowPartialDataChangeEvent raises it
    /// asynchronously.
    /// </summary>
    private event ParamControlPartialDataEventHandler m_PartialDataChangeEvent;
    public event ParamControlPartialDataEventHandler PartialDataChangeEvent
    {
      add
      {
        m_PartialDataChangeEvent += value;
      }

      remove
      {
        m_PartialDataChangeEvent -= value;

      }
    }

    #endregion

    #region Functions

    /// <summary>
    /// Applies a new folder and refills the combos, or reverts the textbox and warns. A null e
    /// (browse button) means nothing can be cancelled.
    /// </summary>
    private void SetReportTemplateFolderPath(string inputPath, CancelEventArgs e)
    {
      // With no available-templates set there is nothing to apply, so the input is ignored.
      if (null != m_CurrentParamSet.PSetAvailableReportTemplates)
      {
        string previousPath = string.Empty;

        try
        {
          // Captured first so that the catch block can restore the textbox to it.
          previousPath = m_CurrentParamSet.ReportTemplateFolderPath;

          PSetAvailableReportTemplates templateSet = m_CurrentParamSet.PSetAvailableReportTemplates;
          // A folder without templates is sent to the catch block through the IOException below,
          // so success and failure each have a single path.
          if (templateSet.DoesFolderContainTemplates(inputPath))
          {
            m_CurrentParamSet.PSetAvailableReportTemplates.Path = inputPath;
            // Shows the set's folder path as read back after assigning Path, rather than the raw
            // input.
            m_TxtBoxTemplDir.Text = m_CurrentParamSet.ReportTemplateFolderPath;
          }
          else
          {
            throw new IOException();
          }

          // If the warning helper returns false during Validating, cancelling keeps focus on the
          // textbox and skips the refill. With a null e the refill still runs.
          if (!UIControlUtilities.HandleWarnings(m_Timer, m_WarningProvider, m_TxtBoxTemplDir))
          {
            if (null != e)
            {
              e.Cancel = true;
              return;
            }
          }

          // Must run before selection, because SetTemplateComboSelectedItem matches stored names
          // against the combo items that this call rebuilds.
          FillReportStyles();

          SetTemplateComboSelectedItem();

          CheckForChangesAndSetIcon();
          ValidateCurrentParameterSet();
        }
        catch (Exception)
        {
          // Any exception in the try block, including those from the refill, lands here, and the
          // textbox goes back to the previous path.
          m_TxtBoxTemplDir.Text = previousPath;

          //if the input path contains no templates clear the parameter set.
          //Do not clear the parameter set if the user just makes a change to 
          //the text and then clicks cancel.
          bool retVal = m_CurrentParamSet.PSetAvailableReportTemplates.Validate();
          // If the template set itself is invalid, the combos are emptied and validation shows the
          // error, with no warning or cancel. Otherwise the earlier valid folder stays in effect
          // and only the bad input is rejected.
          if (!retVal)
          {
            ValidateCurrentParameterSet();
            ClearStyleNames();
            return;
          }

          // Cancelling Validating keeps focus in the textbox until the user enters a usable
          // folder.
          if (null != e)
          {
            e.Cancel = true;
          }

          // The timer started here is handled by OnTimerTick through the shared timer helper.
          m_Timer.Enabled = true;
          m_Timer.Start();
          ClearIcons(m_TxtBoxTemplDir);
          // The warning icon and the tooltip carry the same resource text.
          m_WarningProvider.SetError(m_TxtBoxTemplDir, BaseUtilities.GetResourceString("ReportEngine_InvalidRepTemplateFolderPath", true));
          UIControlUtilities.SetToolTip(m_ToolTip, m_TxtBoxTemplDir, BaseUtilities.GetResourceString("ReportEngine_InvalidRepTemplateFolderPath", true));
        }
      }
    }

    private void ClearIcons(Control control)
    {
      // Clears every icon source for this control: error, change and warning providers and the
      // tooltip.
      UIControlUtilities.ClearIcons(control, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, m_ToolTip);
    }

    /// <summary>
    /// Handlers are attached here rather than in the constructor, so they are live only after the
    /// first PopulateUIControl. Each Enable must be paired with a Disable, or handlers would run
    /// twice.
    /// </summary>
    private void EnableEventHanders()
    {
      m_ComboUserStyle.SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);
      m_ComboDAMethodStyle.SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);
      m_ComboAcqMethodStyle.SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);
      m_ComboCompoundStyle.SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);

      // Validating, not TextChanged, applies the folder, so each keystroke only raises the
      // partial-data event.
      m_TxtBoxTemplDir.Validating += new System.ComponentModel.CancelEventHandler(OnTextBoxValidating);
      m_TxtBoxTemplDir.KeyPress += new KeyPressEventHandler(ThrowPartialDataChangeEvent);

      // Setup the Timer.
      m_Timer.Tick += new EventHandler(OnTimerTick);

      m_BtnBrowse.Click += new EventHandler(OnBtnClicked);
      m_GrpBoxTemplatePath.MouseDown += new MouseEventHandler(OnMouseDownOnControl);
      m_GrpBoxTemplates.MouseDown += new MouseEventHandler(OnMouseDownOnControl);

      //XSL raio button 
      m_radioButtonXSL.CheckedChanged += new EventHandler(m_radioButtonXSL_CheckedChanged);
    }

    private void DisableEventHanders()
    {
      // Removing a new delegate works because delegates compare equal by target and method;
      // removing one that was never added does nothing, so the first Populate call is harmless.
      m_ComboUserStyle.SelectedIndexChanged -= new EventHandler(Combo_SelectedIndexChanged);
      m_ComboDAMethodStyle.SelectedIndexChanged -= new EventHandler(Combo_SelectedIndexChanged);
      m_ComboAcqMethodStyle.SelectedIndexChanged -= new EventHandler(Combo_SelectedIndexChanged);
      m_ComboCompoundStyle.SelectedIndexChanged -= new EventHandler(Combo_SelectedIndexChanged);

      m_TxtBoxTemplDir.Validating -= new System.ComponentModel.CancelEventHandler(OnTextBoxValidating);
      m_TxtBoxTemplDir.KeyPress -= new KeyPressEventHandler(ThrowPartialDataChangeEvent);

      // Clean up the Timer.
      m_Timer.Tick -= new EventHandler(OnTimerTick);

      m_BtnBrowse.Click -= new EventHandler(OnBtnClicked);
      m_GrpBoxTemplatePath.MouseDown -= new MouseEventHandler(OnMouseDownOnControl);
      m_GrpBoxTemplates.MouseDown -= new MouseEventHandler(OnMouseDownOnControl);

      m_radioButtonXSL.CheckedChanged -= new EventHandler(m_radioButtonXSL_CheckedChanged);
    }

    private void AssociateControlsWithParameters()
    {
      // This array is replaced by the two-slot array in the constructor.
      m_PSets = new PSetReferences[1];

      // Each tag is the parameter key that the control edits. Combo_SelectedIndexChanged and the
      // helpers look parameters up by it, and PopulateUIControl swaps the combo tags to the XSL
      // keys when that engine is active.
      m_ComboUserStyle.Tag = PSetReportTemplateSelection.KeyAnalysisReportTemplate;
      m_ComboDAMethodStyle.Tag = PSetReportTemplateSelection.KeyDAMethodReportTemplate;
      m_ComboAcqMethodStyle.Tag = PSetReportTemplateSelection.KeyAcqMethodReportTemplate;
      m_TxtBoxTemplDir.Tag = PSetAvailableReportTemplates.KeyPath;
      m_ComboCompoundStyle.Tag = PSetReportTemplateSelection.KeyCompoundReportTemplate;

      m_radioButtonExcel.Tag = "Engine";            // This makes it important to choose.  Is that desirable.
      m_radioButtonXSL.Tag = "Engine";              // This makes it important to choose.  Is that desirable.

      // Keys cover both engines. The XSL template keys appear here even though at most one key per
      // combo is its tag at a time.
      m_ListOfKeys.Add(PSetReportTemplateSelection.KeyAnalysisReportTemplate);
      m_ListOfKeys.Add(PSetReportTemplateSelection.KeyDAMethodReportTemplate);
      m_ListOfKeys.Add(PSetReportTemplateSelection.KeyAcqMethodReportTemplate);
      m_ListOfKeys.Add(PSetAvailableReportTemplates.KeyPath);
      m_ListOfKeys.Add(PSetReportTemplateSelection.KeyCompoundReportTemplate);
      m_ListOfKeys.Add("Engine");
      m_ListOfKeys.Add("AnalysisReportTemplateXSL");
      m_ListOfKeys.Add("QualitativeMethodReportTemplateXSL");
      m_ListOfKeys.Add(PSetReportTemplateSelection.KeyCompoundReportTemplateXSL);

      m_ListOfControls.Add(m_ComboUserStyle);
      m_ListOfControls.Add(m_ComboDAMethodStyle);
      m_ListOfControls.Add(m_ComboAcqMethodStyle);
      m_ListOfControls.Add(m_TxtBoxTemplDir);
      m_ListOfControls.Add(m_ComboCompoundStyle);
      m_ListOfControls.Add(m_radioButtonExcel);
      m_ListOfControls.Add(m_radioButtonXSL);
    }

    /// <summary>
    /// Only the checked radio button carries the engine key, and the other gets an empty tag. For
    /// example, with Excel checked, only m_radioButtonExcel is tagged "Engine".
    /// </summary>
    private void SetRadiobuttonTag()
    {
      if (m_radioButtonExcel.Checked)
      {
        m_radioButtonExcel.Tag = "Engine";            // This makes it important to choose.  Is that desirable.
        m_radioButtonXSL.Tag = string.Empty;
      }
      else
      {
        m_radioButtonExcel.Tag = string.Empty;
        m_radioButtonXSL.Tag = "Engine";              // This makes it important to choose.  Is that desirable.
      }
    }

    private void SetDisplayLabels()
    {
      // These three labels take their text from parameter display names in slot 0's original set,
      // so slot 0 must be filled first.
      m_LabelUserStyle.Text = m_PSets[0].OriginalPSet[PSetReportTemplateSelection.KeyAnalysisReportTemplate].DisplayName;
      m_LabelDAMethodStyle.Text = m_PSets[0].OriginalPSet[PSetReportTemplateSelection.KeyDAMethodReportTemplate].DisplayName;
      m_LabelAcqMethodStyle.Text = m_PSets[0].OriginalPSet[PSetReportTemplateSelection.KeyAcqMethodReportTemplate].DisplayName;

      // The remaining captions come from resource strings.
      m_LabelCompoundStyle.Text = BaseUtilities.GetResourceString("ReportTemplateSelectionControl_CpdRepTemplate", true);
      m_GrpBoxTemplatePath.Text = BaseUtilities.GetResourceString("ReportTemplateSelectionControl_RepTemplateFolder", true);
      m_GrpBoxTemplates.Text = BaseUtilities.GetResourceString("ReportTemplateSelectionControl_RepTemplates", true);
    }

    /// <summary>
    /// Rebuilds the four combo lists from the current set's templates, choosing one file name per
    /// template for the active engine.
    /// </summary>
    private void FillReportStyles()
    {
      // Cleared first, so with no available-templates set all four combos end up empty.
      ClearStyleNames();

      if (null != m_CurrentParamSet.PSetAvailableReportTemplates)
      {
        bool isXslEngine = (ReportTemplateEngine.XSL == m_CurrentParamSet.PSetAvailableReportTemplates.Engine);
        IPSetReportTemplateDefinition reportTemplate = m_CurrentParamSet.PSetAvailableReportTemplates.GetReportTemplate(0);
        {
          // Every index from 0 to the count minus one is visited, and null entries are skipped.
          int reportTemplateCount = m_CurrentParamSet.PSetAvailableReportTemplates.CountTemplates;

          for (int i = 0; i < reportTemplateCount; i++)
          {
            reportTemplate = m_CurrentParamSet.PSetAvailableReportTemplates.GetReportTemplate(i);

            if (null != reportTemplate)
            {
              ReportStyleType type = reportTemplate.ReportTemplate;
              string reportString = null;

              // First try to use 2007 template, then use 2003 template
              if (!isXslEngine && File.Exists(Path.Combine(m_CurrentParamSet.ReportTemplateFolderPath, reportTemplate.TemplateName +
                                                                  REPORT_TEMPLATES_2007_EXTENSION)))
              {
                reportString = reportTemplate.TemplateName + REPORT_TEMPLATES_2007_EXTENSION;
              }

              // For XSL use template. XLT templates are only for XMLGridEngine.
              else if (isXslEngine && File.Exists(Path.Combine(m_CurrentParamSet.ReportTemplateFolderPath, reportTemplate.TemplateName +
                                                                  XSLReportTemplateExtension)))
              {
                reportString = reportTemplate.TemplateName + XSLReportTemplateExtension;
              }

              // Check for 2003 if 2007 and XSL template is not available.
              else if (!isXslEngine)
              {
                reportString = reportTemplate.TemplateName + REPORT_TEMPLATES_EXTENSION;
              }

              if (null != reportString)
              {
                // The style type picks the combo. Types without a case, including any
                // acquisition-method style, are not added here.
                switch (type)
                {
                  case ReportStyleType.AnalysisLegacy:
                    m_ComboUserStyle.Items.Add(reportString);
                    break;
                  case ReportStyleType.QualitativeCompound:
                    m_ComboCompoundStyle.Items.Add(reportString);
                    break;
                  case ReportStyleType.Qualitative:
                    m_ComboDAMethodStyle.Items.Add(reportString);
                    break;
                  default:
                    break;
                }
              }
            }
          }
        }

        // RDL only applies to Standard Report.
        List<string> rdlTemplates = m_CurrentParamSet.PSetAvailableReportTemplates.GetRDLAcqMethodReportTemplate();
        foreach (string templateName in rdlTemplates)
        {
          m_ComboAcqMethodStyle.Items.Add(templateName);
        }
      }
    }

    private void ClearStyleNames()
    {
      m_ComboUserStyle.Items.Clear();
      m_ComboCompoundStyle.Items.Clear();
      m_ComboDAMethodStyle.Items.Clear();
      m_ComboAcqMethodStyle.Items.Clear();
    }

    /// <summary>
    /// Selects each combo's item matching the stored name for the active engine. When no item
    /// matches, that stored name is cleared in the current set, which then shows as a change
    /// against the original.
    /// </summary>
    private void SetTemplateComboSelectedItem()
    {
      if (null != m_CurrentParamSet)
      {
        // Reads the engine from the reporting-type set, which the setter and the radio handler
        // keep equal to the template set's engine; that set must be loaded before this runs.
        bool isXslEngine = (ReportTemplateEngine.XSL == m_currentReportTypePSet.Engine);

        string templateName = isXslEngine ? m_CurrentParamSet.AnalysisReportTemplateXSL : m_CurrentParamSet.AnalysisReportTemplate;
        // Tried in this order: .xltx, .xlt, .xslt. For example, a stored "Summary" with items
        // "Summary.xlt" and "Summary.xslt" selects "Summary.xlt".
        if (m_ComboUserStyle.Items.Contains(templateName + REPORT_TEMPLATES_2007_EXTENSION))
        {
          m_ComboUserStyle.SelectedItem = templateName + REPORT_TEMPLATES_2007_EXTENSION;
        }
        else if (m_ComboUserStyle.Items.Contains(templateName + REPORT_TEMPLATES_EXTENSION))
        {
          m_ComboUserStyle.SelectedItem = templateName + REPORT_TEMPLATES_EXTENSION;

        }
        else if (m_ComboUserStyle.Items.Contains(templateName + XSLReportTemplateExtension))
        {
          m_ComboUserStyle.SelectedItem = templateName + XSLReportTemplateExtension;
        }
        else if (isXslEngine)
        {
          m_CurrentParamSet.AnalysisReportTemplateXSL = string.Empty;
        }
        else
        {
          m_CurrentParamSet.AnalysisReportTemplate = string.Empty;
        }

        templateName = isXslEngine ? m_CurrentParamSet.CompoundReportTemplateXSL : m_CurrentParamSet.CompoundReportTemplate;
        if (m_ComboCompoundStyle.Items.Contains(templateName + REPORT_TEMPLATES_2007_EXTENSION))
        {
          m_ComboCompoundStyle.SelectedItem = templateName + REPORT_TEMPLATES_2007_EXTENSION;
        }
        else if (m_ComboCompoundStyle.Items.Contains(templateName + REPORT_TEMPLATES_EXTENSION))
        {
          m_ComboCompoundStyle.SelectedItem = templateName + REPORT_TEMPLATES_EXTENSION;
        }
        else if (m_ComboCompoundStyle.Items.Contains(templateName + XSLReportTemplateExtension))
        {
          m_ComboCompoundStyle.SelectedItem = templateName + XSLReportTemplateExtension;
        }
        else if (isXslEngine)
        {
          m_CurrentParamSet.CompoundReportTemplateXSL = string.Empty;
        }
        else
        {
          m_CurrentParamSet.CompoundReportTemplate = string.Empty;
        }

        templateName = isXslEngine ? m_CurrentParamSet.DAMethodReportTemplateXSL : m_CurrentParamSet.DAMethodReportTemplate;
        if (m_ComboDAMethodStyle.Items.Contains(templateName + REPORT_TEMPLATES_2007_EXTENSION))
        {
          m_ComboDAMethodStyle.SelectedItem = templateName + REPORT_TEMPLATES_2007_EXTENSION;
        }
        else if (m_ComboDAMethodStyle.Items.Contains(templateName + REPORT_TEMPLATES_EXTENSION))
        {
          m_ComboDAMethodStyle.SelectedItem = templateName + REPORT_TEMPLATES_EXTENSION;
        }
        else if (m_ComboDAMethodStyle.Items.Contains(templateName + XSLReportTemplateExtension))
        {
          m_ComboDAMethodStyle.SelectedItem = templateName + XSLReportTemplateExtension;
        }
        else if (isXslEngine)
        {
          m_CurrentParamSet.DAMethodReportTemplateXSL = string.Empty;
        }
        else
        {
          m_CurrentParamSet.DAMethodReportTemplate = string.Empty;
        }

        // The acquisition-method combo is matched only with the .rdlc extension and ignores the
        // engine.
        if (m_ComboAcqMethodStyle.Items.Contains(m_CurrentParamSet.AcqMethodReportTemplate + REPORT_TEMPLATES_RDL_EXTENSION))
        {
          m_ComboAcqMethodStyle.SelectedItem = m_CurrentParamSet.AcqMethodReportTemplate + REPORT_TEMPLATES_RDL_EXTENSION;
        }
        else
        {
          m_CurrentParamSet.AcqMethodReportTemplate = string.Empty;
        }
      }
    }

    /// <summary>
    /// Brings every control in line with the current set while handlers are off, so setting
    /// Checked, Text and selections does not write back. Without a current set, nothing is touched
    /// and handlers stay as they were.
    /// </summary>
    private void PopulateUIControl()
    {
      // Populate comboboxes
      if (null != m_CurrentParamSet)
      {
        DisableEventHanders();
        ReportTemplateEngine engineID = m_CurrentParamSet.PSetAvailableReportTemplates.Engine;
        bool isXslEngine = (ReportTemplateEngine.XSL == engineID);

        // Setting both buttons here while handlers are detached keeps
        // m_radioButtonXSL_CheckedChanged from re-entering.
        m_radioButtonXSL.Checked = isXslEngine;             // Excel Engine, radioButtonXSL unchecked.
        m_radioButtonExcel.Checked = !isXslEngine;          // XSL Engine, radioButtonExcel unchecked.

        // The XSL engine hides the folder box and moves the templates box up into its place. The
        // grid engine keeps it 78 pixels lower, below the folder box.
        m_GrpBoxTemplatePath.Visible = !isXslEngine;
        m_GrpBoxTemplates.Top = m_GrpBoxTemplatePath.Top;
        if (!isXslEngine)
        {
          m_GrpBoxTemplates.Top += 78;
        }

        // Swapping tags makes combo edits write the engine-specific parameter, for example
        // "AnalysisReportTemplateXSL" under XSL.
        m_ComboUserStyle.Tag = isXslEngine ? "AnalysisReportTemplateXSL" : PSetReportTemplateSelection.KeyAnalysisReportTemplate;
        m_ComboDAMethodStyle.Tag = isXslEngine ? "QualitativeMethodReportTemplateXSL" : PSetReportTemplateSelection.KeyDAMethodReportTemplate;
        m_ComboCompoundStyle.Tag = isXslEngine ? PSetReportTemplateSelection.KeyCompoundReportTemplateXSL : PSetReportTemplateSelection.KeyCompoundReportTemplate;

        m_TxtBoxTemplDir.Text = m_CurrentParamSet.PSetAvailableReportTemplates.Path;
        // The combos are refilled only for an existing folder; clearing is left to
        // ValidateCurrentParameterSet, which empties them when the path parameter is invalid.
        if (Directory.Exists(m_TxtBoxTemplDir.Text))
        {
          FillReportStyles();
          SetTemplateComboSelectedItem();
        }

        EnableEventHanders();
      }
    }

    private void OnValueChange(object sender)
    {
      if (null != m_CurrentParamSet)
      {
        Control control = sender as Control;

        if ((null != control) && (null != control.Tag) && (control.Tag.ToString() != ""))
        {
          if (m_CurrentParamSet[control.Tag.ToString()].Equals(m_OriginalParamSet[control.Tag.ToString()]))
          {
            m_ChangeProvider.SetError(control, "");
            UIControlUtilities.SetToolTip(m_ToolTip, control, "");
            return;
          }
          else
          {
            UIControlUtilities.ClearIcons(control, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, m_ToolTip);
            string changeWarning = m_OriginalParamSet[control.Tag.ToString()].ValueString;
            m_ChangeProvider.SetError(control, string.Format(CultureInfo.CurrentUICulture, BaseUtilities.GetResourceString("ReportEngine_ChangeWarning", true), changeWarning));
            UIControlUtilities.SetToolTip(m_ToolTip, control, string.Format(CultureInfo.CurrentUICulture, BaseUtilities.GetResourceString("ReportEngine_ChangeWarning", true), changeWarning));
          }
        }
      }
    }

    private void CheckForChangesAndSetIcon()
    {
      // Errors are cleared first because ValidateCurrentParameterSet, run after this in every
      // caller, sets them again.
      m_ErrorProvider.Clear();

      bool isXslEngine = (ReportTemplateEngine.XSL == m_currentReportTypePSet.Engine);
      // The original folder is used so that the "was" text names the file as it existed for the
      // original template.
      string reportFolder = m_OriginalParamSet.ReportTemplateFolderPath;
      // The last text argument is the original value shown in the change tooltip, formatted as a
      // combo item would be, for example "Summary.xltx".
      UIControlUtilities.CheckForChangedParamAndSetIcon(m_CurrentParamSet, m_OriginalParamSet,
                                                        m_ComboUserStyle, m_ErrorProvider,
                                                        m_ChangeProvider, m_WarningProvider,
                                                        TemplateNameAndExtension(reportFolder,
                                                                                 isXslEngine ? m_OriginalParamSet.AnalysisReportTemplateXSL : m_OriginalParamSet.AnalysisReportTemplate),
                                                        m_ToolTip);
      UIControlUtilities.CheckForChangedParamAndSetIcon(m_CurrentParamSet, m_OriginalParamSet,
                                                        m_ComboCompoundStyle, m_ErrorProvider,
                                                        m_ChangeProvider, m_WarningProvider,
                                                        TemplateNameAndExtension(reportFolder,
                                                                                 isXslEngine ? m_OriginalParamSet.CompoundReportTemplateXSL : m_OriginalParamSet.CompoundReportTemplate),
                                                        m_ToolTip);
      UIControlUtilities.CheckForChangedParamAndSetIcon(m_CurrentParamSet, m_OriginalParamSet,
                                                        m_ComboDAMethodStyle, m_ErrorProvider,
                                                        m_ChangeProvider, m_WarningProvider,
                                                        TemplateNameAndExtension(reportFolder,
                                                                                isXslEngine ? m_OriginalParamSet.DAMethodReportTemplateXSL : m_OriginalParamSet.DAMethodReportTemplate),
                                                        m_ToolTip);
      UIControlUtilities.CheckForChangedParamAndSetIcon(m_CurrentParamSet, m_OriginalParamSet,
                                                        m_ComboAcqMethodStyle, m_ErrorProvider,
                                                        m_ChangeProvider, m_WarningProvider,
                                                        string.IsNullOrEmpty(m_OriginalParamSet.AcqMethodReportTemplate) ? Resources.TemplateEmpty
                                                          : m_OriginalParamSet.AcqMethodReportTemplate + REPORT_TEMPLATES_RDL_EXTENSION,
                                                        m_ToolTip);

      string path = m_OriginalParamSet.PSetAvailableReportTemplates.Path;
      // The folder path is compared on the nested available-templates sets, since the path
      // parameter lives there.
      UIControlUtilities.CheckForChangedParamAndSetIcon(m_CurrentParamSet.PSetAvailableReportTemplates, m_OriginalParamSet.PSetAvailableReportTemplates,
                                                        m_TxtBoxTemplDir, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, path,
                                                        m_ToolTip);

      ReportTemplateEngine origEngine = m_OriginalParamSet.PSetAvailableReportTemplates.Engine;
      ReportTemplateEngine currEngine = m_CurrentParamSet.PSetAvailableReportTemplates.Engine;
      // The engine is compared on the template sets rather than through a tagged parameter, and
      // the change icon goes on whichever button is now checked.
      if (origEngine != currEngine)
      {
        // For example, an original Grid engine with XSL now checked puts the Excel button's
        // caption into the tooltip of the XSL button.
        String originalValue = origEngine == ReportTemplateEngine.Grid ? m_radioButtonExcel.Text : m_radioButtonXSL.Text;
        RadioButton[] radioGroup = new RadioButton[] { m_radioButtonXSL, m_radioButtonExcel };

        // I need to display the change on whichever one is check: the opposite of the original.
        UIControlUtilities.SetChangeIconForCheckedRadioBtns(radioGroup, m_ErrorProvider, m_ChangeProvider, m_WarningProvider,
                                                            originalValue, m_ToolTip);
      }
      else
      {
        ClearIcons(m_radioButtonXSL);
        ClearIcons(m_radioButtonExcel);
      }
    }

    /// <summary>
    /// Formats a stored template name as a combo item by probing files in the given folder. Empty
    /// gives the TemplateEmpty text, and an existing .xltx wins, then .xslt, and otherwise .xlt is
    /// assumed.
    /// </summary>
    private static string TemplateNameAndExtension(string reportFolder, string originalTemplateName)
    {
      string comboItem = originalTemplateName;

      if (string.IsNullOrEmpty(originalTemplateName))
      {
        comboItem = Resources.TemplateEmpty;
      }
      else if (File.Exists(Path.Combine(reportFolder, originalTemplateName + REPORT_TEMPLATES_2007_EXTENSION)))
      {
        comboItem += REPORT_TEMPLATES_2007_EXTENSION;
      }
      else if (File.Exists(Path.Combine(reportFolder, originalTemplateName + XSLReportTemplateExtension)))
      {
        comboItem += XSLReportTemplateExtension;
      }
      else
      {
        comboItem += REPORT_TEMPLATES_EXTENSION;
      }

      return comboItem;
    }

    /// <summary>
    /// On success the shared helper updates providers across the key and control lists. On failure
    /// each invalid part is reported on its own control, and m_ErrorInfo is passed by ref so the
    /// message that ErrorMessage returns can be updated.
    /// </summary>
    private void ValidateCurrentParameterSet()
    {
      if (m_CurrentParamSet.Validate())
      {
        UIControlUtilities.SetErrorAndWarningProviderForControls(m_ListOfKeys, m_ListOfControls, m_ErrorProvider, m_WarningProvider);
      }
      else
      {
        // The folder is checked first on the nested template set; its errors go on the textbox.
        UIControlUtilities.ProcessInvalidParameter(m_CurrentParamSet.PSetAvailableReportTemplates, m_TxtBoxTemplDir, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, ref m_ErrorInfo, m_ToolTip);

        // If the path is not valid clear the report templates
        if (!m_CurrentParamSet.PSetAvailableReportTemplates[PSetAvailableReportTemplates.KeyPath].IsValid)
        {
          ClearStyleNames();
        }

        UIControlUtilities.ProcessInvalidParameter(m_CurrentParamSet, m_ComboAcqMethodStyle, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, ref m_ErrorInfo, m_ToolTip);
        UIControlUtilities.ProcessInvalidParameter(m_CurrentParamSet, m_ComboCompoundStyle, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, ref m_ErrorInfo, m_ToolTip);
        UIControlUtilities.ProcessInvalidParameter(m_CurrentParamSet, m_ComboDAMethodStyle, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, ref m_ErrorInfo, m_ToolTip);
        UIControlUtilities.ProcessInvalidParameter(m_CurrentParamSet, m_ComboUserStyle, m_ErrorProvider, m_ChangeProvider, m_WarningProvider, ref m_ErrorInfo, m_ToolTip);

      }
    }

    /// <summary>
    /// Clears only error-provider icons; change and warning icons are left for
    /// CheckForChangesAndSetIcon and validation to recompute.
    /// </summary>
    private void ResetErrorState()
    {
      m_ErrorProvider.SetError(m_ComboUserStyle, string.Empty);
      m_ErrorProvider.SetError(m_ComboDAMethodStyle, string.Empty);
      m_ErrorProvider.SetError(m_ComboAcqMethodStyle, string.Empty);
      m_ErrorProvider.SetError(m_TxtBoxTemplDir, string.Empty);
      m_ErrorProvider.SetError(m_ComboCompoundStyle, string.Empty);
      m_ErrorProvider.SetError(m_radioButtonExcel, string.Empty);
      m_ErrorProvider.SetError(m_radioButtonXSL, string.Empty);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Forwards clicks on the group boxes to this control's own OnMouseDown so that MouseDown
    /// subscribers also see them.
    /// </summary>
    private void OnMouseDownOnControl(object sender, MouseEventArgs e)
    {
      OnMouseDown(e);
    }

    /// <summary>
    /// Raised on each keypress in the folder textbox. ErrorProvider.GetError returns an empty
    /// string when no error is set, so the first branch runs only while an icon is showing.
    /// </summary>
    private void ThrowPartialDataChangeEvent(object sender, KeyPressEventArgs e)
    {
      Control senderControl = sender as Control;

      if (m_ErrorProvider.GetError(senderControl) != string.Empty ||
          m_WarningProvider.GetError(senderControl) != string.Empty)
      {
        // While an error or warning is shown, every keypress clears it and fires, regardless of
        // m_EventRaised.
        ClearIcons(senderControl);
        EventHelper.FireEventAsynchronously(m_PartialDataChangeEvent, new object[] { this, EventArgs.Empty });
        return;
      }

      // Otherwise the event fires once per session, until the ParameterSets setter clears the
      // flag.
      if (!m_EventRaised)
      {
        EventHelper.FireEventAsynchronously(m_PartialDataChangeEvent, new object[] { this, EventArgs.Empty });
        m_EventRaised = true;
      }
    }

    private void Combo_SelectedIndexChanged(object sender, EventArgs e)
    {
      ComboBox senderControl = sender as ComboBox;

      if (null != m_CurrentParamSet)
      {
        // The stored value is the text before the first dot, for example "Summary.xltx" becomes
        // "Summary"; empty text stores an empty string.
        string txt = senderControl.Text;
        string parsedValue = string.Empty;
        if (!string.IsNullOrEmpty(txt))
        {
          string[] Separators = { "." };
          string[] parsedString = txt.Trim().Split(Separators, System.StringSplitOptions.None);
          parsedValue = parsedString[0];
        }

        // The tag is the engine-specific key set by PopulateUIControl, and the parameter behind it
        // is assumed to be a StringParameter.
        string tag = senderControl.Tag.ToString();
        string templateName = m_CurrentParamSet[tag].ValueString;

        // Writing and refreshing happen only when the name differs, so reselecting the same
        // template leaves icons as they are.
        if (parsedValue != templateName)
        {
          (m_CurrentParamSet[tag] as StringParameter).Value = parsedValue;

          // Set the New change icon and warning if only if we have a change.
          CheckForChangesAndSetIcon();
          ValidateCurrentParameterSet();
        }
      }
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
      // Drives the warning timer started in SetReportTemplateFolderPath's failure path.
      UIControlUtilities.HandleTimerEvent(m_Timer);
    }

    private void OnTextBoxValidating(object sender, CancelEventArgs e)
    {
      TextBox txtBoxSender = sender as TextBox;

      // Unchanged text skips the apply step, so tabbing through the box does not rescan the
      // folder.
      if ((null != txtBoxSender) && (txtBoxSender.Text != m_CurrentParamSet.ReportTemplateFolderPath))
      {
        SetReportTemplateFolderPath(txtBoxSender.Text, e);
      }
    }

    private void OnBtnClicked(object sender, EventArgs e)
    {
      // The dialog is disposed by the using block whether or not the user confirms.
      using (FolderBrowserDialog fbDialog = new FolderBrowserDialog())
      {
        fbDialog.Description = BaseUtilities.GetResourceString("ReportTemplateSelectionControl_RepTemplateFolder1", true);
        fbDialog.SelectedPath = m_CurrentParamSet.PSetAvailableReportTemplates.Path;

        if (fbDialog.ShowDialog() == DialogResult.OK)
        {
          // Setting Text in code does not raise Validating, so the path is applied directly. The
          // null argument means this path has nothing to cancel.
          m_TxtBoxTemplDir.Text = fbDialog.SelectedPath;
          SetReportTemplateFolderPath(fbDialog.SelectedPath, null);
        }
      }
    }

    private void m_radioButtonXSL_CheckedChanged(object sender, EventArgs e)
    {
      // Guards against events fired before any parameter sets have been assigned.
      if (null == m_CurrentParamSet)
      {
        return;
      }

      // Both sets get the new engine so later reads of either one agree. PopulateUIControl then
      // re-tags and refills the combos for that engine, and the engine key moves to the checked
      // button, before the icons and validation are redone.
      DisableEventHanders();
      m_CurrentParamSet.PSetAvailableReportTemplates.Engine =
        m_radioButtonXSL.Checked ? ReportTemplateEngine.XSL : ReportTemplateEngine.Grid;
      m_currentReportTypePSet.Engine = m_CurrentParamSet.PSetAvailableReportTemplates.Engine;

      EnableEventHanders();

      PopulateUIControl();
      SetRadiobuttonTag();
      CheckForChangesAndSetIcon();
      ValidateCurrentParameterSet();
    }

    #endregion
  }
}
