using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace EMSPR.Common.Orc
{
    /// <summary>
    /// Text recognition of an uploaded document: the text of a PDF through poppler's pdftotext,
    /// that of an image through tesseract.
    /// </summary>
    public static class OcrHelper
    {
        /// <summary>
        /// The document's non-empty lines, trimmed; null when the file cannot be read.
        /// </summary>
        public static List<string> RecognizeOcr(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            bool pdf = path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);
            ProcessStartInfo start = new ProcessStartInfo(pdf ? "pdftotext" : "tesseract",
                pdf ? "-layout \"" + path + "\" -" : "\"" + path + "\" stdout")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8
            };
            try
            {
                using (Process process = Process.Start(start))
                {
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("OCR " + path + ": " + ex);
                return null;
            }
        }
    }
}
