/*
 * Prepares Excel import and export jobs for a facet series list and hands the heavy work to a
 * remote Office processing web service, using a per-tenant, per-series folder as the exchange
 * point. Every job method first resolves that folder through getMSOfficeProcessorFolderPath, which
 * yields a local and a network path to it. The job then inserts absolute file paths into the
 * caller's config XML before its closing FACETSERIESCONFIGFOREXCEL tag and passes the enlarged
 * XML, or files written from it, to the service. The import job and the data export job seed a
 * small status file with NEW, which the Get and Set status methods later read and overwrite under
 * a lock on the class type. File names taken from the XML go through CombineWithinFolder, which
 * refuses any name that resolves outside its base folder. The public job and status methods catch
 * every exception and return coded error XML instead.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.XPath;
using System.Threading;

using Welbeza.ObjectManager;
using Welbeza.ObjectManagerInterface;
using Welbeza.CommonObjects;
using Welbeza.ALServiceExceptionProcessorInterface;
using Welbeza.MediaRequestRouterInterface;
using Welbeza;


namespace Welbeza.Services.Engines.InfrastructureEngine
{
  /// <summary>
  /// Derives from ALBaseEngine, whose SessionID, UserID, Language and TenantName values are used
  /// here for service headers, the media router, the upload temp folder and tenant folder names.
  /// </summary>
  public class FacetSeries : ALBaseEngine
  {
    /// <summary>
    /// Error collector for one instance; each failure path appends a coded error to it and returns
    /// its ErrorCollectionXML as the method result.
    /// </summary>
    ALEngineError ALEngineErrorObj;

    /// <summary>
    /// Leaves the session context to ALBaseEngine's parameterless constructor; only the error
    /// collector is set up here.
    /// </summary>
    public FacetSeries()
    {
      ALEngineErrorObj = new ALEngineError();
    }

    /// <summary>
    /// SessionID is not supplied by this overload, yet ImportExcelForFacetSeries builds the upload
    /// folder name from it, so the value the base class holds matters for that call.
    /// </summary>
    public FacetSeries(ulong UserID, string Language, string TenantName)
      : base(UserID, Language, TenantName)
    {
      ALEngineErrorObj = new ALEngineError();
    }

    public FacetSeries(ulong SessionID, ulong UserID, string Language, string TenantName)
      : base(SessionID, UserID, Language, TenantName)
    {
      ALEngineErrorObj = new ALEngineError();
    }

    //InputParameter : FacetSeriesConfigAndListDataXML - Contains the List and Import configurations also it will have the list data.
    //ReturnParameter: if success no return parameter just refresh the list or navigate back to the screen. If failed Shows the failed error messages.
    public string ImportExcelForFacetSeries(string FacetSeriesConfigAndListDataXML, ref string xml_FileCollection)
    {
      string InputXML = null;
      string PassedFacetSeriesUniqueID = null;
      string MSOfficeProcessorLocalPath = null;
      string MSOfficeProcessorNetworkPath = null;
      string StatusFileFullPath = null;
      string ExcelFileFullPath = null;
      Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS objALMSOfficeProcessorWS = null;
      string strValue = null;
      string strValueReturned = null;
      string ExportStatus = null;
      XmlDocument _XMLDocumentForFacetSeriesListData = null;
      XmlNode _XmlNodeFacetSeriesListData = null;
      string FacetSeriesListDataXML = null;
      XmlNodeList _XmlNodeListHeaderColumns = null;
      string FacetSeriesColumnName = null;
      string FacetSeriesTargetObjectName = null;
      string FacetSeriesTargetObjectType = null;
      string DisplayState = null;
      string strDoAutoGenerate = null;
      bool blnDoAutoGenerate = false;
      bool blnDisplayState = true;
      bool blnNeedToAutoGenerateValues = false;
      string SeriesAutoGenerateValues = null;

      try
      {
        // InputXML is the working copy; later steps append STATUSCOMPLETEFILEPATH and
        // EXCELCOMPLETEFILEPATH to it, and both service calls receive the enlarged version.
        InputXML = FacetSeriesConfigAndListDataXML;
        PassedFacetSeriesUniqueID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<FACETSERIESUNIQUEID>", "</FACETSERIESUNIQUEID>");

        if (string.IsNullOrEmpty(PassedFacetSeriesUniqueID))
        {
          // strValue is still null here, so this error carries no extra detail.
          ALEngineErrorObj.AppendError("ERR_FS_UNIQUEIDNOTFOUND", this.GetType().ToString(), "ImportExcelForFacetSeries", null, strValue);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        // The string result is ignored here; the two out paths are what signal failure, since the
        // helper leaves both null on each of its failing branches.
        getMSOfficeProcessorFolderPath(PassedFacetSeriesUniqueID, out MSOfficeProcessorLocalPath, out MSOfficeProcessorNetworkPath);
        if (string.IsNullOrEmpty(MSOfficeProcessorLocalPath) || string.IsNullOrEmpty(MSOfficeProcessorNetworkPath))
        {
          ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "ImportExcelForFacetSeries", null, strValue);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        // The status file name comes from the caller and is confined to the network folder; a name
        // such as ..\x makes CombineWithinFolder throw, which the catch reports as
        // ERR_FS_IMPORTFAILED.
        StatusFileFullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, Welbeza.ALCommon.GetInnerValue(ref InputXML, "<PROGRESSSTATUSFILENAME>", "</PROGRESSSTATUSFILENAME>"));
        // Deleting before the NEW write below means a status left by an earlier run is not what
        // readers see from here on.
        if (File.Exists(StatusFileFullPath)) File.Delete(StatusFileFullPath);

        // The Office service is handed the status file's full network path inside the config, not
        // only its bare name.
        strValue = "<STATUSCOMPLETEFILEPATH>" + StatusFileFullPath + "</STATUSCOMPLETEFILEPATH>";
        InputXML = Welbeza.ALCommon.InsertBefore(ref InputXML, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);

        ExportStatus = "<PROGRESSSTATUSUSEDBYTHREAD>" + "<EXPORTSTATUS>" + "NEW" + "</EXPORTSTATUS>" + "</PROGRESSSTATUSUSEDBYTHREAD>";
        // Every FacetSeries instance locks the same type object, so this write cannot interleave
        // with status reads or writes made through this class elsewhere in the process.
        lock (typeof(FacetSeries)) { File.WriteAllText(StatusFileFullPath, ExportStatus); }

        strValue = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<EXCELFILENAME>", "</EXCELFILENAME>");
        // The uploaded workbook is looked for in a folder named by appending the session id
        // directly to the common temp path, so session 42 gives that temp path followed by 42; the
        // name is confined to that folder like the status file.
        string strTempFullPath1 = CombineWithinFolder(Welbeza.ALCommon.GetTempPath() + SessionID.ToString(), strValue);

        ExcelFileFullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, strValue);

        // File.Move throws if the workbook is missing from the temp folder or a file of that name
        // already exists in the exchange folder; nothing here deletes an earlier workbook first,
        // and the catch reports either case as ERR_FS_IMPORTFAILED.
        File.Move(strTempFullPath1, ExcelFileFullPath);

        strValue = "<EXCELCOMPLETEFILEPATH>" + ExcelFileFullPath + "</EXCELCOMPLETEFILEPATH>";
        InputXML = Welbeza.ALCommon.InsertBefore(ref InputXML, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);

        // Created up front but only used when series IDs have to be pre-allocated below.
        InfrastructureEngineClass _InfrastructureEngineClass = new InfrastructureEngineClass(SessionID, UserID, Language, TenantName);

        FacetSeriesListDataXML = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<FACETSERIESLISTDATAXML>", "</FACETSERIESLISTDATAXML>");


        _XMLDocumentForFacetSeriesListData = new XmlDocument();
        // The embedded list XML must have a List root element; if SelectSingleNode finds none, the
        // calls on the null node below throw and end in the catch.
        _XMLDocumentForFacetSeriesListData.LoadXml(FacetSeriesListDataXML);
        _XmlNodeFacetSeriesListData = _XMLDocumentForFacetSeriesListData.SelectSingleNode("List");

        _XmlNodeListHeaderColumns = _XmlNodeFacetSeriesListData.SelectNodes("Header/Column");

        FacetSeriesTargetObjectName = ((XmlElement)_XmlNodeFacetSeriesListData).GetAttribute("TARGETOBJECTNAME", "");
        FacetSeriesTargetObjectType = ((XmlElement)_XmlNodeFacetSeriesListData).GetAttribute("TARGETOBJECTTYPE", "");
        if (_XmlNodeListHeaderColumns != null)
        {
          for (int i = 0; i < _XmlNodeListHeaderColumns.Count; i++)
          {
            FacetSeriesColumnName = ((XmlElement)_XmlNodeListHeaderColumns[i]).GetAttribute("Name");

            if (!string.IsNullOrEmpty(FacetSeriesColumnName))
            {
              if (_XmlNodeListHeaderColumns[i].Attributes["DoAutoGenerate"] != null)
                strDoAutoGenerate = _XmlNodeListHeaderColumns[i].Attributes["DoAutoGenerate"].Value;
              DisplayState = ((XmlElement)_XmlNodeListHeaderColumns[i]).GetAttribute("DisplayState");
              // Only an explicit NO in any letter case hides a column; a missing or other
              // DisplayState counts as displayed.
              if (!string.IsNullOrEmpty(DisplayState) && DisplayState.ToUpper() == "NO")
                blnDisplayState = false;

              else
                blnDisplayState = true;

              // Boolean.Parse accepts True or False in any letter case and throws on anything
              // else, such as yes, which the outer catch turns into ERR_FS_IMPORTFAILED.
              if (string.IsNullOrEmpty(strDoAutoGenerate))
                blnDoAutoGenerate = false;

              else
                blnDoAutoGenerate = Boolean.Parse(strDoAutoGenerate);

              if (blnDoAutoGenerate)
              {
                if (blnDisplayState)
                {
                  blnNeedToAutoGenerateValues = true;
                  break;
                }
              }
            }
          }
        }

        // The record-count call returns in strValueReturned a COLUMNS document whose COLUMN
        // entries each hold a SeriesID attribute and a numeric count, as read below; a non-empty
        // string result is treated as an error message.
        if (blnNeedToAutoGenerateValues)
        {
          objALMSOfficeProcessorWS = new Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
          objALMSOfficeProcessorWS.Url = Welbeza.ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");
          // 3600000 milliseconds lets the service call run for up to one hour.
          objALMSOfficeProcessorWS.Timeout = 3600000;
          strValue = objALMSOfficeProcessorWS.GetExcelRecordCountForFacetSeries(InputXML, ref strValueReturned);

          if (!string.IsNullOrEmpty(strValue))
          {
            ALEngineErrorObj.AppendError("ERR_FS_IMPORT_AUTOGENERATEFAILED", this.GetType().ToString(), "ImportExcelForFacetSeries", null, strValue);
            return ALEngineErrorObj.ErrorCollectionXML;
          }
        }  

        // This block runs only when strValue is null, meaning the record-count call ran and
        // returned null. When no auto-generation was needed strValue still holds the
        // EXCELCOMPLETEFILEPATH fragment built earlier, and an empty-string result is not null
        // either, so in both cases the block is skipped and strValueReturned is left as it was.
        if (strValue == null)
        {
          if (!string.IsNullOrEmpty(strValueReturned))
          {
            XmlDocument objXMLDocumentkey = new XmlDocument();
            objXMLDocumentkey.LoadXml(strValueReturned);
            XmlNode objXmlNodeColumns = objXMLDocumentkey.SelectSingleNode("COLUMNS");
            XmlNodeList _XmlNodeList = objXmlNodeColumns.SelectNodes("COLUMN");
            int CountValue = 0;
            // Replaces each COLUMN's count with that many freshly drawn IDs joined by $AL$. For a
            // count of 3 drawing A, B and C the text becomes A$AL$B$AL$C$AL$, and trimming the
            // last four characters, the separator's length, leaves A$AL$B$AL$C.
            for (int i = 0; i < _XmlNodeList.Count; i++)
            {
              // Convert.ToInt32 throws on non-numeric text, and a COLUMN without a SeriesID
              // attribute fails on the next line; both end in the catch.
              CountValue = Convert.ToInt32(_XmlNodeList[i].InnerText);
              string SeriesID = _XmlNodeList[i].Attributes["SeriesID"].Value;
              SeriesAutoGenerateValues = null;
              for (int j = 0; j < CountValue; j++)
              {
                _InfrastructureEngineClass.GetNextIDInSeriesByID(SeriesID, out strValue);
                if (SeriesAutoGenerateValues != null) SeriesAutoGenerateValues = SeriesAutoGenerateValues + strValue + "$AL$";
                else SeriesAutoGenerateValues = strValue + "$AL$";
              }
              // With a count of zero no ID is drawn, so that COLUMN keeps its original text, the
              // count itself.
              if (!string.IsNullOrEmpty(SeriesAutoGenerateValues))
              {
                SeriesAutoGenerateValues = SeriesAutoGenerateValues.Substring(0, SeriesAutoGenerateValues.Length - 4);
                _XmlNodeList[i].InnerText = SeriesAutoGenerateValues;
              }
            }
            // The rewritten document replaces the count XML, so the import call receives the
            // allocated IDs rather than the counts.
            strValueReturned = objXMLDocumentkey.OuterXml;
          }
        }
        
        // A fresh proxy is created because the earlier one exists only when the auto-generation
        // branch ran.
        objALMSOfficeProcessorWS = new Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
        objALMSOfficeProcessorWS.Url = Welbeza.ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");
        objALMSOfficeProcessorWS.Timeout = 3600000;
        // Cleared before the call, so the caller never gets back the value it passed in, and gets
        // null if the call throws.
        xml_FileCollection= null;
        // strValueReturned carries the allocated IDs when the block above rewrote it, and whatever
        // it held before otherwise.
        strValue = objALMSOfficeProcessorWS.ImportExcelForFacetSeries(InputXML, strValueReturned,ref xml_FileCollection);

        if (!string.IsNullOrEmpty(strValue))
        {
          ALEngineErrorObj.AppendError("ERR_FS_IMPORTFAILED", this.GetType().ToString(), "ImportExcelForFacetSeries", null, strValue);
          return ALEngineErrorObj.ErrorCollectionXML;
        }
      }
      catch (Exception exc)
      {
        // Any exception, including a path refused by CombineWithinFolder, is reported under this
        // one import error code.
        ALEngineErrorObj.AppendError("ERR_FS_IMPORTFAILED", this.GetType().ToString(), "ImportExcelForFacetSeries", exc);
        strValue = ALEngineErrorObj.ErrorCollectionXML;
      }
      // On success this is the import service's result, null or empty, because a non-empty result
      // already returned the error XML above.
      return strValue;
    }

    //InputParameter : FacetSeriesConfigXML - Contains the List configurations without the list data.
    //ReturnParameter: if success no return parameter just need to provide the Excel file download url to the user. If failed Shows the failed error messages.
    public string GenerateImportExcelTemplateForFacetSeries(string FacetSeriesConfigXML, out string FileCollectionXML)
    {
      // Builds a blank import workbook for one form field: resolve the exchange folder, record the
      // target workbook path in the config, locate the field in the embedded form XML by section,
      // column and field order, write named-hierarchy value files for the relevant columns, save
      // the config as uniqueid_Config.xml and ask the Office service to produce the template.
      // FileCollectionXML receives the service's file list; the return value is the service's
      // result or the error XML.
      Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS objALMSOfficeProcessorWS = null;
      Welbeza.WebServices.ALTMSWS.ALTMSWS objALTMSWS = null;
      Welbeza.WebServices.ALTMSWS.ALServiceHeader objALTMSWSALServiceHeader;

      XPathDocument XPathDoc = null;
      XPathNavigator xPathNavigator = null;
      XPathNodeIterator XPathNodeIterator_DisplayColumns = null;

      string strValue = null;
      string strValueReturned = null;
      string FacetSeriesUniqueID = null;
      string MSOfficeProcessorLocalPath = null;
      string MSOfficeProcessorNetworkPath = null;

      string InputXML = null;
      string FullPath = null;

      string xpathSectionOrder = null;
      string xpathColumnOrder = null;
      string xpathFieldOrder = null;
      bool blnUseAllColumnsForExport = false;

      string FacetSeriesFormXML = null;

      string NameHierarchyName = null;
      string NameHierarchyFHBAAttribute = null;
      string NHFilePath = null;

      // Assigned before the try so the out parameter has a value on every return path, as C#
      // requires.
      FileCollectionXML = null;

      try
      {
        // NameHierarchyName is still null here, so this error carries no extra detail.
        if (string.IsNullOrEmpty(FacetSeriesConfigXML))
        {
          ALEngineErrorObj.AppendError("ERR_FS_LISTDATAXMLNOTNULL", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;

        }
        InputXML = FacetSeriesConfigXML;


        FacetSeriesUniqueID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<FACETSERIESUNIQUEID>", "</FACETSERIESUNIQUEID>");
        if (string.IsNullOrEmpty(FacetSeriesUniqueID))
        {
          ALEngineErrorObj.AppendError("ERR_FS_UNIQUEIDNOTFOUND", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        // The folder helper's result, null or its own error XML, is kept in NameHierarchyName so
        // the error below can carry it as detail; the variable is reused for hierarchy ids later.
        NameHierarchyName = getMSOfficeProcessorFolderPath(FacetSeriesUniqueID, out MSOfficeProcessorLocalPath, out MSOfficeProcessorNetworkPath);
        if (string.IsNullOrEmpty(MSOfficeProcessorLocalPath) || string.IsNullOrEmpty(MSOfficeProcessorNetworkPath))
        {
          ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }


        strValue = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<EXCELFILENAME>", "</EXCELFILENAME>");
        FullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, strValue);
        // Any earlier workbook of the same name is removed, so none from a previous run remains at
        // that path when the service is called.
        if (File.Exists(FullPath)) File.Delete(FullPath);

        strValue = "<EXCELCOMPLETEFILEPATH>" + FullPath + "</EXCELCOMPLETEFILEPATH>";
        InputXML = Welbeza.ALCommon.InsertBefore(ref InputXML, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);

        // The service is also given the network folder itself, the network counterpart of the
        // local folder that receives the _NHHierarchy.xml files below.
        strValue = "<MSOFFICEPROCESSORNETWORKPATH>" + MSOfficeProcessorNetworkPath + "</MSOFFICEPROCESSORNETWORKPATH>";
        InputXML = Welbeza.ALCommon.InsertBefore(ref InputXML, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);




        FacetSeriesFormXML = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<FACETSERIESFORMXML>", "</FACETSERIESFORMXML>");

        xpathSectionOrder = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<SECTIONORDER>", "</SECTIONORDER>");
        xpathColumnOrder = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<COLUMNORDER>", "</COLUMNORDER>");
        xpathFieldOrder = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<FIELDORDER>", "</FIELDORDER>");

        StringReader stringReader = new StringReader(FacetSeriesFormXML);
        XPathDoc = new XPathDocument(stringReader);
        xPathNavigator = XPathDoc.CreateNavigator().SelectSingleNode("Form");

        if (xPathNavigator == null)
        {
          ALEngineErrorObj.AppendError("ERR_FS_EXPORTTOEXCELTEMPLATEFORMNULL", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        // For orders 1, 2 and 3 the query reads Section [@Order='1'] / Column [@Order='2'] / Field
        // [@Order='3'], evaluated from the Form node; the spaces around the steps and predicates
        // are insignificant in XPath.
        string XPathQueryString = "Section [@Order='" + xpathSectionOrder + "']" +
                            " / Column [@Order='" + xpathColumnOrder + "']" +
                            " / Field [@Order='" + xpathFieldOrder + "']";
        
        xPathNavigator = xPathNavigator.SelectSingleNode(XPathQueryString);


        if (xPathNavigator == null)
        {
          ALEngineErrorObj.AppendError("ERR_FS_EXPORTTOEXCELTEMPLATEFORMNULL", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        // GetAttribute returns an empty string when the attribute is missing and Boolean.Parse
        // then throws, so the targeted Field must carry UseAllColumnsForImportExport as True or
        // False or the method ends in the catch.
        blnUseAllColumnsForExport = Boolean.Parse(xPathNavigator.GetAttribute("UseAllColumnsForImportExport", ""));
        xPathNavigator = xPathNavigator.SelectSingleNode("Configuration/DisplayLayout/List");

        ((XPathNavigator)xPathNavigator).GetAttribute("TARGETOBJECTNAME", "");
        ((XPathNavigator)xPathNavigator).GetAttribute("TARGETOBJECTPRIMARYKEY", "");

        // With the flag set every display column is taken; otherwise only those whose DisplayState
        // is YES after translate upper-cases it, so yes and Yes match while a missing attribute
        // does not.
        if (blnUseAllColumnsForExport)
          XPathNodeIterator_DisplayColumns = xPathNavigator.Select("DisplayColumns/TargetObject/Column");
        else
          XPathNodeIterator_DisplayColumns = xPathNavigator.Select("DisplayColumns/TargetObject/Column [translate(@DisplayState,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'YES']");

        // The TMS proxy carries this engine's session, user, language and tenant in its service
        // header, and is only built when at least one column matched.
        if (XPathNodeIterator_DisplayColumns.Count > 0)
        {
          objALTMSWSALServiceHeader = new Welbeza.WebServices.ALTMSWS.ALServiceHeader();

          objALTMSWSALServiceHeader.UserID = UserID;
          objALTMSWSALServiceHeader.Language = Language;
          objALTMSWSALServiceHeader.SessionID = SessionID;
          objALTMSWSALServiceHeader.TenantName = TenantName;

          objALTMSWS = new Welbeza.WebServices.ALTMSWS.ALTMSWS();
          objALTMSWS.Url = ALCommon.GetWebServiceURL("ALTMSWS");
          objALTMSWS.ALServiceHeaderValue = objALTMSWSALServiceHeader;

          // For each matched column naming a hierarchy, its values are fetched and saved as
          // id_NHHierarchy.xml in the local folder; a column without NAMEDHIERARCHYID, or an empty
          // result, writes nothing.
          while (XPathNodeIterator_DisplayColumns.MoveNext())
          {
            NameHierarchyName = XPathNodeIterator_DisplayColumns.Current.GetAttribute("NAMEDHIERARCHYID", "");
            if (!string.IsNullOrEmpty(NameHierarchyName))
            {
              objALTMSWS.getNamedHierarchyValues(NameHierarchyName, false, ref strValueReturned);
              if (!string.IsNullOrEmpty(strValueReturned))
              {
                // The hierarchy id becomes part of a file name, so it is confined to the local
                // folder; an id resolving outside it throws and ends in the catch.
                NHFilePath = CombineWithinFolder(MSOfficeProcessorLocalPath, NameHierarchyName + "_NHHierarchy.xml");

                File.WriteAllText(NHFilePath, strValueReturned);
              }
            }
          }
        }

        FullPath = MSOfficeProcessorLocalPath + "\\" + FacetSeriesUniqueID + "_Config.xml";

        File.WriteAllText(FullPath, InputXML);

        NHFilePath = MSOfficeProcessorNetworkPath + "\\" + FacetSeriesUniqueID + "_Config.xml";

        objALMSOfficeProcessorWS = new Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
        objALMSOfficeProcessorWS.Url = Welbeza.ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");

        strValue = objALMSOfficeProcessorWS.GenerateImportExcelTemplateForFacetSeries(NHFilePath, ref FileCollectionXML);

        // Deleted once the service returns, whatever its result; if the call throws, the catch is
        // reached first and the config file remains.
        File.Delete(FullPath);

      }
      catch (Exception exc)
      {
        // Template failures share this export error code with GenerateExcelForFacetSeries.
        ALEngineErrorObj.AppendError("ERR_FS_EXPORTTOEXCELFAILED", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", exc);
        strValue = ALEngineErrorObj.ErrorCollectionXML;
      }
      return strValue;
    }

    //InputParameter : FacetSeriesConfigAndListDataXML - Contains the List configurations without the list data.
    //                 FacetSeriesResultantDataXML - Contains the List data without the configurations.
    //ReturnParameter: if success no return parameter just need to provide the Excel file download url to the user. If failed Shows the failed error messages.
    public string GenerateExcelForFacetSeries(string FacetSeriesConfigAndListDataXML, string FacetSeriesResultantDataXML, out string FileCollectionXML)
    {
      // Exports list data to a workbook. Like the import job it resolves the folder and resets the
      // status file to NEW; it then deletes any earlier workbook, adds the status, workbook and
      // network paths to the config, fetches named-hierarchy files for the exported columns,
      // writes uniqueid_Config.xml and uniqueid_Data.xml, and asks the Office service to build the
      // workbook from them. FileCollectionXML holds the service's file list.
      Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS objALMSOfficeProcessorWS = null;
      Welbeza.WebServices.ALTMSWS.ALTMSWS objALTMSWS = null;
      Welbeza.WebServices.ALTMSWS.ALServiceHeader objALTMSWSALServiceHeader;

      XPathDocument XPathDoc = null;
      XPathNodeIterator XPathNodeIterator = null;
      XPathNavigator xPathNavigator = null;

      string strValue = null;
      string strValueReturned = null;
      string TempFacetSeriesResultantDataXML = null;
      string ExcelGenerationStatus = null;

      string FacetSeriesUniqueID = null;
      string MSOfficeProcessorLocalPath = null;
      string MSOfficeProcessorNetworkPath = null;
      string StatusFileFullPath = null;
      string ExcelFileFullPath = null;
      string FacetSeriesConfigFVName = null;
      string FacetSeriesFVName = null;
      string FullPath = null;

      string RecordedPrimaryKey = null;
      string TargetObjectName = null;

      string NameHierarchyName = null;
      string NameHierarchyFHBAAttribute = null;
      string NHFilePath = null;

      FileCollectionXML = null;

      try
      {
        if (string.IsNullOrEmpty(FacetSeriesConfigAndListDataXML))
        {
          ALEngineErrorObj.AppendError("ERR_FS_LISTDATAXMLNOTNULL", this.GetType().ToString(), "GenerateExcelForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        if (string.IsNullOrEmpty(FacetSeriesResultantDataXML))
        {
          ALEngineErrorObj.AppendError("ERR_FS_RESULTANTDATAXMLNOTNULL", this.GetType().ToString(), "GenerateExcelForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }
        

        // FacetSeriesFVName is the working copy of the config XML that receives the inserted
        // paths; FacetSeriesConfigFVName below holds only the embedded list XML.
        FacetSeriesFVName = FacetSeriesConfigAndListDataXML;
        FacetSeriesUniqueID = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesFVName, "<FACETSERIESUNIQUEID>", "</FACETSERIESUNIQUEID>");
        if (string.IsNullOrEmpty(FacetSeriesUniqueID))
        {
          ALEngineErrorObj.AppendError("ERR_FS_UNIQUEIDNOTFOUND", this.GetType().ToString(), "GenerateExcelForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        // As in the template method, the helper's result is kept in NameHierarchyName so the error
        // below can pass it on as detail.
        NameHierarchyName = getMSOfficeProcessorFolderPath(FacetSeriesUniqueID, out MSOfficeProcessorLocalPath, out MSOfficeProcessorNetworkPath);
        if (string.IsNullOrEmpty(MSOfficeProcessorLocalPath) || string.IsNullOrEmpty(MSOfficeProcessorNetworkPath))
        {
          ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "GenerateExcelForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }

        StatusFileFullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, Welbeza.ALCommon.GetInnerValue(ref FacetSeriesFVName, "<PROGRESSSTATUSFILENAME>", "</PROGRESSSTATUSFILENAME>"));
        if (File.Exists(StatusFileFullPath)) File.Delete(StatusFileFullPath);

        strValue = "<STATUSCOMPLETEFILEPATH>" + StatusFileFullPath + "</STATUSCOMPLETEFILEPATH>";
        FacetSeriesFVName = Welbeza.ALCommon.InsertBefore(ref FacetSeriesFVName, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);

        ExcelGenerationStatus = "<PROGRESSSTATUSUSEDBYTHREAD>" + "<EXPORTSTATUS>" + "NEW" + "</EXPORTSTATUS>" + "</PROGRESSSTATUSUSEDBYTHREAD>";
        lock (typeof(FacetSeries)) { File.WriteAllText(StatusFileFullPath, ExcelGenerationStatus); }

        strValue = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesFVName, "<EXCELFILENAME>", "</EXCELFILENAME>");
        ExcelFileFullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, strValue);
        // Unlike the import job, an earlier workbook of the same name is deleted before the
        // service runs.
        if (File.Exists(ExcelFileFullPath)) File.Delete(ExcelFileFullPath);

        strValue = "<EXCELCOMPLETEFILEPATH>" + ExcelFileFullPath + "</EXCELCOMPLETEFILEPATH>";
        FacetSeriesFVName = Welbeza.ALCommon.InsertBefore(ref FacetSeriesFVName, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);

        strValue = "<MSOFFICEPROCESSORNETWORKPATH>" + MSOfficeProcessorNetworkPath + "</MSOFFICEPROCESSORNETWORKPATH>";
        FacetSeriesFVName = Welbeza.ALCommon.InsertBefore(ref FacetSeriesFVName, "</FACETSERIESCONFIGFOREXCEL>", ref strValue);

        FacetSeriesConfigFVName = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesFVName, "<FACETSERIESLISTDATAXML>", "</FACETSERIESLISTDATAXML>");

        StringReader stringReader = new StringReader(FacetSeriesConfigFVName);
        XPathDoc = new XPathDocument(stringReader);
        xPathNavigator = XPathDoc.CreateNavigator();



        /* To implement Hierarchy */
        xPathNavigator = xPathNavigator.SelectSingleNode("List");

        if (xPathNavigator != null)
        {
          TargetObjectName = xPathNavigator.GetAttribute("TARGETOBJECTNAME", "");
          RecordedPrimaryKey = xPathNavigator.GetAttribute("TARGETOBJECTPRIMARYKEY", "");
        }

        if (string.IsNullOrEmpty(TargetObjectName) || string.IsNullOrEmpty(RecordedPrimaryKey))
        {
          ALEngineErrorObj.AppendError("ERR_FS_TARGETINFOMISSING", this.GetType().ToString(), "GenerateExcelForFacetSeries", null, NameHierarchyName);
          return ALEngineErrorObj.ErrorCollectionXML;
        }
        
        strValue = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesFVName, "<FLAGUSEALLCOLUMNS>", "</FLAGUSEALLCOLUMNS>");

        // FLAGUSEALLCOLUMNS matches TRUE in any letter case; a missing or other value falls to the
        // filtered query.
        if (String.Compare(strValue, "TRUE", true) == 0)
        {
          // Both queries keep only header columns whose NavigationPath equals the target object
          // name; columns with any other NavigationPath get no hierarchy file.
          XPathNodeIterator = xPathNavigator.Select("Header/Column [@NavigationPath='" + TargetObjectName + "']");
        }
        else
        {
          // Without the flag a column is taken when its DisplayState is YES in any case or it is
          // the primary-key column, so the key qualifies even when hidden. For target Asset with
          // key AssetID, a hidden AssetID column with NavigationPath Asset is kept, while a hidden
          // Name column is not.
          XPathNodeIterator = xPathNavigator.Select("Header/Column [(translate(@DisplayState, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='YES' or @Name='" + RecordedPrimaryKey + "') and @NavigationPath='" + TargetObjectName + "']");
        }



        // Same hierarchy step as in the template method: one _NHHierarchy.xml file per matched
        // column that names a hierarchy and gets a non-empty result.
        if (XPathNodeIterator.Count > 0)
        {
          objALTMSWSALServiceHeader = new Welbeza.WebServices.ALTMSWS.ALServiceHeader();

          objALTMSWSALServiceHeader.UserID = UserID;
          objALTMSWSALServiceHeader.Language = Language;
          objALTMSWSALServiceHeader.SessionID = SessionID;
          objALTMSWSALServiceHeader.TenantName = TenantName;

          objALTMSWS = new Welbeza.WebServices.ALTMSWS.ALTMSWS();
          objALTMSWS.Url = ALCommon.GetWebServiceURL("ALTMSWS");
          objALTMSWS.ALServiceHeaderValue = objALTMSWSALServiceHeader;

          while (XPathNodeIterator.MoveNext())
          {
            NameHierarchyName = XPathNodeIterator.Current.GetAttribute("NAMEDHIERARCHYID", "");
            if (!string.IsNullOrEmpty(NameHierarchyName))
            {
              objALTMSWS.getNamedHierarchyValues(NameHierarchyName, false, ref strValueReturned);
              if (!string.IsNullOrEmpty(strValueReturned))
              {
                NHFilePath = CombineWithinFolder(MSOfficeProcessorLocalPath, NameHierarchyName + "_NHHierarchy.xml");

                File.WriteAllText(NHFilePath, strValueReturned);
              }
            }
          }
        }

        /* till here */

        FullPath = MSOfficeProcessorLocalPath + "\\" + FacetSeriesUniqueID + "_Config.xml";
        // Config and data go to separate files in the local folder; the service is then given the
        // matching network paths through strValue and strValueReturned, reused here as plain path
        // holders.
        File.WriteAllText(FullPath, FacetSeriesFVName);

        FullPath = MSOfficeProcessorLocalPath + "\\" + FacetSeriesUniqueID + "_Data.xml";
        File.WriteAllText(FullPath, FacetSeriesResultantDataXML);

        strValue = MSOfficeProcessorNetworkPath + "\\" + FacetSeriesUniqueID + "_Config.xml";
        strValueReturned = MSOfficeProcessorNetworkPath + "\\" + FacetSeriesUniqueID + "_Data.xml";

        objALMSOfficeProcessorWS = new Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
        objALMSOfficeProcessorWS.Url = Welbeza.ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");
        objALMSOfficeProcessorWS.Timeout = 3600000;

        // The one-hour timeout covers the workbook build; strValue then holds the service's
        // result, which becomes the return value.
        strValue = objALMSOfficeProcessorWS.GenerateExcelForFacetSeries(strValue, strValueReturned, ref FileCollectionXML);

        // Both exchange files are removed after a returned call, whether or not the service
        // reported an error; an exception skips these lines via the catch.
        FullPath = MSOfficeProcessorLocalPath + "\\" + FacetSeriesUniqueID + "_Config.xml";
        if (File.Exists(FullPath)) File.Delete(FullPath);

        FullPath = MSOfficeProcessorLocalPath + "\\" + FacetSeriesUniqueID + "_Data.xml";
        if (File.Exists(FullPath)) File.Delete(FullPath);
      }
      catch (Exception exc)
      {
        ALEngineErrorObj.AppendError("ERR_FS_EXPORTTOEXCELFAILED", this.GetType().ToString(), "GenerateExcelForFacetSeries", exc);
        strValue = ALEngineErrorObj.ErrorCollectionXML;
      }
      return strValue;
    }

    //InputParameter : FacetSeriesStatusConfigXML - Contains the unique id of the facetseries and the status file name.
    public string GetStatusLogForFacetSeriesExcelGeneration(string FacetSeriesStatusConfigXML, out string ExcelGenerationStatusLogXML)
    {
      // Reads the current status file contents into ExcelGenerationStatusLogXML. The folder is
      // resolved from the unique id in the request; when the status file does not exist the out
      // value stays null and the return is still the helper's result, null on success.
      String FacetSeriesUniqueID = null;
      string StatusFileFullPath = null;
      string MSOfficeProcessorLocalPath = null;
      string MSOfficeProcessorNetworkPath = null;
      string ReturnValue = null;

      ExcelGenerationStatusLogXML = null;
      try
      {
        FacetSeriesUniqueID = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesStatusConfigXML, "<FACETSERIESUNIQUEID>", "</FACETSERIESUNIQUEID>");
        ReturnValue = getMSOfficeProcessorFolderPath(FacetSeriesUniqueID, out MSOfficeProcessorLocalPath, out MSOfficeProcessorNetworkPath);
        if (string.IsNullOrEmpty(MSOfficeProcessorLocalPath) || string.IsNullOrEmpty(MSOfficeProcessorNetworkPath))
        {
          ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "GetStatusLogForFacetSeriesExcelGeneration", null, ReturnValue);
          return ALEngineErrorObj.ErrorCollectionXML;
        }
        StatusFileFullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, Welbeza.ALCommon.GetInnerValue(ref FacetSeriesStatusConfigXML, "<PROGRESSSTATUSFILENAME>", "</PROGRESSSTATUSFILENAME>"));
        if (File.Exists(StatusFileFullPath))
        {
          lock (typeof(FacetSeries))
          {
            // FileShare.ReadWrite lets the file open even while another handle has it open for
            // writing; the type lock only orders access among FacetSeries instances in this
            // process.
            using (FileStream fileStream = new FileStream(StatusFileFullPath, FileMode.Open, FileAccess.Read,  FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fileStream))
            {
              // The whole file is returned as it stands; after a job starts it holds EXPORTSTATUS
              // NEW inside PROGRESSSTATUSUSEDBYTHREAD until a Set call overwrites it.
              ExcelGenerationStatusLogXML = sr.ReadToEnd();
            }
          }
        }
      }
      catch (Exception exc)
      {
        ALEngineErrorObj.AppendError("ERR_FS_GETEXCELSTATUSFAILED", this.GetType().ToString(), "GetStatusLogForFacetSeriesExcelGeneration", exc);
        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
      }
      return ReturnValue;
    }

    //InputParameter : FacetSeriesStatusConfigXML - Contains the unique id of the facetseries and the status that is to be set.
    public string SetStatusLogForFacetSeriesExcelGeneration(string FacetSeriesStatusConfigXML)
    {
      // Overwrites the status file with the FACETSERIESEXPORTSTATUS value from the request,
      // wrapped in the same PROGRESSSTATUSUSEDBYTHREAD and EXPORTSTATUS elements the job methods
      // write. Only an existing file is updated, so no status is recorded before a job has created
      // the file.
      String FacetSeriesUniqueID = null;
      string StatusFileFullPath = null;
      string MSOfficeProcessorLocalPath = null;
      string MSOfficeProcessorNetworkPath = null;
      string ReturnValue = null;
      string ExportStatus = null;

      try
      {
        FacetSeriesUniqueID = Welbeza.ALCommon.GetInnerValue(ref FacetSeriesStatusConfigXML, "<FACETSERIESUNIQUEID>", "</FACETSERIESUNIQUEID>");
        ReturnValue = getMSOfficeProcessorFolderPath(FacetSeriesUniqueID, out MSOfficeProcessorLocalPath, out MSOfficeProcessorNetworkPath);
        if (string.IsNullOrEmpty(MSOfficeProcessorLocalPath) || string.IsNullOrEmpty(MSOfficeProcessorNetworkPath))
        {
          ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "SetStatusLogForFacetSeriesExcelGeneration", null, ReturnValue);
          return ALEngineErrorObj.ErrorCollectionXML;
        }
        StatusFileFullPath = CombineWithinFolder(MSOfficeProcessorNetworkPath, Welbeza.ALCommon.GetInnerValue(ref FacetSeriesStatusConfigXML, "<PROGRESSSTATUSFILENAME>", "</PROGRESSSTATUSFILENAME>"));
        if (File.Exists(StatusFileFullPath))
        {
          // For a requested status of DONE the file then holds the EXPORTSTATUS element DONE
          // inside PROGRESSSTATUSUSEDBYTHREAD, replacing the previous content entirely.
          ExportStatus = "<PROGRESSSTATUSUSEDBYTHREAD>" + "<EXPORTSTATUS>" + Welbeza.ALCommon.GetInnerValue(ref FacetSeriesStatusConfigXML, "<FACETSERIESEXPORTSTATUS>", "</FACETSERIESEXPORTSTATUS>") + "</EXPORTSTATUS>" + "</PROGRESSSTATUSUSEDBYTHREAD>";
          lock (typeof(FacetSeries)) { File.WriteAllText(StatusFileFullPath, ExportStatus); }
        }
      }
      catch (Exception exc)
      {
        ALEngineErrorObj.AppendError("ERR_FS_SETEXCELSTATUSFAILED", this.GetType().ToString(), "SetStatusLogForFacetSeriesExcelGeneration", exc);
        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
      }
      return ReturnValue;
    }



    //Output: Returns the local path (->MSOfficeProcessorLocalPath) and the network path (->MSOfficeProcessorNetworkPath),
    //        each of the form <root>\MSOfficeProcessor\tenantname\FacetSeriesUniqueID; missing folders are created.
    public string getMSOfficeProcessorFolderPath(string PassedUniqueID, out string MSOfficeProcessorLocalPath, out string MSOfficeProcessorNetworkPath)
    {
      // Asks the media request router for the MSOFFICEPROCESSOR local and network roots, confirms
      // the unique id stays inside the tenant folder under both, then creates the two id folders
      // if needed. It returns null on success; on each of its three failures it returns error XML
      // with both out paths still null, which is what callers test. For local root L, network root
      // N, tenant T and id 7 the paths become L\MSOfficeProcessor\T\7 and N\MSOfficeProcessor\T\7.
      // There is no try here, so a failing CreateDirectory throws to the caller's catch.
      Welbeza.MediaRequestRouter objMediaRequestRouter = null;
      string strLocalPath = null;
      string strnetworkPath = null;
      string ReturnValue = null;
      
      MSOfficeProcessorLocalPath = null;
      MSOfficeProcessorNetworkPath = null;

      // The router is built from this engine's tenant, user, session and language.
      objMediaRequestRouter = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "WELBEZASYSTEM");
      ReturnValue = objMediaRequestRouter.GetNetworkPath("MSOFFICEPROCESSOR", ref strLocalPath, ref strnetworkPath);

      if (!string.IsNullOrEmpty(ReturnValue))
      {
        ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "getMSOfficeProcessorFolderPath", null, ReturnValue);
        return ALEngineErrorObj.ErrorCollectionXML;
      }

      if (string.IsNullOrEmpty(strLocalPath) || string.IsNullOrEmpty(strnetworkPath))
      {
        ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "getMSOfficeProcessorFolderPath", null, ReturnValue);
        return ALEngineErrorObj.ErrorCollectionXML;
      }

      // Both roots are checked before either folder is created, so an id such as ..\x, which would
      // resolve beside the tenant folder, creates nothing.
      if (!IsWithinFolder(strnetworkPath + "\\MSOfficeProcessor\\" + TenantName, PassedUniqueID.ToString()) ||
          !IsWithinFolder(strLocalPath + "\\MSOfficeProcessor\\" + TenantName, PassedUniqueID.ToString()))
      {
        ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "getMSOfficeProcessorFolderPath", null, ReturnValue);
        return ALEngineErrorObj.ErrorCollectionXML;
      }

      // The id is appended as given; the check above has already ensured it cannot leave the
      // tenant folder.
      MSOfficeProcessorLocalPath = strLocalPath + "\\MSOfficeProcessor\\" + TenantName + "\\" + PassedUniqueID.ToString();
      if (!Directory.Exists(MSOfficeProcessorLocalPath))
        Directory.CreateDirectory(MSOfficeProcessorLocalPath);

      MSOfficeProcessorNetworkPath = strnetworkPath + "\\MSOfficeProcessor\\" + TenantName + "\\" + PassedUniqueID.ToString();
      if (!Directory.Exists(MSOfficeProcessorNetworkPath))
        Directory.CreateDirectory(MSOfficeProcessorNetworkPath);

      return ReturnValue;
    }

    /// <summary>
    /// Resolves both paths with Path.GetFullPath, which collapses . and .. segments, and requires
    /// the resolved target to start with the base plus one trailing separator, ignoring case. The
    /// separator stops a sibling with a longer name from passing: base X\T with relative ..\T2\a
    /// resolves to X\T2\a, which does not start with X\T\. An empty relative path resolves to the
    /// base folder itself and passes.
    /// </summary>
    private static bool IsWithinFolder(string baseFolder, string relativePath)
    {
      string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(baseFolder + "\\" + relativePath);
      return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the plain concatenation of base, a backslash and the file name once IsWithinFolder
    /// accepts it, and throws UnauthorizedAccessException otherwise; each call site sits inside a
    /// try, so that becomes the calling method's error code.
    /// </summary>
    private static string CombineWithinFolder(string baseFolder, string fileName)
    {
      if (!IsWithinFolder(baseFolder, fileName))
        throw new UnauthorizedAccessException("Access to the path '" + fileName + "' is denied.");
      return baseFolder + "\\" + fileName;
    }

  }
}
