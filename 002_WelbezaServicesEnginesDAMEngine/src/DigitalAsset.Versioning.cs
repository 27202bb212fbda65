/*
 * Builds XML for the digital asset engine in two ways: it groups asset IDs under a shared expiry
 * date inside a DIGITALASSETCOLLECTION document, and it fills a list of relationship names. The
 * grouping helper changes a caller-owned XmlDocument in place, so repeated calls with the same
 * date add IDs under one DIGITALASSET node instead of making a new one. The relationship list is
 * rebuilt from scratch on each call and handed back through the ref parameter.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Common;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.SubscriptionEngine;


//using Welbeza.Services.RenderingEngines.ManagedMediaProcessorWrapper;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.MessageBoardEngine;

using System.Collections.Specialized;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Forms the XML for Expiring/Freezing/Locking or Reviving Assets
        /// </summary>
        private void updateAssetCollectionXMLForCommonExpiryDate(XPathNavigator xpNav_AssetExpiryDate
    , XPathNavigator xpNav_AssetReasonForRevival
    , string str_DigitalAssetIDs
    , ref XmlDocument AssetIDXMLforCommonData)
        {
            XmlNode xmlNode_DigitalAsset = null;
            XmlNode exisitingNode = null;
            XmlNode xmlNode_Parent = null;
            XPathNavigator xpNav_Day = null;
            XPathNavigator xpNav_Month = null;
            XPathNavigator xpNav_Year = null;
            String[] DigitalAssetIDList = null;
            String[] aSeparator = { "," };

            // The date navigator must have DAY, MONTH and YEAR children; if one is missing,
            // SelectSingleNode gives null and the .Value read in the lookup below throws.
            xpNav_Day = xpNav_AssetExpiryDate.SelectSingleNode("DAY");
            xpNav_Month = xpNav_AssetExpiryDate.SelectSingleNode("MONTH");
            xpNav_Year = xpNav_AssetExpiryDate.SelectSingleNode("YEAR");

            // Looks for an EXPIRYDATE already in the collection whose three parts match exactly as
            // text, so a date given as DAY '5' and another given as '05' end up in two separate
            // groups.
            exisitingNode = AssetIDXMLforCommonData.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/EXPIRYDATE[DAY='" + xpNav_Day.Value + "' and MONTH='" + xpNav_Month.Value + "' and YEAR='" + xpNav_Year.Value + "']");

            // When no group exists for this date, a new DIGITALASSET is appended under the
            // document element, which must already exist. The date's child nodes are then copied
            // into a fresh EXPIRYDATE.
            if (exisitingNode == null)
            {
                xmlNode_Parent = AssetIDXMLforCommonData.CreateNode(XmlNodeType.Element, "DIGITALASSET", "");
                AssetIDXMLforCommonData.DocumentElement.AppendChild(xmlNode_Parent);
                exisitingNode = AssetIDXMLforCommonData.CreateNode(XmlNodeType.Element, "EXPIRYDATE", "");
                exisitingNode.InnerXml = xpNav_AssetExpiryDate.InnerXml;
                xmlNode_Parent.AppendChild(exisitingNode);
            }
            else
                xmlNode_Parent = exisitingNode.ParentNode;

            // Splits on commas and drops empty entries, so "101,,102," yields the two IDs 101 and
            // 102. An empty string adds no IDs but still leaves the date group in place.
            DigitalAssetIDList = str_DigitalAssetIDs.Split(aSeparator, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < DigitalAssetIDList.Length; i++)
            {
                xmlNode_DigitalAsset = AssetIDXMLforCommonData.CreateNode(XmlNodeType.Element, "DIGITALASSETID", "");
                xmlNode_DigitalAsset.InnerText = DigitalAssetIDList[i].ToString();

                // Only when a revival reason is given does each ID get a ReasonForAssetRevival
                // attribute, and every ID in this call shares that one reason.
                if (xpNav_AssetReasonForRevival != null)
                    ((XmlElement)xmlNode_DigitalAsset).SetAttribute("ReasonForAssetRevival", xpNav_AssetReasonForRevival.Value);

                // IDs are appended after the EXPIRYDATE with no duplicate check, so an ID passed
                // twice appears twice in the group.
                xmlNode_Parent.AppendChild(xmlNode_DigitalAsset);
            }
        }

        /// <summary>
        /// Replaces whatever the ref argument held with a new collection of sixteen relationship
        /// constant entries, so any earlier contents are discarded rather than added to.
        /// </summary>
        private void Initialize_RelationsToExclude_WhileVersioning(ref StringCollection RelationsToExclude_WhileVersioning)
        {
            RelationsToExclude_WhileVersioning = new StringCollection();

            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_CONTENTREVISION);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_CURRENTORIGINALRENDITION);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_CURRENTPREVIEWRENDITION);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_CURRENTREVISION);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_CURRENTTHUMBNAILRENDITION);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_EXPIREDBY);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_FROZENBY);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_LINKASSET);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_LOCKEDBY);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_RATINGINFO);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_REVIVEDBY);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_TOPIC);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.SECTION_DIGITALASSET);
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.DIGITALASSET_OWNER);

            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.RECYCLEBIN_DIGITALASSET);

            //Added to Ignore adding relation B/W Digital Asset versions to Cart.
            RelationsToExclude_WhileVersioning.Add(WelbeZaRelationshipConstants.CART_ASSETMARKEDFORLINK);
        }
    }
}
