using System;
using System.Windows.Forms;
using SAS.Shared.AddIns;
using SAS.Tasks.Toolkit;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;


namespace ExtendedAttributesCSharp
{
    [InputRequired(InputResourceType.Table)]
    [ClassId("A58DEE5F-1008-4F14-AA95-9A32B436A394")]
    [Version(4.2)]
    public class ExtendedAttributes : SasTask
    {
        ExtendedAttributesSettings settings;
        /// <summary>
        /// The form is created once per task instance and reused on every Show, so its state and
        /// logger persist between openings.
        /// </summary>
        ExtendedAttributesForm dlg = new ExtendedAttributesForm();

        public ExtendedAttributes()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.ProcsUsed = "Datasets Contents";
            this.ProductsRequired = "Base";
            this.RequiresData = true;
            this.TaskCategory = "Standardized Metadata";
            this.TaskDescription = "Test of Concept - Controlled Cocabulary for Variables Metadata";
            this.TaskName = "Extended Attributes";
        }

        /// <summary>
        /// This method is called after this task UI is instantiated, but before Show
        /// </summary>
        /// <returns>True if success, False if failure</returns>
        public override bool Initialize()
        {
            // Fresh settings for a new task; RestoreStateFromXml replaces them when the task comes
            // from a saved flow.
            settings = new ExtendedAttributesSettings();

            return true;
        }

        /// <summary>
        /// The show method is called when the user wants to view the UI for the task.
        /// If the task is already showing, the implementation should make the UI active.
        /// </summary>
        /// <param name="Owner">Parent window</param>
        /// <returns>ShowResult.ShowNoReturn or ShowResult.NotShowing</returns>
        public override ShowResult Show(IWin32Window Owner)
        {
            // Model and settings are reassigned on each Show because RestoreStateFromXml may have
            // replaced the settings object since the last call.
            dlg.Model = this;
            dlg.Text = string.Format("Explore or Set Extended Attributes  ");
            dlg.Settings = settings;

            // Only OK counts as a completed run; any other result tells the host the task is not
            // showing.
            if (DialogResult.OK == dlg.ShowDialog(Owner))
            {
                return ShowResult.ShowNoReturn;
            }
            return ShowResult.NotShowing;
        }


        public string Server { get; set; }

        /// <summary>
        /// This method is called when the user saves a program flow. It serializes any information needed 
        /// to save the state of the program to then be restored later.
        /// </summary>
        /// <returns>An xml string containing all the state about this task necessary to restore in the flow</returns>
        public override string GetXmlState()
        {
            return settings.ToXml();
        }

        /// <summary>
        /// This method is called when this task is restored from a saved program flow.
        /// The implementation should deserialize the xml so the user will see the same
        /// settings they selected before.
        /// </summary>
        /// <param name="xmlState"></param>
        public override void RestoreStateFromXml(string xmlState)
        {
            settings = new ExtendedAttributesSettings();
            // FromXml runs on a new object, so values from an earlier state are not carried over.
            settings.FromXml(xmlState);
        }

        /// <summary>
        /// This method is called when the Task needs to determine what SAS code should actually be executed.
        /// It is also called when the user clicks the Generate SAS code button.
        /// In most cases tasks do not want to show this button because it is confusing to the user.
        /// </summary>
        /// <returns>SAS Code</returns>
        public override string GetSasCode()
        {
            try
            {
                // The contents listing of the active table always comes before the generated
                // attribute code.
                return string.Format(" /*   task complete */" +
                                     " title 'Original Dataset Contents'; \n" +
                                     " proc contents data = {0}.{1}; run;\n" +
                                     " {2} \n" +
                                     " /*   */",
                                    Consumer.ActiveData.Library,
                                    Consumer.ActiveData.Member,
                                    settings.GetCompleteSasProgram(Consumer, dlg.logger)
                                    );
            }
            catch (Exception ex)
            {
                // Errors are logged through the form's logger and a program that only writes the
                // error to the SAS log is returned, so the host gets harmless code rather than an
                // exception, and the failed run shows an ERROR.
                dlg.logger.ErrorFormat(" Exception caught in GetSASCode {0}", ex.Message);
                return string.Format(" data _null_; putlog 'ERROR: Exception generated in GetSasCode: {0}'; run;", ex.Message.Replace("'", "''"));

            }
        }

        /// <summary>
        /// This implementation tells you how many data objects should be added to the Data Pool 
        /// when this task is run.
        /// </summary>
        public override int OutputDataCount
        {
            // Returns -1 rather than a fixed count of output data objects.
            get { return -1; }
        }
    }
}
