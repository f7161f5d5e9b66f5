/*
 * Builds a DDI 3.2 FragmentInstance XML document that describes the active SAS dataset. It returns
 * the document as a string, stores it in DDI32XmlDoc and passes it to SaveDDI32ToFile. Input comes
 * from two places. One is a set of work tables on the assigned SAS server, read over OLE DB: table
 * metadata, unique format labels, format entries and column metadata. The other is the class's
 * shared tables of extended attributes, statistics, variable IDs and format-key IDs. Elements are
 * linked by matching IDs, so each target's ID must exist before a reference to it is written, and
 * that fixes the order of the sections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using log4net;
using SAS.Shared.AddIns;
using SAS.Tasks.Toolkit;


namespace ExtendedAttributesCSharp
{
    public partial class ExtendedAttributesSettings
    {
        #region DDI Info for import
        /// <summary>
        /// Reads consumer.ActiveData for the member name and consumer.AssignedServer for the OLE DB
        /// connections, and logs progress and every caught exception to logger. It changes shared
        /// state: it clears and refills hashCategoryIDs and hashEmbargoIDs, writes hashFmtKeyIDs
        /// per format key, overwrites the table metadata fields and replaces DDI32XmlDoc. A failing
        /// query is logged and skipped, so a document is still returned. The sections that query
        /// would have filled stay empty or keep their initial values.
        /// </summary>
        public string GetDDI32(ISASTaskConsumer3 consumer, ILog logger)
        {

            #region  create DDI Root elements and namespaces
            // create DDI Root elements and namespaces
            XNamespace aInstance = "ddi:instance:3_2";
            // Each XNamespace value here must match, character for character, the URI bound to a
            // prefix on the root element below. XName values built from these namespaces then
            // serialize with the short prefixes declared there.
            XNamespace aArchive = "ddi:archive:3_2";
            XNamespace aConcept = "ddi:conceptualcomponent:3_2";
            XNamespace aSurvey = "ddi:datacollection:3_2";
            XNamespace aTerms = "http://purl.org/dc/terms/";
            XNamespace aAttributes = "http://purl.org/dc/elements/1.1/";
            XNamespace aLogical = "ddi:logicalproduct:3_2";
            XNamespace aProprietary = "ddi:physicaldataproduct_proprietary:3_2";
            XNamespace aPhysData = "ddi:physicaldataproduct:3_2";
            XNamespace aPhysInstance = "ddi:physicalinstance:3_2";
            XNamespace aReusable = "ddi:reusable:3_2";
            XNamespace aStudy = "ddi:studyunit:3_2";
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            XNamespace xhtml = "http://www.w3.org/1999/xhtml";

            XAttribute xversion = new XAttribute("version", XmlVersion);
            XAttribute xagency = new XAttribute("agency", XmlAgency);

            // The xmlns attributes on the root bind short prefixes to the same URIs as the
            // XNamespace values above. LINQ to XML then writes every descendant with these
            // prefixes instead of generating its own. If a URI here differs from the XNamespace
            // string, that prefix goes unused and the serializer falls back to generated prefixes
            // for the elements concerned.
            var xnameDDIRoot = aInstance + "FragmentInstance";
            var xDDIRoot = new XElement(xnameDDIRoot,
                new XAttribute(XNamespace.Xmlns + "a", "ddi:archive:3_2"),
                new XAttribute(XNamespace.Xmlns + "c", "ddi:conceptualcomponent:3_2"),
                new XAttribute(XNamespace.Xmlns + "d", "ddi:datacollection:3_2"),
                new XAttribute(XNamespace.Xmlns + "ddi", "ddi:instance:3_2"),
                new XAttribute(XNamespace.Xmlns + "dc", "http://purl.org/dc/terms/"),
                new XAttribute(XNamespace.Xmlns + "dc2", "http://purl.org/dc/elements/1.1/"),
                new XAttribute(XNamespace.Xmlns + "l", "ddi:logicalproduct:3_2"),
                new XAttribute(XNamespace.Xmlns + "m4", "ddi:physicaldataproduct_proprietary:3_2"),
                new XAttribute(XNamespace.Xmlns + "p", "ddi:physicaldataproduct:3_2"),
                new XAttribute(XNamespace.Xmlns + "pi", "ddi:physicalinstance:3_2"),
                new XAttribute(XNamespace.Xmlns + "r", "ddi:reusable:3_2"),
                new XAttribute(XNamespace.Xmlns + "s", "ddi:studyunit:3_2"),
                new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance")
                );
            #endregion

            //Get DDI data for the active dataset
            var datasetLibraryName = consumer.ActiveData.Library;
            // The member name is used only in the dataset description text of the Citation. The
            // other table-level values (label, dates, counts, encoding, engine) come from
            // work._tablemetadata below.
            var datasetMemberName = consumer.ActiveData.Member;

            #region Create Global IDs
            //Create a Guid for each unique element type instance
            //  it needs to be consistent only with the other elements used in this instance
            //  more than one instance can be defined and only elements in the same fragment need be consistent with each other
            string categorySchemeID = Guid.NewGuid().ToString();
            // These scheme IDs are fixed before any scheme exists because the LogicalProduct
            // references them long before the schemes are built near the end. The same string must
            // reach both the reference and the scheme element for the link to resolve.
            string codeListSchemeID = Guid.NewGuid().ToString();
            string managedNumericRepresentationSchemeID = Guid.NewGuid().ToString();
            // The suffix gives IDs of the form <guid>_SAS. Every numeric Variable's
            // MissingValuesReference and the single ManagedMissingValuesRepresentation built later
            // share this value.
            string managedMissingValuesRepresentationID = Guid.NewGuid().ToString() + "_SAS";
            string variableSchemeID = Guid.NewGuid().ToString();
            // Categories and embargoes get new IDs in each document, so the IDs of an earlier
            // export are dropped.
            hashCategoryIDs.Clear();
            hashEmbargoIDs.Clear();
            // serverInfo is reused for each of the five separate OLE DB connections opened in this
            // method. Every query section gets a fresh connection from it.
            var serverInfo = new SasServer(consumer.AssignedServer);
            #endregion

            #region add PhysicalInstance TopLevelReference
            // add a toplevel reference to the physical instance

            string uidPhysicalInstanceID = Guid.NewGuid().ToString();
            // uidPhysicalInstanceID ties three places together: this TopLevelReference, the
            // PhysicalInstance element and the StudyUnit's PhysicalInstanceReference. The Note on
            // the PhysicalInstance also relates back to it through the same ID.
            var DDITopRef = new XElement(aInstance + "TopLevelReference",
                URN(uidPhysicalInstanceID), Agency(), ID(uidPhysicalInstanceID), Version(),
                new XElement(aReusable + "TypeOfObject", "PhysicalInstance")
                );
            // Added first, so it precedes every Fragment in the output. XContainer.Add appends
            // children in call order, and the rest of the method relies on that to order
            // fragments.
            xDDIRoot.Add(DDITopRef);
            #endregion

            // Each query section uses its own connection in a using block. The explicit Close is
            // followed by disposal when the block ends. Any exception inside the try is logged at
            // Info level and swallowed, so generation continues without that section's data.
            using (var sasConnection = serverInfo.GetOleDbConnection())
            {

                try
                {
                    sasConnection.Open();
                    // The query expects work._tablemetadata to already exist in the server's WORK
                    // library. The TXT columns are read as text that is already formatted, so
                    // dates and counts are copied into the XML without conversion.
                    string _tableMetadataQuery = string.Format(@"select memname, memlabel, crdateTXT, modateTXT, nobsTXT, nvarTXT, encoding, engine from work._tablemetadata ");
                    logger.InfoFormat("   TableMetadataQuery: {0} ", _tableMetadataQuery);
                    OleDbCommand xcmd_tableMetadata = new OleDbCommand(_tableMetadataQuery, sasConnection);
                    using (OleDbDataReader reader_tableMetadata = xcmd_tableMetadata.ExecuteReader())
                    {
                        // Every row overwrites the same fields, so with several rows the last one
                        // wins. With no rows, or when the query fails, memname, memlabel, crdate,
                        // modate, nobs, nvar, encoding and engine keep whatever values they held
                        // before this call.
                        while (reader_tableMetadata.Read())
                        {
                            // string.Format with a {0} placeholder renders a DBNull column value
                            // as an empty string instead of throwing. Every column read in this
                            // method goes through that pattern.
                            memname = string.Format("{0}", reader_tableMetadata[0]);
                            memlabel = string.Format("{0}", reader_tableMetadata[1]);
                            crdate = string.Format("{0}", reader_tableMetadata[2]);
                            modate = string.Format("{0}", reader_tableMetadata[3]);
                            nobs = string.Format("{0}", reader_tableMetadata[4]);
                            nvar = string.Format("{0}", reader_tableMetadata[5]);
                            encoding = string.Format("{0}", reader_tableMetadata[6]);
                            engine = string.Format("{0}", reader_tableMetadata[7]);

                        }
                    }
                    sasConnection.Close();
                }
                catch (Exception ex_tableMetadata) { logger.InfoFormat("/* =>caught Error trying to read work._tablemetadata: {0} */ \n", ex_tableMetadata.Message); }
            }

            #region DDI Physical Instance  (repeatable)
            // create a physical instance for each sas dataset

            var PhysicalInstanceFragment = new XElement(aInstance + "Fragment");
            // xPhysInstance collects dataset-level content in the order it is added: UserID,
            // UserAttributePairs, Note, Software, Citation, GrossFileStructure, and last the
            // StatisticalSummary when statistics were loaded. Moving any of these blocks changes
            // the element order in the output.
            var xPhysInstance =
            new XElement(aPhysInstance + "PhysicalInstance",
                URN(uidPhysicalInstanceID), Agency(), ID(uidPhysicalInstanceID), Version()
                );


            // During the column loop this gets one VariableStatisticsReference per qualifying
            // variable. It is attached to xPhysInstance only after that loop, and only when
            // StatisticsLoaded is true.
            var xStatisticalSummary = new XElement(aPhysInstance + "StatisticalSummary");
            // add the DatasetIdentifier as a UserID
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "DatasetIdentifier")))
            {
                // datasetVariableName is the name under which dataset-level attributes are packed
                // together with their attribute names. This line therefore reads the dataset's own
                // DatasetIdentifier, not a column's.
                xPhysInstance.Add(new XElement(aReusable + "UserID", new XAttribute("typeOfUserID", "local"), hashVarAttrs[PackVarAttrKey(datasetVariableName, "DatasetIdentifier")].ToString()));
            }

            // add any extended attributes for the dataset
            foreach (DictionaryEntry de in hashVarAttrs)
            {
                string tVar; string tVarAttr;
                // Keys in hashVarAttrs pack a variable name and an attribute name together.
                // Unpacking each key splits them so that only entries belonging to the dataset
                // itself pass the test below.
                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                // Every dataset attribute is repeated here as a generic key/value pair. That
                // includes attributes that are also mapped to specific DDI elements further down,
                // such as Title or Abstract.
                if (tVar == datasetVariableName)
                {
                    xPhysInstance.Add(new XElement(aReusable + "UserAttributePair", new XElement(aReusable + "AttributeKey", tVarAttr), new XElement(aReusable + "AttributeValue", de.Value)));
                }

            }


            // endDDI Physical Instance
            #endregion


            #region DDI Statement of purpose and SAS header statement


            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Note")))
            {
                // The Note relates back to the PhysicalInstance by reusing uidPhysicalInstanceID
                // in its RelatedToReference, together with TypeOfObject PhysicalInstance.
                xPhysInstance.Add(new XElement(aReusable + "Note",
                    new XElement(aReusable + "Relationship",
                        new XElement(aReusable + "RelatedToReference", URN(uidPhysicalInstanceID), Agency(), ID(uidPhysicalInstanceID), Version(),
                            new XElement(aReusable + "TypeOfObject", "PhysicalInstance")
                            )
                        ),
                        new XElement(aReusable + "NoteContent",
                            new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Note")])
                         )
                    ));
            }


            // SoftwareVersion here carries the engine value read from work._tablemetadata. The
            // RecordLayout later records SASVersionLong instead.
            var xSoftware = new XElement(aReusable + "Software",
                new XElement(aReusable + "SoftwareName", new XElement(aReusable + "String", "SAS")),
                new XElement(aReusable + "SoftwareVersion", engine.ToString())
                );

            xPhysInstance.Add(xSoftware);




            // Citation children are appended only for dataset attributes that exist. The
            // exceptions are description, created and modified, which are always written, possibly
            // with empty values when the table metadata read failed.
            var xCitation = new XElement(aReusable + "Citation");
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Title")))
            {
                xCitation.Add(new XElement(aReusable + "Title", new XElement(aReusable + "String", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Title")])));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Subtitle")))
            {
                xCitation.Add(new XElement(aReusable + "SubTitle", new XElement(aReusable + "String", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Subtitle")])));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "AlternativeTitle")))
            {
                xCitation.Add(new XElement(aReusable + "AlternateTitle", new XElement(aReusable + "String", hashVarAttrs[PackVarAttrKey(datasetVariableName, "AlternativeTitle")])));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Creator")))
            {
                xCitation.Add(new  XElement(aReusable + "Creator",
                    new XElement(aReusable + "CreatorName", new XElement(aReusable + "String", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Creator")]))
                    ));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Publisher")))
            {
                xCitation.Add(new XElement(aReusable + "Publisher",
                    new XElement(aReusable + "PublisherName", new XElement(aReusable + "String", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Publisher")]))
                    ));
            }
            // A Contributor attribute produces two elements: this DDI Contributor with a
            // ContributorName, and later a Dublin Core contributor element under the dc elements
            // namespace.
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Contributor")))
            {
                xCitation.Add(new XElement(aReusable + "Contributor",
                    new XElement(aReusable + "ContributorName", new XElement(aReusable + "String", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Contributor")]))
                    ));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "CopyRight")))
            {
                xCitation.Add(new XElement(aReusable + "Copyright", hashVarAttrs[PackVarAttrKey(datasetVariableName, "CopyRight")]));
            }
            string tDescription = "";
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Description")))
            {
                tDescription = hashVarAttrs[PackVarAttrKey(datasetVariableName, "Description")].ToString();
            }
            // Placeholder 5, the Description attribute, comes first, so it prefixes the generated
            // text. Without a Description the text starts with two spaces and "from SAS Dataset:".
            // For a member CLASS with 19 observations and 5 variables, the lines read name: CLASS,
            // observations: 19 and variables: 5, each on its own line.
            string xLarge = string.Format("{5}  from SAS Dataset:\n   name: {0}\n   label: {1}\n  observations: {2}\n   variables: {3}\n   encoding: {4}", datasetMemberName, memlabel, nobs, nvar, encoding, tDescription);

            // description uses the dc elements namespace (prefix dc2), while created and modified
            // use dc terms (prefix dc). The dates are the text values read from the table
            // metadata.
            xCitation.Add(
                new XElement(aAttributes + "description", xLarge),
                new XElement(aTerms + "created", crdate),
                new XElement(aTerms + "modified", modate)
                );

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Abstract")))
            {
                xCitation.Add(new XElement(aTerms + "abstract", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Abstract")]));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "AccessRights")))
            {
                xCitation.Add(new XElement(aTerms + "accessRights", hashVarAttrs[PackVarAttrKey(datasetVariableName, "AccessRights")]));
            }

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "BibliographicCitation")))
            {
                xCitation.Add(new XElement(aTerms + "bibliographicCitation", hashVarAttrs[PackVarAttrKey(datasetVariableName, "BibliographicCitation")]));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Contributor")))
            {
                xCitation.Add(new XElement(aAttributes + "contributor", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Contributor")]));
            }
            // License maps to dc2:rights and TopicalCoverage to dc2:subject. SpatialCoverage,
            // TemporalCoverage, AccessRights, Abstract and BibliographicCitation go to the dc
            // terms elements of matching meaning.
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "License")))
            {
                xCitation.Add(new XElement(aAttributes + "rights", hashVarAttrs[PackVarAttrKey(datasetVariableName, "License")]));
            }

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "SpatialCoverage")))
            {
                xCitation.Add(new XElement(aTerms + "spatial", hashVarAttrs[PackVarAttrKey(datasetVariableName, "SpatialCoverage")]));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "TemporalCoverage")))
            {
                xCitation.Add(new XElement(aTerms + "temporal", hashVarAttrs[PackVarAttrKey(datasetVariableName, "TemporalCoverage")]));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "TopicalCoverage")))
            {
                xCitation.Add(new XElement(aAttributes + "subject", hashVarAttrs[PackVarAttrKey(datasetVariableName, "TopicalCoverage")]));
            }
            xPhysInstance.Add(xCitation);

            //the datasetprocessingstatus is a coded simple type to allow for importing software to handle it differently
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "ProcessingStatus")))
            {
                // GrossFileStructure gets its own GUID only to carry ProcessingStatus. The
                // attribute value is written exactly as stored, with no check against a list of
                // allowed codes.
                string uidProcessingStatus = Guid.NewGuid().ToString();
                xPhysInstance.Add(new XElement(aPhysInstance + "GrossFileStructure",
                     URN(uidProcessingStatus), Agency(), ID(uidProcessingStatus), Version(),
                 new XElement(aPhysInstance + "ProcessingStatus", hashVarAttrs[PackVarAttrKey(datasetVariableName, "ProcessingStatus")])
                ));
            }


            // Adding xPhysInstance to its fragment attaches the element itself. The
            // StatisticalSummary added to xPhysInstance after the column loop therefore still
            // appears in the output.
            PhysicalInstanceFragment.Add(xPhysInstance);
            #endregion

            #region Link Archive ExtendedAttributeAuthorities
            // if there are any attributes calling for other ExtendedDataAttributeAuthorities add a 
            // link to them
            bool needsArchive = false;
            // The scan covers attributes of every variable, not just the dataset. A single
            // attribute name found in ArchiveAttributes anywhere turns needsArchive on, and that
            // flag decides whether ArchFragment and the StudyUnit's ArchiveReference are written.
            foreach (DictionaryEntry de in hashVarAttrs)
            {
                string tVar; string tVarAttr;
                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                if (ArchiveAttributes.Contains(tVarAttr))
                {
                    needsArchive = true;
                    logger.InfoFormat(" UnpackedAttribute = {0}  needsArchive - {1}", tVarAttr, ArchiveAttributes.Contains(tVarAttr));
                }
            }
            logger.InfoFormat(" needsArchive = {0}", needsArchive);

            #endregion create Archive Link

            // The Archive is built unconditionally but attached to the root only at the end, when
            // needsArchive is true. The Study_LifecycleEvents entry below is the only content this
            // method adds to it.
            var ArchFragment = new XElement(aInstance + "Fragment");
            string uidArchive = Guid.NewGuid().ToString();
            var xArchive =
            new XElement(aArchive + "Archive",
                URN(uidArchive), Agency(), ID(uidArchive), Version()
                );


            // Add Study Lifecycle
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_LifecycleEvents")))
            {
                string uidStudyLifecycle = Guid.NewGuid().ToString();
                // The LifecycleEvent gets its own GUID. The attribute text goes into its
                // Description content, converted with ToString.
                xArchive.Add(new XElement(aReusable + "LifecycleInformation",
                    new XElement(aReusable + "LifecycleEvent",
                        URN(uidStudyLifecycle), Agency(), ID(uidStudyLifecycle), Version(),
                        new XElement(aReusable + "Description", new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_LifecycleEvents")].ToString()))
                    )));
            }


            ArchFragment.Add(xArchive);

            #region Study Unit Attributes and Embargos

            var xStudyFragment = new XElement(aInstance + "Fragment");
            string uidStudyUnit = Guid.NewGuid().ToString();
            var xStudyUnit =
            new XElement(aStudy + "StudyUnit",
                URN(uidStudyUnit), Agency(), ID(uidStudyUnit), Version()
                );

            // Works like needsArchive, but over StudyUnitAttributes. When the flag stays false,
            // the StudyUnit is not written, and neither are the LogicalProduct and
            // PhysicalInstanceReference nested inside it.
            bool needsStudyUnit = false;
            foreach (DictionaryEntry de in hashVarAttrs)
            {
                string tVar; string tVarAttr;
                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                if (StudyUnitAttributes.Contains(tVarAttr))
                {
                    needsStudyUnit = true;
                }
            }

            // The Universe fragment goes straight into the root whatever needsStudyUnit turns out
            // to be. The StudyUnit only gains a UniverseReference to it. The attribute text fills
            // both the Label and the Description.
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_Universe")))
            {
                string uidStudyUniverse = Guid.NewGuid().ToString();
                xDDIRoot.Add(new XElement(aInstance + "Fragment",
                    new XElement(aConcept + "Universe",
                        URN(uidStudyUniverse), Agency(), ID(uidStudyUniverse), Version(),
                        new XElement(aConcept + "UniverseName",
                            new XElement(aReusable + "String",
                                string.Format(@"Universe for the Study")
                                )
                            ),
                            new XElement(aReusable + "Label",
                                new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_Universe")].ToString()),
                                new XElement(aReusable + "TypeOfLabel", "UniverseLabel")
                                ),
                            new XElement(aReusable + "Description", new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_Universe")]))
                        )));

                xStudyUnit.Add(new XElement(aReusable + "UniverseReference",
                    URN(uidStudyUniverse), Agency(), ID(uidStudyUniverse), Version(),
                    new XElement(aReusable + "TypeOfObject", "Universe")
                    ));
            }

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_FundingInformation")))
            {
                // FunderRole is written as an empty element. The Study_FundingInformation text
                // goes into the Description content.
                xStudyUnit.Add(new XElement(aReusable + "FundingInformation",
                    new XElement(aReusable + "FunderRole"),
                    new XElement(aReusable + "Description",
                        new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_FundingInformation")])
                        ))
                        );
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_Purpose")))
            {
                xStudyUnit.Add(new XElement(aReusable + "Purpose",
                        new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_Purpose")])
                        ));
            }

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_AnalysisUnit")))
            {
                xStudyUnit.Add(new XElement(aReusable + "AnalysisUnit", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_AnalysisUnit")]));
            }
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_KindOfData")))
            {
                xStudyUnit.Add(new XElement(aReusable + "KindOfData", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_KindOfData")]));
            }

            // Each Embargo attribute, on the dataset or on any variable, becomes its own Embargo
            // in the StudyUnit. Its ID is kept in hashEmbargoIDs under the variable name so the
            // later column loop can point the Variable at it. This loop must therefore run before
            // the column loop.
            foreach (DictionaryEntry de in hashVarAttrs)
            {
                string tVar; string tVarAttr;
                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                // we might need to add references to Embargo Items later so we need to maintain a list
                logger.InfoFormat("check for Embargo Attributes");
                // Matching is on the attribute part alone, so an Embargo on the dataset and one on
                // each variable each yield their own Embargo element. The EmbargoName text tells
                // the dataset case apart by comparing tVar with datasetVariableName.
                if (tVarAttr == "Embargo")
                {
                    string uidEmbargo = Guid.NewGuid().ToString();
                    logger.InfoFormat("    embargo on variable {0}", tVar);
                    // A failing Add is only logged. The Embargo element below is still written
                    // with uidEmbargo.
                    try { hashEmbargoIDs.Add(tVar, uidEmbargo); } catch (Exception ex_embargo) { logger.InfoFormat("/*    =>caught   Error trying to add to hashEmbargoIDs: {0} */ \n", ex_embargo.Message); }

                    try
                    {
                        // The ID is read back only to feed the log line that follows.
                        string tstring = hashEmbargoIDs[tVar].ToString();
                        logger.InfoFormat("       ID is  {0}", tstring);
                    }
                    catch (Exception ex_getembargo)
                    {
                        logger.InfoFormat("/*   =>caught    Error trying to add reference hashEmbargoIDs: {0} */ \n", ex_getembargo.Message);
                    }

                    xStudyUnit.Add(new XElement(aReusable + "Embargo",
                        URN(uidEmbargo), Agency(), ID(uidEmbargo), Version(),
                        new XElement(aReusable + "EmbargoName",
                            new XElement(aReusable + "String",
                                tVar == datasetVariableName ? string.Format(@"Embargo for the Dataset") : string.Format(@"Embargo for the variable {0}", tVar)
                                )
                            ),
                        new XElement(aReusable + "Description",
                            new XElement(aReusable + "Content", de.Value)
                        )
                        ));
                }
            }
            #endregion

            #region add a DDIArchive Fragment {DataCollection with collection methodology}

            // The DataCollection is built up front so that methodology, instrument and processing
            // references can be added to it. It is attached to the root at the end of this region
            // only when needsDataCollection is true.
            var DataColFragment = new XElement(aInstance + "Fragment");
            string uidDataColl = Guid.NewGuid().ToString();
            var xDataColl =
            new XElement(aSurvey + "DataCollection",
                URN(uidDataColl), Agency(), ID(uidDataColl), Version()
                );
            DataColFragment.Add(xDataColl);

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_DataCollectionDescription")))
            {
                xDataColl.Add(new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_DataCollectionDescription")])
                         )
                    );
            }

            // this code tests for attributes in the dataset that call for the presence of either
            // collection methodology or SamplingProcedure and only adds a Methodology fragment 
            // if it is needed.
            var MethodologyFragment = new XElement(aInstance + "Fragment");
            // The Methodology ID is created even when no methodology attribute exists. It is
            // referenced only when _hasmethod becomes true.
            string uidCollMeth = Guid.NewGuid().ToString();
            var xMethodology =
            new XElement(aSurvey + "Methodology",
                URN(uidCollMeth), Agency(), ID(uidCollMeth), Version()
                );
            MethodologyFragment.Add(xMethodology);
            string uidDataCollMethodology = Guid.NewGuid().ToString();
            var xDataCollMethodology =
            new XElement(aSurvey + "DataCollectionMethodology",
                URN(uidDataCollMethodology), Agency(), ID(uidDataCollMethodology), Version()
                );
            bool _hasmethod = false;
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_CollectionMethodology")))
            {
                _hasmethod = true;
                xDataCollMethodology.Add(new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_CollectionMethodology")])
                     )
                );

                // DataCollectionMethodology is nested only when its description exists. A
                // Methodology built from Study_SamplingProcedure alone has a SamplingProcedure
                // child but no DataCollectionMethodology.
                xMethodology.Add(xDataCollMethodology);
            }

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_SamplingProcedure")))
            {
                _hasmethod = true;
                string uidSampling = Guid.NewGuid().ToString();
                xMethodology.Add(
                    new XElement(aSurvey + "SamplingProcedure",
                        URN(uidSampling), Agency(), ID(uidSampling), Version(),
                    new XElement(aReusable + "Description",
                        new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_SamplingProcedure")])
                        )
                    ));
            }

            // Either study attribute sets _hasmethod. The Methodology fragment and the
            // DataCollection's MethodologyReference are added together in this block, so the
            // reference has a target in the document.
            if (_hasmethod)
            {
                xDDIRoot.Add(MethodologyFragment);
                xDataColl.Add(new XElement(aSurvey + "MethodologyReference",
                    URN(uidCollMeth), Agency(), ID(uidCollMeth), Version(),
                    new XElement(aReusable + "TypeOfObject", "Methodology")
                        )
                );
            }





            // if the data dictionary contains an InstrumentDescription add an Instrument
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "InstrumentDescription")))
            {
                // InstrumentScheme and Instrument each get their own fragment and ID, and both are
                // added to the root at once. The DataCollection references the scheme, and the
                // Instrument carries the InstrumentDescription text.
                string uidInstrumentScheme = Guid.NewGuid().ToString();
                var InstrumentSchemeFragment = new XElement(aInstance + "Fragment");
                var xInstrumentScheme =
                    new XElement(aSurvey + "InstrumentScheme",
                    URN(uidInstrumentScheme), Agency(), ID(uidInstrumentScheme), Version()
                    );
                InstrumentSchemeFragment.Add(xInstrumentScheme);
                xDDIRoot.Add(InstrumentSchemeFragment);

                string uidBasilSpec = Guid.NewGuid().ToString();
                var InstrumentFragment = new XElement(aInstance + "Fragment");
                var xInstrument =
                    new XElement(aSurvey + "Instrument",
                    URN(uidBasilSpec), Agency(), ID(uidBasilSpec), Version(),
                    new XElement(aReusable + "Description",
                        new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "InstrumentDescription")])
                         )
                    );

                InstrumentFragment.Add(xInstrument);
                xDDIRoot.Add(InstrumentFragment);

                xDataColl.Add(new XElement(aReusable + "InstrumentSchemeReference",
                    URN(uidInstrumentScheme), Agency(), ID(uidInstrumentScheme), Version(),
                    new XElement(aReusable + "TypeOfObject", "InstrumentScheme")
                    )
                );


            }

            // Same pattern as the Methodology. The scheme is built first and attached, together
            // with its reference on the DataCollection, only when one of the two study attributes
            // below sets _hasProcessInstr.
            var ProcessingEventSchemeFragment = new XElement(aInstance + "Fragment");
            string uidProcessData = Guid.NewGuid().ToString();
            var xProcessData =
            new XElement(aSurvey + "ProcessingEventScheme",
                URN(uidProcessData), Agency(), ID(uidProcessData), Version()
                );
            ProcessingEventSchemeFragment.Add(xProcessData);

            bool _hasProcessInstr = false;
            // if one is available, add the statement about the data processing
            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_ProcessingDescription")))
            {
                _hasProcessInstr = true;
                xProcessData.Add(new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_ProcessingDescription")])
                       )
                );

            }

            if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "Study_CleaningOperation")))
            {
                _hasProcessInstr = true;
                // if there is a cleaning operation defined, add it as a ProcessingEvent
                var xProcessDataFragment = new XElement(aInstance + "Fragment");
                string uidProcessingEvent = Guid.NewGuid().ToString();
                // The ProcessingEvent goes to the root in its own fragment right away. The scheme
                // lists it through the ProcessingEventReference that follows, which reuses
                // uidProcessingEvent.
                var xProcessingEvent = new XElement(aSurvey + "ProcessingEvent",
                    URN(uidProcessingEvent), Agency(), ID(uidProcessingEvent), Version(),
                    new XElement(aSurvey + "CleaningOperation",
                        new XElement(aReusable + "Description",
                            new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(datasetVariableName, "Study_CleaningOperation")])
                    )));
                xProcessDataFragment.Add(xProcessingEvent);
                xDDIRoot.Add(xProcessDataFragment);

                // add a reference to the ProcessingEventScheme
                xProcessData.Add(new XElement(aSurvey + "ProcessingEventReference",
                    URN(uidProcessingEvent), Agency(), ID(uidProcessingEvent), Version(),
                        new XElement(aReusable + "TypeOfObject", "ProcessingEvent")
                    )
                    );
            }

            if (_hasProcessInstr)
            {
                xDDIRoot.Add(ProcessingEventSchemeFragment);
                xDataColl.Add(new XElement(aSurvey + "ProcessingEventSchemeReference",
                    URN(uidProcessData), Agency(), ID(uidProcessData), Version(),
                        new XElement(aReusable + "TypeOfObject", "ProcessingEventScheme")
                )
                );
            }



            // The DataCollection gets its ProcessingInstructionSchemeReference without condition,
            // while the scheme fragment itself is attached only if
            // needsProcessingInstructionScheme. The column loop later appends
            // GenerationInstructionReferences to xProcessInstrScheme.
            var xProcessingInstructionSchemeFragment = new XElement(aInstance + "Fragment");
            string uidProcessingInstructionScheme = Guid.NewGuid().ToString();
            var xProcessInstrScheme =
                new XElement(aSurvey + "ProcessingInstructionScheme",
                URN(uidProcessingInstructionScheme), Agency(), ID(uidProcessingInstructionScheme), Version()
                );
            xProcessingInstructionSchemeFragment.Add(xProcessInstrScheme);
            xDataColl.Add(new XElement(aSurvey + "ProcessingInstructionSchemeReference",
                    URN(uidProcessingInstructionScheme), Agency(), ID(uidProcessingInstructionScheme), Version(),
                        new XElement(aReusable + "TypeOfObject", "ProcessingInstructionScheme")
                    )
                );

            bool needsProcessingInstructionScheme = false;
            // check whether there are any common attributes used for documenting processing instructions
            foreach (DictionaryEntry de in hashVarAttrs)
            {
                string tVar; string tVarAttr;
                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                if (ProcessingInstructionSchemeAttributes.Contains(tVarAttr))
                {
                    needsProcessingInstructionScheme = true;
                }
            }
            // if there are any processing instructions add the scheme after
            if (needsProcessingInstructionScheme)
            {
                // Attaching the fragment before the column loop fills the scheme still works. The
                // root holds the same live element, so references added afterwards are serialized.
                xDDIRoot.Add(xProcessingInstructionSchemeFragment);
            }

            // if there are any Study Level Attributes add the datacollection after
            bool needsDataCollection = false;
            // Scans every attribute of every variable against DataCollectionAttributes. Only this
            // flag decides whether the DataCollection fragment and the StudyUnit's
            // DataCollectionReference are written, independently of the _hasmethod and
            // _hasProcessInstr flags above.
            foreach (DictionaryEntry de in hashVarAttrs)
            {
                string tVar; string tVarAttr;
                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                if (DataCollectionAttributes.Contains(tVarAttr))
                {
                    needsDataCollection = true;
                }
            }
            if (needsDataCollection)
            {
                xDDIRoot.Add(DataColFragment);
                xStudyUnit.Add(new XElement(aReusable + "DataCollectionReference",
                    URN(uidDataColl), Agency(), ID(uidDataColl), Version(),
                    new XElement(aReusable + "TypeOfObject", "DataCollection")
                    ));
            }
            #endregion


            #region add a logical product
            // The four scheme references use the IDs fixed at the start. The string values are
            // taken into the elements now, so reassigning categorySchemeID later in the category
            // loop does not change this reference.
            string uidLogProd = Guid.NewGuid().ToString();
            var xLogProd =
            new XElement(aLogical + "LogicalProduct",
                URN(uidLogProd), Agency(), ID(uidLogProd), Version(),
                new XElement(aReusable + "CategorySchemeReference",
                    URN(categorySchemeID), Agency(), ID(categorySchemeID), Version(),
                    new XElement(aReusable + "TypeOfObject", "CategoryScheme")
                ),
                new XElement(aReusable + "CodeListSchemeReference",
                    URN(codeListSchemeID), Agency(), ID(codeListSchemeID), Version(),
                    new XElement(aReusable + "TypeOfObject", "CodeListScheme")
                ),
                new XElement(aReusable + "ManagedRepresentationSchemeReference",
                    URN(managedNumericRepresentationSchemeID), Agency(), ID(managedNumericRepresentationSchemeID), Version(),
                    new XElement(aReusable + "TypeOfObject", "ManagedRepresentationScheme")
                ),
                new XElement(aReusable + "VariableSchemeReference",
                    URN(variableSchemeID), Agency(), ID(variableSchemeID), Version(),
                    new XElement(aReusable + "TypeOfObject", "VariableScheme")
                )
            );
            // The LogicalProduct lives inside the StudyUnit, so it reaches the output only when
            // needsStudyUnit is true.
            xStudyUnit.Add(xLogProd);
            // Physical Instance is global
            xStudyUnit.Add(new XElement(aReusable + "PhysicalInstanceReference",
                URN(uidPhysicalInstanceID), Agency(), ID(uidPhysicalInstanceID), Version(),
                new XElement(aReusable + "TypeOfObject", "PhysicalInstance")
                ));

            // The ArchiveReference is guarded by the same flag that later decides whether
            // ArchFragment is attached. The two therefore appear together or not at all.
            if (needsArchive)
            {
                xStudyUnit.Add(new XElement(aReusable + "ArchiveReference",
                    URN(uidArchive), Agency(), ID(uidArchive), Version(),
                    new XElement(aReusable + "TypeOfObject", "Archive")
                ));
            }

            xStudyFragment.Add(xStudyUnit);
            #endregion

            #region add Record Layout
            var xRecordLayoutSchemeFragment = new XElement(aInstance + "Fragment");
            // SAS does not support multipoint or more than one record segment
            string uidRecordLayout = Guid.NewGuid().ToString();
            // The RecordLayout starts without data items. The column loop appends one DataItem per
            // variable, in varnum order, before the fragment is attached at the end.
            var xRecordLayout =
            new XElement(aProprietary + "RecordLayout",
                URN(uidRecordLayout), Agency(), ID(uidRecordLayout), Version());
            // create a link from the RecordLayout to the physical structure
            string uidPhysDataStructLink = Guid.NewGuid().ToString();
            // uidPhysDataStructLink is a fresh GUID used only inside this reference.
            // PhysicalRecordSegmentUsed is always one, in line with the single-segment note above.
            var xPhysDataLink =
                new XElement(aPhysData + "PhysicalStructureLinkReference",
                    URN(uidPhysDataStructLink), Agency(), ID(uidPhysDataStructLink), Version(),
                    new XElement(aReusable + "TypeOfObject", "PhysicalStructure"),
                    new XElement(aPhysData + "PhysicalRecordSegmentUsed", "one")
                    );
            xRecordLayout.Add(xPhysDataLink);

            // add system software information
            xRecordLayout.Add(
                new XElement(aProprietary + "SystemSoftware",
                    new XElement(aReusable + "SoftwareName", new XElement(aReusable + "String", "SAS")),
                    new XElement(aReusable + "SoftwareVersion", SASVersionLong)
                )
            );

            // The Note is a sibling of the RecordLayout in the same fragment and points back to it
            // through uidRecordLayout. Its text embeds SASVersionLong.
            xRecordLayoutSchemeFragment.Add(xRecordLayout);
            // add note about extended attributes, being that they were not in SAS before version 9.4
            var xNote = new XElement(aReusable + "Note");
            var xNoteRelationship = new XElement(aReusable + "Relationship",
                new XElement(aReusable + "RelatedToReference",
                    URN(uidRecordLayout), Agency(), ID(uidRecordLayout), Version(),
                    new XElement(aReusable + "TypeOfObject", "RecordLayout")
                )
            );
            xNote.Add(xNoteRelationship);
            var xNoteContent = new XElement(aReusable + "NoteContent",
                    new XElement(aReusable + "Content", string.Format("While this dataset may have originated in an earlier version of SAS, it has been processed in SAS version {0} to add extended attributes. The extended attributes feature was not available before version 9.4", SASVersionLong))
                );
            xNote.Add(xNoteContent);
            xRecordLayoutSchemeFragment.Add(xNote);
            #endregion

            #region add Category Schemes {{outside} or {inline}}? - each is a separate fragment because each can be referenced by an independent variable or format

            // we add categoryschemes for every format defined for this dataset member
            var xCatFmtFragmentList = new List<XElement>();


            // This initial scheme carries the categorySchemeID that the LogicalProduct references.
            // It is replaced as soon as the first usable row arrives, and it is written only if no
            // such row does.
            var xCatFmtFragment = new XElement(aInstance + "Fragment");
            var xCatFormat = new XElement(aLogical + "CategoryScheme",
                URN(categorySchemeID), Agency(), ID(categorySchemeID), Version());

            using (var sasConnection = serverInfo.GetOleDbConnection())
            {
                try
                {
                    sasConnection.Open();
                    // There is no ORDER BY here. A new CategoryScheme starts whenever fmtKey
                    // differs from the previous row, so all rows of one format must already be
                    // adjacent in work._UniqueLabels.
                    string _uniqueLabelsQuery = string.Format(@"select fmtKey, label from work._UniqueLabels ");
                    logger.InfoFormat("   UniqueLabelsQuery: {0} ", _uniqueLabelsQuery);
                    OleDbCommand xcmd_uniqueLabels = new OleDbCommand(_uniqueLabelsQuery, sasConnection);
                    using (OleDbDataReader reader_uniqueLabels = xcmd_uniqueLabels.ExecuteReader())
                    {
                        int xfieldcount = reader_uniqueLabels.FieldCount;
                        logger.InfoFormat("read_UniqueLabels fieldcount {0}", xfieldcount);
                        // A single space marks that no format has been seen yet, so the first real
                        // key differs from it and starts the first scheme without closing
                        // anything.
                        string tFmtName = " ";
                        while (reader_uniqueLabels.Read())
                        {
                            // Rows whose key is _DUMMY produce no category, no hash entry and no
                            // change of scheme.
                            if (string.Format("{0}", reader_uniqueLabels[0]) != "_DUMMY")
                            {
                                logger.InfoFormat(" reading a UniqueLabelsQuery record");
                                string uFmtName = string.Format("{0}", reader_uniqueLabels[0]);
                                // new GUID for each format key~label
                                string uCategoryGUID = Guid.NewGuid().ToString();
                                // Example: format key SEXF with label Male gives categoryKey
                                // SEXF:Male and a category ID of the form <guid>*SEXF. The
                                // code-list loop later rebuilds the same SEXF:Male key to find
                                // this ID for its Code.
                                string uCategoryID = string.Format("{0}*{1}", uCategoryGUID, uFmtName);
                                string uFormatKeyLabel = string.Format("{0}", reader_uniqueLabels[1]);
                                string categoryKey = string.Format("{0}:{1}", uFmtName, uFormatKeyLabel);
                                logger.InfoFormat("hashAdding categoryID {0} - key", categoryKey);
                                // hashCategoryIDs was cleared at the start, so it holds only this
                                // export's categories. It is the only link between the categories
                                // made here and the Codes made in the next query, so it must be
                                // filled before that query runs.
                                hashCategoryIDs.Add(categoryKey, uCategoryID);

                                // On a key change, the previous scheme, if any, is closed into its
                                // fragment and the list, and a new scheme with a fresh
                                // categorySchemeID starts. Example: keys A, A, B yield scheme A
                                // with two CategoryReferences and scheme B with one.
                                if (tFmtName != uFmtName)
                                {
                                    // add the previous fragment to the fragment list
                                    if (tFmtName != " ")
                                    {

                                        xCatFmtFragment.Add(xCatFormat);
                                        xCatFmtFragmentList.Add(xCatFmtFragment);
                                    }

                                    // make a new Category Scheme for each format
                                    // add xCatFmtItem's after this
                                    categorySchemeID = Guid.NewGuid().ToString();
                                    xCatFmtFragment = new XElement(aInstance + "Fragment");
                                    xCatFormat = new XElement(aLogical + "CategoryScheme",
                                        URN(categorySchemeID), Agency(), ID(categorySchemeID), Version(),
                                        new XElement(aReusable + "Label", new XElement(aReusable + "Content", uFmtName)),
                                        new XElement(aReusable + "Description",
                                            new XElement(aReusable + "Content", string.Format("generated from the SAS format {0}", uFmtName)
                                            )));
                                    tFmtName = uFmtName;
                                }

                                // this puts the formats as categories in a scheme with one format per scheme
                                var xCategoryFragment = new XElement(aInstance + "Fragment");
                                var xCategory = new XElement(aLogical + "Category",
                                    URN(uCategoryID), Agency(), ID(uCategoryID), Version(),
                                    new XElement(aReusable + "Label",
                                        new XElement(aReusable + "Content", uFormatKeyLabel)
                                    )
                                    );
                                xCategoryFragment.Add(xCategory);
                                // Each Category becomes its own fragment and is added to the root
                                // immediately. The scheme holds only a CategoryReference to it.
                                xDDIRoot.Add(xCategoryFragment);
                                xCatFormat.Add(new XElement(aReusable + "CategoryReference",
                                    URN(uCategoryID), Agency(), ID(uCategoryID), Version(),
                                    new XElement(aReusable + "TypeOfObject", "Category")
                                ));
                            }
                        }
                    }
                    sasConnection.Close();
                }
                catch (Exception ex_uniqueLabels) { logger.InfoFormat("/*  =>caught Error trying to read work._UniqueLabels: {0} */ \n", ex_uniqueLabels.Message); }
            }
            // Closes the last open scheme. When no usable row was read, this writes the initial
            // scheme with no categories.
            xCatFmtFragment.Add(xCatFormat);
            xCatFmtFragmentList.Add(xCatFmtFragment);
            #endregion

            #region add Code Lists

            var xCodeFmtFragment = new XElement(aInstance + "Fragment");
            // Collects one CodeListReference per format. Its fragment is attached near the end.
            // memname comes from the table metadata read earlier and is empty if that read failed.
            var xcodeFormatScheme = new XElement(aLogical + "CodeListScheme",
                URN(codeListSchemeID), Agency(), ID(codeListSchemeID), Version(),
                new XElement(aReusable + "Label",
                    new XElement(aReusable + "Content", string.Format("{0} CodeLists (SAS Formats)", memname)
                )),
                new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content", string.Format("CodeLists generated from active formats when processing dataset {0}", memname)
                    ))
                );

            var xCodeFmtItem = new XElement(aInstance + "Fragment");
            // tempCLID is the ID of the CodeList currently being filled. The initial one has no
            // *format suffix and is written, empty, only when no format row is read.
            string tempCLID = Guid.NewGuid().ToString();
            var xCodeFormat = new XElement(aLogical + "CodeList",
                URN(tempCLID), Agency(), ID(tempCLID), Version());

            using (var sasConnection = serverInfo.GetOleDbConnection())
            {

                try
                {
                    sasConnection.Open();
                    // Process all formats without ranges
                    string _MyFormatsQuery = string.Format(@"select fmtKey,start, end, label from work._MyFormats where type in ('N', 'C') and (not hasRange) order by fmtKey ");
                    logger.InfoFormat("   MyFormatsQuery: {0} ", _MyFormatsQuery);
                    OleDbCommand xcmd_myFormats = new OleDbCommand(_MyFormatsQuery, sasConnection);
                    using (OleDbDataReader reader_myFormats = xcmd_myFormats.ExecuteReader())
                    {
                        int xfieldcount = reader_myFormats.FieldCount;
                        logger.InfoFormat("read_MyFormats fieldcount {0}", xfieldcount);
                        string tFmtName = " ";
                        while (reader_myFormats.Read())
                        {
                            if (string.Format("{0}", reader_myFormats[0]) != "_DUMMY")
                            {
                                logger.InfoFormat(" reading a MyFormatsQuery record");
                                string fFmtName = string.Format("{0}", reader_myFormats[0]);
                                string fFmtStart = string.Format("{0}", reader_myFormats[1]);
                                string fFmtEnd = string.Format("{0}", reader_myFormats[2]);
                                string fFmtLabel = string.Format("{0}", reader_myFormats[3]);
                                // Each Code gets a new GUID with the format name appended, such as
                                // <guid>*SEXF, independent of the category ID it references.
                                string uCodeField = string.Format("{0}*{1}", Guid.NewGuid().ToString(), fFmtName);
                                string tcategoryKey = string.Format("{0}:{1}", fFmtName, fFmtLabel);
                                // Looks up the Category made from the same format and label in the
                                // _UniqueLabels loop. That loop must already have seen each
                                // fmtKey:label pair used here.
                                string tcategoryID = string.Format("{0}", hashCategoryIDs[tcategoryKey]);
                                logger.InfoFormat("retrieved categoryID {0} - key {1}", tcategoryID, tcategoryKey);

                                // On a key change, the finished CodeList gets its own fragment in
                                // the root and a reference in the CodeListScheme. Then a new
                                // CodeList starts for the new key.
                                if (tFmtName != fFmtName)
                                {
                                    if (tFmtName != " ")
                                    {
                                        xCodeFmtItem = new XElement(aInstance + "Fragment");
                                        xCodeFmtItem.Add(xCodeFormat);
                                        xDDIRoot.Add(xCodeFmtItem);
                                        xcodeFormatScheme.Add(new XElement(aReusable + "CodeListReference",
                                            URN(tempCLID), Agency(), ID(tempCLID), Version(),
                                            new XElement(aReusable + "TypeOfObject", "CodeList")
                                        ));
                                    }
                                    tempCLID = Guid.NewGuid().ToString() + '*' + fFmtName;
                                    logger.InfoFormat("           --- FormatEntry Added to Hash hashFmtKeyIDsID={0}", tempCLID);
                                    // Maps the format key to this CodeList's ID. The column loop
                                    // uses it to point character and categorical numeric variables
                                    // at the list. Indexer assignment replaces any earlier entry
                                    // for the same key.
                                    hashFmtKeyIDs[fFmtName] = tempCLID;
                                    xCodeFormat = new XElement(aLogical + "CodeList",
                                    URN(tempCLID), Agency(), ID(tempCLID), Version(),
                                    new XElement(aReusable + "Label", new XElement(aReusable + "Content", fFmtName)),
                                    new XElement(aReusable + "Description",
                                        new XElement(aReusable + "Content", string.Format("generated from the SAS format {0}", fFmtName)
                                        )));
                                    tFmtName = fFmtName;
                                }


                                // The Code's Value is the format entry's start value. Its
                                // CategoryReference carries the ID found in hashCategoryIDs.
                                xCodeFormat.Add(new XElement(aLogical + "Code",
                                    URN(uCodeField), Agency(), ID(uCodeField), Version(),
                                    new XElement(aReusable + "CategoryReference",
                                        URN(tcategoryID), Agency(), ID(tcategoryID), Version(),
                                        new XElement(aReusable + "TypeOfObject", "Category")
                                    ),
                                    new XElement(aReusable + "Value", fFmtStart)
                                ));

                            }
                        }
                    }
                    sasConnection.Close();
                }
                catch (Exception ex_myFormats) { logger.InfoFormat("/*  =>caught Error trying to read work._MyFormats: {0} */ \n", ex_myFormats.Message); }
            }

            // add last codescheme
            xCodeFmtItem = new XElement(aInstance + "Fragment");
            xCodeFmtItem.Add(xCodeFormat);
            xDDIRoot.Add(xCodeFmtItem);
            xcodeFormatScheme.Add(new XElement(aReusable + "CodeListReference",
                URN(tempCLID), Agency(), ID(tempCLID), Version(),
                new XElement(aReusable + "TypeOfObject", "CodeList")
            ));

            xCodeFmtFragment.Add(xcodeFormatScheme);

            // also add the SASMissingCategoriesScheme for missing values - could be usefull for other systems supporting missing values
            var xSASMissingCategoriesSchemeFragment = new XElement(aInstance + "Fragment");
            // These IDs are fixed rather than GUIDs, so the missing-value categories and codes get
            // the same identifiers in every export. Each is built by appending a suffix such as
            // _system, _underscore or _A to this base.
            string tSASMissingCategoriesID = "ID_SASMissingCategoriesScheme";
            var xSASMissingCategoriesScheme = new XElement(aLogical + "CategoryScheme");
            xSASMissingCategoriesScheme.Add(
                URN(tSASMissingCategoriesID), Agency(), ID(tSASMissingCategoriesID), Version(),
                new XElement(aLogical + "CategorySchemeName",
                    new XElement(aReusable + "String", "SASMissingCategories")
                ),
            new XElement(aReusable + "Label",
                new XElement(aReusable + "Content", "SAS and Stata Numeric Missing Value Categories for Numeric Variables")
            ),
                new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content",
@"SAS and Stata allow for 28 different numeric missing values. All of these values correspond to  'sentinel'values in the sense of ISO 11404.They are not numbers but are included in the numeric data types (numeric, date(time), boolean.In SAS all missing values compare as less than any valid value. In Stata all missing values compare as larger than any missing value.In both systems the missing values are ordered . less than .a less than .b less than ... less than .zThe default (system missing value) is represented by the character . (period)Special missing values are represented as .A, .B, ...  .Z and ._"
                    )));

            // Add Categories for the Missing Values SASMissingCategories ~ their GUID is stated here
            var xSASMissingCategory = new XElement(aInstance + "Fragment");
            // The missing-value Category elements call Agency with an explicit argument rather
            // than the default call used for most other elements.
            var xSASMissingCategory_SysMis = new XElement(aLogical + "Category",
                URN(tSASMissingCategoriesID + "_system"), Agency("US.VELRADOR"), ID(tSASMissingCategoriesID + "_system"), Version(),
                    new XElement(aLogical + "CategoryName",
                        new XElement(aReusable + "String", "System Missing Value")
                    ),
            new XElement(aReusable + "Label",
                new XElement(aReusable + "Content", "SAS System Missing Value Represented as .")
            )
                );
            xSASMissingCategory.Add(xSASMissingCategory_SysMis);
            xDDIRoot.Add(xSASMissingCategory);
            xSASMissingCategoriesScheme.Add(new XElement(aReusable + "CategoryReference",
                URN(tSASMissingCategoriesID + "_system"), Agency(), ID(tSASMissingCategoriesID + "_system"), Version(),
                new XElement(aReusable + "TypeOfObject", "Category")
            ));

            xSASMissingCategory = new XElement(aInstance + "Fragment");
            var xSASMissingCategory_UnderScore = new XElement(aLogical + "Category",
                URN(tSASMissingCategoriesID + "_underscore"), Agency("US.VELRADOR"), ID(tSASMissingCategoriesID + "_underscore"), Version(),
                new XElement(aLogical + "CategoryName",
                    new XElement(aReusable + "String", "Missing Value _")
                ),
            new XElement(aReusable + "Label",
                new XElement(aReusable + "Content", "SAS System Missing Value Represented as _")
            )
                );
            xSASMissingCategory.Add(xSASMissingCategory_UnderScore);
            xDDIRoot.Add(xSASMissingCategory);
            xSASMissingCategoriesScheme.Add(new XElement(aReusable + "CategoryReference",
                URN(tSASMissingCategoriesID + "_underscore"), Agency(), ID(tSASMissingCategoriesID + "_underscore"), Version(),
                new XElement(aReusable + "TypeOfObject", "Category")
            ));

            // 28 missing values in total: the system value ., the underscore value ._, and 26
            // letters. Example: xsm = 2 gives 'A' + 2 = 'C', so xcat is _C, xcat_ext is .C and the
            // category ID is ID_SASMissingCategoriesScheme_C.
            char BaseChar = 'A';
            for (int xsm = 0; xsm <= 25; xsm++)
            {
                string xcat = string.Format("_{0}", (char)(BaseChar + xsm));
                string xcat_ext = string.Format(".{0}", (char)(BaseChar + xsm));
                xSASMissingCategory = new XElement(aInstance + "Fragment");
                var xSASMissingCategory_xsm = new XElement(aLogical + "Category",
                    URN(tSASMissingCategoriesID + xcat), Agency("US.VELRADOR"), ID(tSASMissingCategoriesID + xcat), Version(),
                    new XElement(aLogical + "CategoryName",
                        new XElement(aReusable + "String", "Missing Value " + xcat_ext)
                    ),
                new XElement(aReusable + "Label",
                    new XElement(aReusable + "Content", "SAS Special Missing Value Represented as " + xcat_ext)
                )
                    );
                xSASMissingCategory.Add(xSASMissingCategory_xsm);
                xDDIRoot.Add(xSASMissingCategory);
                xSASMissingCategoriesScheme.Add(new XElement(aReusable + "CategoryReference",
                    URN(tSASMissingCategoriesID + xcat), Agency("US.VELRADOR"), ID(tSASMissingCategoriesID + xcat), Version(),
                    new XElement(aReusable + "TypeOfObject", "Category")
                ));

            }
            // The scheme fragment is attached only at the end of the method, after all its
            // category fragments have been added to the root.
            xSASMissingCategoriesSchemeFragment.Add(xSASMissingCategoriesScheme);

            // Add ID_SASMissingCodes ~ common for all items with missing values
            string tSASMissingCodesID = "ID_SASMissingCodes";


            // Code IDs use the ID_SASMissingCodes base with the same suffixes as the categories.
            // Code ID_SASMissingCodes_C, for example, points to category
            // ID_SASMissingCategoriesScheme_C.
            var xSASMissingValueCodesFragment = new XElement(aInstance + "Fragment");
            var xSASMissingCodeList = new XElement(aLogical + "CodeList",
                URN(tSASMissingCodesID), Agency(), ID(tSASMissingCodesID), Version(),
                new XElement(aLogical + "CodeListName", new XElement(aReusable + "String", "SAS Missing Codes")),
                new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content",
@"SAS and Stata allow for 28 different numeric missing values. All of these values correspond to  'sentinel'values in the sense of ISO 11404.They are not numbers but are included in the numeric data types (numeric, date(time), boolean.In SAS all missing values compare as less than any valid value. In Stata all missing values compare as larger than any missing value.In both systems the missing values are ordered . less than .a less than .b less than ... less than .zThe default (system missing value) is represented by the character . (period)Special missing values are represented as .A, .B, ...  .Z and ._"
                ))
            );
            // Value holds the textual missing value, here a single period for the system missing
            // value.
            var xSASMissingCodeListItem = new XElement(aLogical + "Code",
                URN(tSASMissingCodesID + "_system"), Agency(), ID(tSASMissingCodesID + "_system"), Version(),
                new XElement(aReusable + "CategoryReference",
                    URN(tSASMissingCategoriesID + "_system"), Agency(), ID(tSASMissingCategoriesID + "_system"), Version(),
                    new XElement(aReusable + "TypeOfObject", "Category")
                ),
                new XElement(aReusable + "Value",
                    "."
                    )
                );
            xSASMissingCodeList.Add(xSASMissingCodeListItem);

            xSASMissingCodeListItem = new XElement(aLogical + "Code",
            URN(tSASMissingCodesID + "_underscore"), Agency(), ID(tSASMissingCodesID + "_underscore"), Version(),
            new XElement(aReusable + "CategoryReference",
                URN(tSASMissingCategoriesID + "_underscore"), Agency(), ID(tSASMissingCategoriesID + "_underscore"), Version(),
                new XElement(aReusable + "TypeOfObject", "Category")
            ),
            new XElement(aReusable + "Value",
                "._"
                )
            );
            xSASMissingCodeList.Add(xSASMissingCodeListItem);

            // Follows the same letter sequence as the category loop above. Code
            // ID_SASMissingCodes_Z, for example, gets Value .Z and references category
            // ID_SASMissingCategoriesScheme_Z.
            for (int xsm = 0; xsm <= 25; xsm++)
            {
                string xcat = string.Format("_{0}", (char)(BaseChar + xsm));
                string xcat_ext = string.Format(".{0}", (char)(BaseChar + xsm));
                xSASMissingCodeListItem = new XElement(aLogical + "Code",
                URN(tSASMissingCodesID + xcat), Agency(), ID(tSASMissingCodesID + xcat), Version(),
                new XElement(aReusable + "CategoryReference",
                    URN(tSASMissingCategoriesID + xcat), Agency(), ID(tSASMissingCategoriesID + xcat), Version(),
                    new XElement(aReusable + "TypeOfObject", "Category")
                ),
                new XElement(aReusable + "Value",
                    xcat_ext
                    )
                );
                xSASMissingCodeList.Add(xSASMissingCodeListItem);
            }
            xSASMissingValueCodesFragment.Add(xSASMissingCodeList);
            xDDIRoot.Add(xSASMissingValueCodesFragment);

            // Add Managed Missing Value Representation
            var xManagedMissingValueRepresentationFragment = new XElement(aInstance + "Fragment");
            // One shared representation serves all numeric variables. It points to the
            // ID_SASMissingCodes list, and each numeric Variable points here through
            // managedMissingValuesRepresentationID.
            var xManagedMissingValueRepresentation = new XElement(aReusable + "ManagedMissingValuesRepresentation",
                URN(managedMissingValuesRepresentationID), Agency(), ID(managedMissingValuesRepresentationID), Version(),
                new XElement(aReusable + "Label",
                        new XElement(aReusable + "Content", "SAS and Stata Numeric Missing Values")),
                new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content",
@"SAS and Stata allow for 28 different numeric missing values. All of these values correspond to  'sentinel'values in the sense of ISO 11404.They are not numbers but are included in the numeric data types (numeric, date(time), boolean.In SAS all missing values compare as less than any valid value. In Stata all missing values compare as larger than any missing value.In both systems the missing values are ordered . less than .a less than .b less than ... less than .zThe default (system missing value) is represented by the character . (period)Special missing values are represented as .A, .B, ...  .Z and ._"
                )),
                new XElement(aReusable + "MissingCodeRepresentation",
                    new XElement(aReusable + "CodeListReference",
                        URN(tSASMissingCodesID), Agency(), ID(tSASMissingCodesID), Version(),
                        new XElement(aReusable + "TypeOfObject", "CodeList")
                    )
                )
                    );


            xManagedMissingValueRepresentationFragment.Add(xManagedMissingValueRepresentation);
            xDDIRoot.Add(xManagedMissingValueRepresentationFragment);

            var xManFmtFragment = new XElement(aInstance + "Fragment");
            // Holds one ManagedNumericRepresentation per numeric format with ranges. Its ID is the
            // one the LogicalProduct already references.
            var xmanFormatScheme = new XElement(aReusable + "ManagedRepresentationScheme",
                URN(managedNumericRepresentationSchemeID), Agency(), ID(managedNumericRepresentationSchemeID), Version(),
                new XElement(aReusable + "Label",
                    new XElement(aReusable + "Content", string.Format("{0} ManagedNumericRepresentation (SAS Formats with ranges)", memname)
                )),
                new XElement(aReusable + "Description",
                    new XElement(aReusable + "Content", string.Format("ManagedNumericRepresentations generated from active formats describing ranges when processing dataset {0}", memname)
                    ))
                );

            // As with the code lists, this initial representation is replaced on the first usable
            // row and is written, empty, only when no such row arrives.
            string ttemprepID = Guid.NewGuid().ToString();
            var xNumRange = new XElement(aReusable + "ManagedNumericRepresentation",
                URN(ttemprepID), Agency(), ID(ttemprepID), Version());

            using (var sasConnection = serverInfo.GetOleDbConnection())
            {
                try
                {
                    sasConnection.Open();
                    // Process all numeric formats with ranges
                    string _MyFormatsQuery = string.Format(@"select fmtKey, start, end, label, sexcl, eexcl from work._MyFormats where type = 'N' and (hasRange) ");
                    logger.InfoFormat("   MyFormatsQuery: {0} ", _MyFormatsQuery);
                    OleDbCommand xcmd_myFormats = new OleDbCommand(_MyFormatsQuery, sasConnection);
                    using (OleDbDataReader reader_myFormats = xcmd_myFormats.ExecuteReader())
                    {
                        int xFieldCount = reader_myFormats.FieldCount;
                        logger.InfoFormat("read_MyFormats fieldcount {0}", xFieldCount);
                        string tFmtName = " ";
                        while (reader_myFormats.Read())
                        {
                            if (string.Format("{0}", reader_myFormats[0]) != "_DUMMY")
                            {
                                logger.InfoFormat(" reading a MyFormatsQuery record");
                                string xFmtKey = string.Format("{0}", reader_myFormats[0]);
                                // The start and end values are trimmed because the LOW and HIGH
                                // checks below compare exact strings.
                                string xFmtRngStart = string.Format("{0}", reader_myFormats[1]).Trim();
                                string xFmtRngEnd = string.Format("{0}", reader_myFormats[2]).Trim();
                                string xFmtRng = string.Format("{0}", reader_myFormats[3]);
                                logger.InfoFormat("        FormatEntry Key={0} Start={1} End={2} Label={3} ", xFmtKey, xFmtRngStart, xFmtRngEnd, xFmtRng);

                                if (tFmtName != xFmtKey)
                                {
                                    if (tFmtName != " ")
                                    {
                                        //add the previous item
                                        xmanFormatScheme.Add(xNumRange);
                                    }
                                    ttemprepID = Guid.NewGuid().ToString();
                                    logger.InfoFormat("           --- FormatEntry Added to Hash ID={0}", ttemprepID);
                                    // Overwrites any code-list ID stored for the same key by the
                                    // previous query, so for a format found in both result sets
                                    // the range representation's ID wins. The column loop reads
                                    // this ID for numeric variables with ranges or unformatted
                                    // values.
                                    hashFmtKeyIDs[xFmtKey] = ttemprepID;
                                    xNumRange = new XElement(aReusable + "ManagedNumericRepresentation",
                                    URN(ttemprepID), Agency(), ID(ttemprepID), Version(),
                                    new XElement(aReusable + "Label", new XElement(aReusable + "Content", xFmtKey)),
                                    new XElement(aReusable + "Description",
                                        new XElement(aReusable + "Content", string.Format("Labeled numeric ranges generated from the SAS format {0}", xFmtKey)
                                        )));
                                    tFmtName = xFmtKey;
                                }
                                string tLowIncl;
                                // sexcl and eexcl flag an excluded endpoint, and N means not
                                // excluded, so isInclusive becomes true. Example: start 0, end 10,
                                // sexcl N and eexcl Y give LowDouble 0 inclusive and HighDouble 10
                                // exclusive.
                                if (string.Format("{0}", reader_myFormats[4]) == "N") { tLowIncl = "true"; } else { tLowIncl = "false"; }
                                string tHighIncl;
                                if (string.Format("{0}", reader_myFormats[5]) == "N") { tHighIncl = "true"; } else { tHighIncl = "false"; }
                                var xNumRangeItem = new XElement(aReusable + "NumberRange",
                                    new XElement(aReusable + "Label",
                                        new XElement(aReusable + "Content", xFmtRng),
                                        new XElement(aReusable + "TypeOfLabel", "text")
                                    )
                                    );
                                // add low double if there is one
                                if (xFmtRngStart != "LOW")
                                {
                                    xNumRangeItem.Add(new XElement(aReusable + "LowDouble", xFmtRngStart, new XAttribute("isInclusive", tLowIncl)));
                                }
                                // add high double if there is one
                                if (xFmtRngEnd != "HIGH")
                                {
                                    xNumRangeItem.Add(new XElement(aReusable + "HighDouble", xFmtRngEnd, new XAttribute("isInclusive", tHighIncl)));
                                }
                                xNumRange.Add(xNumRangeItem);

                            }
                        }
                    }
                    sasConnection.Close();
                }
                catch (Exception ex_myFormats) { logger.InfoFormat("/*  =>caught Error trying to read work._MyFormats: {0} */ \n", ex_myFormats.Message); }
            }
            // Closes the last representation. With no usable rows, the initial empty one is added
            // instead.
            xmanFormatScheme.Add(xNumRange);

            xManFmtFragment.Add(xmanFormatScheme);
            #endregion add Managed Format Schemes {outside}

            #region add Variable Schemes

            var xVarSchemeFragment = new XElement(aInstance + "Fragment");
            // The VariableScheme gets one VariableReference per column read below. Its fragment is
            // attached at the very end of the method.
            var xVariableScheme = new XElement(aLogical + "VariableScheme",
                URN(variableSchemeID), Agency(), ID(variableSchemeID), Version(),
                new XElement(aReusable + "Label",
                    new XElement(aReusable + "Content", string.Format("{0} variables", memname)
                )));
            xVariableScheme.Add(new XElement(aReusable + "Description",
                new XElement(aReusable + "Content", string.Format("Variables in dataset {0}", memname)
                )));

            using (var sasConnection = serverInfo.GetOleDbConnection())
            {
                try
                {
                    sasConnection.Open();
                    // Column positions used below are 3 name, 4 type, 5 length, 8 label, 9 format,
                    // 21 represents, 23 uFmtName, 24 hasRange, 25 ConstraintNote, 26 fmtKey, 27
                    // fmtlevels, 28 NLevels and 29 UnformattedValues. They must stay in step with
                    // this select list. Ordering by varnum puts data items and variable references
                    // in column order.
                    string _columnMetadataQuery = string.Format(
                        @"select libname, memname, memtype, name, type, length, npos, varnum, label, format, informat, idxusage, sortedby, xtype, notnull, precision, scale, transcode, fmtName, xname, xlabel, represents, formatDescription, uFmtName, hasRange, ConstraintNote, fmtKey, fmtlevels, NLevels, UnformattedValues from work._columnMetadata order by varnum");
                    logger.InfoFormat("   ColumnMetadataQuery: {0} ", _columnMetadataQuery);
                    OleDbCommand xcmd_columnMetadata = new OleDbCommand(_columnMetadataQuery, sasConnection);
                    using (OleDbDataReader reader_columnMetadata = xcmd_columnMetadata.ExecuteReader())
                    {
                        // Each row becomes one Variable fragment, plus entries in the RecordLayout
                        // and VariableScheme and, for qualifying variables, a VariableStatistics
                        // fragment. An exception in any row ends the loop through the outer catch.
                        // The later variables and the StatisticalSummary are then left out.
                        while (reader_columnMetadata.Read())
                        {
                            string tvarFIELD = string.Format("{0}", reader_columnMetadata[3]);
                            string tvarLABEL = string.Format("{0}", reader_columnMetadata[8]);
                            string tvarTYPE = string.Format("{0}", reader_columnMetadata[4]);
                            string tvarLENGTH = string.Format("{0}", reader_columnMetadata[5]);
                            string tvarFORMAT = string.Format("{0}", reader_columnMetadata[9]);
                            string tvarREPRESENTS = string.Format("{0}", reader_columnMetadata[21]);
                            string tvarUFMTNAME = string.Format("{0}", reader_columnMetadata[23]);
                            // hasRange and UnformattedValues are treated as true only when the
                            // text is exactly 1. Any other value, including empty, counts as false
                            // in the tests below.
                            string tvarHASRANGE = string.Format("{0}", reader_columnMetadata[24]);
                            string tvarCONSTRAINTNOTE = string.Format("{0}", reader_columnMetadata[25]);
                            string tvarFMTKEY = string.Format("{0}", reader_columnMetadata[26]);
                            string tvarFMTLEVELS = string.Format("{0}", reader_columnMetadata[27]);
                            string tvarNLEVELS = string.Format("{0}", reader_columnMetadata[28]);
                            string tvarUNFORMATTEDVALUES = string.Format("{0}", reader_columnMetadata[29]);

                            var xCatVarFragment = new XElement(aInstance + "Fragment");
                            // Variable IDs are not generated here but taken from hashVariableIDs,
                            // which is filled outside this method. The WeightVariable lookup below
                            // uses the same table, so a weight reference carries the weight
                            // variable's own ID.
                            string tuid = hashVariableIDs[tvarFIELD].ToString();
                            var xVariable =
                                new XElement(aLogical + "Variable",
                                URN(tuid), Agency(), ID(tuid), Version()
                                );

                            xCatVarFragment.Add(xVariable);
                            // The Variable is attached to the root while still empty. Everything
                            // added to xVariable afterwards still appears, because the same
                            // element instance sits in the tree.
                            xDDIRoot.Add(xCatVarFragment);
                            logger.InfoFormat("   CreatingVariable: {0} ", tvarFIELD);
                            string tClassLevel = "";
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "LevelOfMeasurement")))
                            {
                                // Matching is case-insensitive through ToUpper, so ordinal becomes
                                // Ordinal. Any other value leaves tClassLevel empty, and then no
                                // classificationLevel attribute is written on the representation.
                                switch (hashVarAttrs[PackVarAttrKey(tvarFIELD, "LevelOfMeasurement")].ToString().ToUpper())
                                {
                                    case "NOMINAL":
                                        tClassLevel = "Nominal";
                                        break;
                                    case "ORDINAL":
                                        tClassLevel = "Ordinal";
                                        break;
                                    case "INTERVAL":
                                        tClassLevel = "Interval";
                                        break;
                                    case "RATIO":
                                        tClassLevel = "Ratio";
                                        break;
                                    case "CONTINUOUS":
                                        tClassLevel = "Continuous";
                                        break;
                                    default:
                                        tClassLevel = "";
                                        break;
                                }
                            }

                            string tVarDescription = "";
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Description")))
                            {
                                tVarDescription = hashVarAttrs[PackVarAttrKey(tvarFIELD, "Description")].ToString();
                            }
                            // One DataItem per variable, in varnum order, ties the RecordLayout to
                            // the Variable through the same tuid.
                            xRecordLayout.Add(new XElement(aProprietary + "DataItem",
                                new XElement(aReusable + "VariableReference",
                                    URN(tuid), Agency(), ID(tuid), Version(),
                                    new XElement(aReusable + "TypeOfObject", "Variable")
                                    )
                                ));

                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "VariableIdentifier")))
                            {
                                xVariable.Add(new XElement(aReusable + "UserID", new XAttribute("typeOfUserID", "local"), hashVarAttrs[PackVarAttrKey(tvarFIELD, "VariableIdentifier")].ToString()));
                            }

                            // add any extended attributes for the variable
                            foreach (DictionaryEntry de in hashVarAttrs)
                            {
                                string tVar; string tVarAttr;
                                UnPackVarAttrKey(de.Key.ToString(), out tVar, out tVarAttr);
                                if (tVar == tvarFIELD)
                                {
                                    // Every attribute of this variable is copied as a
                                    // UserAttributePair, including those that also map to
                                    // dedicated elements such as Universe, Concept or Question.
                                    xVariable.Add(new XElement(aReusable + "UserAttributePair", new XElement(aReusable + "AttributeKey", tVarAttr), new XElement(aReusable + "AttributeValue", de.Value)));
                                }

                            }

                            XElement xVariableName = new XElement(aLogical + "VariableName",
                                new XElement(aReusable + "String", tvarFIELD)
                            );
                            xVariable.Add(xVariableName);

                            // fill in the variable label first
                            var xLabel = new XElement(aReusable + "Label",
                                new XElement(aReusable + "Content", tvarLABEL));
                            xVariable.Add(xLabel);

                            // The description starts with "Variable NAME - label" and then lists
                            // varnum, format, informat, idxusage, sortedby, notnull, precision,
                            // scale and transcode. Notes follow on labeled numeric handling, the
                            // constraint note, what the variable represents and the Description
                            // attribute, each only when it applies.
                            StringBuilder sbVarDescription = new StringBuilder();
                            sbVarDescription.AppendFormat("Variable {0} - {1} \n SAS Specific metadata:\n", tvarFIELD, tvarLABEL);
                            sbVarDescription.AppendFormat("  SAS varnum: {0}\n", reader_columnMetadata[7]);
                            sbVarDescription.AppendFormat("  SAS format: {0}\n", reader_columnMetadata[9]);
                            sbVarDescription.AppendFormat("  SAS informat: {0}\n", reader_columnMetadata[10]);
                            sbVarDescription.AppendFormat("  SAS idxusage: {0}\n", reader_columnMetadata[11]);
                            sbVarDescription.AppendFormat("  SAS sortedby: {0}\n", reader_columnMetadata[12]);
                            sbVarDescription.AppendFormat("  SAS notnull: {0}\n", reader_columnMetadata[14]);
                            sbVarDescription.AppendFormat("  SAS precision: {0}\n", reader_columnMetadata[15]);
                            sbVarDescription.AppendFormat("  SAS scale: {0}\n", reader_columnMetadata[16]);
                            sbVarDescription.AppendFormat("  SAS transcode: {0}\n", reader_columnMetadata[17]);
                            // UnformattedValues 1 and hasRange 1 are the two cases in which a
                            // formatted numeric variable is described as labeled numeric rather
                            // than categorical. The same two flags choose the
                            // NumericRepresentationReference branch and the continuous statistics
                            // branch below.
                            if ((tvarTYPE == "num") && (tvarUNFORMATTEDVALUES == "1")) { sbVarDescription.AppendFormat("This numeric variable has a format with {0} discrete values but has {1} unique data values. It is treated as a labeled numeric variable, not as a categorical variable.\n", tvarFMTLEVELS, tvarNLEVELS); }
                            if ((tvarTYPE == "num") && (tvarHASRANGE == "1")) { sbVarDescription.AppendFormat("This numeric variable has a format using ranges. It is treated as a labeled numeric variable, not as a categorical variable.\n", tvarFMTLEVELS, tvarNLEVELS); }
                            if (tvarCONSTRAINTNOTE != "") { sbVarDescription.AppendFormat("  {0}\n", reader_columnMetadata[25]); }
                            if (tvarREPRESENTS != "")
                            {
                                sbVarDescription.AppendFormat("This variable represents {0}\n", tvarREPRESENTS);
                            }
                            if (tVarDescription != "")
                            {
                                sbVarDescription.AppendFormat("Extended Attribute 'Description' = {0}", tVarDescription);
                            }
                            var xDescription = new XElement(aReusable + "Description", new XElement(aReusable + "Content", sbVarDescription.ToString()));
                            xVariable.Add(xDescription);

                            #region add Variable specific fragments

                            // A variable-level Universe gets its own fragment and GUID, named
                            // after the variable. The attribute text fills both Label and
                            // Description, and the Variable gets a UniverseReference to it.
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Universe")))
                            {
                                string uidVariableUniverse = Guid.NewGuid().ToString();
                                xDDIRoot.Add(new XElement(aInstance + "Fragment",
                                    new XElement(aConcept + "Universe",
                                        URN(uidVariableUniverse), Agency(), ID(uidVariableUniverse), Version(),
                                        new XElement(aConcept + "UniverseName",
                                            new XElement(aReusable + "String",
                                                string.Format(@"Universe for the variable {0}", tvarFIELD)
                                                )
                                            ),
                                            new XElement(aReusable + "Label",
                                                new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Universe")].ToString()),
                                                new XElement(aReusable + "TypeOfLabel", "UniverseLabel")
                                                ),
                                            new XElement(aReusable + "Description", new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Universe")].ToString()))
                                        )));

                                xVariable.Add(new XElement(aReusable + "UniverseReference",
                                    URN(uidVariableUniverse), Agency(), ID(uidVariableUniverse), Version(),
                                    new XElement(aReusable + "TypeOfObject", "Universe")
                                    ));
                            }


                            // Same shape as the Universe block, producing a Concept fragment and a
                            // ConceptReference on the Variable.
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Concept")))
                            {
                                string uidVariableConcept = Guid.NewGuid().ToString();
                                xDDIRoot.Add(new XElement(aInstance + "Fragment",
                                    new XElement(aConcept + "Concept",
                                        URN(uidVariableConcept), Agency(), ID(uidVariableConcept), Version(),
                                        new XElement(aConcept + "ConceptName",
                                            new XElement(aReusable + "String",
                                                string.Format(@"Concept for the variable {0}", tvarFIELD)
                                                )
                                            ),
                                            new XElement(aReusable + "Label",
                                                new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Concept")].ToString()),
                                                new XElement(aReusable + "TypeOfLabel", "ConceptLabel")
                                                ),
                                            new XElement(aReusable + "Description", new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Concept")].ToString()))
                                        )));

                                xVariable.Add(new XElement(aReusable + "ConceptReference",
                                    URN(uidVariableConcept), Agency(), ID(uidVariableConcept), Version(),
                                    new XElement(aReusable + "TypeOfObject", "Concept")
                                    ));
                            }

                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Question")))
                            {
                                // variable question
                                string uidQuestion = Guid.NewGuid().ToString();
                                // The question text becomes a QuestionItem fragment in the
                                // datacollection namespace. The Variable points to it through a
                                // QuestionReference with TypeOfObject QuestionItem.
                                var QuestionFragment = new XElement(aInstance + "Fragment");
                                var xQuestionItem =
                                    new XElement(aSurvey + "QuestionItem",
                                    URN(uidQuestion), Agency(), ID(uidQuestion), Version());
                                xQuestionItem.Add(new XElement(aSurvey + "QuestionItemName",
                                    new XElement(aReusable + "String",
                                        string.Format(@"Question for the variable {0}", tvarFIELD))));
                                xQuestionItem.Add(new XElement(aSurvey + "QuestionText",
                                        new XElement(aSurvey + "LiteralText",
                                        new XElement(aSurvey + "Text", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Question")].ToString())
                                        )));

                                QuestionFragment.Add(xQuestionItem);
                                xDDIRoot.Add(QuestionFragment);
                                xVariable.Add(new XElement(aReusable + "QuestionReference",
                                    URN(uidQuestion), Agency(), ID(uidQuestion), Version(),
                                    new XElement(aReusable + "TypeOfObject", "QuestionItem")));
                            }

                            // Add reference to Embargo ~ Archive element
                            logger.InfoFormat("check for Embargo References");
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Embargo")))
                            {
                                // hashEmbargoIDs was filled in the StudyUnit section under this
                                // variable's name. This reuses that Embargo's ID instead of
                                // creating a new one, which is why that section must run before
                                // this loop.
                                string uidEmbargo2 = hashEmbargoIDs[tvarFIELD].ToString();
                                logger.InfoFormat("     Embargo Reference for variable {0}", tvarFIELD);
                                logger.InfoFormat("        ID is  {0}", uidEmbargo2);
                                xVariable.Add(new XElement(aLogical + "EmbargoReference",
                                    URN(uidEmbargo2), Agency(), ID(uidEmbargo2), Version(),
                                    new XElement(aReusable + "TypeOfObject", "Embargo")
                                    ));
                            }

                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "SourceUnit")))
                            {
                                // SourceUnit and AnalysisUnit are copied as plain text, in
                                // different namespaces: logical product for SourceUnit, reusable
                                // for AnalysisUnit.
                                xVariable.Add(new XElement(aLogical + "SourceUnit", hashVarAttrs[PackVarAttrKey(tvarFIELD, "SourceUnit")].ToString()));
                            }

                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "AnalysisUnit")))
                            {
                                xVariable.Add(new XElement(aReusable + "AnalysisUnit", hashVarAttrs[PackVarAttrKey(tvarFIELD, "AnalysisUnit")].ToString()));
                            }
                            #endregion

                            // now fill in variable representation
                            logger.InfoFormat("     Adding VariableRepresentation for {0}", tvarFIELD);
                            // xVarRep collects, in this order, the additivity attribute, role,
                            // weight, imputation and processing references, then the type-specific
                            // representation, the measurement unit and the aggregation method.
                            var xVarRep = new XElement(aLogical + "VariableRepresentation");

                            #region VariableRole and Additivity - will be stored in VariableRepresentation
                            // variable role
                            // additivity - store in VariableRepresentation
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Additivity")))
                            {
                                string uAdditivity = hashVarAttrs[PackVarAttrKey(tvarFIELD, "Additivity")].ToString();
                                bool tAdditivity = false;
                                logger.InfoFormat("     Adding additivity for {0}", tvarFIELD);
                                // Compared case-insensitively. Stock, Flow and NonAdditive are
                                // normalized to those spellings and written as the additivity
                                // attribute; any other value is dropped.
                                if (uAdditivity.ToUpper() == "STOCK") { uAdditivity = "Stock"; tAdditivity = true; }
                                if (uAdditivity.ToUpper() == "FLOW") { uAdditivity = "Flow"; tAdditivity = true; }
                                if (uAdditivity.ToUpper() == "NONADDITIVE") { uAdditivity = "NonAdditive"; tAdditivity = true;
                                }
                                if (tAdditivity)
                                {
                                    xVarRep.Add(new XAttribute("additivity", uAdditivity));
                                }
                            }

                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Role")))
                            {
                                xVarRep.Add(new XElement(aLogical + "VariableRole", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Role")].ToString()));
                            }
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "WeightVariable")))
                            {
                                logger.InfoFormat("     Adding weight variable for {0}", tvarFIELD);
                                // need to find the ID of weight variable
                                string uWeight = hashVarAttrs[PackVarAttrKey(tvarFIELD, "WeightVariable")].ToString();
                                logger.InfoFormat("     weight variable is {0} ", uWeight);
                                // The WeightVariable attribute holds a variable name. When
                                // hashVariableIDs has no ID for that name, no weight reference is
                                // written, and only the log lines record the attempt.
                                if (hashVariableIDs.ContainsKey(uWeight))
                                {
                                    string tWeightID = hashVariableIDs[uWeight].ToString();
                                    logger.InfoFormat("     weight variable ID is {0} ", tWeightID);
                                    var xWeightVariable = new XElement(aReusable + "WeightVariableReference",
                                        URN(tWeightID), Agency(), ID(tWeightID), Version(),
                                        new XElement(aReusable + "TypeOfObject", "Variable")
                                        );
                                    xVarRep.Add(xWeightVariable);
                                }
                            }
                            #endregion

                            #region VariableImputation - will be  referenced by Variable Representation

                            // check for Imputations
                            logger.InfoFormat("     checking ImputationReference for {0}", tvarFIELD);
                            // Each imputation description becomes a GenerationInstruction
                            // fragment, listed in xProcessInstrScheme and referenced from the
                            // representation. The scheme's fragment was attached earlier only if
                            // needsProcessingInstructionScheme, and these scheme references appear
                            // only in that case.
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "ImputationDescription")))
                            {
                                logger.InfoFormat("     Adding ImputationReference for {0}", tvarFIELD);
                                var xProcessingFragment = new XElement(aInstance + "Fragment");
                                string uidImputationEvent = Guid.NewGuid().ToString();
                                var xProcessingEvent =
                                    new XElement(aSurvey + "GenerationInstruction",
                                        URN(uidImputationEvent), Agency(), ID(uidImputationEvent), Version(),
                                        new XElement(aReusable + "Description",
                                            new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(tvarFIELD, "ImputationDescription")].ToString())
                                        ));
                                xProcessingFragment.Add(xProcessingEvent);
                                xDDIRoot.Add(xProcessingFragment);

                                xProcessInstrScheme.Add(new XElement(aSurvey + "GenerationInstructionReference",
                                    URN(uidImputationEvent), Agency(), ID(uidImputationEvent), Version(),
                                    new XElement(aReusable + "TypeOfObject", "GenerationInstruction"))
                                    );
                                xVarRep.Add(new XElement(aLogical + "ImputationReference",
                                    URN(uidImputationEvent), Agency(), ID(uidImputationEvent), Version(),
                                    new XElement(aReusable + "TypeOfObject", "GenerationInstruction"))
                                    );
                            }

                            #endregion

                            #region ProcessingEvent(s) - will be  referenced by Variable Representation
                            //add processing instruction reference
                            logger.InfoFormat("     checking ProcessingInstructionReference for  {0}", tvarFIELD);
                            // Same shape as the imputation block. Here the representation points
                            // to the instruction through a ProcessingInstructionReference in the
                            // reusable namespace.
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "ProcessingDescription")))
                            {
                                logger.InfoFormat("     adding processingDescription for {0}", tvarFIELD);
                                var xProcessingFragment = new XElement(aInstance + "Fragment");
                                string uidProcessingEvent = Guid.NewGuid().ToString();
                                var xProcessingEvent =
                                    new XElement(aSurvey + "GenerationInstruction",
                                    URN(uidProcessingEvent), Agency(), ID(uidProcessingEvent), Version(),
                                    new XElement(aReusable + "Description",
                                        new XElement(aReusable + "Content", hashVarAttrs[PackVarAttrKey(tvarFIELD, "ProcessingDescription")].ToString())
                                    ));
                                xProcessingFragment.Add(xProcessingEvent);
                                xDDIRoot.Add(xProcessingFragment);

                                xProcessInstrScheme.Add(new XElement(aSurvey + "GenerationInstructionReference",
                                    URN(uidProcessingEvent), Agency(), ID(uidProcessingEvent), Version(),
                                    new XElement(aReusable + "TypeOfObject", "GenerationInstruction"))
                                    );
                                xVarRep.Add(new XElement(aReusable + "ProcessingInstructionReference",
                                    URN(uidProcessingEvent), Agency(), ID(uidProcessingEvent), Version(),
                                    new XElement(aReusable + "TypeOfObject", "GenerationInstruction"))
                                    );
                            }
                            #endregion

                            #region add Representation - for each variable
                            logger.InfoFormat("     checking representation for {0}", tvarFIELD);
                            // add uncoded representation
                            if (tvarTYPE == "char")
                            {
                                // A character variable without a user format is uncoded. It points
                                // to an external category standard if CategoryStandard is set;
                                // otherwise it gets a TextRepresentation whose maxLength is the
                                // SAS length, such as 8 for an 8-byte column.
                                if (tvarUFMTNAME == "")
                                {
                                    logger.InfoFormat("     uncoded representation for {0}", tvarFIELD);
                                    if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "CategoryStandard")))
                                    {
                                        var xCharRepExtCat = new XElement(aReusable + "ExternalCategoryRepresentation",
                                            new XElement(aReusable + "ExternalCategoryReference", hashVarAttrs[PackVarAttrKey(tvarFIELD, "CategoryStandard")].ToString())
                                            );
                                        xVarRep.Add(xCharRepExtCat);

                                    }
                                    else
                                    {
                                        xVarRep.Add(new XElement(aReusable + "TextRepresentation", new XAttribute("blankIsMissingValue", "true"), new XAttribute("maxLength", tvarLENGTH)));
                                    }
                                }
                                else
                                {
                                    #region add uncategorized character - for each uncategorized character variable
                                    // add CategoryScheme reference
                                    var xCodeRep = new XElement(aReusable + "CodeRepresentation");

                                    // the fmtKey maps to the ID of the code list for the variable format
                                    logger.InfoFormat(" *****       ID lookup adding RecommendedDataType VariableFmtKey={0}  ", tvarFMTKEY);
                                    // A character format that produced a CodeList in the code-list
                                    // loop maps to that list. A format missing from hashFmtKeyIDs
                                    // falls back to a TextRepresentation naming the SAS format.
                                    // The attributes added below go on whichever element xCodeRep
                                    // holds at that point.
                                    if (hashFmtKeyIDs.ContainsKey(tvarFMTKEY))
                                    {
                                        logger.InfoFormat(" *****         Found Key");
                                        logger.InfoFormat("     code representation for {0}", tvarFIELD);
                                        logger.InfoFormat(" *****   ClassificationLevel for {0} ", tvarFIELD);
                                        logger.InfoFormat(" *****       is [{0}] ", tClassLevel);
                                        string tIDCodeListReference = hashFmtKeyIDs[tvarFMTKEY].ToString();
                                        logger.InfoFormat(" *****       IDCodeListReference={0}  ", tIDCodeListReference);
                                        xCodeRep.Add(new XElement(aReusable + "RecommendedDataType", "string"),
                                            new XElement(aReusable + "CodeListReference", URN(tIDCodeListReference), Agency(), ID(tIDCodeListReference), Version(),
                                                new XElement(aReusable + "TypeOfObject", "CodeList")
                                            ));
                                    }
                                    else
                                    {
                                        logger.InfoFormat(" *****         Key not found in Hash hashFmtKeyIDs");
                                        xCodeRep = new XElement(aReusable + "TextRepresentation");
                                        xCodeRep.Add(new XElement(aReusable + "RecommendedDataType", "string"));
                                        xCodeRep.Add(new XElement(aReusable + "GenericOutputFormat", string.Format("SAS Format {0}", tvarFORMAT)));
                                    }
                                    xCodeRep.Add(new XAttribute("blankIsMissingValue", "true"));
                                    if (tClassLevel != "")
                                    {
                                        xCodeRep.Add(new XAttribute("classificationLevel", tClassLevel));
                                    }
                                    xVarRep.Add(xCodeRep);
                                    #endregion
                                }
                            }
                            else if (tvarTYPE == "num")
                            {
                                // Dates, date-times and times are recognized only from the
                                // represents column, compared exactly with Date, DateTime and
                                // Time. The SAS format goes into DateFieldFormat unchanged.
                                if (tvarREPRESENTS == "Date")
                                {
                                    var xDateRep = new XElement(aReusable + "DateTimeRepresentation");
                                    if (tClassLevel != "")
                                    {
                                        xDateRep.Add(new XAttribute("classificationLevel", tClassLevel));
                                    }
                                    xDateRep.Add(
                                    new XElement(aReusable + "DateFieldFormat", tvarFORMAT),
                                    new XElement(aReusable + "DateTypeCode", "date")
                                    );
                                    xVarRep.Add(xDateRep);
                                }
                                else if (tvarREPRESENTS == "DateTime")
                                {
                                    var xDateRep = new XElement(aReusable + "DateTimeRepresentation");
                                    if (tClassLevel != "")
                                    {
                                        xDateRep.Add(new XAttribute("classificationLevel", tClassLevel));
                                    }
                                    xDateRep.Add(
                                    new XElement(aReusable + "DateFieldFormat", tvarFORMAT),
                                    new XElement(aReusable + "DateTypeCode", "dateTime")
                                    );
                                    xVarRep.Add(xDateRep);
                                }
                                else if (tvarREPRESENTS == "Time")
                                {
                                    var xDateRep = new XElement(aReusable + "DateTimeRepresentation");
                                    if (tClassLevel != "")
                                    {
                                        xDateRep.Add(new XAttribute("classificationLevel", tClassLevel));
                                    }
                                    xDateRep.Add(
                                    new XElement(aReusable + "DateFieldFormat", tvarFORMAT),
                                    new XElement(aReusable + "DateTypeCode", "time")
                                    );
                                    xVarRep.Add(xDateRep);
                                }
                                else if (tvarUFMTNAME != "")
                                {

                                    logger.InfoFormat("     formatted numeric variable: {0}", tvarFIELD);
                                    // add a reference to managed representation for formatted output
                                    string tempFmtID;
                                    // A formatted numeric variable with ranges or unformatted
                                    // values, whose format key is registered, points to the stored
                                    // ID as a managed numeric representation. Any other formatted
                                    // numeric variable is coded through a CodeList. Example:
                                    // hasRange 0 and UnformattedValues 0 take the else branch.
                                    if (((tvarHASRANGE == "1") | (tvarUNFORMATTEDVALUES == "1")) && hashFmtKeyIDs.ContainsKey(tvarFMTKEY))
                                    {
                                        tempFmtID = hashFmtKeyIDs[tvarFMTKEY].ToString();
                                        var xNumRepRef = new XElement(aReusable + "NumericRepresentationReference",
                                            URN(tempFmtID), Agency(), ID(tempFmtID), Version(),
                                            new XElement(aReusable + "TypeOfObject", "ManagedNumericRepresentation")
                                        );
                                        xVarRep.Add(xNumRepRef);
                                    }
                                    else
                                    {
                                        var xCodeRep = new XElement(aReusable + "CodeRepresentation");
                                        logger.InfoFormat(" *****   ClassificationLevel for {0} is {1}", tvarFIELD, tClassLevel);
                                        if (tClassLevel != "")
                                        {
                                            xCodeRep.Add(new XAttribute("classificationLevel", tClassLevel));
                                        }
                                        // This branch has no ContainsKey check. It relies on the
                                        // code-list loop having stored an ID for tvarFMTKEY, and a
                                        // failure here ends the whole column loop.
                                        string tIDCodeListReference = hashFmtKeyIDs[tvarFMTKEY].ToString();
                                        xCodeRep.Add(new XElement(aReusable + "RecommendedDataType", "double"),
                                            new XElement(aReusable + "CodeListReference", URN(tIDCodeListReference), Agency(), ID(tIDCodeListReference), Version(),
                                                new XElement(aReusable + "TypeOfObject", "CodeList")
                                            ));
                                        xVarRep.Add(xCodeRep);

                                    }
                                }
                                else if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "CategoryStandard")))
                                {
                                    var xCharRepExtCat = new XElement(aReusable + "ExternalCategoryRepresentation",
                                        new XElement(aReusable + "ExternalCategoryReference", hashVarAttrs[PackVarAttrKey(tvarFIELD, "CategoryStandard")].ToString())
                                        );
                                    xVarRep.Add(xCharRepExtCat);


                                }
                                else
                                {
                                    // A plain numeric variable gets a NumericRepresentation typed
                                    // double. The Scale attribute, when present, is copied as
                                    // given into the scale attribute.
                                    var xNumRep = new XElement(aReusable + "NumericRepresentation");
                                    if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "Scale")))
                                    {
                                        xNumRep.Add(new XAttribute("scale", hashVarAttrs[PackVarAttrKey(tvarFIELD, "Scale")].ToString()));
                                    }
                                    if (tClassLevel != "")
                                    {
                                        xNumRep.Add(new XAttribute("classificationLevel", tClassLevel));
                                    }
                                    xNumRep.Add(
                                        new XElement(aReusable + "RecommendedDataType", "double"),
                                        new XElement(aReusable + "NumericTypeCode", "double")
                                        );
                                    xVarRep.Add(xNumRep);
                                }
                                // Every num variable gets the shared missing-values reference,
                                // whichever representation branch above was taken.
                                xVarRep.Add(new XElement(aLogical + "MissingValuesReference",
                                    URN(managedMissingValuesRepresentationID), Agency(), ID(managedMissingValuesRepresentationID), Version(),
                                        new XElement(aReusable + "TypeOfObject", "ManagedMissingValuesRepresentation")
                                ));

                            }
                            else { logger.InfoFormat(" ****  An unknown datatype of {0} was encountered for variable {1}", tvarTYPE, tvarFIELD); }

                            // add measurement unit 
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "MeasurementUnits")))
                            {
                                // An explicit MeasurementUnits attribute wins. Otherwise a numeric
                                // variable uses its represents value, such as Date, as the unit.
                                xVarRep.Add(new XElement(aReusable + "MeasurementUnit", hashVarAttrs[PackVarAttrKey(tvarFIELD, "MeasurementUnits")].ToString()));
                            }
                            else if ((tvarTYPE == "num") && (tvarREPRESENTS != ""))
                            {
                                // use the represents attribute the create the measurement units
                                xVarRep.Add(new XElement(aReusable + "MeasurementUnit", tvarREPRESENTS));
                            }

                            // add aggregation method
                            if (hashVarAttrs.ContainsKey(PackVarAttrKey(tvarFIELD, "AggregationMethod")))
                            {
                                xVarRep.Add(new XElement(aReusable + "AggregationMethod", hashVarAttrs[PackVarAttrKey(tvarFIELD, "AggregationMethod")].ToString()));
                            }

                            xVariable.Add(xVarRep);


                            // add reference to scheme

                            xVariableScheme.Add(new XElement(aReusable + "VariableReference",
                                URN(tuid), Agency(), ID(tuid), Version(),
                                new XElement(aReusable + "TypeOfObject", "Variable")
                                ));

                            logger.InfoFormat(" In DDI generation-  VariableName:{0} VariableType={1} VariableRepresents={2} VariableUFmtName={3} VariableHasRange={4} strUnformattedValues={5}", tvarFIELD, tvarTYPE, tvarREPRESENTS, tvarUFMTNAME, tvarHASRANGE, tvarUNFORMATTEDVALUES);
                            // The bitwise & and | operators evaluate every operand but give the
                            // same results as && and || here. A num variable without a user format
                            // counts as continuous. One with a user format, hasRange 0 and
                            // UnformattedValues 0 is numeric categorical. A char variable with a
                            // user format is character categorical, and one without fits none of
                            // the three.
                            bool tCanBeContinuous = ((tvarTYPE == "num") & (tvarREPRESENTS != "Date") & (tvarREPRESENTS != "Time") & (tvarREPRESENTS != "DateTime") & ((tvarUFMTNAME == "") | (tvarHASRANGE == "1") | (tvarUNFORMATTEDVALUES == "1")));
                            logger.InfoFormat("   VarIsContinuous ={0}", tCanBeContinuous);
                            bool tIsNumericCategorical = ((tvarTYPE == "num") & (tvarUFMTNAME != "") & ((tvarHASRANGE != "1") & (tvarUNFORMATTEDVALUES != "1")));
                            logger.InfoFormat("   VarIsNumericCategorical ={0}", tIsNumericCategorical);
                            bool tIsCharacterCategorical = ((tvarTYPE == "char") & (tvarUFMTNAME != "") & ((tvarHASRANGE != "1") & (tvarUNFORMATTEDVALUES != "1")));
                            logger.InfoFormat("   VarIsCharacterCategorical ={0}", tIsCharacterCategorical);
                            // Every VariableStatistics element gets an ID, but it is attached to
                            // the root, and referenced from the StatisticalSummary, only when one
                            // of the three flags holds.
                            string tempUIDVarStats = Guid.NewGuid().ToString();
                            var xVarStats = new XElement(aPhysInstance + "VariableStatistics",
                            URN(tempUIDVarStats), Agency(), ID(tempUIDVarStats), Version());
                            //See if this variable is continuous, categorized numeric or categorized character
                            if ((tCanBeContinuous) || (tIsNumericCategorical) || (tIsCharacterCategorical))
                            {
                                logger.InfoFormat("             Adding a VariableReference to VariableStatistics");
                                xVarStats.Add(new XElement(aReusable + "VariableReference",
                                    URN(tuid), Agency(), ID(tuid), Version(),
                                    new XElement(aReusable + "TypeOfObject", "Variable")
                                    ));
                            }
                            // The continuous and categorical flags exclude each other, so a
                            // variable gets either SummaryStatistic elements or category
                            // frequencies, never both. This element is inserted first and then
                            // filled in place by the loop below.
                            var xUnfilteredCats = new XElement(aPhysInstance + "UnfilteredCategoryStatistics");
                            if ((tIsNumericCategorical) || (tIsCharacterCategorical))
                            {
                                logger.InfoFormat("             Adding a UnfilteredCategoryStatistics to VariableStatistics");
                                xVarStats.Add(xUnfilteredCats);
                            }
                            if ((tCanBeContinuous) || (tIsNumericCategorical) || (tIsCharacterCategorical))
                            {
                                // there are variable attributes that are statistics
                                // update and add them after the UFCS goes in
                                SortedDictionary<string, string> alphSortedSS = new SortedDictionary<string, string>();
                                // now sort
                                foreach (DictionaryEntry de2 in hashVarStats)
                                {
                                    string tstringKey; string tstringAttr;
                                    UnPackVarAttrKey(de2.Key.ToString(), out tstringKey, out tstringAttr);
                                    if (tstringKey == tvarFIELD)
                                    {
                                        logger.InfoFormat("                unPackedAttribute={0} Value={1}", tstringAttr, de2.Value.ToString());
                                        alphSortedSS.Add(tstringAttr, de2.Value.ToString());
                                    }
                                }
                                // The hashVarStats entries for this variable are sorted by
                                // attribute name as strings. Category values 10, 2 and 3 therefore
                                // come out as 10, 2, 3, whatever order the hash table enumerates
                                // them in.
                                foreach (KeyValuePair<string, string> kvp in alphSortedSS)
                                { // and then add
                                    if (tCanBeContinuous)
                                    {
                                        logger.InfoFormat("             Adding a SummaryStatistic Key={0}  Value={1}", kvp.Key, kvp.Value);
                                        xVarStats.Add(
                                            new XElement(aPhysInstance + "SummaryStatistic",
                                                new XElement(aPhysInstance + "TypeOfSummaryStatistic", kvp.Key),
                                                new XElement(aPhysInstance + "Statistic", kvp.Value)
                                            ));
                                    }
                                    // For categorical variables, the statistic's attribute name is
                                    // written as the category value and its value as a Frequency
                                    // CategoryStatistic.
                                    if ((tIsNumericCategorical) || (tIsCharacterCategorical))
                                    {
                                        logger.InfoFormat("             Adding VariableCategory Key={0}  Value={1}", kvp.Key, kvp.Value);
                                        xUnfilteredCats.Add(new XElement(aPhysInstance + "VariableCategory",
                                            new XElement(aPhysInstance + "CategoryValue",
                                                new XElement(aReusable + "Value", kvp.Key)
                                            ),
                                            new XElement(aPhysInstance + "CategoryStatistic",
                                                new XElement(aPhysInstance + "TypeOfCategoryStatistic", "Frequency"),
                                                new XElement(aPhysInstance + "Statistic", kvp.Value)
                                            ))
                                        );
                                    }
                                }
                                //also add this VariableStatistics element
                                // so the UnfilteredCategories goes out, not empty
                                var xVarStatsFrag = new XElement(aInstance + "Fragment");
                                xVarStatsFrag.Add(xVarStats);
                                xDDIRoot.Add(xVarStatsFrag);
                                xStatisticalSummary.Add(new XElement(aPhysInstance + "VariableStatisticsReference",
                                    URN(tempUIDVarStats), Agency(), ID(tempUIDVarStats), Version(),
                                    new XElement(aReusable + "TypeOfObject", "VariableStatistics")));
                            }

                            #endregion


                        }
                        logger.InfoFormat("             Check if adding a StatisticalSummary to PhysicalInstance");

                        logger.InfoFormat("             StatisticsLoaded={0}", StatisticsLoaded);
                        // The StatisticalSummary is attached only after the loop finishes without
                        // an exception, and only when StatisticsLoaded is set. Otherwise the
                        // references collected in xStatisticalSummary are not written.
                        if (StatisticsLoaded)
                        {
                            logger.InfoFormat("             Adding a StatisticalSummary to PhysicalInstance");
                            xPhysInstance.Add(xStatisticalSummary);
                        }
                    }
                    // close the datafile
                    sasConnection.Close();
                }
                catch (Exception ex_columnMetadata) { logger.InfoFormat("/*  =>caught Error trying to read work._ColumnMetadata: {0} */ \n", ex_columnMetadata.Message); }
            }

            xVarSchemeFragment.Add(xVariableScheme);

            #endregion

            #region Add all the defined fragments
            // these are fragments that could not be divided
            xDDIRoot.Add(PhysicalInstanceFragment);


            // Final assembly order: PhysicalInstance, then Archive and StudyUnit when needed,
            // RecordLayout, category schemes, CodeListScheme, ManagedRepresentationScheme, the
            // missing-value CategoryScheme and the VariableScheme. All of these follow the
            // fragments added directly to the root during generation.
            if (needsArchive) { xDDIRoot.Add(ArchFragment); }
            if (needsStudyUnit) { xDDIRoot.Add(xStudyFragment); }
            xDDIRoot.Add(xRecordLayoutSchemeFragment);
            // The list holds one fragment per format's CategoryScheme, in the order the formats
            // were first met in work._UniqueLabels.
            foreach (XElement xd in xCatFmtFragmentList) { xDDIRoot.Add(xd); }

            xDDIRoot.Add(xCodeFmtFragment);
            xDDIRoot.Add(xManFmtFragment);
            xDDIRoot.Add(xSASMissingCategoriesSchemeFragment);
            xDDIRoot.Add(xVarSchemeFragment);
            #endregion


            // The declaration marks the document as standalone no. It stays on the XDocument that
            // is stored and saved, but XDocument.ToString does not emit it, so the returned string
            // begins at the root element.
            XDeclaration declaration = new XDeclaration("1.0", "utf-8", "no");
            XDocument xDDIDoc = new XDocument(declaration,
                xDDIRoot
                );
            DDI32XmlDoc = xDDIDoc;
            // The same XDocument instance is stored in DDI32XmlDoc and passed to SaveDDI32ToFile.
            // Changes made to one through later code are visible through the other.
            SaveDDI32ToFile(xDDIDoc);

            return xDDIDoc.ToString();
        }
        #endregion
    }
}
