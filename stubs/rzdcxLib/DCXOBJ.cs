// Stand-in for the RZDCX toolkit's DCXOBJ: a DICOM object read through dcmtk's dcm2xml.
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace rzdcxLib
{
    /// <summary>
    /// A DICOM object: the data set of a file, or one item of a sequence
    /// </summary>
    public class DCXOBJ
    {
        /// <summary>
        /// The data set as dcm2xml writes it: one child per element or sequence
        /// </summary>
        private XElement _DataSet;

        /// <summary>
        /// The file the object was read from; null for a sequence item
        /// </summary>
        internal string FilePath;

        public DCXOBJ()
        {
        }

        internal DCXOBJ(XElement DataSet)
        {
            _DataSet = DataSet;
        }

        /// <summary>
        /// Reads the whole file once, binary values included
        /// </summary>
        /// <param name="fileName">The DICOM file</param>
        public void openFile(string fileName)
        {
            string xml = Encoding.UTF8.GetString(Dcmtk.Run("dcm2xml", "+M +Wb +Eb +U8", fileName));
            _DataSet = XDocument.Parse(xml).Root.Element("data-set");
            FilePath = fileName;
        }

        /// <summary>
        /// Finds an element of this object
        /// </summary>
        /// <param name="tag">The tag, group in the high 16 bits, e.g. 0x00200037</param>
        /// <returns>The element; a COMException when it is absent</returns>
        public DCXELM getElementByTag(int tag)
        {
            string key = string.Format("{0:x4},{1:x4}", (uint)tag >> 16, tag & 0xFFFF);
            XElement element = _DataSet?.Elements().FirstOrDefault(e => (string)e.Attribute("tag") == key);

            if (element == null)
                throw new COMException("Element (" + key + ") not found");

            return new DCXELM(element);
        }
    }
}
