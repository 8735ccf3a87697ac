using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace obraRen
{
    /// <summary>
    /// Marked ComVisible so its public methods can be called through COM.
    /// </summary>
    [ComVisible(true)]
    public class ScriptObject
    {
        #region Methods

        /// <summary>
        /// Expects text like "{'q1':true,'q2':5}", which gives q1 = true and q2 = 5. Key quotes are
        /// stripped, and values are kept as they are; a comma or colon inside a quoted value stays
        /// part of it. A repeated key makes Dictionary.Add throw.
        /// </summary>
        public void SaveForm(string name, string values)
        {
            Dictionary<string, string> formContent = new Dictionary<string, string>();
            values = values.Trim(new char[] { '{', '}' });
            // A comma separates entries only where an even number of quotes follows it.
            string[] elementsList = Regex.Split(values, ",(?=(?:[^']*'[^']*')*[^']*$)");

            foreach (var element in elementsList)
            {
                string[] questionElements = element.Split(new char[] { ':' }, 2);
                formContent.Add(questionElements[0].Trim('\''), questionElements[1]);

            }
            ExportToFile(name, formContent);
        }

        public void ExportToFile(string name, Dictionary<string, string> formContent)
        {
            // Only a bare file name is accepted. A name with a separator or ".." resolves outside
            // the temp folder and is refused.
            string tempFolder = Path.GetFullPath(Path.GetTempPath());
            string path = Path.GetFullPath(Path.Combine(tempFolder, name + ".txt"));
            string folder = Path.GetDirectoryName(path);
            if (folder == null || !string.Equals(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    tempFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The form name must be a plain file name.", "name");
            }

            foreach (var key in formContent.Keys)
            {

                // AppendAllText adds to any file already there with this name. Lines are written
                // in the dictionary's enumeration order.
                File.AppendAllText(path, key + " = " + formContent[key] + Environment.NewLine);

            }
            ProcessStartInfo info = new ProcessStartInfo(path) { UseShellExecute = true };
            // Opens the text file with the program Windows associates with its extension.
            Process.Start(info);
        }
        #endregion
    }
}
