/*
 * Checks the SAS program and saved state that the task makes from a fixed XML state, restored by
 * Harness.NewTask into a task on the example server.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ExtendedAttributes.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// Five attributes: two with empty values, two on the dataset pseudo-variable, one with an
        /// apostrophe.
        /// </summary>
        private const string State = @"<ExtendedAttributesTask>
  <Version>2.1</Version>
  <OutMember>SURVEY_X</OutMember>
  <DatasetAttributeElements><DatasetAttributeElement>Title</DatasetAttributeElement></DatasetAttributeElements>
  <VariableAttributeElements><VariableAttributeElement>Concept</VariableAttributeElement></VariableAttributeElements>
  <XATTRs>
    <XATTR><XVariable>{DATASET_Attribute}</XVariable><XName>Title</XName><XValue>Health survey</XValue></XATTR>
    <XATTR><XVariable>SEX</XVariable><XName>Concept</XName><XValue>Sex at birth</XValue></XATTR>
    <XATTR><XVariable>AGE</XVariable><XName>Notes</XName><XValue></XValue></XATTR>
    <XATTR><XVariable>{DATASET_Attribute}</XVariable><XName>Creator</XName><XValue></XValue></XATTR>
    <XATTR><XVariable>NAME</XVariable><XName>Question</XName><XValue>What's your name?</XValue></XATTR>
  </XATTRs>
</ExtendedAttributesTask>";

        [Fact]
        public void SasCodeWritesTheAttributesToTheCopy()
        {
            string code = Harness.SasCode(Harness.NewTask(State));

            Assert.Contains("proc contents data = STUDY.SURVEY;", code);
            // The attributes go to a copy named by OutMember, made from the source table.
            Assert.Contains("data STUDY.SURVEY_X; set STUDY.SURVEY;", code);
            Assert.Contains("modify SURVEY_X ;", code);
            Assert.Contains("XATTR SET DS Title='Health survey' ;", code);
            Assert.Contains("XATTR SET VAR SEX (Concept='Sex at birth') ;", code);
            // Empty values become REMOVE statements; the dataset form has two spaces before the
            // name.
            Assert.Contains("XATTR REMOVE Var AGE (Notes) ;", code);
            Assert.Contains("XATTR REMOVE DS  Creator ;", code);
            // The apostrophe is doubled inside the single-quoted SAS string.
            Assert.Contains("XATTR SET VAR NAME (Question='What''s your name?') ;", code);
        }
    
        [Fact]
        public void SasCodeWithoutActiveDataWritesAnError()
        {
            var task = Harness.NewTask(State);
            ((Host.TaskConsumer)task.Consumer).ActiveData = null;

            // With no active data the program starts with a data _null_ step that writes an error
            // to the log.
            Assert.StartsWith("data _null_; putlog 'ERROR: ", task.GetSasCode().Trim());
        }

        [Fact]
        public void SavedStateRestoresInANewTask()
        {
            // Saved by one task, restored into a second, then saved again.
            string saved = Harness.NewTask(State).GetXmlState();

            XElement restored = XDocument.Parse(Harness.NewTask(saved).GetXmlState()).Root;

            // Version and OutMember survive the round trip unchanged.
            Assert.Equal("2.1", restored.Element("Version").Value);
            Assert.Equal("SURVEY_X", restored.Element("OutMember").Value);
            var attributes = restored.Element("XATTRs").Elements("XATTR")
                .Select(x => x.Element("XVariable").Value + "/" + x.Element("XName").Value + "=" + x.Element("XValue").Value)
                .OrderBy(x => x, System.StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "AGE/Notes=", "NAME/Question=What's your name?", "SEX/Concept=Sex at birth",
                "{DATASET_Attribute}/Creator=", "{DATASET_Attribute}/Title=Health survey" }, attributes);
        }
    }
}
