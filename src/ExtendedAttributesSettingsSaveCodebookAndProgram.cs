/*
 * Writes task output to files the user picks in a Save dialog: an XElement is saved as an HTML
 * document, and SAS program text is written to a .sas file whose suggested name comes from
 * outMember and the current time. If the user cancels the dialog, nothing is written.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ExtendedAttributesCSharp
{
    public partial class ExtendedAttributesSettings
    {
        /// <summary>
        /// The whole element tree is serialized by XElement.Save, so XE should already be the
        /// complete document to store.
        /// </summary>
        public void SaveXHTMLToFileXE(XElement XE)
        {
            Stream myStream;
            var saveFileDialog1 = new SaveFileDialog
            {
                Filter = "html files (*.html)|*.html|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if ((myStream = saveFileDialog1.OpenFile()) != null)
                {
                    XE.Save(myStream);
                    myStream.Close();
                }
            }
        }

        public void SaveSASCode(string SAScode)
        {
            Stream myStream;
            var saveFileDialog1 = new SaveFileDialog();
            // A 12-hour clock with an AM/PM marker, to the second, so repeated saves suggest
            // different names.
            string format = "yyyy_M_dd_hh_mm_ss_tt";

            saveFileDialog1.DefaultExt = "sas";
            saveFileDialog1.FileName = "make_" + outMember + System.DateTime.Now.ToString(format);
            saveFileDialog1.Filter = "sas files (*.sas)|*.sas|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if ((myStream = saveFileDialog1.OpenFile()) != null)
                {
                    // Disposing the writer flushes the buffered code into the stream.
                    using (var sw = new StreamWriter(myStream))
                    {
                        sw.Write(SAScode);
                    }
                    myStream.Close();
                }
            }
        }
    }
}
