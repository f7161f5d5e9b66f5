/*
 * Drives the task's dialog as a user would, finding controls by name and acting from a timer that
 * Harness.OnNextForm arms before the modal Show, then checks what reaches the settings, the SAS
 * program and the restored state. Set stores one attribute value and is shared with ExportTests.
 */
using System.Linq;
using System.Windows.Forms;
using ExtendedAttributesCSharp;
using SAS.Shared.AddIns;
using Xunit;

namespace ExtendedAttributes.Tests
{
    public class FormTests
    {
        [Fact]
        public void DialogListsTheColumnsAndCancelIsNotARun()
        {
            var task = Harness.NewTask();
            string[] variables = null;
            string outMember = null;
            // Armed before Show, which runs the dialog modally and returns only once it closes.
            Harness.OnNextForm(f =>
            {
                variables = Harness.Find<ListBox>(f, "lstVariables").Items.Cast<string>().ToArray();
                outMember = Harness.Find<TextBox>(f, "txtOutMember").Text;
                Harness.Find<Button>(f, "btnCancel").PerformClick();
            });

            // Cancel reports NotShowing.
            Assert.Equal(ShowResult.NotShowing, task.Show(null));
            // The dataset pseudo-variable first, then the columns in table order.
            Assert.Equal(new[] { "{DATASET_Attribute}", "ID", "NAME", "SEX", "AGE", "WEIGHT", "VISITDT" }, variables);
            // The default output member must differ from the source member.
            Assert.NotEqual("SURVEY", outMember);
        }

        [Fact]
        public void AttributesSetInTheDialogReachTheProgram()
        {
            var task = Harness.NewTask();
            ExtendedAttributesForm dialog = null;
            Harness.OnNextForm(f =>
            {
                dialog = (ExtendedAttributesForm)f;
                Set(f, "{DATASET_Attribute}", "Abstract", "A small survey");
                Set(f, "WEIGHT", "MeasurementUnits", "kg");
                // An empty value is stored as "" and written as a REMOVE statement.
                Set(f, "SEX", "Notes", "");
                Harness.Find<Button>(f, "btnOK").PerformClick();
            });

            Assert.Equal(ShowResult.ShowNoReturn, task.Show(null));
            var attrs = dialog.Settings.hashVarAttrs;
            Assert.Equal("A small survey", attrs[dialog.Settings.PackVarAttrKey("{DATASET_Attribute}", "Abstract")]);
            Assert.Equal("", attrs[dialog.Settings.PackVarAttrKey("SEX", "Notes")]);
            // Goes through Harness so that GetSasCode's save dialog is closed.
            string code = Harness.SasCode(task);
            Assert.Contains("XATTR SET DS Abstract='A small survey' ;", code);
            Assert.Contains("XATTR SET VAR WEIGHT (MeasurementUnits='kg') ;", code);
            Assert.Contains("XATTR REMOVE Var SEX (Notes) ;", code);
        }

        [Fact]
        public void DialogShowsARestoredState()
        {
            var task = Harness.NewTask();
            Harness.InDialog(task, f => Set(f, "SEX", "Concept", "Sex at birth"));
            // The saved XML is edited as text, so the next dialog must show the restored value,
            // not the one typed.
            task.RestoreStateFromXml(task.GetXmlState().Replace("Sex at birth", "Sex as recorded"));

            string[] listed = null;
            string shown = null, attribute = null;
            Harness.OnNextForm(f =>
            {
                var set = Harness.Find<ListBox>(f, "lstSetAttributes");
                listed = set.Items.Cast<string>().ToArray();
                // Selecting the first set attribute loads its name and value into the editing
                // controls.
                set.SelectedIndex = 0;
                attribute = (string)Harness.Find<ComboBox>(f, "cboAttributes").SelectedItem;
                shown = Harness.Find<TextBox>(f, "txtValue").Text;
                Harness.Find<Button>(f, "btnCancel").PerformClick();
            });
            // Show blocks until the callback presses Cancel.
            task.Show(null);

            Assert.Equal(new[] { "SEX: Concept = Sex as recorded" }, listed);
            Assert.Equal("Concept", attribute);
            Assert.Equal("Sex as recorded", shown);
        }

        /// <summary>
        /// Selects variable and attribute, types the value, then presses Set to store it.
        /// </summary>
        internal static void Set(Form f, string variable, string attribute, string value)
        {
            Harness.Find<ListBox>(f, "lstVariables").SelectedItem = variable;
            Harness.Find<ComboBox>(f, "cboAttributes").SelectedItem = attribute;
            Harness.Find<TextBox>(f, "txtValue").Text = value;
            Harness.Find<Button>(f, "btnSet").PerformClick();
        }
    }
}
