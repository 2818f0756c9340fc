namespace DICOMViewerDAL
{
    /// <summary>
    /// The study a series belongs to
    /// </summary>
    public class Study
    {
        public string StudyInstanceUID { get; set; } = string.Empty;
        public string StudyID { get; set; } = string.Empty;
        /// <summary>
        /// Study date, as DICOM writes it (yyyyMMdd)
        /// </summary>
        public string StudyDateTime { get; set; } = string.Empty;
        public string InstitutionName { get; set; } = string.Empty;
        /// <summary>
        /// The patient of the study
        /// </summary>
        public Patient PatientInfo { get; set; }
    }
}
