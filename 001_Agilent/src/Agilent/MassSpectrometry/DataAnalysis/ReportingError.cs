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
		[DisplayTextResource("ReportingError_1")]
		PDFPluginNotInstalled = 1,
		
		/// <summary>
		/// 2 - error office 2007 not installed
		/// </summary>
		[DisplayTextResource("ReportingError_2")]
		Office2007NotInstalled = 2,
		
		/// <summary>
		/// 3 - error when downloading save as pdf plug in
		/// </summary>
		[DisplayTextResource("ReportingError_SaveAsPDFDownloadURL")]
		SaveAsPDFDownloadURL = 3,

		/// <summary>
		/// 4 - error when exporting to pdf failed
		/// </summary>
		[DisplayTextResource("ReportingError_4")]
		ExportToPDFNotSuccessful = 4,

		/// <summary>
		/// 5 - error: transformation was not successful
		/// </summary>
		[DisplayTextResource("ReportingError_5")]
		TransformNotSuccessful_0 = 5,

		/// <summary>
		/// 6 - Adobe Reader not installed 
		/// </summary>
		[DisplayTextResource("ReportingError_6")]
		AdobeReaderMissing = 6,

        /// <summary>
        /// 7 - printing the pdf was not successful
		/// </summary>
		[DisplayTextResource("ReportingError_7")]
		PrintPDFNotSuccessful_0 = 7,

		/// <summary>
		/// 8 - Export PDF XML parsing error 
		/// </summary>
        [DisplayTextResource("ReportingError_8")]
        XmlExceptionExportPDF_0_1 = 8,

		/// <summary>
		/// 9 - xslt transformation exception: exception occured during transformation
		/// </summary>
        [DisplayTextResource("ReportingError_9")]
        XsltExceptionTransform_0_1 = 9,

				/// <summary>
		/// 10 - xslt transformation exception: an exception occurred while creating the result directory
		/// </summary>
		[DisplayTextResource("ReportingError_10")]
		TransformOutputFolderInvalid_0 = 10,

		/// <summary>
		/// 11 - xslt transformation exception: the result directory was not found and could not be created automatically 
		/// </summary>
		[DisplayTextResource("ReportingError_11")]
		TransformOutputFolderNotCreated_0 = 11,
	}
}
