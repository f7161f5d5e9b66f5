/*
 * Lets the user pick a file and saves an XML document to it, and builds HTML definition-list
 * entries as dt/dd pairs with CSS classes inside a given element. The second DefinitionListEntry
 * overload also appends an in-page link to the definition. Both overloads add nothing when the
 * attribute value is empty.
 */
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace ExtendedAttributesCSharp
{
    public partial class ExtendedAttributesSettings
    {
        public void SaveDDI32ToFile(XDocument XDoc)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
            // FilterIndex is 1-based, so the xml filter is preselected.
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            // Cancelling the dialog writes nothing.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                Stream myStream;
                if ((myStream = saveFileDialog.OpenFile()) != null)
                {
                    XDoc.Save(myStream);
                    myStream.Close();
                }
            }
        }

        private void DefinitionListEntry(XElement xeDL, string VariableAttribute, string Term, string Definition,
            string TermClass, string DefinitionClass)
        {
            // Only an empty string skips the entry; a null value is not equal to "" and still adds
            // the pair.
            if (VariableAttribute != "")
            {
                xeDL.Add(new XElement("dt", new XAttribute("class", TermClass), Term));
                xeDL.Add(new XElement("dd", new XAttribute("class", DefinitionClass), Definition));
            }
        }
        private void DefinitionListEntry(XElement xeDL, string VariableAttribute, string Term, string Definition,
            string TermClass, string DefinitionClass, string AnchorString)
        {
            if (VariableAttribute != "")
            {
                xeDL.Add(new XElement("dt", new XAttribute("class", TermClass), Term));
                // For AnchorString "Codes", the link's href is "#Codes" and its text " (see Codes
                // below) " follows the definition text.
                xeDL.Add(new XElement("dd", new XAttribute("class", DefinitionClass), Definition, new XElement("a",
          new XAttribute("href", $"#{AnchorString}"), $" (see {AnchorString} below) ")));
            }
        }
    }
}
