/*
 * Runs the DAM cart and search methods for Acme against a temporary install and checks the XML
 * they return. ASSETSEARCH is a format template: {0} takes a FILTERLIST and {1} takes extra
 * relationships, around a fixed request for NAME, sorted by NAME ascending, plus the SECTIONID of
 * each asset's section. Most tests call through CollInstall's Dam runner and pick named outputs
 * from its text with InfraInstall.Value. One test builds DAMSearch directly so that two calls
 * share one engine object. Each install is disposed by its using block.
 */
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>The cart and the DAM searches, run for Acme through the engine example.</summary>
    public class CartSearchTests
    {
        /// <summary>
        /// The ascending NAME sort is what the order assertions below rely on: Harbour.jpg must
        /// come before Sunrise.jpg.
        /// </summary>
        private const string ASSETSEARCH = "<SEARCH><SESSIONINFO TenantName='Acme' Language='English' UserID='102'/><TARGETOBJECT>DIGITALASSET</TARGETOBJECT>" +
            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><SORTLIST><SORTEXPRESSION><FIELDNAME>NAME</FIELDNAME><SORTORDER>ASC</SORTORDER></SORTEXPRESSION></SORTLIST>" +
            "<TARGETENTITY>{0}<SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME></EXPRESSION></SELECTLIST>" +
            "<RELATIONSHIP NAME='SECTION_DIGITALASSET'><SELECTLIST><EXPRESSION><FIELDNAME>SECTIONID</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>{1}</TARGETENTITY></SEARCH>";

        [Fact]
        public void CartContentsAreListedSortedCountedAndCleared()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                string str_Contents = InfraInstall.Value(obj_Dam.Dam("DAMSearch", "GetCartContents",
                    "<DAMCARTCONTENT><DIGITALASSET><SORTCOLUMN>NAME</SORTCOLUMN><SORTORDER>ASC</SORTORDER></DIGITALASSET></DAMCARTCONTENT>", ""), "CartContents");
                // The first IndexOf must be above 0, so Harbour.jpg has to be present and not at
                // the very start, as well as ahead of Sunrise.jpg.
                Assert.True(str_Contents.IndexOf("Harbour.jpg") > 0 && str_Contents.IndexOf("Harbour.jpg") < str_Contents.IndexOf("Sunrise.jpg"), str_Contents);
                // Two assets are in the cart before the clear, so the count drops from 2 to 1 once
                // asset 2003 is removed.
                Assert.Equal("2", InfraInstall.Value(obj_Dam.Dam("DAMSearch", "GetCartContentCount"), "CartContentCount"));

                // A RETURN of "(null)" is how the runner prints a null result, meaning no error.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Cart", "ClearFromCart",
                    "<CARTCONTENT><CART_DIGITALASSET><DIGITALASSET><DIGITALASSETID>2003</DIGITALASSETID></DIGITALASSET></CART_DIGITALASSET></CARTCONTENT>"), "RETURN"));
                Assert.Equal("1", InfraInstall.Value(obj_Dam.Dam("DAMSearch", "GetCartContentCount"), "CartContentCount"));
            }
        }

        [Fact]
        public void ExecuteSearchGivesSectionAssetsInOrder()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // The output is read as the runner prints it, with the out parameter's name as a
                // prefix, rather than through InfraInstall.Value.
                string str_Out = obj_Dam.Dam("DAMSearch", "ExecuteSearch", string.Format(ASSETSEARCH, "", ""),
                    "<SEARCHCONFIGURATION><REMOVEDUPLICATENODES>TRUE</REMOVEDUPLICATENODES></SEARCHCONFIGURATION>", "");
                Assert.Contains("str_SearchOutputXML: <SEARCHOUTPUTXML><DIGITALASSETCOLLECTION>", str_Out);
                Assert.True(str_Out.IndexOf("Harbour.jpg") < str_Out.IndexOf("Sunrise.jpg"), str_Out);
            }
        }

        [Fact]
        public void ExecuteSearchAfterAFailedCallReportsItsOwnSuccess()
        {
            using (Facade.FacadeInstall obj_Install = new Facade.FacadeInstall())
            {
                Welbeza.Services.Engines.DAMEngine.DAMSearch obj_Search = new Welbeza.Services.Engines.DAMEngine.DAMSearch(102, "English", "Acme");
                string str_Out = "";
                // The search "<" is not well-formed XML, so this call must return error XML. The
                // next call on the same object must still return null, so the failure is not
                // carried over.
                Assert.NotNull(obj_Search.ExecuteSearch("<", "", ref str_Out));
                Assert.Null(obj_Search.ExecuteSearch(string.Format(ASSETSEARCH, "", ""), "", ref str_Out));
                Assert.Contains("<SEARCHOUTPUTXML>", str_Out);
            }
        }

        [Fact]
        public void RemovingDuplicatesKeepsAnAssetWhoseIDIsPartOfAnothersID()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Asset 200's ID is a prefix of 2002. If duplicates were matched on part of the ID
                // text, Dawn.jpg would be dropped as a copy of Sunrise.jpg.
                obj_Dam.Install.AddToStore("<DIGITALASSET><DIGITALASSETID>200</DIGITALASSETID><NAME>Dawn.jpg</NAME><DIGITALASSET_CURRENTREVISION TYPE='RELATION'>2010</DIGITALASSET_CURRENTREVISION>" +
                    "</DIGITALASSET><SECTION><SECTIONID>2008</SECTIONID><SECTION_DIGITALASSET TYPE='RELATION'>200</SECTION_DIGITALASSET></SECTION>");
                string str_Search = "<FILTERLIST><FILTER><EXPRESSION>DIGITALASSETID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>{0}</EXPRESSIONVALUE></FILTER></FILTERLIST>";
                string str_Current = "<RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'/>";
                // Two searches in one SEARCHCOLLECTION, each filtered to a single ID (2002, then
                // 200), with duplicate removal switched on.
                string str_Out = obj_Dam.Dam("DAMSearch", "ExecuteSearch", "<SEARCHCOLLECTION>" + string.Format(ASSETSEARCH, string.Format(str_Search, "2002"), str_Current)
                    + string.Format(ASSETSEARCH, string.Format(str_Search, "200"), str_Current) + "</SEARCHCOLLECTION>",
                    "<SEARCHCONFIGURATION><REMOVEDUPLICATENODES>TRUE</REMOVEDUPLICATENODES></SEARCHCONFIGURATION>", "");
                Assert.Contains("<NAME>Sunrise.jpg</NAME>", str_Out);
                Assert.Contains("<NAME>Dawn.jpg</NAME>", str_Out);
            }
        }

        [Fact]
        public void GetLinkedAssetsGivesTheAssetsLinkedToAnAsset()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                string str_Filter = "<FILTERLIST><FILTER><EXPRESSION>DIGITALASSETID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>2002</EXPRESSIONVALUE></FILTER></FILTERLIST>";
                string str_Linked = "<RELATIONSHIP NAME='DIGITALASSET_LINKASSET'><SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME></EXPRESSION></SELECTLIST>" +
                    "<RELATIONSHIP NAME='SECTION_DIGITALASSET'><SELECTLIST><EXPRESSION><FIELDNAME>SECTIONID</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP></RELATIONSHIP>";
                // The linked assets come back nested under DIGITALASSET_LINKASSET, with each one's
                // NAME and its section from the inner relationship.
                string str_Out = InfraInstall.Value(obj_Dam.Dam("DAMSearch", "GetLinkedAssets", string.Format(ASSETSEARCH, str_Filter, str_Linked), ""), "str_SearchOutputXML");
                Assert.Contains("<DIGITALASSET_LINKASSET><DIGITALASSET><DIGITALASSETID>2003</DIGITALASSETID><NAME>Harbour.jpg</NAME>", str_Out);
            }
        }
    }
}
