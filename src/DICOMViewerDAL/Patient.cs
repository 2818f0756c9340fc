namespace DICOMViewerDAL
{
    /// <summary>
    /// The patient of a study
    /// </summary>
    public class Patient
    {
        public string PatientName { get; set; } = string.Empty;
        public string PatientSex { get; set; } = string.Empty;
        /// <summary>
        /// Birth date, as DICOM writes it (yyyyMMdd)
        /// </summary>
        public string PatientBirthDate { get; set; } = string.Empty;
    }
}
