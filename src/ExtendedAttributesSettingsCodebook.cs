/*
 * Builds an XHTML codebook for one SAS dataset, saves it through SaveXHTMLToFileXE and returns it
 * as a string. GetXHTMLCodeBook reads dataset-level metadata through hashSASDatasetAttributes. It
 * then runs three separate OLE DB queries against the assigned SAS server: column metadata from
 * work._columnMetadata, then format rows and informat rows from work._MyFormats. Extended
 * attributes and per-variable statistics come from the class's hashVarAttrs and hashVarStats
 * tables; their packed keys are split with UnPackVarAttrKey and matched against
 * datasetVariableName or a variable's name. Each query has its own connection and try block, so a
 * failed query is only logged and the later sections are still built.
 */
using SAS.Shared.AddIns;
using SAS.Tasks.Toolkit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ExtendedAttributesCSharp
{
	public partial class ExtendedAttributesSettings
	{
		/// <summary>
		/// Builds the page in document order: title and CSS, dataset facts, dataset extended
		/// attributes, one block per variable in varnum order, format codelists, informat
		/// codelists, then a timestamp. The sections after the dataset header need
		/// work._columnMetadata and work._MyFormats to exist on the assigned server. If either is
		/// missing, its query throws, the error is logged, and that section is left empty or
		/// partial rather than failing the whole call.
		/// </summary>
		public string GetXHTMLCodeBook(ISASTaskConsumer3 consumer, log4net.ILog logger)
		{
			logger.InfoFormat("   begin GetXHTMLCodeBook");

			// SasServer is built from the consumer's assigned server, and every connection opened
			// in this method, including the one handed to hashSASDatasetAttributes, comes from
			// this object.
			SasServer assignedSasServer = new SasServer(consumer.AssignedServer);
			OleDbConnection cndConnection = assignedSasServer.GetOleDbConnection();
			// The returned Hashtable is read by lower-case keys: memname, memlabel, crdate,
			// modate, nobs, nvar and encoding, plus engine. The ToString lookups further down
			// assume each of these keys is present, because the Hashtable indexer returns null for
			// a missing key and those calls sit outside any try block.
			Hashtable datasetMetaData = hashSASDatasetAttributes(cndConnection, assignedSasServer, logger);

			XElement html = new XElement("html");

			XElement head = new XElement("head");
			// string.Format renders a null memname as an empty string, so a missing name only
			// blanks the title here instead of throwing like the ToString lookups below.
			XElement title = new XElement("title", string.Format("Codebook for SAS Dataset: {0}", datasetMetaData["memname"]));
			head.Add(title);
			// The stylesheet is a single text node inside the style element. The class names it
			// defines (SectionHead, VariableHead, FormatTable, FormatTableStats, FormatCell,
			// LabelCell, dtDataset, ddVariables, varXattrsText and others) are the ones set in the
			// class attributes throughout the body, so a rename must be made in both places. The
			// doubled quotes in the verbatim string yield a quoted colon as the content after each
			// dt term.
			head.Add(new XElement("style",
								new XAttribute("type", "text/css"),
								@".SectionHead {
	font-size: medium;
	font-weight: bold;
	text-transform: capitalize;
	text-decoration: underline;
}
.VariableHead {
	font-size: small;
	font-weight: bold;
	text-indent: 2em;
}
.FormatHead {
	font-size: small;
	font-weight: bold;
	text-indent: 0em;
}
.FormatTable {
 margin-top: 1em;
 margin-bottom: 1em;
 border: 1;
}.FormatTableStats {
 margin-left: 10em;
 margin-top: 1em;
 margin-bottom: 1em;
 border: 1;
}.FormatCell {
 border: solid 1px black; width: 75;
 font-size: x-small;
	text-indent: 1em; margin-top: 0.25em;
  margin-bottom: 0.25em;
 line-height: 95%
}
.LabelCell {
 border: solid 1px black; width: 300;
 font-size: x-small;
	text-indent: 1em; margin-top: 0.25em;
  margin-bottom: 0.25em;
 line-height: 95%
}
.bodytext {
	font-size: x-small;
	text-indent: 5em;
	margin-top: 0em;
  margin-bottom: 0.5em;
 line-height: 95%;
}
.rightSmall {
  font-size: xx-small;
   text-align:right;
 }
dl.dlDataset {
  padding: 0.5em;
 }
 dl.dlVariables {
  padding: 0.5em;
 }
 dt.dtDataset {
 float: left;
 clear: left;
 width: 200px;
 text-align: right;
 font-weight: bold;
  font-size: x-small;
}
dt.dtVariables {
 float: left;
 clear: left;
 width: 200px;
 text-align: right;
 font-weight: bold;
  font-size: x-small;
}
dt.dtDataset:after {
 content: "":""; }
 dt.dtVariables:after {
 content: "":""; }
 dd.ddDataset   {
 margin: 0 0 0 210px;
 padding: 0 0 0.5em 0;
 font-size: x-small;
}
dd.ddVariables {
 margin: 0 0 0 210px;
 padding: 0 0 0.5em 0;
 font-size: x-small;
}
.varXattrsText {
	font-size: x-small;
	text-indent: 6em;
	margin-top: 0em;
  margin-bottom: 0.5em;
 line-height: 95%;
}
"));

			// Elements appear on the page in the order they are added to body, so the sequence of
			// body.Add calls below is the on-page order.
			XElement body = new XElement("body");

			body.Add(new XElement("h1", string.Format("Codebook for SAS Dataset: {0}", datasetMetaData["memname"])));

			body.Add(new XElement("p", new XAttribute("class", "SectionHead"), "Dataset"));

			// Dataset facts share one definition list. Each DefinitionListEntry call gets the
			// value as both its second and fourth arguments, with the term label between them and
			// the dt and dd CSS classes last.
			XElement dsdl = new XElement("dl", new XAttribute("class", "dlDataset"));

			// always output DatasetIdentifier if there
			if (hashVarAttrs.ContainsKey(PackVarAttrKey(datasetVariableName, "DatasetIdentifier")))
			{
				// The packed key for the dataset is built from datasetVariableName, so
				// dataset-level attributes live in hashVarAttrs beside per-variable ones. The
				// identifier is placed ahead of the standard facts. It also appears again in the
				// sorted extended-attribute list below, because that list takes every attribute
				// owned by the dataset.
				DefinitionListEntry(dsdl, hashVarAttrs[PackVarAttrKey(datasetVariableName, "DatasetIdentifier")].ToString(), "Dataset Identifier", hashVarAttrs[PackVarAttrKey(datasetVariableName, "DatasetIdentifier")].ToString(), "dtDataset", "ddDataset");
			}

			// The order of these seven calls fixes the row order of the Dataset list: label,
			// created, last modified, observations, variables, encoding, engine.
			DefinitionListEntry(dsdl, datasetMetaData["memlabel"].ToString(), "Dataset Label", datasetMetaData["memlabel"].ToString(), "dtDataset", "ddDataset");
			DefinitionListEntry(dsdl, datasetMetaData["crdate"].ToString(), "Date Created", datasetMetaData["crdate"].ToString(), "dtDataset", "ddDataset");
			DefinitionListEntry(dsdl, datasetMetaData["modate"].ToString(), "Date Last Modified", datasetMetaData["modate"].ToString(), "dtDataset", "ddDataset");
			DefinitionListEntry(dsdl, datasetMetaData["nobs"].ToString(), "Number of Observations", datasetMetaData["nobs"].ToString(), "dtDataset", "ddDataset");
			DefinitionListEntry(dsdl, datasetMetaData["nvar"].ToString(), "Number of Variables", datasetMetaData["nvar"].ToString(), "dtDataset", "ddDataset");
			DefinitionListEntry(dsdl, datasetMetaData["encoding"].ToString(), "Encoding", datasetMetaData["encoding"].ToString(), "dtDataset", "ddDataset");
			DefinitionListEntry(dsdl, datasetMetaData["engine"].ToString(), "Engine", datasetMetaData["engine"].ToString(), "dtDataset", "ddDataset");

			body.Add(dsdl);

			// This separator is emitted even when the dataset has no extended attributes; in that
			// case it is followed by an empty definition list.
			body.Add(new XElement("p", new XAttribute("class", "bodytext"), "__________________extended attributes___________________"));

			XElement dsdlExtendedAttributes = new XElement("dl", new XAttribute("class", "dlDataset"));
			SortedDictionary<string, string> sdKeyVal;

			// A SortedDictionary gives the attributes a stable alphabetical order, which the
			// Hashtable enumeration does not provide. Its default string comparer is
			// culture-aware, so case and accents sort according to the current culture.
			sdKeyVal = new SortedDictionary<string, string>();

			foreach (DictionaryEntry de in hashVarAttrs)
			{
				string tmpDatasetName;
				string tmpAttrName;

				// UnPackVarAttrKey returns the owning name and the attribute name through its out
				// parameters. Only entries whose owner equals datasetVariableName are treated as
				// dataset attributes; the rest belong to columns.
				UnPackVarAttrKey(de.Key.ToString(), out tmpDatasetName, out tmpAttrName);

				if (tmpDatasetName == datasetVariableName)
				{
					// SortedDictionary.Add throws ArgumentException if two keys unpack to the same
					// attribute name for the dataset, and this loop is not inside any try block.
					sdKeyVal.Add(tmpAttrName, de.Value.ToString());
				}
			}

			foreach (KeyValuePair<string, string> kvp in sdKeyVal)
			{
				// Extended attributes pass the attribute name as both the second and third
				// arguments and use the variable-style dt and dd classes, unlike the fixed dataset
				// facts above.
				DefinitionListEntry(dsdlExtendedAttributes, kvp.Key, kvp.Key, kvp.Value, "dtVariables", "ddVariables");
			}

			body.Add(dsdlExtendedAttributes);

			body.Add(new XElement("p", new XAttribute("class", "SectionHead"), "Variables"));

			// Column metadata gets its own connection, which the using block disposes whether or
			// not the query succeeds.
			using (OleDbConnection connection = assignedSasServer.GetOleDbConnection())
			{
				try
				{
					connection.Open();

					// Columns are read back by position, so the ordinals used in the loop (name 3,
					// type 4, length 5, varnum 7, and so on up to UnformattedValues 31) depend on
					// this exact select list; adding or removing a column shifts every later
					// index. Ordering by varnum makes the variable blocks follow the dataset's
					// column order.
					string strQuery = string.Format(@"select libname, memname, memtype, name, type, length, npos, varnum, label, format, informat, idxusage, sortedby, xtype, notnull, precision, scale, transcode, fmtName, xname, xlabel, represents, formatDescription, fmtKey, infmtKey, infmtType, uFmtName, hasRange, ConstraintNote, fmtlevels, NLevels, UnformattedValues from work._columnMetadata order by varnum");

					logger.InfoFormat("   ColumnMetadataQuery: {0} ", strQuery);

					OleDbCommand command = new OleDbCommand(strQuery, connection);
					using (OleDbDataReader reader = command.ExecuteReader())
					{
						// Each row becomes one variable block: a heading paragraph, a definition
						// list of properties, an optional extended-attribute list and an optional
						// statistics or frequency table.
						while (reader.Read())
						{
							// pick out some interesting items

							string VariableName = string.Format("{0}", reader[3]);

							// Formatting through {0} turns DBNull into an empty string, so missing
							// metadata compares equal to "" in the tests below; for example, an
							// unset uFmtName leaves VariableUFmtName empty.
							string VariableType = string.Format("{0}", reader[4]);
							string VariableLength = string.Format("{0}", reader[5]);

							string VariableNumber = string.Format("{0}", reader[7]);
							string VariableLabel = string.Format("{0}", reader[8]);
							string VariableSASFormat = string.Format("{0}", reader[9]);

							string VariableSASInformat = string.Format("{0}", reader[10]);
							string VariableIndexUsage = string.Format("{0}", reader[11]);
							string VariableSortedBy = string.Format("{0}", reader[12]);

							string VariableNotNull = string.Format("{0}", reader[14]);
							string VariablePrecision = string.Format("{0}", reader[15]);
							string VariableScale = string.Format("{0}", reader[16]);
							string VariableTranscode = string.Format("{0}", reader[17]);
							string VariableFormatName = string.Format("{0}", reader[18]);

							string VariableRepresents = string.Format("{0}", reader[21]);
							string VariableFormatDescription = string.Format("{0}", reader[22]);
							string VariableFmtKey = string.Format("{0}", reader[23]);
							string VariableInfmtKey = string.Format("{0}", reader[24]);
							string VariableInfmtType = string.Format("{0}", reader[25]);
							string VariableUFmtName = string.Format("{0}", reader[26]);
							string VariableHasRange = string.Format("{0}", reader[27]);
							string VariableConstraintNote = string.Format("{0}", reader[28]);
							string VariableFmtlevels = string.Format("{0}", reader[29]);
							string VariableNLevels = string.Format("{0}", reader[30]);
							string VariableUnformattedValues = string.Format("{0}", reader[31]);

							// The property list is filled after the heading paragraph is added to
							// body, and is attached only later, so the heading always precedes its
							// list.
							XElement dl = new XElement("dl", new XAttribute("class", "dlDataset"));

							// For varnum 3 and name AGE the heading reads "3 Variable: AGE ",
							// keeping the trailing space from the format string.
							body.Add(new XElement("p", new XAttribute("class", "VariableHead"), string.Format("{0} Variable: {1} ", VariableNumber, VariableName)));
							DefinitionListEntry(dl, VariableLabel, "Label", VariableLabel, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableSASFormat, "SASFormat", VariableSASFormat, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableFormatDescription, "FormatDescription", VariableFormatDescription, "dtVariables", "ddVariables");

							// Only the exact type strings char and num produce a type row and a
							// user-format row. Any other type skips both branches and goes
							// straight to the shared precision and scale rows.
							if (VariableType == "char")
							{
								// for character variables we are only interested to see if they may contain the encoding of a labeled value.
								DefinitionListEntry(dl, VariableLength, "Type: Character - Length", VariableLength, "dtVariables", "ddVariables");
								logger.InfoFormat("    outputting VariableUFmtName: {0} ", VariableUFmtName);

								// The extra VariableFmtKey argument is passed only for the
								// user-format row. A fmtKey column of the same name is what groups
								// the work._MyFormats rows into codelist tables later in this
								// method.
								DefinitionListEntry(dl, VariableUFmtName, "UserFormat (character)", VariableUFmtName, "dtVariables", "ddVariables", VariableFmtKey);
								string strVariableRepresentationNote = "";
								// hasRange arrives as text, so only the exact string 1 counts.
								// Otherwise no representation note is requested for a character
								// variable.
								if (VariableHasRange == "1")
								{
									string strNoteName = "VariableRepresentation";
									strVariableRepresentationNote = "This character variable is assigned a format with labeled ranges.";
									DefinitionListEntry(dl, strNoteName, "Variable Representation Note  ", strVariableRepresentationNote, "dtVariables", "ddVariables");
								}

								logger.InfoFormat("        done with VariableUFmtName: {0} ", VariableUFmtName);
							}
							else if (VariableType == "num")
							{
								// The trailing spaces inside this label string are part of the
								// term text passed to DefinitionListEntry.
								DefinitionListEntry(dl, VariableLength, "Type: Numeric, internal bytes  ", VariableLength, "dtVariables", "ddVariables");

								logger.InfoFormat("    outputting VariableUFmtName: {0} ", VariableUFmtName);

								DefinitionListEntry(dl, VariableUFmtName, "UserFormat (numeric)", VariableUFmtName, "dtVariables", "ddVariables", VariableFmtKey);

								string strVariableRepresentationNote = "";
								string strNoteName;

								// The numeric note has three outcomes: labeled ranges, the
								// UnformattedValues case, or nothing. hasRange is tested first, so
								// a variable with both flags set gets only the ranges note.
								if (VariableHasRange == "1")
								{
									strNoteName = "VariableRepresentation";
									strVariableRepresentationNote = "This numeric variable is assigned a format with labeled ranges.";
								}
								else if (VariableUnformattedValues == "1")
								{
									strNoteName = "VariableRepresentation";
									// With fmtlevels 4 and NLevels 7, the note ends "has 4 values
									// and the there are 7 unique data values."
									strVariableRepresentationNote = String.Format("This numeric variable is assigned a format with no labeled ranges, but its assigned format has {0} values and the there are {1} unique data values.", VariableFmtlevels, VariableNLevels);
								}
								else
								{
									// When neither flag is set, both strNoteName and the note text
									// are empty. Unlike the character branch, the numeric branch
									// makes the DefinitionListEntry call in every case.
									strNoteName = "";
								}
								DefinitionListEntry(dl, strNoteName, "Variable Representation Note  ", strVariableRepresentationNote, "dtVariables", "ddVariables");

								logger.InfoFormat("       done with VariableUFmtName: {0} ", VariableUFmtName);
							}

							// Precision, scale, transcode and sortedby rows follow for every
							// variable regardless of type, after any type-specific rows.
							DefinitionListEntry(dl, VariablePrecision, "Precision", VariablePrecision, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableScale, "Scale", VariableScale, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableTranscode, "Transcode", VariableTranscode, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableSortedBy, "SortedBy", VariableSortedBy, "dtVariables", "ddVariables");
							// An informat row is requested only when an informat is set. When
							// infmtKey is also set, it is passed as the extra argument, in the
							// same way the format key accompanies the user-format row.
							if (VariableSASInformat != "")
							{
								if (VariableInfmtKey == "")
								{
									DefinitionListEntry(dl, VariableSASInformat, "Informat", VariableSASInformat, "dtVariables", "ddVariables");
								}
								else
								{
									DefinitionListEntry(dl, VariableSASInformat, "Informat", VariableSASInformat, "dtVariables", "ddVariables", VariableInfmtKey);
								}
							}
							DefinitionListEntry(dl, VariableRepresents, "Represents", VariableRepresents, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableConstraintNote, "ConstraintNote", VariableConstraintNote, "dtVariables", "ddVariables");
							DefinitionListEntry(dl, VariableIndexUsage, "IndexUsage", VariableIndexUsage, "dtVariables", "ddVariables");

							body.Add(dl);

							// add  additional attributes for this variable

							XElement dlAdditional = new XElement("dl", new XAttribute("class", "dlDataset"));

							// addedVarXattrs ensures the separator paragraph is added only once,
							// on the first matching attribute. It also ensures dlAdditional is
							// attached only when something matched, so a variable without extended
							// attributes gets neither.
							bool addedVarXattrs = false;
							// sdKeyVal is replaced for each variable, so attributes from the
							// dataset or from earlier variables never carry over.
							sdKeyVal = new SortedDictionary<string, string>();

							foreach (DictionaryEntry de in hashVarAttrs)
							{
								string tmpVariableName;
								string tmpAttrName;

								// The whole of hashVarAttrs is scanned again for every variable.
								// Matching uses == on the exact name, so it is case-sensitive.
								UnPackVarAttrKey(de.Key.ToString(), out tmpVariableName, out tmpAttrName);

								if (tmpVariableName == VariableName)
								{
									if (addedVarXattrs == false)
									{
										body.Add(new XElement("p", new XAttribute("class", "varXattrsText"), "              _____________extended attributes_________"));
									}

									addedVarXattrs = true;
									// If one variable has a repeated attribute name, Add throws.
									// The exception lands in the catch below, which stops
									// processing of all remaining variables but keeps the blocks
									// already added to body.
									sdKeyVal.Add(tmpAttrName, de.Value.ToString());
								}
							}

							foreach (KeyValuePair<string, string> kvp in sdKeyVal)
							{
								DefinitionListEntry(dlAdditional, kvp.Key, kvp.Key, kvp.Value, "dtVariables", "ddVariables");
							}

							if (addedVarXattrs == true)
							{
								body.Add(dlAdditional);
							}

							logger.InfoFormat(" VariableName:{0} VariableType={1} VariableRepresents={2} VariableUFmtName={3} VariableHasRange={4} strUnformattedValues={5}", VariableName, VariableType, VariableRepresents, VariableUFmtName, VariableHasRange, VariableUnformattedValues);

							// These classifications decide whether a table follows the variable
							// and how it is titled. Continuous means numeric, not represented as
							// Date, Time or DateTime, and either without a user format or with a
							// ranged or UnformattedValues format. For example, a num with an empty
							// uFmtName and an empty represents is continuous, while the same
							// variable with represents Date gets no table.
							bool VarIsContinuous = (
								(VariableType == "num") &&
								(VariableRepresents != "Date") &&
								(VariableRepresents != "Time") &&
								(VariableRepresents != "DateTime") &&
								((VariableUFmtName == "") || (VariableHasRange == "1") || (VariableUnformattedValues == "1"))
							);
							logger.InfoFormat("   VarIsContinuous ={0}", VarIsContinuous);

							// Among numeric variables this is the opposite of the last clause of
							// VarIsContinuous: a user format with neither flag set. So the two are
							// never both true. A Date, Time or DateTime variable without a user
							// format, or with a flagged one, satisfies neither.
							bool VarIsNumericCategorical = (
								(VariableType == "num") &&
								(VariableUFmtName != "") &&
								((VariableHasRange != "1") && (VariableUnformattedValues != "1"))
							);
							logger.InfoFormat("   VarIsNumericCategorical ={0}", VarIsNumericCategorical);

							// A character variable gets a frequency table only when it has a user
							// format with neither flag set; without a user format it gets no
							// table.
							bool VarIsCharacterCategorical = (
								(VariableType == "char") &&
								(VariableUFmtName != "") &&
								((VariableHasRange != "1") && (VariableUnformattedValues != "1"))
							);
							logger.InfoFormat("   VarIsCharacterCategorical ={0}", VarIsCharacterCategorical);

							// StatTable is created for every variable but is added to body only
							// inside the if below.
							XElement StatTable = new XElement("table", new XAttribute("class", "FormatTableStats"));

							// At most one of the three flags can be true, because the categorical
							// tests need different types and the numeric pair are mutually
							// exclusive. So exactly one caption and one header row are added.
							if ((VarIsContinuous || VarIsNumericCategorical || VarIsCharacterCategorical))
							{
								StatTable.Add(new XElement("p", new XAttribute("class", "varXattrsText"), " "));

								if (VarIsContinuous)
								{
									// Continuous variables get a Statistic/Value header and
									// categorical ones a Code/Frequency header. The body rows for
									// both are built in the same way from hashVarStats.
									StatTable.Add(new XElement("caption", new XAttribute("class", "FormatHead"), string.Format("Statistics: {0}", VariableName)));

									StatTable.Add(new XElement("tr",
										new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Statistic"),
										new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Value")
									));
								}

								if (VarIsNumericCategorical || VarIsCharacterCategorical)
								{
									StatTable.Add(new XElement("caption", new XAttribute("class", "FormatHead"), string.Format("Frequencies: {0}", VariableName)));

									StatTable.Add(new XElement("tr",
										new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Code"),
										new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Frequency")
									));
								}

								// Statistics come from hashVarStats under the same packed-key
								// scheme as hashVarAttrs. They are sorted as strings, so numeric
								// codes order by text: codes 1, 2 and 10 appear as 1, 10, 2.
								SortedDictionary<string, string> sdStatsKeyVal = new SortedDictionary<string, string>();

								foreach (DictionaryEntry de in hashVarStats)
								{
									string tmpVariableName;
									string tmpAttrName;

									UnPackVarAttrKey(de.Key.ToString(), out tmpVariableName, out tmpAttrName);

									if (tmpVariableName == VariableName)
									{
										// A repeated statistic name for one variable makes Add
										// throw, which ends the variable loop through the catch
										// below.
										sdStatsKeyVal.Add(tmpAttrName, de.Value.ToString());
									}
								}

								foreach (KeyValuePair<string, string> kvp in sdStatsKeyVal)
								{
									// Each statistic becomes one row: the key goes in a row-header
									// cell and the value in a data cell.
									StatTable.Add(new XElement("tr",
										new XElement("th", new XAttribute("scope", "row"), new XAttribute("class", "FormatCell"), kvp.Key),
										new XElement("td", new XAttribute("class", "FormatCell"), kvp.Value)
									));
								}

								// StatTable has no parent when it is added here, so LINQ to XML
								// attaches this same element rather than a copy. That is why the
								// spacer paragraph added afterwards still appears in the output.
								body.Add(StatTable);
								StatTable.Add(new XElement("p", new XAttribute("class", "varXattrsText"), " "));
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure in this block, including a missing work._columnMetadata, is only
					// logged at Info level. The method then goes on to the codelists, keeping
					// whatever variable blocks were already added.
					logger.InfoFormat("/*  =>caught Error trying to read work._ColumnMetadata for Codebook: {0} */ \n", ex.Message);
				}
			}

			// we are about to query the _MyFormats datasets and print out a detail on each one.(if it exits)
			// which may or may not be assigned to any variable

			Hashtable hashFmtKeyFormatLists = new Hashtable();

			// Format rows of types N and C are collected into hashFmtKeyFormatLists. It maps each
			// fmtKey to a list of rows, and each row holds the ten selected columns as strings.
			using (OleDbConnection connection = assignedSasServer.GetOleDbConnection())
			{
				try
				{
					connection.Open();

					// put(hasRange,1.) returns hasRange as text. Rows are stored with reader[i] as
					// string, which yields null for DBNull or any non-string column, so every
					// column later read with ToString must arrive as character. Ordering by fmtKey
					// keeps each format's rows together, which the grouping below depends on;
					// within a format, rows follow start.
					string strQuery = string.Format(@"select fmtname, start, end, label, type, put(hasRange,1.), sexcl, eexcl, hlo, fmtKey from work._MyFormats where type in ('N', 'C')  order by fmtKey, start");

					logger.InfoFormat("   SimpleCodelistsQuery: {0} ", strQuery);

					OleDbCommand command = new OleDbCommand(strQuery, connection);
					using (OleDbDataReader reader = command.ExecuteReader())
					{
						int columnCount = reader.FieldCount;

						logger.InfoFormat("read_MyFormats fieldcount {0}", columnCount);

						// The initial single space differs from every real key except a single
						// space, so the first row opens a fresh list. If the first key is a single
						// space, that row goes into the empty list created alongside.
						string strLastFmtKey = " ";
						List<List<string>> listFormatEntries = new List<List<string>>();

						while (reader.Read())
						{
							// _DUMMY rows are skipped entirely: they add no entry and leave
							// strLastFmtKey unchanged.
							if (string.Format("{0}", reader[0]) != "_DUMMY")
							{
								logger.InfoFormat(" reading a SimpleCodelistsQuery record");

								List<string> slFormatEntry = new List<string>();

								for (int i = 0; i < reader.FieldCount; i++)
								{
									slFormatEntry.Add(reader[i] as string);

									logger.InfoFormat("            FormatEntry[{0}] = {1}", i, slFormatEntry[i]);
								}

								string strFmtName = reader[0] as string;
								string strFmtKey = reader[9] as string;

								logger.InfoFormat("            fmtName{0}  fmtKey{1}", strFmtName, strFmtKey);

								// Because rows are sorted by fmtKey, a change of key marks the
								// start of a new format. Example: keys A, A, B give a two-row list
								// under A and a one-row list under B. A key that reappeared after
								// a different one would have its earlier list replaced by the
								// assignment below.
								if (strLastFmtKey != strFmtKey)
								{
									// the key has changed so we are a new list
									listFormatEntries = new List<List<string>>();
									logger.InfoFormat("    made a new FormatEntriesList");
								}

								listFormatEntries.Add(slFormatEntry);
								logger.InfoFormat("    added FormatEntry to  FormatEntriesList");

								// The same list is assigned again on every row of its group, which
								// changes nothing after the first row but ensures the group is in
								// the hash from its first row on.
								hashFmtKeyFormatLists[strFmtKey] = listFormatEntries;
								logger.InfoFormat("    added  FormatEntriesList to hash");

								logger.InfoFormat("    replacing {0} with {1}", strLastFmtKey, strFmtKey);

								strLastFmtKey = strFmtKey;
							} // end if _dummy
						} // end while reading
						reader.Close();
					}

					connection.Close(); // the codebook must have its own connection if it needs to read the work datasets
				}
				catch (Exception ex)
				{
					// After a failure, hashFmtKeyFormatLists holds the groups read before the
					// error, and the codelist section still renders them and reports their count.
					logger.InfoFormat("/*  =>caught Error trying to read work._MyFormats for codebook: {0} */ \n", ex.Message);
				}
			}

			body.Add(new XElement("p", new XAttribute("class", "SectionHead"), "Codelists (Formats, Value Labels)"));
			// The count is the number of distinct fmtKey groups read, which is zero if the query
			// failed before any row.
			body.Add(new XElement("p", new XAttribute("class", "bodytext"), string.Format("There were {0} formats defined in the SAS session which generated this documentation. Note that not all of these formats were necessarily in use by a variable.", hashFmtKeyFormatLists.Count)));

			// Hashtable enumeration has no defined order, so the codelist tables are not sorted by
			// name or key. Every stored list holds at least one row, so FmtList[0] always exists;
			// name, type and hasRange are taken from that first row only.
			foreach (DictionaryEntry de in hashFmtKeyFormatLists)
			{
				List<List<string>> FmtList = de.Value as List<List<string>>;
				logger.InfoFormat("    retrieving format lists");

				for (int iOut = 0; iOut < FmtList.Count; iOut++)
				{
					logger.InfoFormat("            FmtList[{0}] has {1} entries", iOut, FmtList[iOut].Count);
				}
				string strFmtName = FmtList[0][0].ToString();
				logger.InfoFormat("    fmtName {0}", strFmtName);

				string strFmtType = FmtList[0][4].ToString();
				logger.InfoFormat("    fmtType {0}", strFmtType);

				// Row positions follow the query: 0 fmtname, 1 start, 2 end, 3 label, 4 type, 5
				// hasRange as text, 6 sexcl, 7 eexcl, 8 hlo, 9 fmtKey.
				bool bHasRange = FmtList[0][5].ToString() == "1";
				logger.InfoFormat("    hasRange {0}", bHasRange);

				logger.InfoFormat("    processing {0}", strFmtName);
				// These defaults are only logged. The query admits only types N and C, so exactly
				// one of the four blocks below runs and replaces them.
				string strTableID = string.Format("{0}_T", strFmtName);
				string strCaptionString = string.Format("List Name: {0}  (Numeric Codelist {1})", strFmtName, strTableID);
				logger.InfoFormat("   CaptionString {0}", strCaptionString);

				if ((!bHasRange) && (strFmtType == "N"))
				{
					strTableID = string.Format("{0}_N", strFmtName);
					strCaptionString = string.Format("List Name: {0}  (Numeric Codelist {1})", strFmtName, strTableID);
					logger.InfoFormat("   testString {0}", strCaptionString);

					// An empty div with the table ID precedes each table, giving the page a
					// fragment target named from the format; for a list named AGEFMT it is
					// AGEFMT_N.
					body.Add(new XElement("div", new XAttribute("id", strTableID)));

					XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
										 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
										new XElement("tr",
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Value"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Label")
										)
									   );


					for (int iOut = 0; iOut < FmtList.Count; iOut++)
					{
						logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

						// Simple lists show start as the value and label as the text; end, the
						// exclusion flags and hlo are not displayed.
						t.Add(new XElement("tr",
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][1].ToString()),
							new XElement("td", new XAttribute("class", "LabelCell"), FmtList[iOut][3].ToString())
						));
					}

					body.Add(t);
				}

				// Character codes are wrapped in single quotes so that leading or trailing spaces
				// and empty codes stay visible; a start of A shows as 'A'.
				if ((!bHasRange) && (strFmtType == "C"))
				{
					strTableID = string.Format("{0}_C", strFmtName);
					strCaptionString = string.Format("List Name: {0}  (Character Codelist {1})", strFmtName, strTableID);
					logger.InfoFormat("   CaptionString {0}", strCaptionString);

					body.Add(new XElement("div", new XAttribute("id", strTableID)));
					logger.InfoFormat("   TableID {0}", strTableID);

					XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
										 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
										new XElement("tr",
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Value"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Label")
										)
									   );


					for (int iOut = 0; iOut < FmtList.Count; iOut++)
					{
						logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

						t.Add(new XElement("tr",
							new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][1].ToString())),
							new XElement("td", new XAttribute("class", "LabelCell"), FmtList[iOut][3].ToString())
						));
					}
					logger.InfoFormat("   Adding TableID {0}", strTableID);
					body.Add(t);
				}
				// Ranged lists show start and end with the sexcl and eexcl flags beside them.
				// Numeric bounds stay unquoted, while the character bounds in the next block are
				// quoted.
				if ((bHasRange) && (strFmtType == "N"))
				{
					strTableID = string.Format("{0}_N", strFmtName);
					strCaptionString = string.Format("List Name: {0}  (Numeric Ranges {1})", strFmtName, strTableID);
					logger.InfoFormat("   CaptionString {0}", strCaptionString);

					body.Add(new XElement("div", new XAttribute("id", strTableID)));

					XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
										 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
										new XElement("tr",
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Low"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "High"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Label")
										)
									   );

					for (int iOut = 0; iOut < FmtList.Count; iOut++)
					{
						logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

						t.Add(new XElement("tr",
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][1].ToString()),
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][6].ToString()),
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][2].ToString()),
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][7].ToString()),
							new XElement("td", new XAttribute("class", "LabelCell"), FmtList[iOut][3].ToString())
						));
					}

					body.Add(t);
				}
				if ((bHasRange) && (strFmtType == "C"))
				{
					strTableID = string.Format("{0}_C", strFmtName);
					strCaptionString = string.Format("List Name: {0}  (Character Ranges {1})", strFmtName, strTableID);
					logger.InfoFormat("   CaptionString {0}", strCaptionString);

					body.Add(new XElement("div", new XAttribute("id", strTableID)));

					XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
										 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
										new XElement("tr",
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Low"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "High"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
											new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Label")
										)
									   );

					for (int iOut = 0; iOut < FmtList.Count; iOut++)
					{
						logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

						t.Add(new XElement("tr",
							new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][1].ToString())),
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][6].ToString()),
							new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][2].ToString())),
							new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][7].ToString()),
							new XElement("td", new XAttribute("class", "LabelCell"), FmtList[iOut][3].ToString())
						));
					}

					body.Add(t);
				}
			} // end reading metadata



			// This paragraph is added even when no informats exist, and the section below repeats
			// similar wording when they do.
			body.Add(new XElement("p", new XAttribute("class", "bodytext"),
						"__________________SAS INFORMATS___________________",
						new XElement("br"),
						"SAS variables may also have and associated 'informat' which describes how the variable is to be read from a text representation.  "));
			// we are about to query the _MyFormats dataset for informats and print out a detail on each one (if it exists)
			// which may or may not be assigned to any variable

			int nCountInformats = 0;
			// The same hashtable is reused for informats. It is cleared here so that formats are
			// not listed again as informats or counted in their total.
			hashFmtKeyFormatLists.Clear();

			using (OleDbConnection connection = assignedSasServer.GetOleDbConnection())
			{
				try
				{
					connection.Open();

					string strQuery = string.Format(@"select fmtname, start, end, label, type, put(hasRange,1.), sexcl, eexcl, hlo, fmtKey from work._MyFormats where type in ('I', 'J')  order by fmtKey, start");

					logger.InfoFormat("   SimpleCodelistsQuery: {0} ", strQuery);

					OleDbCommand command = new OleDbCommand(strQuery, connection);
					using (OleDbDataReader reader = command.ExecuteReader())
					{
						int columnCount = reader.FieldCount;

						logger.InfoFormat("read_MyFormats fieldcount {0}", columnCount);

						string strLastFmtKey = " ";
						List<List<string>> listFormatEntries = new List<List<string>>();

						while (reader.Read())
						{
							if (string.Format("{0}", reader[0]) != "_DUMMY")
							{
								logger.InfoFormat(" reading a SimpleCodelistsQuery record");
								// nCountInformats counts rows, not informats, and only decides
								// whether the section appears. Example: two informats with 3 and 4
								// rows give nCountInformats 7, while the text reports
								// hashFmtKeyFormatLists.Count, which is 2.
								nCountInformats++;

								List<string> slFormatEntry = new List<string>();

								for (int i = 0; i < reader.FieldCount; i++)
								{
									slFormatEntry.Add(reader[i] as string);

									logger.InfoFormat("            FormatEntry[{0}] = {1}", i, slFormatEntry[i]);
								}

								string strFmtName = reader[0] as string;
								string strFmtKey = reader[9] as string;

								logger.InfoFormat("            fmtName{0}  fmtKey{1}", strFmtName, strFmtKey);

								if (strLastFmtKey != strFmtKey)
								{
									// the key has changed so we are a new list
									listFormatEntries = new List<List<string>>();
									logger.InfoFormat("    made a new FormatEntriesList");
								}

								listFormatEntries.Add(slFormatEntry);
								logger.InfoFormat("    added FormatEntry to  FormatEntriesList");

								hashFmtKeyFormatLists[strFmtKey] = listFormatEntries;
								logger.InfoFormat("    added  FormatEntriesList to hash");

								logger.InfoFormat("    replacing {0} with {1}", strLastFmtKey, strFmtKey);

								strLastFmtKey = strFmtKey;
							} // end if _dummy
						} // end while reading
						reader.Close();
					}

					connection.Close(); // the codebook must have its own connection if it needs to read the work datasets
				}
				catch (Exception ex)
				{
					// A failure partway through leaves a partial count and partial groups, which
					// are still rendered if any row was read.
					logger.InfoFormat("/*  =>caught Error trying to read work._MyFormats for codebook: {0} */ \n", ex.Message);
				}
			}

			// if mypformats table had some formats then print them
			if (nCountInformats > 0)
			{
				body.Add(new XElement("p", new XAttribute("class", "SectionHead"), "SAS INFORMATS"));
				body.Add(new XElement("p", new XAttribute("class", "bodytext"),
					"SAS variables may also have an associated 'informat' which describes how the variable is to be read from a text representation.  ",
					string.Format("There were {0} informats  defined in the SAS session which generated this documentation. Note that not all of these informats were necessarily in use by a variable.", hashFmtKeyFormatLists.Count)));

				foreach (DictionaryEntry de in hashFmtKeyFormatLists)
				{
					List<List<string>> FmtList = de.Value as List<List<string>>;
					logger.InfoFormat("    retrieving format lists");

					for (int iOut = 0; iOut < FmtList.Count; iOut++)
					{
						logger.InfoFormat("            FmtList[{0}] has {1} entries", iOut, FmtList[iOut].Count);
					}
					string strFmtName = FmtList[0][0].ToString();
					logger.InfoFormat("    fmtName {0}", strFmtName);

					string strFmtType = FmtList[0][4].ToString();
					logger.InfoFormat("    fmtType {0}", strFmtType);

					bool bHasRange = FmtList[0][5].ToString() == "1";
					logger.InfoFormat("    hasRange {0}", bHasRange);

					logger.InfoFormat("    processing {0}", strFmtName);

					if ((!bHasRange) && (strFmtType == "I"))
					{
						string strTableID = string.Format("{0}_I", strFmtName);
						string strCaptionString = string.Format("List Name: {0}  (String to Numeric Value {1})", strFmtName, strTableID);
						logger.InfoFormat("   CaptionString {0}", strCaptionString);

						body.Add(new XElement("div", new XAttribute("id", strTableID)));

						XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
											 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
											new XElement("tr",
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Text"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Value")
											)
										   );


						for (int iOut = 0; iOut < FmtList.Count; iOut++)
						{
							logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

							t.Add(new XElement("tr",
								new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][1].ToString())),
								new XElement("td", new XAttribute("class", "LabelCell"), FmtList[iOut][3].ToString())
							));
						}

						body.Add(t);
					}

					if ((!bHasRange) && (strFmtType == "J"))
					{
						string strTableID = string.Format("{0}_J", strFmtName);
						string strCaptionString = string.Format("List Name: {0}  (String to Character Value {1})", strFmtName, strTableID);
						logger.InfoFormat("   CaptionString {0}", strCaptionString);

						body.Add(new XElement("div", new XAttribute("id", strTableID)));
						logger.InfoFormat("   TableID {0}", strTableID);

						XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
											 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
											new XElement("tr",
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Text"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Value")
											)
										   );


						for (int iOut = 0; iOut < FmtList.Count; iOut++)
						{
							logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

							t.Add(new XElement("tr",
								new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][1].ToString())),
								new XElement("td", new XAttribute("class", "LabelCell"), string.Format("'{0}'", FmtList[iOut][3].ToString()))
							));
						}

						body.Add(t);
					}

					// Ranged informats show quoted low and high text bounds, with the exclusion
					// flags from sexcl and eexcl beside them.
					if ((bHasRange) && (strFmtType == "I"))
					{
						string strTableID = string.Format("{0}_I", strFmtName);
						string strCaptionString = string.Format("List Name: {0}  (String Range to Numeric Value {1})", strFmtName, strTableID);
						logger.InfoFormat("   CaptionString {0}", strCaptionString);

						body.Add(new XElement("div", new XAttribute("id", strTableID)));

						XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
											 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
											new XElement("tr",
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Low"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "High"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Value")
											)
										   );

						for (int iOut = 0; iOut < FmtList.Count; iOut++)
						{
							logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

							t.Add(new XElement("tr",
								new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][1].ToString())),
								new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][6].ToString()),
								new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][2].ToString())),
								new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][7].ToString()),
								new XElement("td", new XAttribute("class", "LabelCell"), FmtList[iOut][3].ToString())
							));
						}

						body.Add(t);
					}
					if ((bHasRange) && (strFmtType == "J"))
					{
						string strTableID = string.Format("{0}_J", strFmtName);
						string strCaptionString = string.Format("List Name: {0}  (String Range to Character Value {1})", strFmtName, strTableID);
						logger.InfoFormat("   CaptionString {0}", strCaptionString);

						body.Add(new XElement("div", new XAttribute("id", strTableID)));

						XElement t = new XElement("table", new XAttribute("class", "FormatTable"),
											 new XElement("caption", new XAttribute("class", "FormatHead"), strCaptionString),
											new XElement("tr",
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "Low"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "High"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "FormatCell"), "(exclusive)"),
												new XElement("th", new XAttribute("scope", "col"), new XAttribute("class", "LabelCell"), "Value")
											)
										   );

						for (int iOut = 0; iOut < FmtList.Count; iOut++)
						{
							logger.InfoFormat("    EntryList has {0} ", FmtList[iOut].Count);

							t.Add(new XElement("tr",
								new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][1].ToString())),
								new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][6].ToString()),
								new XElement("td", new XAttribute("class", "FormatCell"), string.Format("'{0}'", FmtList[iOut][2].ToString())),
								new XElement("td", new XAttribute("class", "FormatCell"), FmtList[iOut][7].ToString()),
								new XElement("td", new XAttribute("class", "LabelCell"), string.Format("'{0}'", FmtList[iOut][3].ToString()))
							));
						}

						body.Add(t);
					}
				} // end reading metadata
			} // end if informats exist

			// The custom pattern uses a 12-hour clock with a designator, so 3 PM prints as 03
			// followed by PM. The / and : in the pattern are replaced by the current culture's
			// separators, and tt follows the culture too.
			string strDateFormat = "M/d/yyyy hh:mm:ss tt";
			body.Add(new XElement("p", new XAttribute("class", "rightSmall"), string.Format(" codebook generated at {0} ({1} UTC)", System.DateTime.Now.ToString(strDateFormat), System.DateTime.UtcNow.ToString(strDateFormat))));

			// head and body are joined under html only here, so the html element was empty until
			// this point.
			html.Add(head, body);

			logger.InfoFormat("  xehtml: {0}", html.ToString());

			// SaveXHTMLToFileXE is given the finished element tree before the same tree is
			// serialized for the return value.
			SaveXHTMLToFileXE(html);

			// XElement.ToString returns indented markup without an XML declaration.
			return html.ToString();
		}
	}
}
