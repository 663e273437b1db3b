/*
 * Strips characters that the platform forbids in file names, keeping all other characters in their
 * original order.
 */
using System;
using System.IO;
using System.Linq;

namespace Seltevik.App.Core
{
    public class FileNameHelper
    {
        /// <summary>
        /// Characters are removed, not replaced, so input made only of invalid characters yields an
        /// empty string. Null input throws.
        /// </summary>
        public static string SanitizeFileName(string input)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            string sanitized = new string(input.Where(c => !invalidChars.Contains(c)).ToArray());
            return sanitized;
        }
    }
}
