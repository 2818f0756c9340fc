// Stand-in for the RZDCX toolkit's structured report classes, rendered by dcmtk's dsr2html.
using System.Text;

namespace rzdcxLib
{
    /// <summary>
    /// A DICOM structured report
    /// </summary>
    public interface DCXSR
    {
        /// <summary>
        /// The DICOM object holding the report
        /// </summary>
        DCXOBJ Object { get; set; }

        /// <summary>
        /// The report as an HTML page
        /// </summary>
        string ToHtml();
    }

    /// <summary>
    /// The structured report class, as the COM toolkit names it
    /// </summary>
    public class DCXSRClass : DCXSR
    {
        public DCXOBJ Object { get; set; }

        public string ToHtml()
        {
            return Encoding.UTF8.GetString(Dcmtk.Run("dsr2html", "+U8", Object.FilePath));
        }
    }
}
