/*
 * Saves and reads one user's DAM personalization configuration as XML. The update path parses the
 * incoming XML and queues either an update or a create entity operation, depending on whether an
 * ID element is present. It then serializes the queue and runs it through OMInterface. The read
 * path runs a single-result USER search filtered on the engine's own user ID and returns the
 * configuration XML facet through a ref parameter. Both methods return null on success, or an
 * error collection XML built from the one ALEngineError created in the constructor.
 */
using System;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.Xml;
using Welbeza;

namespace Welbeza.Services.Engines.DAMEngine
{
    public class UserDAMPesonalization:ALBaseEngine
    {
        OperationQueue QMQueueObj = null;
        Operation OperObj = null;
        OMInterface OMIObj = null;
        /// <summary>
        /// Holds the error XML returned by downstream calls; both methods also declare a local
        /// ErrorXML that hides this field, and that local is what they return.
        /// </summary>
        string ErrorXML = null;
        string OperationXML = null;
        ALEngineError ALEngineErrorObj = null;
        SearchHelper SearchObj = null;

        public UserDAMPesonalization(ulong UserID, string Language, string TenantName) :
            base(UserID,Language,TenantName) 
        {
            ALEngineErrorObj = new ALEngineError();
        }

        public string UpdateUserDAMPesonalization(string UserDAMPesonalizationXML)
        {
            string ErrorXML = null;
            XmlDocument XMLDocObj = null;
            XmlNode UserDAMPesonalizationIDNode = null;
            string UserDAMPesonalizationID = null;

            try
            {
                QMQueueObj = new OperationQueue(true);

                XMLDocObj = new XmlDocument();
                XMLDocObj.LoadXml(UserDAMPesonalizationXML);

                // The path is relative to the document, so the root element must be
                // USERDAMPERSONALIZATION for the ID to be found; an empty ID element yields ""
                // rather than null.
                UserDAMPesonalizationIDNode = XMLDocObj.SelectSingleNode("USERDAMPERSONALIZATION/USERDAMPERSONALIZATIONID");
                if (UserDAMPesonalizationIDNode != null) 
                    {
                        UserDAMPesonalizationID = UserDAMPesonalizationIDNode.InnerText;
                    }

                // A present ID element, even an empty one, selects UPDATEDATA; without it the
                // record is created, and the whole input XML is passed unchanged in both cases.
                if (UserDAMPesonalizationID != null)
                {
                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                    OperObj.AddParameter("INPUTXML", UserDAMPesonalizationXML);
                    QMQueueObj.AddOperation(OperObj);
                }
                else
                {
                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    OperObj.AddParameter("INPUTXML", UserDAMPesonalizationXML);
                    QMQueueObj.AddOperation(OperObj);

                }

                // Read only after the operation is added, so the serialized queue contains it.
                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                this.ErrorXML = OMIObj.Execute(ref OperationXML);

                // A non-null result from Execute means the operation failed; that result is
                // wrapped under this engine's error code as inner detail.
                if (this.ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_UPDATEUSERDAMPERSONALIZATIONFAILED",
                        this.GetType().ToString(),
                        "UpdateUserDAMPesonalization",
                        null,
                        this.ErrorXML);

                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                    return ErrorXML;
                }
            }
            catch (Exception ExceptionObj)
            {
                // Malformed input XML throws from LoadXml and lands here, as do failures in the
                // queue or OMInterface; the exception is logged with the tenant name before being
                // appended.
                ErrorXML = ALEngineError.PrepareExceptionXML(ExceptionObj);
                ExceptionTracing.LogError(this.TenantName, ErrorXML);

                ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_UPDATEUSERDAMPERSONALIZATIONFAILED",
                        this.GetType().ToString(),
                        "UpdateUserDAMPesonalization",
                        ExceptionObj,
                        null);

                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                return ErrorXML;

            }
            // Null tells the caller the save succeeded.
            return null;
        }

        public string GetUserCatalogerPreferences(ref string UserCatalogerPreferences)
        {
            string ErrorXML = null;
            try
            {
               
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;

                // One result is enough because the filter matches a single user ID.
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("USER", "ENTITY");

                
                SearchObj.AddFilter("USERID", "EQUALTO", this.UserID.ToString(), false, "USER");

                
                SearchObj.AddFields("USERID", "USER");

                // Requests the configuration XML facet from the user's DAM personalization
                // relation.
                SearchObj.AddFields("FACET", "CONFIGURATIONXML", "USER.USER_DAMPERSONALISATION");

                // Cleared so the caller's earlier value is not handed into DoSearch, which fills
                // it by reference.
                UserCatalogerPreferences = null;

                this.ErrorXML = SearchObj.DoSearch(ref UserCatalogerPreferences);

                if (this.ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_USERDAMPERSONALIZATIONREADFAILED",
                        this.GetType().ToString(),
                        "GetUserCatalogerPreferences",
                        null,
                        this.ErrorXML);

                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                    return ErrorXML;
                }
            }
            catch (Exception ExceptionObj)
            {
                // On this path the output parameter may already have been cleared.
                ErrorXML = ALEngineError.PrepareExceptionXML(ExceptionObj);
                ExceptionTracing.LogError(this.TenantName, ErrorXML);

                ALEngineErrorObj.AppendError("DAMENGINE_USERDAMPERSONALIZATION_USERDAMPERSONALIZATIONREADFAILED",
                        this.GetType().ToString(),
                        "GetUserCatalogerPreferences",
                        ExceptionObj,
                        null);

                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                return ErrorXML;

            }
            // Null means success, with the result left in UserCatalogerPreferences.
            return null;
        }

    }
}
