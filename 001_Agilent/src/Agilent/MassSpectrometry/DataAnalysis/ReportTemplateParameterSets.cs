using System;
using System.Collections.Generic;
using System.IO;

namespace Agilent.MassSpectrometry.DataAnalysis
{
  /// <summary>
  /// The program that fills a report template.
  /// </summary>
  public enum ReportTemplateEngine
  {
    Grid,
    XSL,
  }

  /// <summary>
  /// The kind of report a template makes; it decides the combo the template is listed in.
  /// </summary>
  public enum ReportStyleType
  {
    AnalysisLegacy,
    Qualitative,
    QualitativeCompound,
  }

  /// <summary>
  /// A report template known to the host: its name without extension and the kind of report.
  /// </summary>
  public interface IPSetReportTemplateDefinition
  {
    string TemplateName { get; }
    ReportStyleType ReportTemplate { get; }
  }

  public class ReportTemplateDefinition : IPSetReportTemplateDefinition
  {
    private readonly string m_TemplateName;
    private readonly ReportStyleType m_ReportTemplate;

    public ReportTemplateDefinition(string templateName, ReportStyleType reportTemplate)
    {
      m_TemplateName = templateName;
      m_ReportTemplate = reportTemplate;
    }

    public string TemplateName
    {
      get { return m_TemplateName; }
    }

    public ReportStyleType ReportTemplate
    {
      get { return m_ReportTemplate; }
    }
  }

  /// <summary>
  /// The engine chosen for reporting.
  /// </summary>
  public class PSetReportingType : ParameterSet
  {
    public const string KeyEngine = "Engine";

    private readonly Parameter m_Engine;

    public PSetReportingType()
    {
      m_Engine = AddParameter(new Parameter(KeyEngine, "Report engine", ReportTemplateEngine.Grid));
    }

    public ReportTemplateEngine Engine
    {
      get { return (ReportTemplateEngine)m_Engine.ObjectValue; }
      set { m_Engine.ObjectValue = value; }
    }
  }

  /// <summary>
  /// The template folder, the engine and the templates the host knows. Which of the templates
  /// are offered depends on the files in the folder.
  /// </summary>
  public class PSetAvailableReportTemplates : ParameterSet
  {
    #region Constants

    public const string KeyPath = "Path";

    private const string RDLExtension = ".rdlc";

    /// <summary>
    /// A folder holding at least one file with one of these extensions is a template folder.
    /// </summary>
    private static readonly string[] s_TemplateExtensions = { ".xlt", ".xltx", ".xslt", RDLExtension };

    #endregion

    #region Member Variables

    private readonly StringParameter m_Path;
    private readonly Parameter m_Engine;
    private readonly List<IPSetReportTemplateDefinition> m_Templates;

    #endregion

    #region Constructors

    /// <summary>
    /// path is also the default folder; the default engine is Grid.
    /// </summary>
    public PSetAvailableReportTemplates(string path, IEnumerable<IPSetReportTemplateDefinition> templates)
    {
      m_Path = AddParameter(new StringParameter(KeyPath, "Report template folder", path));
      m_Engine = AddParameter(new Parameter(PSetReportingType.KeyEngine, "Report engine", ReportTemplateEngine.Grid));
      m_Templates = new List<IPSetReportTemplateDefinition>(templates);
    }

    #endregion

    #region Properties

    public string Path
    {
      get { return m_Path.Value; }
      set { m_Path.Value = value; }
    }

    public ReportTemplateEngine Engine
    {
      get { return (ReportTemplateEngine)m_Engine.ObjectValue; }
      set { m_Engine.ObjectValue = value; }
    }

    public int CountTemplates
    {
      get { return m_Templates.Count; }
    }

    #endregion

    #region Functions

    /// <summary>
    /// Null when there is no template at index.
    /// </summary>
    public IPSetReportTemplateDefinition GetReportTemplate(int index)
    {
      return (index >= 0 && index < m_Templates.Count) ? m_Templates[index] : null;
    }

    /// <summary>
    /// The file names, with extension, of the acquisition method templates (.rdlc) in the folder.
    /// </summary>
    public List<string> GetRDLAcqMethodReportTemplate()
    {
      List<string> names = new List<string>();
      if (Directory.Exists(Path))
      {
        foreach (string file in Directory.GetFiles(Path))
        {
          if (string.Equals(System.IO.Path.GetExtension(file), RDLExtension, StringComparison.OrdinalIgnoreCase))
          {
            names.Add(System.IO.Path.GetFileName(file));
          }
        }
      }

      names.Sort(StringComparer.OrdinalIgnoreCase);
      return names;
    }

    public bool DoesFolderContainTemplates(string path)
    {
      if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
      {
        return false;
      }

      foreach (string file in Directory.GetFiles(path))
      {
        string extension = System.IO.Path.GetExtension(file);
        foreach (string templateExtension in s_TemplateExtensions)
        {
          if (string.Equals(extension, templateExtension, StringComparison.OrdinalIgnoreCase))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// The path is valid when it is a template folder.
    /// </summary>
    public override bool Validate()
    {
      m_Path.IsValid = DoesFolderContainTemplates(Path);
      m_Path.ErrorMessage = m_Path.IsValid ? null : "The report template folder does not exist or holds no report templates.";
      return base.Validate() && m_Path.IsValid;
    }

    #endregion
  }

  /// <summary>
  /// The template chosen for each kind of report, per engine, with the available templates
  /// nested in it. Template names are stored without extension; empty means none.
  /// </summary>
  public class PSetReportTemplateSelection : ParameterSet
  {
    #region Constants

    public const string KeyAnalysisReportTemplate = "AnalysisReportTemplate";
    public const string KeyDAMethodReportTemplate = "QualitativeMethodReportTemplate";
    public const string KeyAcqMethodReportTemplate = "AcqMethodReportTemplate";
    public const string KeyCompoundReportTemplate = "CompoundReportTemplate";
    public const string KeyCompoundReportTemplateXSL = "CompoundReportTemplateXSL";

    private const string KeyAnalysisReportTemplateXSL = "AnalysisReportTemplateXSL";
    private const string KeyDAMethodReportTemplateXSL = "QualitativeMethodReportTemplateXSL";

    #endregion

    private readonly PSetAvailableReportTemplates m_AvailableTemplates;

    #region Constructors

    /// <summary>
    /// Every template name starts, and defaults to, empty.
    /// </summary>
    public PSetReportTemplateSelection(PSetAvailableReportTemplates availableTemplates)
    {
      m_AvailableTemplates = availableTemplates;
      AddNestedSet(availableTemplates);

      AddParameter(new StringParameter(KeyAnalysisReportTemplate, "Analysis report template:", string.Empty));
      AddParameter(new StringParameter(KeyDAMethodReportTemplate, "Method report template:", string.Empty));
      AddParameter(new StringParameter(KeyAcqMethodReportTemplate, "Acquisition method template:", string.Empty));
      AddParameter(new StringParameter(KeyCompoundReportTemplate, "Compound report template:", string.Empty));
      AddParameter(new StringParameter(KeyAnalysisReportTemplateXSL, "Analysis report template:", string.Empty));
      AddParameter(new StringParameter(KeyDAMethodReportTemplateXSL, "Method report template:", string.Empty));
      AddParameter(new StringParameter(KeyCompoundReportTemplateXSL, "Compound report template:", string.Empty));
    }

    #endregion

    #region Properties

    public PSetAvailableReportTemplates PSetAvailableReportTemplates
    {
      get { return m_AvailableTemplates; }
    }

    public string ReportTemplateFolderPath
    {
      get { return m_AvailableTemplates.Path; }
    }

    public string AnalysisReportTemplate
    {
      get { return GetName(KeyAnalysisReportTemplate); }
      set { SetName(KeyAnalysisReportTemplate, value); }
    }

    public string AnalysisReportTemplateXSL
    {
      get { return GetName(KeyAnalysisReportTemplateXSL); }
      set { SetName(KeyAnalysisReportTemplateXSL, value); }
    }

    public string DAMethodReportTemplate
    {
      get { return GetName(KeyDAMethodReportTemplate); }
      set { SetName(KeyDAMethodReportTemplate, value); }
    }

    public string DAMethodReportTemplateXSL
    {
      get { return GetName(KeyDAMethodReportTemplateXSL); }
      set { SetName(KeyDAMethodReportTemplateXSL, value); }
    }

    public string CompoundReportTemplate
    {
      get { return GetName(KeyCompoundReportTemplate); }
      set { SetName(KeyCompoundReportTemplate, value); }
    }

    public string CompoundReportTemplateXSL
    {
      get { return GetName(KeyCompoundReportTemplateXSL); }
      set { SetName(KeyCompoundReportTemplateXSL, value); }
    }

    public string AcqMethodReportTemplate
    {
      get { return GetName(KeyAcqMethodReportTemplate); }
      set { SetName(KeyAcqMethodReportTemplate, value); }
    }

    #endregion

    private string GetName(string key)
    {
      return ((StringParameter)this[key]).Value;
    }

    private void SetName(string key, string name)
    {
      ((StringParameter)this[key]).Value = name;
    }
  }
}
