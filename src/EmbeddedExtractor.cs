/*
 * Pulls embedded content out of DICOM objects loaded with the rzdcx library: the file extension
 * and raw bytes of an encapsulated document, and an HTML rendering of structured reports.
 * Extensions come from the Windows registry's MIME database and are cached for the life of the
 * process.
 */
using System.IO;
using DICOMCommon;
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using rzdcxLib;

namespace DICOMViewLibrary
{
    public class EmbeddedExtractor
    {
        private const int SOPClassUIDTag = 0x00080016;
        private const int EncapsulatedDocumentTag = 0x00420011;
        private const int MIMETypeOfEncapsulatedDocumentTag = 0x00420012;

        /// <summary>
        /// Keyed by the full registry subkey path; a MIME type with no registry entry is cached as
        /// an empty string, so the registry is read once per type.
        /// </summary>
        private static Dictionary<string, string> MimeTypeToExtension = new Dictionary<string, string>();

        private static string ConvertMimeTypeToExtension(string mimeType)
        {
            string key = $@"MIME\Database\Content Type\{mimeType}";

            if (MimeTypeToExtension.TryGetValue(key, out var extension))
                return extension;

            using (RegistryKey mimeKey = Registry.ClassesRoot.OpenSubKey(key, false))
            {
                extension = mimeKey?.GetValue("Extension", null)?.ToString() ?? string.Empty;
            }
            MimeTypeToExtension[key] = extension;
            return extension;
        }

        public static string GetEmbeddedExtension(DCXOBJ dicomObject)
        {
            try
            {
                // Only objects with this SOP Class UID are looked up. Any other class, or any
                // exception such as a missing element, gives an empty extension.
                if (dicomObject.getElementByTag(SOPClassUIDTag).Value.ToString() ==
                    "1.2.840.10008.5.1.4.1.1.104.1")
                {
                    return ConvertMimeTypeToExtension(
                        dicomObject.getElementByTag(MIMETypeOfEncapsulatedDocumentTag).Value
                            .ToString());
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public static void SaveEmbeddedFile(DCXOBJ dicomObject, string FName)
        {
            // Writes the raw bytes of the encapsulated document element. FileMode.Create
            // overwrites an existing file, and failures are not caught.
            byte[] DocVal = (byte[])dicomObject.getElementByTag(EncapsulatedDocumentTag).ValueArray;

            using (System.IO.FileStream fs = new System.IO.FileStream(FName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                fs.Write(DocVal, 0, DocVal.Length);
            }
        }

        public static bool IsSRReport(DCXOBJ dicomObject, out string ReportText)
        {
            // The out value is set first, so callers get an empty string whenever the method
            // returns false.
            ReportText = "";
            string SOPId = DCXFunctions.GetElementValueAsString(dicomObject, SOPClassUIDTag, false);

            // Only these three SOP Class UIDs are rendered; if rendering throws, the method
            // returns false.
            if (SOPId == "1.2.840.10008.5.1.4.1.1.88.11" ||
                SOPId == "1.2.840.10008.5.1.4.1.1.88.22" ||
                SOPId == "1.2.840.10008.5.1.4.1.1.88.33")
            {
                try
                {
                    DCXSR sr = new DCXSRClass();
                    sr.Object = dicomObject;
                    ReportText = sr.ToHtml();

                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }
    }
}
