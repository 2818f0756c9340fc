// Stand-in for the RZDCX DICOM toolkit: runs the dcmtk command-line tools that do its DICOM work.
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace rzdcxLib
{
    /// <summary>
    /// Runs the dcmtk tools (Debian package dcmtk) on a DICOM file
    /// </summary>
    internal static class Dcmtk
    {
        /// <summary>
        /// Runs a tool on a file
        /// </summary>
        /// <param name="Tool">The dcmtk program, e.g. dcm2xml</param>
        /// <param name="Options">The options given before the file name</param>
        /// <param name="FilePath">The DICOM file</param>
        /// <returns>What the tool wrote to its standard output</returns>
        public static byte[] Run(string Tool, string Options, string FilePath)
        {
            ProcessStartInfo info = new ProcessStartInfo(Tool, Options + " \"" + FilePath + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            using (Process process = Process.Start(info))
            using (MemoryStream output = new MemoryStream())
            {
                Task<string> errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();

                // A failed tool is reported as the COM toolkit reports its errors.
                if (process.ExitCode != 0)
                    throw new COMException(Tool + ": " + errors.Result.Trim());

                return output.ToArray();
            }
        }
    }
}
