/*
 * Turns form-related XML into data-model XML by running tenant-specific XSLT stylesheets found
 * under the installation directory. The two public methods each apply one stylesheet to an input
 * string; they signal success by returning null with the result in the out parameter, or return an
 * error message with the out parameter set to null. The private converter chains two stages: it
 * transforms a form node into a field collection and then passes that text to CreateDataXML. All
 * three resolve the installation directory lazily into the shared m_InstallationDir field.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Data;
using System.Data.SqlClient;
namespace Welbeza.Solutions.Facade.CommonFacade
{
    ///<summary>
    ///<p>Implements methods that can be used to Create DataModel XML from the Form XML and 
    ///Vice Versa. The DataModel XML can be used by the InsertAPI and the Update API provided in the Web Service Interface.
    ///</p>
    ///</summary>
    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// Returns null on success and puts the transformed XML in DataXML; any other return value
        /// is an error message, and DataXML is then null.
        /// </summary>
        public string CreateHierarchicalDataXML(string SearchXML, out string DataXML)
        {
            StringReader strRdr = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XslCompiledTransform compiledXslt = null;
            Stream outStream = null;
            StreamReader strOutputXML = null;
            string ReturnXML = null;
            string strXsltPath = null;

            try
            {
                if (SearchXML != null && SearchXML != "")
                {
                    strRdr = new StringReader(SearchXML);
                    // The directory is looked up only while the field is still null, so later
                    // calls on this instance reuse the first result.
                    if (m_InstallationDir == null)
                    {
                        m_InstallationDir = ALSolutionCommon.GetInstallationDir();
                    }
                    // Plain concatenation with no separator added: an installation directory of
                    // C:\App\ and a TenantName of T1 give
                    // C:\App\T1\XSLT\FormBuilder\NSearchToOM.xslt, so the directory value must end
                    // with a separator.
                    strXsltPath = m_InstallationDir + TenantName + @"\XSLT\FormBuilder\NSearchToOM.xslt";
                    xpDoc = new XPathDocument(strRdr);
                    xpNav = xpDoc.CreateNavigator();
                    compiledXslt = ALCommon.GetXslCompiledTransformObject(strXsltPath);
                    outStream = new MemoryStream();
                    compiledXslt.Transform(xpNav, null, outStream);
                    // The transform leaves the stream positioned at its end; without rewinding,
                    // ReadToEnd would return an empty string.
                    outStream.Position = 0;
                    strOutputXML = new StreamReader(outStream);
                    DataXML = strOutputXML.ReadToEnd();
                    
                    compiledXslt = null;
                    xpNav = null;
                    xpDoc = null;
                    return ReturnXML;  //ReturnXML is null if there is no Error.
                }
                else
                {
                    DataXML = null;
                    ReturnXML = "N Search XML is not provided";
                    return ReturnXML;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing stylesheet or malformed input XML, is reported
                // through the return value rather than thrown, so callers must check it.
                ReturnXML = e.Message;
                DataXML = null;
                return ReturnXML;
            }
        }



        /// <summary>
        /// Same contract as CreateHierarchicalDataXML, using the field-collection stylesheet; null
        /// or empty input returns a fixed message.
        /// </summary>
        public string CreateDataXML(string FieldCollectionXML, out string DataXML)
        {
            StringReader strRdr = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XslCompiledTransform compiledXslt = null;
            Stream outStream = null;
            StreamReader strOutputXML = null;
            string ReturnXML = null;
            string strXsltPath = null;

            try
            {
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strRdr = new StringReader(FieldCollectionXML);
                    if (m_InstallationDir == null)
                    {
                        m_InstallationDir = ALSolutionCommon.GetInstallationDir();
                    }
                    strXsltPath = m_InstallationDir + TenantName + @"\XSLT\FormBuilder\FieldCollectionToOM.xslt";
                    xpDoc = new XPathDocument(strRdr);
                    xpNav = xpDoc.CreateNavigator();
                    compiledXslt = ALCommon.GetXslCompiledTransformObject(strXsltPath);
                    outStream = new MemoryStream();
                    compiledXslt.Transform(xpNav, null, outStream);
                    outStream.Position = 0;
                    strOutputXML = new StreamReader(outStream);
                    DataXML = strOutputXML.ReadToEnd();

                    compiledXslt = null;
                    xpNav = null;
                    xpDoc = null;
                    return ReturnXML;  //ReturnXML is null if there is no Error.
                }
                else
                {
                    DataXML = null;
                    ReturnXML = "Field Collection XML is not provided";
                    return ReturnXML;
                }
            }
            catch (Exception e)
            {
                ReturnXML = e.Message;
                DataXML = null;
                return ReturnXML;
            }
        }


        /// <summary>
        /// Returns the data XML, or null when the form has no fields, when the second stage reports
        /// an error, or when anything throws, so callers cannot tell these cases apart.
        /// </summary>
        private string ConvertFieldCollectionToDataXML(XPathNavigator xpFormNav)
        {
            string strXsltPath = null;
            XPathNodeIterator fieldsIterator = null;
            XslCompiledTransform compiledXslt = null;
            string DataXML = null;
            Stream outStream = null;
            StreamReader strOutputXML = null;
            string strReturn = null;

            try
            {
                if (m_InstallationDir == null)
                {
                    m_InstallationDir = ALSolutionCommon.GetInstallationDir();
                }
                strXsltPath = m_InstallationDir + TenantName + @"\XSLT\FormBuilder\FormToFieldCollection.xslt";
                string strObjectType = xpFormNav.GetAttribute("TARGETOBJECTTYPE", "");
                string strObjectName = xpFormNav.GetAttribute("TARGETOBJECTNAME", "");

                // The path is evaluated relative to the navigator's current node, so the caller
                // must position xpFormNav on the form element.
                fieldsIterator = xpFormNav.Select("Section/Column/Field");
                // A form with no Section/Column/Field nodes skips both transforms and yields null.
                if (fieldsIterator.Count > 0 )
                {
                    compiledXslt = ALCommon.GetXslCompiledTransformObject(strXsltPath);
                    outStream = new MemoryStream();
                    // The whole form node is transformed, not just the selected fields.
                    compiledXslt.Transform(xpFormNav, null, outStream);
                    outStream.Position = 0;
                    strOutputXML = new StreamReader(outStream);
                    // The field-collection text from the first stylesheet becomes the input of
                    // CreateDataXML; its error message is discarded and only a null result counts
                    // as success.
                    strReturn = CreateDataXML(strOutputXML.ReadToEnd(), out DataXML);
                    if (strReturn == null)
                        return DataXML;
                    else
                        return null;
                }
                else
                {
                    fieldsIterator = null;
                    return null;
                }
            }
            catch (Exception)
            {
                compiledXslt = null;
                fieldsIterator = null;
                return null;
            }

        }
    }
}
