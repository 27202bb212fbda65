/*
 * Checks whether sections may be placed under a target section. It searches for the target by ID,
 * reads the target's path, vault, owner and security policy from the result XML, and asks
 * IsAccessAllowed whether the owner holds create permission under that policy. Every outcome is
 * reported as the error-collection XML of a single ALEngineError. A search failure, a missing
 * target, owner or policy, a denied permission, or a thrown exception each appends its own error
 * code and returns at once.
 */
using System;
using System.Xml;

//using WelbeZa.EngineConsumer;
//using Welbeza.Services.Engines.Directory;


namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class defines the services offered by the DAM Engine that deals with Section object
    /// </summary>
    public partial class Section : Welbeza.ALBaseEngine
    {

        /// <summary>
        /// Moves the specified Section(s) to the specified Target Section based on the owner(s) of the destination Section
        /// </summary>
        /// <param name="TargetSectionID">ID of the Section to which the Source Section has to be applied as the new parent Section</param>
        /// <param name="SectionIDListXML">XML containing the list of source sections that has to be moved to the target Section</param>
        /// <returns>XML of type 'ALERROR'</returns>
        public string MoveSection(UInt64 TargetSectionID, string SectionIDListXML)
        {
            string RetXML = null;
            string SrcStrXML = null;
            string VaultID = null;
            XmlNode TargetSectionNode = null;
            string TargetSectionPath = null;
            XmlDocument XMLDoc = null;
            XmlNode TargetSectionSecurityPolicyNode = null;
            XmlNode TargetSectionOwnerNode = null;

            ALEngineError Err = null;

            try
            {
                // The error object is created first inside the try so that each return path and
                // the catch block can append to it.
                Err = new ALEngineError();

                /* Step. 1 - Read Target Section Details */
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                // An exact SECTIONID filter with a cap of one gives at most one SECTION node. For
                // example, TargetSectionID 42 becomes the filter value "42".
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("ENTITY", (string)null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

                SrcStrXML = null;
                // DoSearch fills SrcStrXML by reference and returns non-null error XML on failure.
                // That error XML is passed on as the detail of the appended error.
                ErrorXML = SearchObj.DoSearch(ref SrcStrXML);
                if (ErrorXML != null)
                {
                    Err.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", GetType().ToString(), "MoveSection", null, ErrorXML);
                    RetXML = Err.ErrorCollectionXML;
                    return RetXML;
                }

                XMLDoc = new XmlDocument();
                XMLDoc.LoadXml(SrcStrXML);

                // A missing SECTION node means no section matched the ID, which is reported below
                // as TARGETSECTIONNOTFOUND.
                TargetSectionNode = XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (TargetSectionNode != null)
                {
                    // These lookups dereference SelectSingleNode directly, so an absent PATH or
                    // VAULTID element throws and is handled by the catch block rather than by a
                    // specific error code.
                    TargetSectionPath = TargetSectionNode.SelectSingleNode("PATH").InnerText;
                    VaultID = TargetSectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    TargetSectionSecurityPolicyNode = TargetSectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    TargetSectionOwnerNode = TargetSectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    // The checks run owner first, then policy, so a target missing both reports
                    // only SECTIONOWNERNOTFOUND.
                    if (TargetSectionOwnerNode != null)
                    {
                        if (TargetSectionSecurityPolicyNode != null)
                        {
                            // Permission is judged for the target section's owner, using the raw
                            // XML inside POLICYDETAILS. An absent POLICYDETAILS element throws
                            // into the catch block.
                            if (!IsAccessAllowed(TargetSectionOwnerNode.InnerText, TargetSectionSecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                Err.AppendError("DAMENGINE_SECTION_ACCESSDENIED", GetType().ToString(), "MoveSection", null, null);
                                RetXML = Err.ErrorCollectionXML;
                                return RetXML;
                            }
                        }
                        else
                        {
                            Err.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", GetType().ToString(), "MoveSection", null, null);
                            RetXML = Err.ErrorCollectionXML;
                            return RetXML;
                        }
                    }
                    else
                    {
                        Err.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", GetType().ToString(), "MoveSection", null, null);
                        RetXML = Err.ErrorCollectionXML;
                        return RetXML;
                    }
                }
                else
                {
                    Err.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", GetType().ToString(), "MoveSection", null, null);
                    RetXML = Err.ErrorCollectionXML;
                    return RetXML;
                }

                if (ErrorXML != null)
                {
                    Err.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", GetType().ToString(), "MoveSection", null, ErrorXML);
                    RetXML = Err.ErrorCollectionXML;
                    return RetXML;
                }


            }

            catch (Exception ex)
            {
                // The catch block appends a fixed error code with the exception attached and logs
                // the exception XML against the tenant. It then overwrites RetXML, so the caller
                // receives the error collection rather than the logged exception XML.
                Err.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONRELATIONSHIPNOTFOUND", GetType().ToString(), "MoveSection", ex, null);
                RetXML = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(this.TenantName, RetXML);
                RetXML = Err.ErrorCollectionXML;
                return RetXML;
            }

            // This line is reached only when every check passed, so the collection returned here
            // has had nothing appended.
            return Err.ErrorCollectionXML;

        }//Function ends

    }//class ends 
}
