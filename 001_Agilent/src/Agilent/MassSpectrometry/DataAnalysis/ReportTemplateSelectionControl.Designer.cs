namespace Agilent.MassSpectrometry.DataAnalysis
{
    partial class ReportTemplateSelectionControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Agilent.MassSpectrometry.DataAnalysis.ReportTemplateSelectionControl));
            this.m_ComboUserStyle = new System.Windows.Forms.ComboBox();
            this.m_LabelUserStyle = new System.Windows.Forms.Label();
            this.m_ComboAcqMethodStyle = new System.Windows.Forms.ComboBox();
            this.m_LabelAcqMethodStyle = new System.Windows.Forms.Label();
            this.m_ComboDAMethodStyle = new System.Windows.Forms.ComboBox();
            this.m_LabelDAMethodStyle = new System.Windows.Forms.Label();
            this.m_TxtBoxTemplDir = new System.Windows.Forms.TextBox();
            this.m_BtnBrowse = new System.Windows.Forms.Button();
            this.m_GrpBoxTemplates = new System.Windows.Forms.GroupBox();
            this.m_ComboCompoundStyle = new System.Windows.Forms.ComboBox();
            this.m_LabelCompoundStyle = new System.Windows.Forms.Label();
            this.m_GrpBoxTemplatePath = new System.Windows.Forms.GroupBox();
            this.m_groupBoxReportingType = new System.Windows.Forms.GroupBox();
            this.m_radioButtonExcel = new System.Windows.Forms.RadioButton();
            this.m_radioButtonXSL = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.m_ChangeProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_WarningProvider)).BeginInit();
            this.m_GrpBoxTemplates.SuspendLayout();
            this.m_GrpBoxTemplatePath.SuspendLayout();
            this.m_groupBoxReportingType.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ComboUserStyle
            // 
            this.m_ComboUserStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ComboUserStyle.FormattingEnabled = true;
            resources.ApplyResources(this.m_ComboUserStyle, "m_ComboUserStyle");
            this.m_ComboUserStyle.Name = "m_ComboUserStyle";
            // 
            // m_LabelUserStyle
            // 
            resources.ApplyResources(this.m_LabelUserStyle, "m_LabelUserStyle");
            this.m_LabelUserStyle.Name = "m_LabelUserStyle";
            // 
            // m_ComboAcqMethodStyle
            // 
            this.m_ComboAcqMethodStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ComboAcqMethodStyle.FormattingEnabled = true;
            resources.ApplyResources(this.m_ComboAcqMethodStyle, "m_ComboAcqMethodStyle");
            this.m_ComboAcqMethodStyle.Name = "m_ComboAcqMethodStyle";
            // 
            // m_LabelAcqMethodStyle
            // 
            resources.ApplyResources(this.m_LabelAcqMethodStyle, "m_LabelAcqMethodStyle");
            this.m_LabelAcqMethodStyle.Name = "m_LabelAcqMethodStyle";
            // 
            // m_ComboDAMethodStyle
            // 
            this.m_ComboDAMethodStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ComboDAMethodStyle.FormattingEnabled = true;
            resources.ApplyResources(this.m_ComboDAMethodStyle, "m_ComboDAMethodStyle");
            this.m_ComboDAMethodStyle.Name = "m_ComboDAMethodStyle";
            // 
            // m_LabelDAMethodStyle
            // 
            resources.ApplyResources(this.m_LabelDAMethodStyle, "m_LabelDAMethodStyle");
            this.m_LabelDAMethodStyle.Name = "m_LabelDAMethodStyle";
            // 
            // m_TxtBoxTemplDir
            // 
            resources.ApplyResources(this.m_TxtBoxTemplDir, "m_TxtBoxTemplDir");
            this.m_TxtBoxTemplDir.Name = "m_TxtBoxTemplDir";
            // 
            // m_BtnBrowse
            // 
            resources.ApplyResources(this.m_BtnBrowse, "m_BtnBrowse");
            this.m_BtnBrowse.Name = "m_BtnBrowse";
            this.m_BtnBrowse.UseVisualStyleBackColor = true;
            // 
            // m_GrpBoxTemplates
            // 
            this.m_GrpBoxTemplates.Controls.Add(this.m_ComboCompoundStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_LabelCompoundStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_LabelUserStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_ComboUserStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_ComboAcqMethodStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_LabelAcqMethodStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_ComboDAMethodStyle);
            this.m_GrpBoxTemplates.Controls.Add(this.m_LabelDAMethodStyle);
            resources.ApplyResources(this.m_GrpBoxTemplates, "m_GrpBoxTemplates");
            this.m_GrpBoxTemplates.Name = "m_GrpBoxTemplates";
            this.m_GrpBoxTemplates.TabStop = false;
            // 
            // m_ComboCompoundStyle
            // 
            this.m_ComboCompoundStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ComboCompoundStyle.FormattingEnabled = true;
            resources.ApplyResources(this.m_ComboCompoundStyle, "m_ComboCompoundStyle");
            this.m_ComboCompoundStyle.Name = "m_ComboCompoundStyle";
            // 
            // m_LabelCompoundStyle
            // 
            resources.ApplyResources(this.m_LabelCompoundStyle, "m_LabelCompoundStyle");
            this.m_LabelCompoundStyle.Name = "m_LabelCompoundStyle";
            // 
            // m_GrpBoxTemplatePath
            // 
            this.m_GrpBoxTemplatePath.Controls.Add(this.m_TxtBoxTemplDir);
            this.m_GrpBoxTemplatePath.Controls.Add(this.m_BtnBrowse);
            resources.ApplyResources(this.m_GrpBoxTemplatePath, "m_GrpBoxTemplatePath");
            this.m_GrpBoxTemplatePath.Name = "m_GrpBoxTemplatePath";
            this.m_GrpBoxTemplatePath.TabStop = false;
            // 
            // m_groupBoxReportingType
            // 
            this.m_groupBoxReportingType.Controls.Add(this.m_radioButtonExcel);
            this.m_groupBoxReportingType.Controls.Add(this.m_radioButtonXSL);
            resources.ApplyResources(this.m_groupBoxReportingType, "m_groupBoxReportingType");
            this.m_groupBoxReportingType.Name = "m_groupBoxReportingType";
            this.m_groupBoxReportingType.TabStop = false;
            // 
            // m_radioButtonExcel
            // 
            resources.ApplyResources(this.m_radioButtonExcel, "m_radioButtonExcel");
            this.m_radioButtonExcel.Name = "m_radioButtonExcel";
            this.m_radioButtonExcel.TabStop = true;
            this.m_radioButtonExcel.UseVisualStyleBackColor = true;
            // 
            // m_radioButtonXSL
            // 
            resources.ApplyResources(this.m_radioButtonXSL, "m_radioButtonXSL");
            this.m_radioButtonXSL.Name = "m_radioButtonXSL";
            this.m_radioButtonXSL.TabStop = true;
            this.m_radioButtonXSL.UseVisualStyleBackColor = true;
            // 
            // ReportTemplateSelectionControl
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_groupBoxReportingType);
            this.Controls.Add(this.m_GrpBoxTemplatePath);
            this.Controls.Add(this.m_GrpBoxTemplates);
            resources.ApplyResources(this, "$this");
            this.Name = "ReportTemplateSelectionControl";
            this.Controls.SetChildIndex(this.m_GrpBoxTemplates, 0);
            this.Controls.SetChildIndex(this.m_GrpBoxTemplatePath, 0);
            this.Controls.SetChildIndex(this.m_groupBoxReportingType, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_ChangeProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_WarningProvider)).EndInit();
            this.m_GrpBoxTemplates.ResumeLayout(false);
            this.m_GrpBoxTemplates.PerformLayout();
            this.m_GrpBoxTemplatePath.ResumeLayout(false);
            this.m_GrpBoxTemplatePath.PerformLayout();
            this.m_groupBoxReportingType.ResumeLayout(false);
            this.m_groupBoxReportingType.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox m_ComboUserStyle;
        private System.Windows.Forms.Label m_LabelUserStyle;
        private System.Windows.Forms.ComboBox m_ComboAcqMethodStyle;
        private System.Windows.Forms.Label m_LabelAcqMethodStyle;
        private System.Windows.Forms.ComboBox m_ComboDAMethodStyle;
        private System.Windows.Forms.Label m_LabelDAMethodStyle;
        private System.Windows.Forms.TextBox m_TxtBoxTemplDir;
        private System.Windows.Forms.Button m_BtnBrowse;
        private System.Windows.Forms.GroupBox m_GrpBoxTemplates;
        private System.Windows.Forms.GroupBox m_GrpBoxTemplatePath;
        private System.Windows.Forms.ComboBox m_ComboCompoundStyle;
        private System.Windows.Forms.Label m_LabelCompoundStyle;
        private System.Windows.Forms.GroupBox m_groupBoxReportingType;
        private System.Windows.Forms.RadioButton m_radioButtonExcel;
        private System.Windows.Forms.RadioButton m_radioButtonXSL;

    }
}
