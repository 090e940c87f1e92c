namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Reporting Error enum for displaying location specific message
    /// </summary>
    [DisplayTextResourceAssemblyAttribute("Agilent.MassSpectrometry.DataAnalysis.Properties.Resources")]
    public enum ReportingError
    {
        /// <summary>
        /// 0 - error unknown
        /// </summary>
        [DisplayTextResource("ReportingError_Unspecified")]
        Unspecified = 0,

		/// <summary>
		/// 1 - error pdf plugin not installed
		/// </summary>
		[DisplayTextResource("ReportingError_PDFPluginNotInstalled")]
		PDFPluginNotInstalled = 1,
		
		/// <summary>
		/// 2 - error office 2007 not installed
		/// </summary>
		[DisplayTextResource("ReportingError_Office2007NotInstalled")]
		Office2007NotInstalled = 2,
		
		/// <summary>
		/// 3 - error when downloading save as pdf plug in
		/// </summary>
		[DisplayTextResource("ReportingError_SaveAsPDFDownloadURL")]
		SaveAsPDFDownloadURL = 3,

		/// <summary>
		/// 4 - error when exporting to pdf failed
		/// </summary>
		[DisplayTextResource("ReportingError_ExportToPDFNotSuccessful")]
		ExportToPDFNotSuccessful = 4,

		/// <summary>
		/// 5 - error: transformation was not successful
		/// </summary>
		[DisplayTextResource("ReportingError_TransformNotSuccessful_0")]
		TransformNotSuccessful_0 = 5,

		/// <summary>
		/// 6 - Adobe Reader not installed 
		/// </summary>
		[DisplayTextResource("ReportingError_AdobeReaderMissing")]
		AdobeReaderMissing = 6,

        /// <summary>
        /// 7 - printing the pdf was not successful
		/// </summary>
		[DisplayTextResource("ReportingError_PrintPDFNotSuccessful_0")]
		PrintPDFNotSuccessful_0 = 7,

		/// <summary>
		/// 8 - Export PDF XML parsing error 
		/// </summary>
        [DisplayTextResource("ReportingError_XmlExceptionExportPDF")]
        XmlExceptionExportPDF_0_1 = 8,

		/// <summary>
		/// 9 - xslt transformation exception: exception occured during transformation
		/// </summary>
        [DisplayTextResource("ReportingError_XsltExceptionTransform")]
        XsltExceptionTransform_0_1 = 9,

				/// <summary>
		/// 10 - xslt transformation exception: an exception occurred while creating the result directory
		/// </summary>
		[DisplayTextResource("ReportingError_TransformOutputFolderInvalid_0")]
		TransformOutputFolderInvalid_0 = 10,

		/// <summary>
		/// 11 - xslt transformation exception: the result directory was not found and could not be created automatically 
		/// </summary>
		[DisplayTextResource("ReportingError_TransformOutputFolderNotCreated_0")]
		TransformOutputFolderNotCreated_0 = 11,
	}
}
