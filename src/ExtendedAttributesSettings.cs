/*
 * Holds the settings of a task that attaches extended attributes to a SAS dataset, and turns them
 * into saved XML and into a SAS program. User-entered values live in hashVarAttrs under keys that
 * join a variable name and an attribute name with a NUL character. ToXml writes the version,
 * output member, the dataset and variable attribute name lists and every entry; FromXml reads that
 * same shape back, replacing the lists and the table. GetCompleteSasProgram unpacks the same keys
 * into XATTR SET or REMOVE statements. Private helpers build DDI 3.2 reusable-namespace elements
 * and read one dataset's metadata row over OLE DB.
 */
using System;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Xml.Linq;

using System.Text;

using SAS.Shared.AddIns;
using SAS.Tasks.Toolkit;
using log4net;
using log4net.Repository;
using log4net.Config;

namespace ExtendedAttributesCSharp
{
/*
 *  The settings are stored in a collection of strings 
 *  this is a method to allow the settings to be saved as part of the 
 *  project definition
 */
    public partial class ExtendedAttributesSettings
    {
        #region Class Settings (these are passed into the custom task through XML)
        /// <summary>
        /// Only hashVarAttrs is read or written by the methods of this part of the class; the other
        /// five tables are only created here.
        /// </summary>
        public Hashtable hashVarAttrs,    // user entered extended attributes, key is Variable \0 AttributeName
            hashVarStats,
            hashCategoryIDs,
            hashVariableIDs,
            hashFmtKeyIDs,
            hashEmbargoIDs;

        /// <summary>
        /// Each UnPackVarAttrKey call overwrites this with the index of the NUL in the key it last
        /// split.
        /// </summary>
        private int separatorLoc;            // location of separator in hashVarAttrs Keys

        private string extendedAttributesCSharpVersion = "1.04";
        private DateTime extendedAttributesCSharpVersionDateTime = new DateTime(2015, 4, 20); 

        /// <summary>
        /// Pseudo-variable name used as the variable part of a key to mark a dataset-level
        /// attribute; GetCompleteSasProgram emits XATTR ... DS statements for such keys instead of
        /// VAR statements.
        /// </summary>
        private string datasetVariableName = "{DATASET_Attribute}";

        /// <summary>
        /// Default list; ToXml saves it and FromXml clears it and refills it from the saved XML, so
        /// a loaded project keeps its own list.
        /// </summary>
        public List<string> datasetAttributes = new List<string> {  
		"BibliographicCitation","Abstract","Title","Subtitle","AlternativeTitle","Creator","Contributor",
		"Publisher","DatasetIdentifier","Description","Note","AccessRights","CopyRight","License","Embargo",
		"ProcessingStatus","SpatialCoverage","TemporalCoverage","TopicalCoverage","InstrumentDescription",
		"Study_AnalysisUnit","Study_CleaningOperation","Study_CollectionMethodology","Study_DataCollectionDescription",
		"Study_FundingInformation","Study_KindOfData","Study_LifecycleEvents","Study_ProcessingDescription",
		"Study_Purpose","Study_SamplingProcedure","Study_Universe"};

        /// <summary>
        /// These groupings, unlike datasetAttributes and variableAttributes, are neither written by
        /// ToXml nor restored by FromXml, so they always keep the values set here.
        /// </summary>
        public List<string> StudyUnitAttributes = new List<string> { 
        "Embargo","ImputationDescription","InstrumentDescription","Study_AnalysisUnit","Study_CleaningOperation",
        "Study_CollectionMethodology","Study_DataCollectionDescription","Study_FundingInformation","Study_KindOfData",
        "Study_LifecycleEvents",
		"Study_ProcessingDescription","Study_Purpose","Study_SamplingProcedure","Study_Universe"
        };
        public List<string> DataCollectionAttributes = new List<string> {
		"ImputationDescription","Study_CleaningOperation","Study_ProcessingDescription","Study_DataCollectionDescription",
		"Study_CollectionMethodology","Study_SamplingProcedure" };
        public List<string> ProcessingInstructionSchemeAttributes = new List<string> {
		"ImputationDescription","ProcessingDescription"};
        public List<string> ArchiveAttributes = new List<string> {
        "Study_LifecycleEvents"};        

        /// <summary>
        /// Saved and restored by ToXml and FromXml in the same way as datasetAttributes.
        /// </summary>
        public List<string> variableAttributes = new List<string> { 
		"AccessRights","Additivity","AggregationMethod","AnalysisUnit","CategoryStandard","Concept","Description",
        "Embargo","VariableIdentifier","ImputationDescription","LevelOfMeasurement","MeasurementUnits","Notes","ProcessingDescription",
		"Question","RelevantFormats","Role","Scale","SourceUnit","Universe","WeightVariable"
       };
        #endregion

        

        // Create the Settings 
        public ExtendedAttributesSettings()
        {
            // All six tables start empty so that FromXml's Clear and the loops over hashVarAttrs
            // never meet a null table.
            hashVarAttrs = new Hashtable() ;
            hashVarStats = new Hashtable() ;
            hashCategoryIDs = new Hashtable() ;
            hashVariableIDs = new Hashtable() ;
            hashFmtKeyIDs = new Hashtable() ;
            hashEmbargoIDs = new Hashtable() ;
        }
        public string getExtendedAttributesCSharpVersion() { return extendedAttributesCSharpVersion;}
        public DateTime getExtendedAttributesCSharpVersionDateTime() { return extendedAttributesCSharpVersionDateTime; }
        public string getDatasetVariableName() {  return datasetVariableName; }
        public bool StatisticsLoaded { get; set; }

        public string XmlVersion { get; set; }
        public string outMember { get; set; }  // the output dataset member name

        public string XmlAgency { get; set; }
        public string SASVersion { get; set; }
        public string SASVersionLong { get; set; }

        /// <summary>
        /// Private holders named after the columns that hashSASDatasetAttributes reads; that method
        /// returns its values in a new Hashtable and does not set these.
        /// </summary>
        private string memname {get; set;}
        private string memlabel {get; set;}
        private string crdate {get; set;}
        private string modate {get; set;}
        private string nobs {get; set;}
        private string nvar {get; set;}
        private string encoding {get; set;}
        private string engine {get;set;}
        public XDocument DDI32XmlDoc { get; set; }
        public XDocument XHTMLCodebook { get; set; }

        /// <summary>
        /// Example: key "AGE\0Concept" with value "Age at visit" becomes an XATTR with XVariable
        /// AGE, XName Concept and XValue Age at visit; XATTR elements follow Hashtable enumeration
        /// order, not the order the entries were added.
        /// </summary>
        public string ToXml()
        { string Var, Attribute;
            XElement xattrs = new XElement("XATTRs");
            XElement xattr;
            foreach (DictionaryEntry attr in hashVarAttrs) {
                xattr = new XElement("XATTR");
                xattrs.Add(xattr);
                UnPackVarAttrKey(attr.Key.ToString(), out Var, out Attribute );
                xattr.Add(new XElement("XVariable", Var));
                xattr.Add(new XElement("XName", Attribute));
                xattr.Add(new XElement("XValue", attr.Value));
                
            }
            XElement DatasetAttributeElements = new XElement("DatasetAttributeElements");
            foreach (string DatasetAttribute in datasetAttributes)
            {
                DatasetAttributeElements.Add(
                    new XElement("DatasetAttributeElement", DatasetAttribute)); 
            }
            XElement VariableAttributeElements = new XElement("VariableAttributeElements");
            foreach (string VariableAttribute in variableAttributes)
            {
                VariableAttributeElements.Add(
                    new XElement("VariableAttributeElement", VariableAttribute));
            }
            // XDocument.ToString() leaves the declaration out of the returned text, and FromXml
            // parses the text without needing one.
            XDeclaration declaration = new XDeclaration("1.0", "utf-8", String.Empty);
            return new XDocument(declaration, 
                new XElement("ExtendedAttributesTask",
                    new XElement("Version", XmlVersion),
                    new XElement("OutMember", outMember),
                    DatasetAttributeElements,
                    VariableAttributeElements,
                    xattrs
                    )).ToString();
        }
        /// <summary>
        /// Every element written by ToXml must be present: Element returns null for a missing one
        /// and the following .Value or .Elements call throws. A repeated variable and attribute
        /// pair makes hashVarAttrs.Add throw.
        /// </summary>
        public void FromXml(string xml)
        { 
            XDocument doc = XDocument.Parse(xml);
            XElement xmlver = doc.Element("ExtendedAttributesTask").Element("Version");
            XmlVersion = xmlver.Value;
            XElement outmemb = doc.Element("ExtendedAttributesTask").Element("OutMember");
            outMember = outmemb.Value; 
            
            XElement datAttrEls = doc.Element("ExtendedAttributesTask").Element("DatasetAttributeElements");
            datasetAttributes.Clear();
            IEnumerable<XElement> dData = datAttrEls.Elements("DatasetAttributeElement");
            foreach (XElement d in dData)
                    datasetAttributes.Add(d.Value);

            XElement varAttrEls = doc.Element("ExtendedAttributesTask").Element("VariableAttributeElements");
            variableAttributes.Clear();
            IEnumerable<XElement> data = varAttrEls.Elements("VariableAttributeElement");
            foreach (XElement d in data)
                    variableAttributes.Add(d.Value);

            XElement xattrs = doc.Element("ExtendedAttributesTask").Element("XATTRs");
            hashVarAttrs.Clear();
            data = xattrs.Elements("XATTR");
            foreach (XElement d in data)
            {
                string Var = d.Element("XVariable").Value;
                string Attribute = d.Element("XName").Value;
                string Val = d.Element("XValue").Value;
                // Rebuilds the same NUL-joined key that ToXml split apart, so the table
                // round-trips unchanged.
                string newKey = this.PackVarAttrKey(Var, Attribute);
                hashVarAttrs.Add(newKey, Val);
            }
        }
        #region Variable operations

        /// <summary>
        /// The second parameter is the attribute name; for example "AGE" and "Concept" give
        /// "AGE\0Concept", which UnPackVarAttrKey splits at the first NUL.
        /// </summary>
        public string PackVarAttrKey(string var, string value)
        {
            return var  + "\0" + value;
        }

        public void UnPackVarAttrKey(string VarAttrKey, out string Var, out string Attribute)
        {
            // A key without a NUL gives -1 here and the Substring call below throws
            // ArgumentOutOfRangeException. Example: "AGE\0Concept" gives 3, so Var is "AGE" and
            // Attribute is the 11 - 4 = 7 characters "Concept"; any later NUL stays inside
            // Attribute.
            separatorLoc = VarAttrKey.IndexOf("\0");
            Var = VarAttrKey.Substring(0,separatorLoc);
            Attribute = VarAttrKey.Substring(separatorLoc + 1, VarAttrKey.Length - (separatorLoc+1));
        }

        /// <summary>
        /// Reads the library and member of the consumer's active data. Any exception while building
        /// the program is caught, and the caller then gets a SAS step that reports the error
        /// instead of the program.
        /// </summary>
        public string GetCompleteSasProgram(ISASTaskConsumer3 consumer, ILog logger)
        {
            string var, attr, odslib, inmember;

            try
            {
                odslib = consumer.ActiveData.Library;
                inmember = consumer.ActiveData.Member;
                System.Text.StringBuilder streamVar = new StringBuilder();
                // Copies the input member to outMember in the same library, so the attribute
                // changes below apply to the copy and leave the input member as it was.
                streamVar.AppendFormat(
                "\ndata {0}.{2}; set {0}.{1};  run;\n", odslib, inmember, outMember);
                streamVar.Append("title  'Contents of the Revised Dataset';");
                streamVar.AppendFormat("proc datasets lib={0} nolist ;\n", odslib);
                // XATTR statements go inside this MODIFY of outMember, and the RUN and QUIT
                // appended at the end close the PROC DATASETS step.
                streamVar.AppendFormat("\tmodify {0} ;\n  xattr options seglen = 4000;\n", outMember);
                foreach (DictionaryEntry varAttr in hashVarAttrs)
                {
                    UnPackVarAttrKey(varAttr.Key.ToString(), out var, out attr);
                    logger.InfoFormat("   Making SAS XATTR key= {0} var= {1}  attribue={2}   ", varAttr.Key.ToString(), var, attr);
                    // An empty value yields a REMOVE statement and any other value a SET. Example:
                    // key "AGE\0Concept" with value "Patient's age" yields XATTR SET VAR AGE
                    // (Concept='Patient''s age'); doubling each single quote keeps the value
                    // inside the SAS quoted literal.
                    if (var == datasetVariableName)
                        if (varAttr.Value.ToString() == "")
                            streamVar.AppendFormat(
                                "\t\tXATTR REMOVE DS  {0} ;\n", attr);
                        else
                            streamVar.AppendFormat(
                                "\t\tXATTR SET DS {0}='{1}' ;\n", attr, varAttr.Value.ToString().Replace("'", "''"));

                    else if (varAttr.Value.ToString() == "")
                        streamVar.AppendFormat(
                            "\t\tXATTR REMOVE Var {0} ({1}) ;\n", var, attr);
                    else
                        streamVar.AppendFormat(
                            "\t\tXATTR SET VAR {0} ({1}='{2}') ;\n", var, attr, varAttr.Value.ToString().Replace("'", "''"));
                }
                // Lists the revised dataset's contents under the title set earlier, after its
                // attributes are set.
                streamVar.AppendFormat("\tcontents data = {0} ;", outMember);
                streamVar.Append("run; quit;");
                // The text is passed to SaveSASCode and the same text is returned to the caller.
                SaveSASCode(streamVar.ToString());
                return streamVar.ToString();
            }
            catch (Exception ex)
            {
                // On any failure the caller still receives text, a step that writes the error to
                // the SAS log, so a submitted program shows that it was not generated.
                return string.Format("   data _null_; putlog 'ERROR: SAS Program not generated. Error {0}'; run;", ex.Message.Replace("'", "''"));
            }
        }

        #endregion
        /// <summary>
        /// Each call makes a new GUID, so no two generated id attributes share a value.
        /// </summary>
        private XAttribute GetUniqueIDAttribute()
        {
            string xID = System.Guid.NewGuid().ToString();
            return new XAttribute("id", xID);
        }

        #region URNs

        /// <summary>
        /// Builds "URN:DDI:{agency}:{id}:{version}"; for example agency A, id V1 and version 2 give
        /// "URN:DDI:A:V1:2".
        /// </summary>
        private XElement URN(string URNID, string URNVersion, string URNAgency)
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "URN", string.Format("URN:DDI:{0}:{1}:{2}", URNAgency, URNID, URNVersion));

        }
        /// <summary>
        /// Same form, with the agency taken from XmlAgency; if that property is null, string.Format
        /// leaves its place empty.
        /// </summary>
        private XElement URN(string URNID, string URNVersion)
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "URN", string.Format("URN:DDI:{0}:{1}:{2}", XmlAgency, URNID, URNVersion));

        }
        /// <summary>
        /// Takes both agency and version from the settings, XmlAgency and XmlVersion.
        /// </summary>
        private XElement URN(string URNID)
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "URN", string.Format("URN:DDI:{0}:{1}:{2}", XmlAgency, URNID, XmlVersion));

        }
        /// <summary>
        /// Wraps the given agency text in a reusable-namespace Agency element.
        /// </summary>
        private XElement Agency(string Agency)
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "Agency", string.Format("{0}", Agency));

        }
        /// <summary>
        /// Same element, filled from XmlAgency.
        /// </summary>
        private XElement Agency()
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "Agency", string.Format("{0}", XmlAgency));

        }
        /// <summary>
        /// Wraps the given text in a reusable-namespace ID element.
        /// </summary>
        private XElement ID(string ID)
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "ID", string.Format("{0}", ID));

        }

        /// <summary>
        /// Wraps the given text in a reusable-namespace Version element.
        /// </summary>
        private XElement Version(string Version)
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "Version", string.Format("{0}", Version));

        }
        /// <summary>
        /// Same element, filled from XmlVersion, the version that ToXml saves and FromXml restores.
        /// </summary>
        private XElement Version()
        {
            XNamespace gr = "ddi:reusable:3_2";
            return new XElement(gr + "Version", string.Format("{0}", XmlVersion));

        }

        #endregion

        /// <summary>
        /// The connection argument is replaced by a new connection from sasServer, and the using
        /// block disposes it on return.
        /// </summary>
        private Hashtable hashSASDatasetAttributes(OleDbConnection odbConnection, SasServer sasServer, ILog logger)
        {
            Hashtable attributes = new Hashtable();
            using (odbConnection = sasServer.GetOleDbConnection())
            {
                try
                {
                    odbConnection.Open();
                    string workTableMetadataQuerystr = string.Format(
                        @"select memname, memlabel, crdateTXT, modateTXT, nobsTXT, nvarTXT, " +
                        "encoding, engine from work._tablemetadata ");
                    logger.InfoFormat("   TableMetadataQuery: {0} ", workTableMetadataQuerystr);
                    using (OleDbCommand odbCommand = new OleDbCommand(workTableMetadataQuerystr, odbConnection))
                    using (OleDbDataReader rdr = odbCommand.ExecuteReader())
                    {
                        // Each row overwrites the same eight keys, so when the table has several
                        // rows only the last one remains.
                        while (rdr.Read())
                        { //get the contents of this row
                            attributes["memname"] = string.Format("{0}", rdr[0]);
                            attributes["memlabel"] = string.Format("{0}", rdr[1]);
                            attributes["crdate"] = string.Format("{0}", rdr[2]);
                            attributes["modate"] = string.Format("{0}", rdr[3]);
                            attributes["nobs"] = string.Format("{0}", rdr[4]);
                            attributes["nvar"] = string.Format("{0}", rdr[5]);
                            attributes["encoding"] = string.Format("{0}", rdr[6]);
                            attributes["engine"] = string.Format("{0}", rdr[7]);
                        }
                    }
                    odbConnection.Close();
                }
                catch (Exception ex)
                {
                    // Errors are only logged, at Info level, and the method still returns whatever
                    // keys were set before the failure, possibly none.
                    logger.InfoFormat("/* =>caught Error trying to read work._tablemetadata: {0} */ \n",
                        ex.Message);
                }
                // Returned from inside the using block, after the catch, so the caller receives a
                // table on success and on failure.
                return attributes;
            }
        }
    }
}
