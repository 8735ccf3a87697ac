/*
 * Checks that the page's save call writes one "name = value" line per answer to a .txt file named
 * after the form in the temp folder. String values keep their single quotes, and a comma or colon
 * inside a string stays intact.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace ObraRen.Tests
{
    public class SaveFormTests
    {
        [Fact]
        public void PageAnswersAreWrittenToTheFormsFile()
        {
            var name = "obraRen-save-" + Guid.NewGuid().ToString("N");
            var path = Path.Combine(Path.GetTempPath(), name + ".txt");
            // The finally block removes the file even when the save or an assertion fails.
            try
            {
                try
                {
                    new obraRen.ScriptObject().SaveForm(name, "{'q1':true,'q2':5,'q3':'yes','q4':'yes, at 10:30'}");
                }
                catch (Win32Exception)
                {
                    // Opening the written file needs a program for .txt files, which a test machine may lack.
                }
                Assert.Equal(new[] { "q1 = true", "q2 = 5", "q3 = 'yes'", "q4 = 'yes, at 10:30'" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
