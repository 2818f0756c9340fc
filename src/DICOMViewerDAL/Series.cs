namespace DICOMViewerDAL
{
    /// <summary>
    /// The series an image file belongs to
    /// </summary>
    public class Series
    {
        /// <summary>
        /// The study of the series
        /// </summary>
        public Study StudyInfo { get; set; }

        /// <summary>
        /// Retrieves the series information
        /// </summary>
        /// <returns>This series</returns>
        public Series GetMyInfo()
        {
            return this;
        }
    }
}
