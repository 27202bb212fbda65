// Stand-in for the media processor's COPY_MOVE worker (behind the media request router): it takes a queued copy or move
// catalog job, expands its JOBXML into JOBDETAILS entries (each chosen section, collection and asset, and everything inside
// a chosen section, with PARENTSECTIONID, ROOTSECTIONID, STATUS New and SEQUENCEORDER) and hands the job back to the DAM
// engine's Section.Copy(ref CatalogJobXml) or Section.Move(ref CatalogJobXml), which does the work.
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.PlatformStandIn;

namespace Welbeza
{
    public partial class MediaRequestRouter
    {
        private const string SECTION_ENGINE = "Welbeza.Services.Engines.DAMEngine.Section, Welbeza.Services.Engines.DAMEngine";

        /// <summary>
        /// Runs a COPY_MOVE request (&lt;INPUT&gt; USERID, TENANTNAME, LANGUAGE, CATALOGJOBID, JOBTYPE COPY|MOVE); null, or error XML
        /// where the job could not be handed back. The job's own outcome is in its CATALOGJOB STATUS.
        /// </summary>
        private string HandBackCopyMoveJob(string RequestXml)
        {
            XmlDocument xDoc_Request = new XmlDocument();
            xDoc_Request.LoadXml(RequestXml);
            XmlNode xn_Input = xDoc_Request.DocumentElement;
            ulong ulng_UserID = Convert.ToUInt64(OMInterface.Text(xn_Input, "USERID"));
            string str_Tenant = OMInterface.Text(xn_Input, "TENANTNAME");
            string str_Language = OMInterface.Text(xn_Input, "LANGUAGE");
            string str_JobID = OMInterface.Text(xn_Input, "CATALOGJOBID");
            string str_Result = null;
            string str_Error = Store.Search(ulng_UserID, str_Language, str_Tenant, "CATALOGJOB", Store.Filter("CATALOGJOBID", "EQUALTO", str_JobID, null), "", ref str_Result);
            if (str_Error != null) return str_Error;
            XmlDocument xDoc_Job = new XmlDocument();
            xDoc_Job.LoadXml(str_Result);
            XmlNode xn_Job = xDoc_Job.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB");
            if (xn_Job == null) return ALEngineError.PrepareErrorXML("No catalog job " + str_JobID + " is stored.");

            OperationQueue obj_Queue = new OperationQueue(true);
            int int_Sequence = 0;
            XmlNode xn_JobXml = xn_Job.SelectSingleNode("JOBXML/*");
            foreach (XmlNode xn_ID in xn_JobXml.SelectNodes("descendant::*[local-name()='COLLECTIONID' or local-name()='DIGITALASSETID']"))
            {
                string str_Type = xn_ID.LocalName.Substring(0, xn_ID.LocalName.Length - 2);
                foreach (string str_ID in xn_ID.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    AddJobDetail(obj_Queue, str_JobID, str_ID.Trim(), str_Type, "0", "0", ++int_Sequence);
                }
            }
            foreach (XmlNode xn_ID in xn_JobXml.SelectNodes("descendant::SECTIONID"))
            {
                string str_Sections = null;
                str_Error = Store.Search(ulng_UserID, str_Language, str_Tenant, "SECTION", Store.Filter("SECTIONID", "EQUALTO", xn_ID.InnerText.Trim(), null),
                    "<SELECTLIST><EXPRESSION><FIELDNAME>SECTIONID</FIELDNAME></EXPRESSION></SELECTLIST>" + SectionContents(true), ref str_Sections);
                if (str_Error != null) return str_Error;
                XmlDocument xDoc_Sections = new XmlDocument();
                xDoc_Sections.LoadXml(str_Sections);
                XmlNode xn_Section = xDoc_Sections.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (xn_Section != null) AddSection(obj_Queue, str_JobID, xn_Section, "0", xn_ID.InnerText.Trim(), ref int_Sequence);
            }
            string str_QueueXml = null;
            if (int_Sequence > 0)
            {
                str_Error = Store.Execute(ulng_UserID, str_Language, str_Tenant, obj_Queue, ref str_QueueXml);
                if (str_Error != null) return str_Error;
            }

            Type obj_Type = Type.GetType(SECTION_ENGINE, true);
            object obj_Section = Activator.CreateInstance(obj_Type, ulng_UserID, str_Language, str_Tenant);
            MethodInfo obj_Method = obj_Type.GetMethod(OMInterface.Text(xn_Input, "JOBTYPE").ToUpper() == "MOVE" ? "Move" : "Copy", new Type[] { typeof(string).MakeByRefType() });
            obj_Method.Invoke(obj_Section, new object[] { xn_Job.OuterXml });
            return null;
        }

        /// <summary>The relationships that read a section's assets and collections, and (nested, top-down) its subsections'.</summary>
        private static string SectionContents(bool bln_WithSubsections)
        {
            return "<RELATIONSHIP NAME='SECTION_DIGITALASSET'><SELECTLIST><EXPRESSION><FIELDNAME>DIGITALASSETID</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>"
                + "<RELATIONSHIP NAME='SECTION_COLLECTION'><SELECTLIST><EXPRESSION><FIELDNAME>COLLECTIONID</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>"
                + (bln_WithSubsections ? "<RELATIONSHIP NAME='SECTION_SUBSECTION'><SELECTLIST><EXPRESSION><FIELDNAME>SECTIONID</FIELDNAME></EXPRESSION></SELECTLIST>"
                    + SectionContents(false) + "</RELATIONSHIP>" : "");
        }

        /// <summary>A section's entry, then its assets, collections and subsections, each with the section as parent.</summary>
        private static void AddSection(OperationQueue obj_Queue, string str_JobID, XmlNode xn_Section, string str_ParentID, string str_RootID, ref int int_Sequence)
        {
            string str_ID = OMInterface.Text(xn_Section, "SECTIONID");
            AddJobDetail(obj_Queue, str_JobID, str_ID, "SECTION", str_ParentID, str_RootID, ++int_Sequence);
            foreach (XmlNode xn_Asset in xn_Section.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID"))
            {
                AddJobDetail(obj_Queue, str_JobID, xn_Asset.InnerText, "DIGITALASSET", str_ID, str_RootID, ++int_Sequence);
            }
            foreach (XmlNode xn_Collection in xn_Section.SelectNodes("SECTION_COLLECTION/COLLECTION/COLLECTIONID"))
            {
                AddJobDetail(obj_Queue, str_JobID, xn_Collection.InnerText, "COLLECTION", str_ID, str_RootID, ++int_Sequence);
            }
            foreach (XmlNode xn_Sub in xn_Section.SelectNodes("SECTION_SUBSECTION/SECTION"))
            {
                AddSection(obj_Queue, str_JobID, xn_Sub, str_ID, str_RootID, ref int_Sequence);
            }
        }

        private static void AddJobDetail(OperationQueue obj_Queue, string str_JobID, string str_EntityID, string str_Type, string str_ParentID, string str_RootID, int int_Sequence)
        {
            StringBuilder sb_Detail = new StringBuilder("<JOBDETAILS>");
            sb_Detail.AppendFormat("<CATALOGJOBID>{0}</CATALOGJOBID><ENTITYID>{1}</ENTITYID><ENTITYTYPENAME>{2}</ENTITYTYPENAME>",
                ALCommon.TrimAndReplaceSpecialChars(str_JobID), ALCommon.TrimAndReplaceSpecialChars(str_EntityID.Trim()), str_Type);
            sb_Detail.AppendFormat("<PARENTSECTIONID>{0}</PARENTSECTIONID><ROOTSECTIONID>{1}</ROOTSECTIONID><STATUS>New</STATUS><SEQUENCEORDER>{2}</SEQUENCEORDER>",
                ALCommon.TrimAndReplaceSpecialChars(str_ParentID), ALCommon.TrimAndReplaceSpecialChars(str_RootID), int_Sequence);
            Operation obj_Operation = new Operation("ENTITY", "CREATEDATA");
            obj_Operation.AddParameter("INPUTXML", sb_Detail.Append("</JOBDETAILS>").ToString());
            obj_Queue.AddOperation(obj_Operation);
        }
    }
}
