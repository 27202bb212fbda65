/*
 * Turns a collection XML of DAM asset processor records into queued entity operations and runs
 * them as one batch through OMInterface for the current user, language and tenant. Each public
 * method resets the shared error and queue fields, adds one operation per matching node,
 * serializes the queue and hands it to Execute. A non-null error string from Execute, or any
 * thrown exception, is wrapped into an error collection XML that is returned, while success
 * returns null. The instance fields are overwritten by every call, so they only hold the latest
 * call's values.
 */
using System;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using System.Xml;

namespace Welbeza.Services.Engines.DAMEngine
{
    public class DAMProcess : ALBaseEngine
    {
        /// <summary>
        /// Replaced with a new queue at the start of each call; its Xml is what gets sent for
        /// execution.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        private OMInterface OMIObj = null;
        /// <summary>
        /// Error string returned by Execute; null means the batch succeeded.
        /// </summary>
        private string ErrorXML = null;
        private string OperationXML = null;
        private ALEngineError ALEngineErrorObj = null;

        public DAMProcess(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {

        }

        ///<Summary> Create Process for an ImageProcesses identified by DAMProcessCollectionXML</Summary>
        ///<param name="DAMProcessXML">should contain DAMProcessCollectionXML</param>
        ///<returns>string</returns>
        public string CreateProcesses(ref string DAMProcessXML)
        {
            //Variable Declarations
            string ReturnStr = null;
            XmlDocument XMLDocObj = null;
            XmlNodeList NodeList = null;
            try
            {
                // Created first in the try so the catch block always has an error object to append
                // to, even if parsing or queue setup throws.
                ALEngineErrorObj = new ALEngineError();
                QMQueueObj = new OperationQueue(true);

                XMLDocObj = new XmlDocument();
                XMLDocObj.LoadXml(DAMProcessXML);
                // The path is relative to the document node, so the root element must be
                // DAMPROCESSCOLLECTION or no nodes match.
                NodeList = XMLDocObj.SelectNodes("DAMPROCESSCOLLECTION/DAMASSETPROCESSORS");
                foreach (XmlNode node in NodeList)
                {
                    // One CREATEDATA operation per processor node, carrying that node's whole
                    // markup; with two DAMASSETPROCESSORS children the queue holds two operations
                    // executed in a single call.
                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    OperObj.AddParameter("INPUTXML", node.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }

                // If no nodes matched, the loop adds nothing and this empty queue is still
                // serialized and executed.
                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(UserID, Language, TenantName);

                // OperationXML is passed by ref, so Execute can replace it with the XML that is
                // read below on success.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_PROCESSCREATIONFAILED", this.GetType().ToString(), "CreateProcesses", null, ErrorXML);
                    ReturnStr = ALEngineErrorObj.ErrorCollectionXML;
                    // The caller tells success from failure by null versus a non-null error
                    // collection.
                    return ReturnStr;
                }
                else
                {
                    // Writes the processed create result back through the ref parameter; the
                    // caller's XML is only replaced on success.
                    DAMProcessXML = CommonFunctions.processReturnXML(OperationXML, "CREATEDATA");
                }
            }
            catch (Exception ExpObj)
            {
                // The exception XML is only logged; the string returned is the error collection
                // built below.
                ReturnStr = ALEngineError.PrepareExceptionXML(ExpObj);
                ExceptionTracing.LogError(TenantName, ReturnStr);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_PROCESSCREATIONFAILED", this.GetType().ToString(), "CreateProcesses", ExpObj, null);
                ReturnStr = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnStr;
            }
            // Reached only on success; the caller's new data is in the ref parameter, not the
            // return value.
            return null;
        }

        ///<Summary> Update Processes identified by DAMProcessCollectionXML</Summary>
        ///<param name="DAMProcessXML">should contain DAMProcessCollectionXML</param>
        ///<returns>string</returns>
        public string UpdateProcesses(string DAMProcessXML)
        {
            //Variable Declarations
            string ReturnStr = null;
            XmlDocument XMLDocObj = null;
            XmlNodeList NodeList = null;
            try
            {
                ALEngineErrorObj = new ALEngineError();
                QMQueueObj = new OperationQueue(true);

                XMLDocObj = new XmlDocument();
                XMLDocObj.LoadXml(DAMProcessXML);
                NodeList = XMLDocObj.SelectNodes("DAMPROCESSCOLLECTION/DAMASSETPROCESSORS");
                foreach (XmlNode node in NodeList)
                {
                    // Same batching as CreateProcesses but with UPDATE, and nothing is written
                    // back to the caller on success.
                    OperObj = new Operation("ENTITY", "UPDATE");
                    OperObj.AddParameter("INPUTXML", node.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }

                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(UserID, Language, TenantName);

                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_UPDATEPROCESSFAILED", this.GetType().ToString(), "UpdateProcesses", null, ErrorXML);
                    ReturnStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnStr;
                }
            }
            catch (Exception ExpObj)
            {
                ReturnStr = ALEngineError.PrepareExceptionXML(ExpObj);
                ExceptionTracing.LogError(TenantName, ReturnStr);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_UPDATEPROCESSFAILED", this.GetType().ToString(), "UpdateProcesses", ExpObj, null);
                ReturnStr = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnStr;
            }
            // Reached only on success; the update path has no result to hand back.
            return null;
        }

        ///<Summary> removes Processes identified by the DAMImageProcessIDListXML</Summary>
        ///<param name="DAMProcessIDListXML">Should contain DAMImageProcessIDListXML</param>
        ///<returns>string</returns>
        public string DeleteProcesses(string DAMProcessIDListXML)
        {
            //Variable Declarations
            string ReturnStr = null;
            XmlDocument XMLDocObj = null;
            XmlNodeList NodeList = null;
            string DAMASSETPROCESSORSID = null;
            try
            {
                ALEngineErrorObj = new ALEngineError();
                QMQueueObj = new OperationQueue(true);

                XMLDocObj = new XmlDocument();
                XMLDocObj.LoadXml(DAMProcessIDListXML);
                // Selects the ID elements themselves, so the input needs only the ID under each
                // processor node.
                NodeList = XMLDocObj.SelectNodes("DAMPROCESSCOLLECTION/DAMASSETPROCESSORS/DAMASSETPROCESSORSID");
                foreach (XmlNode node in NodeList)
                {
                    OperObj = new Operation("ENTITY", "DELETE");
                    // InnerText is used as-is; for an element containing 5, the operation gets
                    // ENTITYID "5".
                    DAMASSETPROCESSORSID = node.InnerText;
                    OperObj.AddParameter("ENTITYID", DAMASSETPROCESSORSID);
                    // The entity type is fixed here, so every ID in the list is deleted as a
                    // DAMASSETPROCESSORS record.
                    OperObj.AddParameter("ENTITYTYPENAME", "DAMASSETPROCESSORS");
                    QMQueueObj.AddOperation(OperObj);
                }

                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(UserID, Language, TenantName);

                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_DELETEPROCESSFAILED", this.GetType().ToString(), "DeleteProcesses", null, ErrorXML);
                    ReturnStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnStr;
                }
            }
            catch (Exception ExpObj)
            {
                ReturnStr = ALEngineError.PrepareExceptionXML(ExpObj);
                ExceptionTracing.LogError(TenantName, ReturnStr);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_DELETEPROCESSFAILED", this.GetType().ToString(), "DeleteProcesses", ExpObj, null);
                ReturnStr = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnStr;
            }
            // Reached only when every queued delete ran without Execute reporting an error.
            return null;
        }
    }
}
