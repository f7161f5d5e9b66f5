/*
 * Lets the user set extended attributes on the active dataset and its variables, and keeps every
 * edit in the shared Settings object. The dataset itself appears as a pseudo-variable at the top
 * of the variable list. Each time the form becomes visible, ShowSettings fills in defaults and
 * reads the column names over OLE DB from work._columnMetadata on the assigned server. Choosing a
 * variable fills the attribute list, and choosing an attribute loads its stored value. Set stores
 * the value under PackVarAttrKey(variable, attribute). The buttons load statistics into
 * hashVarStats, read the SAS version before the DDI 3.2 export, and hand Model.Consumer and the
 * logger to the Settings export methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using SAS.Tasks.Toolkit;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;

namespace ExtendedAttributesCSharp
{
    /// <summary>
    /// The task's dialog: explores and sets the extended attributes of the active dataset and its
    /// variables in the Settings handed in by the task.
    /// </summary>
    public partial class ExtendedAttributesForm : Form
    {
        /// <summary>
        /// The log file that the logger writes to, in the user's temporary folder.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "ExtendedAttributesCSharp.log");

        /// <summary>
        /// Supplies Consumer, which gives the active dataset's library and member and the assigned
        /// server. It must be set before the form is shown, because the VisibleChanged handler
        /// reads it at once.
        /// </summary>
        public ExtendedAttributes Model { get; set; }
        /// <summary>
        /// The form writes edits straight into this object as they happen and keeps no copy of its
        /// own, so whatever the user typed is already in Settings when the form closes.
        /// </summary>
        public ExtendedAttributesSettings Settings { get; set; }
        /// <summary>
        /// Field initialisers run before the constructor body, so the logger exists before
        /// InitializeComponent wires any handler that uses it.
        /// </summary>
        public ILog logger = CreateLogger();

        // keys of hashVarAttrs in the order they are listed in lstSetAttributes
        private List<string> listedKeys = new List<string>();

        public ExtendedAttributesForm()
        {
            // Only creates and wires the controls. Settings are read later, when the form becomes
            // visible, so Model and Settings can be assigned after construction.
            InitializeComponent();
        }

        private static ILog CreateLogger()
        {
            // The appender is configured once for the assembly's repository, so a second task
            // does not write every line twice.
            ILoggerRepository repository = LogManager.GetRepository(typeof(ExtendedAttributesForm).Assembly);
            // Only the first call in the process finds the repository unconfigured; later forms
            // reuse the same appender.
            if (!repository.Configured)
            {
                PatternLayout layout = new PatternLayout("%date %-5level %message%newline");
                // log4net needs ActivateOptions after properties are set, or the layout and the
                // file appender do not use them. AppendToFile keeps the lines of earlier runs.
                layout.ActivateOptions();
                FileAppender appender = new FileAppender { File = LogFile, AppendToFile = true, Layout = layout };
                appender.ActivateOptions();
                BasicConfigurator.Configure(repository, appender);
            }
            return LogManager.GetLogger(typeof(ExtendedAttributesForm));
        }

        private void ExtendedAttributesForm_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the form hides, and only a showing should reload the
            // controls.
            if (Visible)
            {
                ShowSettings();
            }
        }

        /// <summary>
        /// Shows the Settings handed in for this showing; RestoreStateFromXml may have replaced
        /// them since the last one.
        /// </summary>
        private void ShowSettings()
        {
            lblVersion.Text = string.Format("Extended Attributes version {0} of {1:yyyy-MM-dd}",
                Settings.getExtendedAttributesCSharpVersion(), Settings.getExtendedAttributesCSharpVersionDateTime());

            // the program copies the input member to the output member, so the two must differ
            if (string.IsNullOrEmpty(Settings.outMember))
            {
                // For example, member CARS gets CARS_XATTR. The value is filled in only when
                // empty, so a name that was restored or typed before is kept.
                Settings.outMember = Model.Consumer.ActiveData.Member + "_XATTR";
            }
            if (string.IsNullOrEmpty(Settings.XmlAgency))
            {
                Settings.XmlAgency = "org.example";
            }
            if (string.IsNullOrEmpty(Settings.XmlVersion))
            {
                Settings.XmlVersion = "1.0.0";
            }
            // Setting Text raises the TextChanged handlers, which write the same values back into
            // Settings.
            txtOutMember.Text = Settings.outMember;
            txtXmlAgency.Text = Settings.XmlAgency;
            txtXmlVersion.Text = Settings.XmlVersion;

            // The pseudo-variable goes first, so index 0 always selects the dataset, even if the
            // column query fails.
            lstVariables.Items.Clear();
            lstVariables.Items.Add(Settings.getDatasetVariableName());
            SasServer assignedSasServer = new SasServer(Model.Consumer.AssignedServer);
            using (OleDbConnection connection = assignedSasServer.GetOleDbConnection())
            {
                try
                {
                    connection.Open();
                    // Ordering by varnum lists the columns in their dataset order.
                    string strQuery = string.Format(@"select name from work._columnMetadata order by varnum");
                    logger.InfoFormat("   DialogColumnsQuery: {0} ", strQuery);
                    OleDbCommand command = new OleDbCommand(strQuery, connection);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string VariableName = string.Format("{0}", reader[0]);
                            lstVariables.Items.Add(VariableName);
                            // GetDDI32 needs an ID for every column it reads; an ID given before
                            // is kept.
                            if (!Settings.hashVariableIDs.ContainsKey(VariableName))
                            {
                                Settings.hashVariableIDs[VariableName] = Guid.NewGuid().ToString();
                            }
                        }
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    // The error is only logged. The dialog still opens with the pseudo-variable
                    // and any names read before the failure.
                    logger.InfoFormat("/*  =>caught Error trying to read work._columnMetadata for the dialog: {0} */ \n", ex.Message);
                }
            }
            // After Clear the selection was -1, so this raises lstVariables_SelectedIndexChanged.
            // That fills the attribute list, which in turn loads the first attribute's value.
            lstVariables.SelectedIndex = 0;
            ListSetAttributes();
        }

        /// <summary>
        /// The "as string" casts give null when nothing is selected, which the handlers below check
        /// for.
        /// </summary>
        private string SelectedVariable { get { return lstVariables.SelectedItem as string; } }
        private string SelectedAttribute { get { return cboAttributes.SelectedItem as string; } }

        private void lstVariables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing can raise cboAttributes_SelectedIndexChanged, which empties the value box
            // before the new list is filled.
            cboAttributes.Items.Clear();
            if (SelectedVariable == null)
            {
                return;
            }
            // the dataset's pseudo-variable offers the dataset attributes
            List<string> attributes = SelectedVariable == Settings.getDatasetVariableName()
                ? Settings.datasetAttributes : Settings.variableAttributes;
            cboAttributes.Items.AddRange(attributes.ToArray());
            // An empty attribute list would make SelectedIndex = 0 throw, so the list is checked
            // first.
            if (cboAttributes.Items.Count > 0)
            {
                cboAttributes.SelectedIndex = 0;
            }
        }

        private void cboAttributes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The box is emptied first, so an attribute with no stored value shows nothing rather
            // than the previous attribute's text.
            txtValue.Text = "";
            if (SelectedVariable != null && SelectedAttribute != null)
            {
                string key = Settings.PackVarAttrKey(SelectedVariable, SelectedAttribute);
                if (Settings.hashVarAttrs.ContainsKey(key))
                {
                    // The values are held as objects, so they are shown through ToString.
                    txtValue.Text = Settings.hashVarAttrs[key].ToString();
                }
            }
        }

        private void btnSet_Click(object sender, EventArgs e)
        {
            if (SelectedVariable == null || SelectedAttribute == null)
            {
                return;
            }
            // an empty value is kept as "", which makes the program remove the attribute
            Settings.hashVarAttrs[Settings.PackVarAttrKey(SelectedVariable, SelectedAttribute)] = txtValue.Text;
            logger.InfoFormat("   set attribute {0} of {1}", SelectedAttribute, SelectedVariable);
            // Refreshes the list of set attributes, so a new or changed entry shows at once.
            ListSetAttributes();
        }

        private void ListSetAttributes()
        {
            // The key list is built from the hash each time, and sorted with an ordinal
            // comparison, so the order shown does not depend on the culture.
            listedKeys = new List<string>();
            foreach (DictionaryEntry de in Settings.hashVarAttrs)
            {
                listedKeys.Add(de.Key.ToString());
            }
            listedKeys.Sort(StringComparer.Ordinal);
            lstSetAttributes.Items.Clear();
            foreach (string key in listedKeys)
            {
                string Var, Attribute;
                Settings.UnPackVarAttrKey(key, out Var, out Attribute);
                string value = Settings.hashVarAttrs[key].ToString();
                // For example, variable AGE, attribute A and value "" show as "AGE: A = (remove)".
                lstSetAttributes.Items.Add(string.Format("{0}: {1} = {2}", Var, Attribute, value == "" ? "(remove)" : value));
            }
        }

        private void lstSetAttributes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the list in ListSetAttributes raises this handler with index -1, so that
            // case returns without doing anything.
            if (lstSetAttributes.SelectedIndex < 0)
            {
                return;
            }
            // choosing a listed attribute shows it in the variable and attribute lists
            string Var, Attribute;
            // The index is valid for listedKeys because ListSetAttributes fills the key list and
            // the items together, in the same order.
            Settings.UnPackVarAttrKey(listedKeys[lstSetAttributes.SelectedIndex], out Var, out Attribute);
            // The variable is selected first, because its handler refills the attribute list; the
            // attribute can only be selected, and its value loaded, after that.
            lstVariables.SelectedItem = Var;
            cboAttributes.SelectedItem = Attribute;
        }

        private void txtOutMember_TextChanged(object sender, EventArgs e)
        {
            // Runs on each keystroke, so Settings always holds the current text.
            Settings.outMember = txtOutMember.Text;
        }

        private void txtXmlAgency_TextChanged(object sender, EventArgs e)
        {
            Settings.XmlAgency = txtXmlAgency.Text;
        }

        private void txtXmlVersion_TextChanged(object sender, EventArgs e)
        {
            Settings.XmlVersion = txtXmlVersion.Text;
        }
    
        private void btnDDI32_Click(object sender, EventArgs e)
        {
            // The version is read first, so GetDDI32 sees the current SASVersionLong.
            ReadSASVersionLong();
            Settings.GetDDI32(Model.Consumer, logger);
        }

        private void btnCodebook_Click(object sender, EventArgs e)
        {
            Settings.GetXHTMLCodeBook(Model.Consumer, logger);
        }

        /// <summary>
        /// Reads the server's SAS version from its automatic macro variable SYSVLONG.
        /// </summary>
        private void ReadSASVersionLong()
        {
            SasServer assignedSasServer = new SasServer(Model.Consumer.AssignedServer);
            using (OleDbConnection connection = assignedSasServer.GetOleDbConnection())
            {
                try
                {
                    connection.Open();
                    // OLE DB binds "?" by position, so the parameter added below fills it; the
                    // name given to it is only a label.
                    string strQuery = string.Format(@"select value from sashelp.vmacro where name = ?");
                    logger.InfoFormat("   SASVersionQuery: {0} ", strQuery);
                    OleDbCommand command = new OleDbCommand(strQuery, connection);
                    command.Parameters.AddWithValue("name", "SYSVLONG");
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row overwrites the value. If no row matches, SASVersionLong
                            // keeps its previous value.
                            Settings.SASVersionLong = string.Format("{0}", reader[0]).Trim();
                        }
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    // The export still runs after this, using whatever SASVersionLong held before.
                    logger.InfoFormat("/*  =>caught Error trying to read SYSVLONG from sashelp.vmacro: {0} */ \n", ex.Message);
                }
            }
        }

        /// <summary>
        /// Fills hashVarStats from the active dataset: summary statistics, keyed by their DDI 3.2
        /// TypeOfSummaryStatistic names, for a continuous variable and the frequency of each value
        /// for a categorical one, each under PackVarAttrKey(variable, key).
        /// </summary>
        private void btnLoadStatistics_Click(object sender, EventArgs e)
        {
            string dataset = string.Format("{0}.{1}", Model.Consumer.ActiveData.Library, Model.Consumer.ActiveData.Member);
            SasServer assignedSasServer = new SasServer(Model.Consumer.AssignedServer);
            using (OleDbConnection connection = assignedSasServer.GetOleDbConnection())
            {
                try
                {
                    connection.Open();
                    List<string> continuous = new List<string>();
                    List<string> categorical = new List<string>();
                    string strQuery = string.Format(@"select name, type, represents, uFmtName, hasRange, UnformattedValues from work._columnMetadata order by varnum");
                    logger.InfoFormat("   StatisticsColumnsQuery: {0} ", strQuery);
                    OleDbCommand command = new OleDbCommand(strQuery, connection);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string VariableName = string.Format("{0}", reader[0]);
                            string VariableType = string.Format("{0}", reader[1]);
                            string VariableRepresents = string.Format("{0}", reader[2]);
                            string VariableUFmtName = string.Format("{0}", reader[3]);
                            string VariableHasRange = string.Format("{0}", reader[4]);
                            string VariableUnformattedValues = string.Format("{0}", reader[5]);
                            // the classes of the codebook and GetDDI32: continuous, or numeric or
                            // character categorical; dates and times get no statistics
                            bool Labeled = (VariableUFmtName != "") && (VariableHasRange != "1") && (VariableUnformattedValues != "1");
                            if ((VariableType == "num") && (VariableRepresents != "Date") && (VariableRepresents != "Time") &&
                                (VariableRepresents != "DateTime") && !Labeled)
                            {
                                continuous.Add(VariableName);
                            }
                            else if (((VariableType == "num") || (VariableType == "char")) && Labeled)
                            {
                                categorical.Add(VariableName);
                            }
                        }
                    }
                    // The statistics are cleared only after the column query has succeeded.
                    // StatisticsLoaded is set only when every later query succeeds as well.
                    Settings.hashVarStats.Clear();
                    string[] summaryStatistics = { "ValidCases", "InvalidCases", "Minimum", "Maximum", "Mean" };
                    foreach (string VariableName in continuous)
                    {
                        // count(x) counts only non-missing values, so the second column gives the
                        // missing ones. For example, 10 rows with 2 missing give ValidCases 8 and
                        // InvalidCases 2.
                        strQuery = string.Format(@"select count({0}), count(*) - count({0}), min({0}), max({0}), avg({0}) from {1}", VariableName, dataset);
                        logger.InfoFormat("   SummaryStatisticsQuery: {0} ", strQuery);
                        command = new OleDbCommand(strQuery, connection);
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Reader column i matches summaryStatistics[i], so the two lists
                                // must keep the same order.
                                for (int i = 0; i < summaryStatistics.Length; i++)
                                {
                                    // The invariant culture keeps a decimal point whatever the
                                    // user's locale, so 2.5 is stored as "2.5" and not "2,5".
                                    Settings.hashVarStats[Settings.PackVarAttrKey(VariableName, summaryStatistics[i])] =
                                        string.Format(CultureInfo.InvariantCulture, "{0}", reader[i]);
                                }
                            }
                        }
                    }
                    foreach (string VariableName in categorical)
                    {
                        // Grouping returns one row per distinct value. That value's text becomes
                        // the second part of the key, and its row count becomes the stored
                        // frequency.
                        strQuery = string.Format(@"select {0}, count(*) from {1} group by {0}", VariableName, dataset);
                        logger.InfoFormat("   FrequenciesQuery: {0} ", strQuery);
                        command = new OleDbCommand(strQuery, connection);
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Settings.hashVarStats[Settings.PackVarAttrKey(VariableName, string.Format(CultureInfo.InvariantCulture, "{0}", reader[0]))] =
                                    string.Format(CultureInfo.InvariantCulture, "{0}", reader[1]);
                            }
                        }
                    }
                    connection.Close();
                    // Reached only when the column query and every statistics query have completed
                    // without throwing.
                    Settings.StatisticsLoaded = true;
                }
                catch (Exception ex)
                {
                    // A failure leaves hashVarStats holding only what was read before it.
                    logger.InfoFormat("/*  =>caught Error trying to load the statistics of {0}: {1} */ \n", dataset, ex.Message);
                }
            }
        }
    }
}
