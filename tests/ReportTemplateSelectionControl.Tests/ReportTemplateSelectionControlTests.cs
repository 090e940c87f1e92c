/*
 * Tests a report-template selection control. Each test builds a temporary folder of template files
 * and hands the control two sets through its host interface: an original and a current template
 * selection, plus a reporting-type set. It then changes the combos, the folder box and the engine
 * radio buttons, and checks the current sets, the listed items, and the change, error and warning
 * texts. The constructor creates a fresh folder tree, form and probe for each test, and Dispose
 * removes them. HandSets must run before any interaction, because it is what fills the control.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis;
using Xunit;

namespace ReportTemplateSelectionControl.Tests
{
  /// <summary>
  /// Drives the control as a host does, through IParamControl, and as a user does, through its
  /// own combos, text box and radio buttons, in a form shown under X.
  /// </summary>
  public sealed class ReportTemplateSelectionControlTests : IDisposable
  {
    /// <summary>
    /// Exposes the icons the control shows.
    /// </summary>
    private sealed class Probe : Agilent.MassSpectrometry.DataAnalysis.ReportTemplateSelectionControl
    {
      /// <summary>
      /// Each accessor returns the text an error provider holds for a named child; an empty string
      /// means that provider shows no icon there.
      /// </summary>
      public string Change(string name) { return m_ChangeProvider.GetError(Get<Control>(name)); }
      public string Error(string name) { return m_ErrorProvider.GetError(Get<Control>(name)); }
      public string Warning(string name) { return m_WarningProvider.GetError(Get<Control>(name)); }
      /// <summary>
      /// Searches every nested child by Name and takes the first match; an unknown name throws
      /// IndexOutOfRangeException on the empty array.
      /// </summary>
      public T Get<T>(string name) where T : Control { return (T)Controls.Find(name, true)[0]; }
      /// <summary>
      /// Cast&lt;string&gt; throws if a combo holds anything but strings, so these assertions rely
      /// on the combos listing file names as plain strings.
      /// </summary>
      public string[] Items(string name) { return Get<ComboBox>(name).Items.Cast<string>().ToArray(); }
    }

    /// <summary>
    /// Child control names passed to Controls.Find, so each must equal a Name inside the control
    /// exactly.
    /// </summary>
    private const string Analysis = "m_ComboUserStyle", Compound = "m_ComboCompoundStyle", Method = "m_ComboDAMethodStyle",
                         Acq = "m_ComboAcqMethodStyle", Folder = "m_TxtBoxTemplDir";

    /// <summary>
    /// A GUID in "N" form (32 hex digits) gives each test instance its own tree, so runs never
    /// share files; Dispose deletes it recursively.
    /// </summary>
    private readonly string m_Root = Path.Combine(Path.GetTempPath(), "rtsc-" + Guid.NewGuid().ToString("N"));
    private readonly string m_Templates;
    private readonly Form m_Form = new Form();
    private readonly Probe m_Control = new Probe();
    private readonly IParamControl m_Host;
    /// <summary>
    /// Replaced by every HandSets call; tests read m_Current afterwards to see what the control
    /// wrote back.
    /// </summary>
    private PSetReportTemplateSelection m_Original, m_Current;
    /// <summary>
    /// Handed to the host as the second set; the engine radio buttons write its Engine.
    /// </summary>
    private readonly PSetReportingType m_CurrentType = new PSetReportingType();

    public ReportTemplateSelectionControlTests()
    {
      // Some names come with both a grid and an XSL extension so each engine has its own file;
      // notes.txt has no template extension and must never be listed.
      m_Templates = MakeFolder("Templates", "Summary.xltx", "Summary.xslt", "Batch.xlt", "Compound.xltx", "Compound.xslt",
                               "Method.xlt", "AcqMethod.rdlc", "AcqShort.rdlc", "notes.txt");
      // The same object as m_Control, viewed through the host interface so tests call its members
      // without casts.
      m_Host = m_Control;
      m_Form.Controls.Add(m_Control);
      // Showing the form matters for the Visible assertions, since a child reports Visible true
      // only while its parents are shown.
      m_Form.Show();
    }

    public void Dispose()
    {
      m_Form.Dispose();
      Directory.Delete(m_Root, true);
    }

    private string MakeFolder(string name, params string[] files)
    {
      // CreateDirectory also returns an existing folder; FullName is the exact string later
      // compared with the folder box text.
      string folder = Directory.CreateDirectory(Path.Combine(m_Root, name)).FullName;
      foreach (string file in files)
      {
        // Only the file names matter to the control; the content is filler.
        File.WriteAllText(Path.Combine(folder, file), "x");
      }
      return folder;
    }

    /// <summary>
    /// Builds a selection over four definitions, each with a style type, and sets every template
    /// field to a base name without extension; the acquisition template has only one field.
    /// </summary>
    private static PSetReportTemplateSelection Selection(string folder)
    {
      PSetReportTemplateSelection selection = new PSetReportTemplateSelection(new PSetAvailableReportTemplates(folder, new[]
      {
        new ReportTemplateDefinition("Summary", ReportStyleType.AnalysisLegacy),
        new ReportTemplateDefinition("Batch", ReportStyleType.AnalysisLegacy),
        new ReportTemplateDefinition("Compound", ReportStyleType.QualitativeCompound),
        new ReportTemplateDefinition("Method", ReportStyleType.Qualitative),
      }));
      selection.AnalysisReportTemplate = selection.AnalysisReportTemplateXSL = "Summary";
      selection.CompoundReportTemplate = selection.CompoundReportTemplateXSL = "Compound";
      selection.DAMethodReportTemplate = selection.DAMethodReportTemplateXSL = "Method";
      selection.AcqMethodReportTemplate = "AcqMethod";
      return selection;
    }

    /// <summary>
    /// Both sets come from the same definitions, so they start equal unless currentFolder points
    /// the current set somewhere else.
    /// </summary>
    private void HandSets(string currentFolder = null)
    {
      m_Original = Selection(m_Templates);
      m_Current = Selection(currentFolder ?? m_Templates);
      // The selection pair comes first and the reporting-type pair second, with a fresh set as the
      // engine's original, which Reset later restores.
      m_Host.ParameterSets = new[]
      {
        new PSetReferences { OriginalPSet = m_Original, CurrentPSet = m_Current },
        new PSetReferences { OriginalPSet = new PSetReportingType(), CurrentPSet = m_CurrentType },
      };
    }

    /// <summary>
    /// Calls a protected OnXxx method by reflection, matched on the exact argument type, so a
    /// CancelEventArgs finds OnValidating(CancelEventArgs); a name that matches nothing ends in a
    /// NullReferenceException from Invoke.
    /// </summary>
    private static void Raise(Control control, string method, EventArgs e)
    {
      control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
             .Invoke(control, new object[] { e });
    }

    /// <summary>
    /// Types text into the folder box and leaves it; returns whether leaving was cancelled.
    /// </summary>
    private bool TypeFolder(string text)
    {
      // Setting Text and then raising Validating imitates a user typing and tabbing away, without
      // needing focus.
      TextBox box = m_Control.Get<TextBox>(Folder);
      box.Text = text;
      CancelEventArgs e = new CancelEventArgs();
      Raise(box, "OnValidating", e);
      // True means the control refused the new text and kept focus.
      return e.Cancel;
    }

    private void Choose(string combo, string item)
    {
      m_Control.Get<ComboBox>(combo).SelectedItem = item;
    }

    [Fact]
    public void HostHandsSetsUserChoosesTemplateAndHostReadsIt()
    {
      HandSets();

      // The grid engine labels the first combo for analysis templates.
      Assert.Equal("Analysis report template:", m_Control.Get<Label>("m_LabelUserStyle").Text);
      Assert.Equal(m_Templates, m_Control.Get<TextBox>(Folder).Text);
      Assert.Equal("Summary.xltx", m_Control.Get<ComboBox>(Analysis).SelectedItem);
      Assert.True(m_Host.AreParameterSetsEqual());

      // Choosing a file stores its base name, so "Batch.xlt" becomes "Batch" in the current set.
      Choose(Analysis, "Batch.xlt");

      Assert.Equal("Batch", m_Current.AnalysisReportTemplate);
      // The change icon names the original file with its extension.
      Assert.Contains("Summary.xltx", m_Control.Change(Analysis));
      Assert.False(m_Host.AreParameterSetsEqual());
      Assert.True(m_Host.IsCurrentSetValid());

      // The acquisition method's original is named as its combo shows it.
      Choose(Acq, "AcqShort.rdlc");
      Assert.Contains("AcqMethod.rdlc", m_Control.Change(Acq));

      // Both combos must return to their originals; while either still differs the sets stay
      // unequal.
      Choose(Analysis, "Summary.xltx");
      Choose(Acq, "AcqMethod.rdlc");

      Assert.Equal(string.Empty, m_Control.Change(Analysis));
      Assert.True(m_Host.AreParameterSetsEqual());
    }

    [Fact]
    public void EachEngineListsItsOwnTemplates()
    {
      HandSets();
      // With the folder group shown, the templates group sits 78 pixels below it; when XSL hides
      // the folder group, it moves up to the same Top.
      GroupBox folderGroup = m_Control.Get<GroupBox>("m_GrpBoxTemplatePath"), templates = m_Control.Get<GroupBox>("m_GrpBoxTemplates");

      // Grid: .xltx where that file is there, else .xlt whether or not it is; the .rdlc files always.
      Assert.Equal(new[] { "Summary.xltx", "Batch.xlt" }, m_Control.Items(Analysis));
      Assert.Equal(new[] { "Method.xlt" }, m_Control.Items(Method));
      Assert.Equal(new[] { "AcqMethod.rdlc", "AcqShort.rdlc" }, m_Control.Items(Acq));
      Assert.Equal(folderGroup.Top + 78, templates.Top);

      // Checking the radio button fires its change handling, which writes the engine into
      // m_CurrentType.
      m_Control.Get<RadioButton>("m_radioButtonXSL").Checked = true;

      Assert.Equal(ReportTemplateEngine.XSL, m_CurrentType.Engine);
      Assert.False(folderGroup.Visible);
      Assert.Equal(folderGroup.Top, templates.Top);
      Assert.Equal(new[] { "Summary.xslt" }, m_Control.Items(Analysis));
      Assert.Equal(new[] { "Compound.xslt" }, m_Control.Items(Compound));
      // No Method.xslt exists, so the method list is empty and the current XSL method field is
      // cleared rather than kept.
      Assert.Empty(m_Control.Items(Method));
      Assert.Equal(string.Empty, m_Current.DAMethodReportTemplateXSL);
      // Acquisition templates are listed alike under both engines.
      Assert.Equal(new[] { "AcqMethod.rdlc", "AcqShort.rdlc" }, m_Control.Items(Acq));
      // The change text on the XSL button names the original engine's label.
      Assert.Contains("Excel", m_Control.Change("m_radioButtonXSL"));

      m_Control.Get<RadioButton>("m_radioButtonExcel").Checked = true;

      Assert.True(folderGroup.Visible);
      // Switching back restores the grid selection that was shown before.
      Assert.Equal("Compound.xltx", m_Control.Get<ComboBox>(Compound).SelectedItem);
      // Concatenating both texts checks that both are empty in one assertion.
      Assert.Equal(string.Empty, m_Control.Change("m_radioButtonXSL") + m_Control.Change("m_radioButtonExcel"));
    }

    [Fact]
    public void FolderWithoutTemplatesIsRejectedAndAnotherTaken()
    {
      HandSets();
      // Has a grid Batch but no Summary, and one .rdlc file that differs from the originals.
      string other = MakeFolder("Other", "Batch.xltx", "Other.rdlc");
      int events = 0;
      // Interlocked keeps the count exact, since the test then polls it from this thread.
      m_Host.PartialDataChangeEvent += delegate { Interlocked.Increment(ref events); };

      // readme.txt is no template, so Validating is cancelled.
      Assert.True(TypeFolder(MakeFolder("Empty", "readme.txt")));

      // A refused folder reverts the box text and leaves the current set's path unchanged; only a
      // warning is shown.
      Assert.Equal(m_Templates, m_Control.Get<TextBox>(Folder).Text);
      Assert.Equal(m_Templates, m_Current.ReportTemplateFolderPath);
      Assert.NotEqual(string.Empty, m_Control.Warning(Folder));

      // Typing into the box again clears the warning and tells the host each time.
      Raise(m_Control.Get<TextBox>(Folder), "OnKeyPress", new KeyPressEventArgs('x'));
      Assert.Equal(string.Empty, m_Control.Warning(Folder));
      Raise(m_Control.Get<TextBox>(Folder), "OnKeyPress", new KeyPressEventArgs('y'));
      Raise(m_Control.Get<TextBox>(Folder), "OnKeyPress", new KeyPressEventArgs('z'));
      // Three key presses should yield exactly two events; SpinUntil polls for up to 2000 ms, then
      // the sleep gives a late third event time to arrive before the count is checked again.
      Assert.True(SpinWait.SpinUntil(() => events == 2, 2000));
      Thread.Sleep(200);
      Assert.Equal(2, events);

      Assert.False(TypeFolder(other));

      Assert.Equal(other, m_Current.ReportTemplateFolderPath);
      // Summary appears as .xlt although no such file exists there, and Batch as .xltx because
      // that file does.
      Assert.Equal(new[] { "Summary.xlt", "Batch.xltx" }, m_Control.Items(Analysis));
      Assert.Equal(new[] { "Other.rdlc" }, m_Control.Items(Acq));
      // AcqMethod does not exist in the new folder, so the acquisition choice is cleared to empty.
      Assert.Equal(string.Empty, m_Current.AcqMethodReportTemplate);
      // The folder's change text names the original folder.
      Assert.Contains(m_Templates, m_Control.Change(Folder));
      Assert.True(m_Host.IsCurrentSetValid());
    }

    [Fact]
    public void ResetAndDefaultRefillTheControl()
    {
      // Changes a template, the folder and the engine, so Reset must undo three kinds of change.
      HandSets();
      Choose(Analysis, "Batch.xlt");
      TypeFolder(MakeFolder("Other", "Other.xlt"));
      m_Control.Get<RadioButton>("m_radioButtonXSL").Checked = true;

      // Reset copies the originals back into the current sets and refills every widget from them.
      m_Host.Reset();

      Assert.True(m_Host.AreParameterSetsEqual());
      Assert.Equal(ReportTemplateEngine.Grid, m_CurrentType.Engine);
      Assert.True(m_Control.Get<RadioButton>("m_radioButtonExcel").Checked);
      Assert.Equal(m_Templates, m_Control.Get<TextBox>(Folder).Text);
      Assert.Equal("Summary.xltx", m_Control.Get<ComboBox>(Analysis).SelectedItem);
      Assert.Equal(string.Empty, m_Control.Change(Analysis) + m_Control.Change(Folder));

      // Default empties the template names but keeps the folder, so the lists stay filled with
      // nothing selected and every change icon names its original.
      m_Host.Default();

      Assert.Equal(string.Empty, m_Current.AnalysisReportTemplate + m_Current.AcqMethodReportTemplate);
      Assert.Null(m_Control.Get<ComboBox>(Analysis).SelectedItem);
      Assert.Equal(new[] { "Summary.xltx", "Batch.xlt" }, m_Control.Items(Analysis));
      Assert.Contains("Summary.xltx", m_Control.Change(Analysis));
      Assert.False(m_Host.AreParameterSetsEqual());
    }

    [Fact]
    public void PathThatIsNoTemplateFolderIsAnError()
    {
      // A folder holding one valid template, used to recover from the error below.
      string gone = MakeFolder("Gone", "Summary.xlt");
      // Only the current set points at a folder without templates, so the error comes from the
      // handed sets and not from typing.
      HandSets(MakeFolder("Empty", "readme.txt"));

      Assert.False(m_Host.IsCurrentSetValid());
      Assert.NotEqual(string.Empty, m_Host.ErrorMessage);
      Assert.NotEqual(string.Empty, m_Control.Error(Folder));
      Assert.Empty(m_Control.Items(Analysis));

      // Typing a valid folder clears the error and the host's message.
      Assert.False(TypeFolder(gone));
      Assert.Equal(string.Empty, m_Control.Error(Folder));
      Assert.True(m_Host.IsCurrentSetValid());
      Assert.Equal(string.Empty, m_Host.ErrorMessage);

      // Deleting the only template and forcing validation makes the control re-check the disk, so
      // the error returns although nothing was typed.
      File.Delete(Path.Combine(gone, "Summary.xlt"));
      m_Host.ForceValidation();

      Assert.NotEqual(string.Empty, m_Control.Error(Folder));
      Assert.False(m_Host.IsCurrentSetValid());
    }
  }
}
