// Stand-in for the Office-processor web service (ALMSOfficeProcessorWS): the spreadsheet work is handed to
// DocumentFormat.OpenXml. Workbooks are written and read as Open XML spreadsheets: one header row of column names, one
// row per record, and one sheet per named hierarchy (values of <NHID>_NHHierarchy.xml in the staging folder).
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Welbeza.WebServices.ALMSOfficeProcessorWS
{
    public partial class ALMSOfficeProcessorWS
    {
        #region Service methods
        /// <summary>Writes the import template of a facet series: the display columns of the form field the config's orders select.</summary>
        public string GenerateImportExcelTemplateForFacetSeries(string ConfigFilePath, ref string FileCollectionXML)
        {
            try
            {
                XmlDocument obj_Config = Load(ConfigFilePath);
                XmlElement xe_Field = (XmlElement)obj_Config.SelectSingleNode("//FACETSERIESFORMXML/Form/Section[@Order='" + OMInterface.Text(obj_Config, "//SECTIONORDER")
                    + "']/Column[@Order='" + OMInterface.Text(obj_Config, "//COLUMNORDER") + "']/Field[@Order='" + OMInterface.Text(obj_Config, "//FIELDORDER") + "']");
                if (xe_Field == null) return "The form field of the facet series is not in the configuration.";
                bool bln_All = string.Compare(xe_Field.GetAttribute("UseAllColumnsForImportExport"), "true", true) == 0;
                List<XmlElement> lst_Columns = new List<XmlElement>();
                foreach (XmlElement xe_Column in xe_Field.SelectNodes("Configuration/DisplayLayout/List/DisplayColumns/TargetObject/Column"))
                {
                    if (bln_All || string.Compare(xe_Column.GetAttribute("DisplayState"), "YES", true) == 0) lst_Columns.Add(xe_Column);
                }
                string str_Path = OMInterface.Text(obj_Config, "//EXCELCOMPLETEFILEPATH");
                WriteWorkbook(str_Path, "Template", Names(lst_Columns), new List<List<string>>(), Hierarchies(obj_Config, lst_Columns));
                FileCollectionXML = FileCollection(str_Path, Path.GetFileName(str_Path.Replace('\\', '/')));
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Writes a facet series' records (the data file's rows) under the list's columns, and marks the status file COMPLETED.</summary>
        public string GenerateExcelForFacetSeries(string ConfigFilePath, string DataFilePath, ref string FileCollectionXML)
        {
            string str_StatusPath = null;
            try
            {
                XmlDocument obj_Config = Load(ConfigFilePath);
                str_StatusPath = OMInterface.Text(obj_Config, "//STATUSCOMPLETEFILEPATH");
                XmlElement xe_List = (XmlElement)obj_Config.SelectSingleNode("//FACETSERIESLISTDATAXML/List");
                string str_Target = xe_List.GetAttribute("TARGETOBJECTNAME");
                string str_Pk = xe_List.GetAttribute("TARGETOBJECTPRIMARYKEY");
                bool bln_All = string.Compare(OMInterface.Text(obj_Config, "//FLAGUSEALLCOLUMNS"), "TRUE", true) == 0;
                List<XmlElement> lst_Columns = new List<XmlElement>();
                foreach (XmlElement xe_Column in xe_List.SelectNodes("Header/Column[@NavigationPath='" + str_Target + "']"))
                {
                    if (bln_All || string.Compare(xe_Column.GetAttribute("DisplayState"), "YES", true) == 0 || xe_Column.GetAttribute("Name") == str_Pk) lst_Columns.Add(xe_Column);
                }
                List<string> lst_Names = Names(lst_Columns);
                List<List<string>> lst_Rows = new List<List<string>>();
                foreach (XmlNode xn_Record in Load(DataFilePath).SelectNodes("//" + str_Target.ToUpper() + "[parent::*[local-name()='" + str_Target.ToUpper() + "COLLECTION']]"))
                {
                    List<string> lst_Row = new List<string>();
                    foreach (string str_Name in lst_Names) lst_Row.Add(OMInterface.Text(xn_Record, str_Name));
                    lst_Rows.Add(lst_Row);
                }
                string str_Path = OMInterface.Text(obj_Config, "//EXCELCOMPLETEFILEPATH");
                WriteWorkbook(str_Path, str_Target, lst_Names, lst_Rows, Hierarchies(obj_Config, lst_Columns));
                WriteStatus(str_StatusPath, "COMPLETED");
                FileCollectionXML = FileCollection(str_Path, Path.GetFileNameWithoutExtension(str_Path.Replace('\\', '/')));
                return null;
            }
            catch (Exception ex)
            {
                WriteStatus(str_StatusPath, "FAILED");
                return ex.Message;
            }
        }

        /// <summary>
        /// Counts, for each displayed auto-generated column of the list, the workbook's records with that cell empty:
        /// &lt;COLUMNS&gt;&lt;COLUMN SeriesID Name&gt;n&lt;/COLUMN&gt;...
        /// </summary>
        public string GetExcelRecordCountForFacetSeries(string InputXML, ref string RecordCountXML)
        {
            try
            {
                XmlDocument obj_Config = Parse(InputXML);
                List<List<string>> lst_Rows;
                List<string> lst_Header = ReadWorkbook(OMInterface.Text(obj_Config, "//EXCELCOMPLETEFILEPATH"), out lst_Rows);
                StringBuilder sb_Counts = new StringBuilder("<COLUMNS>");
                foreach (XmlElement xe_Column in AutoGenerated(obj_Config))
                {
                    int int_Index = lst_Header.IndexOf(xe_Column.GetAttribute("Name"));
                    int int_Count = 0;
                    foreach (List<string> lst_Row in lst_Rows) if (int_Index < 0 || Cell(lst_Row, int_Index).Length == 0) int_Count++;
                    sb_Counts.AppendFormat("<COLUMN SeriesID=\"{0}\" Name=\"{1}\">{2}</COLUMN>", xe_Column.GetAttribute("SeriesID"), xe_Column.GetAttribute("Name"), int_Count);
                }
                RecordCountXML = sb_Counts.Append("</COLUMNS>").ToString();
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads the records of an edited workbook, fills the empty auto-generated cells with the IDs given
        /// (COLUMNS/COLUMN[@Name], joined by "$AL$"), checks each cell against its column's DataType (INTEGER, NUMBER,
        /// DATETIME) and writes &lt;uid&gt;_ImportData.xml (&lt;TARGETCOLLECTION&gt;&lt;TARGET&gt;&lt;COLUMN&gt;value...) beside the workbook.
        /// A bad row fails the whole import, naming the row; the status file then says FAILED.
        /// </summary>
        public string ImportExcelForFacetSeries(string InputXML, string GeneratedIDsXML, ref string FileCollectionXML)
        {
            string str_StatusPath = null;
            try
            {
                XmlDocument obj_Config = Parse(InputXML);
                str_StatusPath = OMInterface.Text(obj_Config, "//STATUSCOMPLETEFILEPATH");
                XmlElement xe_List = (XmlElement)obj_Config.SelectSingleNode("//FACETSERIESLISTDATAXML/List");
                string str_Target = xe_List.GetAttribute("TARGETOBJECTNAME").ToUpper();
                string str_Workbook = OMInterface.Text(obj_Config, "//EXCELCOMPLETEFILEPATH");
                List<List<string>> lst_Rows;
                List<string> lst_Header = ReadWorkbook(str_Workbook, out lst_Rows);
                Dictionary<string, Queue<string>> dic_IDs = new Dictionary<string, Queue<string>>();
                if (!string.IsNullOrEmpty(GeneratedIDsXML))
                {
                    foreach (XmlElement xe_Ids in Parse(GeneratedIDsXML).SelectNodes("COLUMNS/COLUMN"))
                    {
                        dic_IDs[xe_Ids.GetAttribute("Name")] = new Queue<string>(xe_Ids.InnerText.Split(new[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                StringBuilder sb_Data = new StringBuilder("<" + str_Target + "COLLECTION>");
                for (int int_Row = 0; int_Row < lst_Rows.Count; int_Row++)
                {
                    sb_Data.Append("<" + str_Target + ">");
                    foreach (XmlElement xe_Column in xe_List.SelectNodes("Header/Column"))
                    {
                        string str_Name = xe_Column.GetAttribute("Name");
                        int int_Index = lst_Header.IndexOf(str_Name);
                        if (int_Index < 0) continue;
                        string str_Value = Cell(lst_Rows[int_Row], int_Index);
                        if (str_Value.Length == 0 && dic_IDs.ContainsKey(str_Name) && dic_IDs[str_Name].Count > 0) str_Value = dic_IDs[str_Name].Dequeue();
                        if (!Fits(str_Value, xe_Column.GetAttribute("DataType")))
                        {
                            WriteStatus(str_StatusPath, "FAILED");
                            return "Row " + (int_Row + 2) + ": the value '" + str_Value + "' of column " + str_Name + " is not a " + xe_Column.GetAttribute("DataType") + ".";
                        }
                        sb_Data.AppendFormat("<{0}>{1}</{0}>", str_Name, System.Security.SecurityElement.Escape(str_Value));
                    }
                    sb_Data.Append("</" + str_Target + ">");
                }
                sb_Data.Append("</" + str_Target + "COLLECTION>");
                string str_Folder = Path.GetDirectoryName(str_Workbook.Replace('\\', '/'));
                string str_DataName = OMInterface.Text(obj_Config, "//FACETSERIESUNIQUEID") + "_ImportData.xml";
                File.WriteAllText(Path.Combine(str_Folder, str_DataName), sb_Data.ToString());
                WriteStatus(str_StatusPath, "COMPLETED");
                FileCollectionXML = FileCollection(Path.Combine(str_Folder, str_DataName), str_DataName);
                return null;
            }
            catch (Exception ex)
            {
                WriteStatus(str_StatusPath, "FAILED");
                return ex.Message;
            }
        }

        /// <summary>Writes the import template of an entity: one sheet per type of the schema (the entity, then each
        /// related type under its relationship's name), each with its fields.</summary>
        public string GenerateImportExcelTemplateForEntity(string ConfigFilePath, ref string FileCollectionXML)
        {
            try
            {
                XmlDocument obj_Config = Load(ConfigFilePath);
                string str_Path = OMInterface.Text(obj_Config, "//EXCELCOMPLETEFILEPATH");
                using (SpreadsheetDocument obj_Book = SpreadsheetDocument.Create(str_Path, SpreadsheetDocumentType.Workbook))
                {
                    Sheets obj_Sheets = StartWorkbook(obj_Book);
                    foreach (XmlElement xe_Type in obj_Config.SelectNodes("//SCHEMAXML//TYPE[FIELDCOLLECTION]"))
                    {
                        List<string> lst_Names = new List<string>();
                        lst_Names.Add(OMInterface.Text(xe_Type, "PRIMARYKEY"));
                        foreach (XmlNode xn_Field in xe_Type.SelectNodes("FIELDCOLLECTION/FIELD/FIELDNAME")) lst_Names.Add(xn_Field.InnerText);
                        AddSheet(obj_Book, obj_Sheets, xe_Type.HasAttribute("RelationshipName") ? xe_Type.GetAttribute("RelationshipName") : OMInterface.Text(xe_Type, "TYPENAME"),
                            lst_Names, new List<List<string>>());
                    }
                }
                FileCollectionXML = FileCollection(str_Path, Path.GetFileName(str_Path.Replace('\\', '/')));
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region Workbooks
        private static void WriteWorkbook(string str_Path, string str_Sheet, List<string> lst_Header, List<List<string>> lst_Rows, Dictionary<string, List<string>> dic_Lists)
        {
            using (SpreadsheetDocument obj_Book = SpreadsheetDocument.Create(str_Path, SpreadsheetDocumentType.Workbook))
            {
                Sheets obj_Sheets = StartWorkbook(obj_Book);
                AddSheet(obj_Book, obj_Sheets, str_Sheet, lst_Header, lst_Rows);
                foreach (KeyValuePair<string, List<string>> kvp_List in dic_Lists)
                {
                    List<List<string>> lst_Values = new List<List<string>>();
                    foreach (string str_Value in kvp_List.Value) lst_Values.Add(new List<string> { str_Value });
                    AddSheet(obj_Book, obj_Sheets, kvp_List.Key, new List<string> { kvp_List.Key }, lst_Values);
                }
            }
        }

        private static Sheets StartWorkbook(SpreadsheetDocument obj_Book)
        {
            WorkbookPart obj_Part = obj_Book.AddWorkbookPart();
            obj_Part.Workbook = new Workbook();
            return obj_Part.Workbook.AppendChild(new Sheets());
        }

        private static void AddSheet(SpreadsheetDocument obj_Book, Sheets obj_Sheets, string str_Name, List<string> lst_Header, List<List<string>> lst_Rows)
        {
            WorksheetPart obj_SheetPart = obj_Book.WorkbookPart.AddNewPart<WorksheetPart>();
            SheetData obj_Data = new SheetData();
            obj_Data.AppendChild(MakeRow(lst_Header));
            foreach (List<string> lst_Row in lst_Rows) obj_Data.AppendChild(MakeRow(lst_Row));
            obj_SheetPart.Worksheet = new Worksheet(obj_Data);
            obj_Sheets.AppendChild(new Sheet
            {
                Id = obj_Book.WorkbookPart.GetIdOfPart(obj_SheetPart),
                SheetId = (uint)(obj_Sheets.ChildElements.Count + 1),
                Name = str_Name.Length > 31 ? str_Name.Substring(0, 31) : str_Name
            });
        }

        private static Row MakeRow(List<string> lst_Values)
        {
            Row obj_Row = new Row();
            foreach (string str_Value in lst_Values)
            {
                obj_Row.AppendChild(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(str_Value ?? string.Empty)) });
            }
            return obj_Row;
        }

        /// <summary>The first sheet's header row; the other rows go to lst_Rows (cells by position).</summary>
        private static List<string> ReadWorkbook(string str_Path, out List<List<string>> lst_Rows)
        {
            lst_Rows = new List<List<string>>();
            List<string> lst_Header = null;
            using (SpreadsheetDocument obj_Book = SpreadsheetDocument.Open(str_Path, false))
            {
                WorkbookPart obj_Part = obj_Book.WorkbookPart;
                Sheet obj_Sheet = obj_Part.Workbook.Sheets.GetFirstChild<Sheet>();
                Worksheet obj_Worksheet = ((WorksheetPart)obj_Part.GetPartById(obj_Sheet.Id)).Worksheet;
                SharedStringTable obj_Shared = obj_Part.SharedStringTablePart == null ? null : obj_Part.SharedStringTablePart.SharedStringTable;
                foreach (Row obj_Row in obj_Worksheet.GetFirstChild<SheetData>().Elements<Row>())
                {
                    List<string> lst_Cells = new List<string>();
                    foreach (Cell obj_Cell in obj_Row.Elements<Cell>())
                    {
                        int int_Column = ColumnIndex(obj_Cell.CellReference == null ? null : obj_Cell.CellReference.Value);
                        while (int_Column > lst_Cells.Count) lst_Cells.Add(string.Empty);
                        lst_Cells.Add(CellText(obj_Cell, obj_Shared));
                    }
                    if (lst_Header == null) lst_Header = lst_Cells;
                    else if (lst_Cells.Exists(s => s.Length > 0)) lst_Rows.Add(lst_Cells);
                }
            }
            return lst_Header ?? new List<string>();
        }

        private static string CellText(Cell obj_Cell, SharedStringTable obj_Shared)
        {
            if (obj_Cell.DataType != null && obj_Cell.DataType.Value == CellValues.InlineString) return obj_Cell.InlineString == null ? string.Empty : obj_Cell.InlineString.InnerText;
            string str_Value = obj_Cell.CellValue == null ? string.Empty : obj_Cell.CellValue.Text;
            if (obj_Cell.DataType != null && obj_Cell.DataType.Value == CellValues.SharedString && obj_Shared != null)
            {
                return obj_Shared.ElementAt(int.Parse(str_Value)).InnerText;
            }
            return str_Value;
        }

        /// <summary>The zero-based column of a cell reference (A1 -> 0); -1 where there is none (the next position is taken).</summary>
        private static int ColumnIndex(string str_Reference)
        {
            if (string.IsNullOrEmpty(str_Reference)) return -1;
            int int_Column = 0;
            foreach (char chr_Letter in str_Reference)
            {
                if (!char.IsLetter(chr_Letter)) break;
                int_Column = int_Column * 26 + (char.ToUpper(chr_Letter) - 'A' + 1);
            }
            return int_Column - 1;
        }
        #endregion

        #region Helpers
        private static bool Fits(string str_Value, string str_DataType)
        {
            if (str_Value.Length == 0) return true;
            switch ((str_DataType ?? string.Empty).ToUpper())
            {
                case "INTEGER": long lng_Value; return long.TryParse(str_Value, out lng_Value);
                case "NUMBER": case "DECIMAL": double dbl_Value; return double.TryParse(str_Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dbl_Value);
                case "DATETIME": DateTime dt_Value; return DateTime.TryParse(str_Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt_Value);
            }
            return true;
        }

        private static List<XmlElement> AutoGenerated(XmlDocument obj_Config)
        {
            List<XmlElement> lst_Columns = new List<XmlElement>();
            foreach (XmlElement xe_Column in obj_Config.SelectNodes("//FACETSERIESLISTDATAXML/List/Header/Column"))
            {
                if (string.Compare(xe_Column.GetAttribute("DoAutoGenerate"), "true", true) == 0 && string.Compare(xe_Column.GetAttribute("DisplayState"), "NO", true) != 0)
                {
                    lst_Columns.Add(xe_Column);
                }
            }
            return lst_Columns;
        }

        private static List<string> Names(List<XmlElement> lst_Columns)
        {
            List<string> lst_Names = new List<string>();
            foreach (XmlElement xe_Column in lst_Columns) lst_Names.Add(xe_Column.GetAttribute("Name"));
            return lst_Names;
        }

        /// <summary>The values of each column's named hierarchy, from &lt;NHID&gt;_NHHierarchy.xml in the staging folder.</summary>
        private static Dictionary<string, List<string>> Hierarchies(XmlDocument obj_Config, List<XmlElement> lst_Columns)
        {
            Dictionary<string, List<string>> dic_Lists = new Dictionary<string, List<string>>();
            string str_Folder = OMInterface.Text(obj_Config, "//MSOFFICEPROCESSORNETWORKPATH");
            foreach (XmlElement xe_Column in lst_Columns)
            {
                string str_Nh = xe_Column.GetAttribute("NAMEDHIERARCHYID");
                string str_File = str_Folder + "\\" + str_Nh + "_NHHierarchy.xml";
                if (str_Nh.Length == 0 || dic_Lists.ContainsKey(str_Nh) || !File.Exists(str_File)) continue;
                List<string> lst_Values = new List<string>();
                foreach (XmlNode xn_Name in Load(str_File).SelectNodes("//NAMEDHIERARCHYVALUE/NAME")) lst_Values.Add(xn_Name.InnerText);
                dic_Lists[str_Nh] = lst_Values;
            }
            return dic_Lists;
        }

        private static void WriteStatus(string str_StatusPath, string str_Status)
        {
            if (string.IsNullOrEmpty(str_StatusPath)) return;
            File.WriteAllText(str_StatusPath, "<PROGRESSSTATUSUSEDBYTHREAD><EXPORTSTATUS>" + str_Status + "</EXPORTSTATUS></PROGRESSSTATUSUSEDBYTHREAD>");
        }

        private static string FileCollection(string str_Path, string str_Name)
        {
            string str_Folder = Path.GetDirectoryName(str_Path.Replace('\\', '/'));
            return "<FILECOLLECTION><FILE><PATH>" + System.Security.SecurityElement.Escape(str_Folder) + "</PATH><NAME>"
                + System.Security.SecurityElement.Escape(str_Name) + "</NAME></FILE></FILECOLLECTION>";
        }

        private static XmlDocument Load(string str_Path)
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.Load(str_Path);
            return obj_Doc;
        }

        private static XmlDocument Parse(string str_Xml)
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml(str_Xml);
            return obj_Doc;
        }


        private static string Cell(List<string> lst_Row, int int_Index)
        {
            return int_Index >= 0 && int_Index < lst_Row.Count ? lst_Row[int_Index].Trim() : string.Empty;
        }
        #endregion
    }
}
