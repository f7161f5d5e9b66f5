/*
 * Checks the statistics, DDI 3.2 export and XHTML codebook that the task builds for the example
 * server's STUDY.SURVEY table. Each test drives the dialog through Harness.InDialog, which runs
 * the given steps from a timer and then presses OK, and reads the results from the dialog's
 * Settings afterwards. Buttons that open a save dialog are pressed through ClickAndDismiss, so
 * that the modal loop goes on.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ExtendedAttributesCSharp;
using Xunit;

namespace ExtendedAttributes.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// DDI 3.2 schema namespaces; every element query below must carry one.
        /// </summary>
        private static readonly XNamespace l = "ddi:logicalproduct:3_2";
        private static readonly XNamespace r = "ddi:reusable:3_2";
        private static readonly XNamespace pi = "ddi:physicalinstance:3_2";

        /// <summary>
        /// Keys are packed by the settings' own PackVarAttrKey, so lookups match however it joins
        /// variable and key.
        /// </summary>
        private static string Stat(ExtendedAttributesForm dialog, string variable, string key)
        {
            return (string)dialog.Settings.hashVarStats[dialog.Settings.PackVarAttrKey(variable, key)];
        }

        /// <summary>
        /// Invariant culture, so "49.3" reads as 49.3 whatever the thread's culture.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void StatisticsAreTheOnesOfTheRows()
        {
            // Statistics are loaded inside the dialog, before OK is pressed.
            var dialog = Harness.InDialog(Harness.NewTask(), f => Harness.Find<Button>(f, "btnLoadStatistics").PerformClick());

            Assert.True(dialog.Settings.StatisticsLoaded);
            // WEIGHT: continuous, one value missing
            Assert.Equal("7", Stat(dialog, "WEIGHT", "ValidCases"));
            Assert.Equal("1", Stat(dialog, "WEIGHT", "InvalidCases"));
            // Compared to 9 decimal places, since the mean 488.5 / 7 = 69.785714... has no exact
            // short form.
            Assert.Equal(49.3, Number(Stat(dialog, "WEIGHT", "Minimum")), 9);
            Assert.Equal(90.1, Number(Stat(dialog, "WEIGHT", "Maximum")), 9);
            Assert.Equal(488.5 / 7, Number(Stat(dialog, "WEIGHT", "Mean")), 9);
            // SEX: character categorical, frequencies by value
            Assert.Equal("5", Stat(dialog, "SEX", "F"));
            Assert.Equal("3", Stat(dialog, "SEX", "M"));
            // AGE has a format with ranges, so it is continuous; a date and an unformatted
            // character variable get no statistics
            Assert.Equal("15", Stat(dialog, "AGE", "Minimum"));
            // Collects the variable half of every packed key, to check which variables got any
            // statistic.
            var variables = new HashSet<string>();
            foreach (System.Collections.DictionaryEntry de in dialog.Settings.hashVarStats)
            {
                string variable, key;
                dialog.Settings.UnPackVarAttrKey((string)de.Key, out variable, out key);
                variables.Add(variable);
            }
            // Sorted first; NAME and VISITDT must have no entry.
            Assert.Equal(new[] { "AGE", "ID", "SEX", "WEIGHT" }, variables.OrderBy(v => v));
        }

        [Fact]
        public void DdiDescribesEveryVariable()
        {
            var dialog = Harness.InDialog(Harness.NewTask(), f =>
            {
                FormTests.Set(f, "{DATASET_Attribute}", "CopyRight", "(c) 2022 Example");
                Harness.Find<Button>(f, "btnLoadStatistics").PerformClick();
                // Arms the closing of the save dialog before pressing, because the press returns
                // only once that modal dialog closes.
                Harness.ClickAndDismiss(f, "btnDDI32");
            });

            XElement ddi = dialog.Settings.DDI32XmlDoc.Root;
            // ToDictionary throws on a repeated name, so each variable must be described once.
            Dictionary<string, XElement> variables = ddi.Descendants(l + "Variable")
                .ToDictionary(v => v.Element(l + "VariableName").Element(r + "String").Value);
            // Expected in column order, ID to VISITDT.
            Assert.Equal(new[] { "ID", "NAME", "SEX", "AGE", "WEIGHT", "VISITDT" }, variables.Keys);
            var representation = variables.ToDictionary(v => v.Key, v => v.Value.Element(l + "VariableRepresentation"));
            // Follows SEX's code list reference by ID; Single requires exactly one matching
            // CodeList.
            string codeList = representation["SEX"].Element(r + "CodeRepresentation").Element(r + "CodeListReference").Element(r + "ID").Value;
            XElement sexCodes = ddi.Descendants(l + "CodeList").Single(c => c.Element(r + "ID").Value == codeList);
            Assert.Equal(new[] { "F", "M" }, sexCodes.Elements(l + "Code").Select(c => c.Element(r + "Value").Value));
            Assert.NotNull(representation["AGE"].Element(r + "NumericRepresentationReference"));
            Assert.NotNull(representation["WEIGHT"].Element(r + "NumericRepresentation"));
            Assert.NotNull(representation["NAME"].Element(r + "TextRepresentation"));
            Assert.Equal("date", representation["VISITDT"].Element(r + "DateTimeRepresentation").Element(r + "DateTypeCode").Value);

            var labels = ddi.Descendants(l + "Category").Select(c => c.Element(r + "Label").Element(r + "Content").Value);
            // Subset takes the superset first: the five format labels must be among the category
            // labels.
            Assert.Subset(new HashSet<string>(labels), new HashSet<string> { "Female", "Male", "Minor", "Adult", "Senior" });

            // The same four variables that got statistics above.
            Assert.Equal(4, ddi.Descendants(pi + "StatisticalSummary").Single().Elements(pi + "VariableStatisticsReference").Count());
            // SEX = 'F' with its frequency 5 reaches the export as a category statistic.
            Assert.Contains(ddi.Descendants(pi + "VariableCategory"),
                c => c.Descendants(r + "Value").Single().Value == "F" && c.Descendants(pi + "Statistic").Single().Value == "5");
            Assert.Equal("(c) 2022 Example", ddi.Descendants(r + "Citation").Single().Element(r + "Copyright").Value);
            Assert.Contains("9.04.01M7P080520", ddi.Descendants(r + "SoftwareVersion").Select(v => v.Value));
        }

        [Fact]
        public void ASecondDdiExportReferencesItsOwnElements()
        {
            var documents = new List<XDocument>();
            Harness.InDialog(Harness.NewTask(), f =>
            {
                FormTests.Set(f, "{DATASET_Attribute}", "Embargo", "Until 2030");
                FormTests.Set(f, "SEX", "Embargo", "Until 2031");
                var settings = ((ExtendedAttributesForm)f).Settings;
                Harness.ClickAndDismiss(f, "btnDDI32");
                documents.Add(settings.DDI32XmlDoc);
                Harness.ClickAndDismiss(f, "btnDDI32");
                documents.Add(settings.DDI32XmlDoc);
            });

            XElement second = documents[1].Root;
            // The second export must build a new document.
            Assert.NotSame(documents[0], documents[1]);
            // Distinct IDs are counted, so two categories sharing an ID would leave the count
            // short.
            var categories = new HashSet<string>(second.Descendants(l + "Category").Select(c => c.Element(r + "ID").Value));
            Assert.Equal(5 + 28, categories.Count);
            // Each Code must point to a Category of this same document.
            Assert.All(second.Descendants(l + "Code"), c => Assert.Contains(c.Element(r + "CategoryReference").Element(r + "ID").Value, categories));
            var embargoes = new HashSet<string>(second.Descendants(r + "Embargo").Select(e => e.Element(r + "ID").Value));
            Assert.Equal(2, embargoes.Count);
            // each Embargo describes itself with the text that the user gave it
            Assert.Equal(new[] { "Until 2030", "Until 2031" },
                second.Descendants(r + "Embargo").Select(e => e.Element(r + "Description").Element(r + "Content").Value).OrderBy(v => v));
            // Single: exactly one EmbargoReference, pointing at one of this document's embargoes.
            Assert.Contains(second.Descendants(l + "EmbargoReference").Single().Element(r + "ID").Value, embargoes);
        }

        [Fact]
        public void CodebookListsEveryVariableAndTheFormats()
        {
            var dialog = Harness.InDialog(Harness.NewTask(), f => Harness.Find<Button>(f, "btnLoadStatistics").PerformClick());

            // Armed before the call, so that a form shown while building the codebook is closed
            // rather than waited on.
            Harness.Dismiss();
            // Parsing requires well-formed XML with a single root.
            XElement html = XElement.Parse(dialog.Settings.GetXHTMLCodeBook(dialog.Model.Consumer, dialog.logger));

            var heads = html.Descendants("p").Where(p => (string)p.Attribute("class") == "VariableHead").Select(p => p.Value.Trim());
            Assert.Equal(new[] { "1 Variable: ID", "2 Variable: NAME", "3 Variable: SEX", "4 Variable: AGE", "5 Variable: WEIGHT", "6 Variable: VISITDT" }, heads);
            var captions = html.Descendants("caption").Select(c => c.Value).ToList();
            // Matched exactly, the two spaces before the parenthesis included.
            Assert.Contains("List Name: SEXF  (Character Codelist SEXF_C)", captions);
            Assert.Contains("List Name: AGEGRP  (Numeric Ranges AGEGRP_N)", captions);
            Assert.Contains("Frequencies: SEX", captions);
            // each user format links to its table
            var ids = html.Descendants("div").Select(d => (string)d.Attribute("id"));
            // Substring(1) drops the '#' of each href; exactly these two links may exist, in any
            // order.
            Assert.Equal(new[] { "AGEGRP_N", "SEXF_C" }, html.Descendants("a").Select(a => ((string)a.Attribute("href")).Substring(1)).OrderBy(x => x));
            Assert.Subset(new HashSet<string>(ids), new HashSet<string> { "AGEGRP_N", "SEXF_C" });
            // A format table row: the quoted value, then its label.
            Assert.Contains(html.Descendants("tr"), tr => tr.Elements().Select(e => e.Value).SequenceEqual(new[] { "'F'", "Female" }));
        }
    }
}
