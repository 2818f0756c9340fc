// Stand-in for the RZDCX toolkit's DCXELM: one element of a DICOM object read by dcm2xml.
using System;
using System.Linq;
using System.Xml.Linq;

namespace rzdcxLib
{
    /// <summary>
    /// A DICOM element
    /// </summary>
    public class DCXELM
    {
        /// <summary>
        /// The element or sequence node that dcm2xml wrote
        /// </summary>
        private XElement _Element;

        internal DCXELM(XElement Element)
        {
            _Element = Element;
        }

        /// <summary>
        /// The element's text, several values joined by '\'; for a sequence, its items as DCXOBJ[]
        /// </summary>
        public object Value
        {
            get
            {
                if (_Element.Name == "sequence")
                    return _Element.Elements("item").Select(item => new DCXOBJ(item)).ToArray();

                return _Element.Value;
            }
        }

        /// <summary>
        /// The bytes of OB and OW data, OW words little endian as the file holds them
        /// </summary>
        public object ValueArray
        {
            get
            {
                byte[] bytes = Convert.FromBase64String(_Element.Value);

                // dcm2xml writes OW words big endian.
                if ((string)_Element.Attribute("vr") == "OW")
                    for (int i = 0; i + 1 < bytes.Length; i += 2)
                        Array.Reverse(bytes, i, 2);

                return bytes;
            }
        }
    }
}
