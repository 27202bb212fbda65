/*
 * Tests generic entity writes, copies and type reads against the store. Create stores the PROJECT
 * sample, which holds one MILESTONE facet and an owner relation to user 102. It then pulls the new
 * PROJECTID and MILESTONEID out of the output, and the update, delete, facet-delete and copy tests
 * pass those keys back. Results are checked as text in InfraInstall.Store, or by XPath over the
 * parsed store.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Generic entity writes, copy and type reads of part 008 against the object-manager stand-in.</summary>
    public class EntityTests
    {
        /// <summary>
        /// The sample has no PROJECTID or MILESTONEID, so the create assigns both. The owner is a
        /// RELATION to user 102, and the milestone sits under the PROJECT_MILESTONE relation
        /// element.
        /// </summary>
        private const string PROJECT = "<PROJECT><NAME>Apollo</NAME><CODE>AP-1</CODE><PROJECT_OWNER TYPE=\"RELATION\">102</PROJECT_OWNER>"
            + "<PROJECT_MILESTONE><MILESTONE><TITLE>Design</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT>";

        /// <summary>
        /// The pattern \d+ captures digits only. Without a match, Groups[1].Value is "", so a
        /// failed create shows up first at the RETURN assertion.
        /// </summary>
        private static string Create(InfraInstall obj_Install, out string str_MilestoneID)
        {
            string str_Out = obj_Install.Iec("CreateEntityInstance", PROJECT);
            Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
            str_MilestoneID = Regex.Match(str_Out, "<MILESTONEID>(\\d+)</MILESTONEID>").Groups[1].Value;
            return Regex.Match(str_Out, "<PROJECTID>(\\d+)</PROJECTID>").Groups[1].Value;
        }

        [Fact]
        public void CreateEntityInstanceStoresTheEntityWithNewKeys()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Milestone;
                string str_ID = Create(obj_Install, out str_Milestone);
                // The two new keys must differ.
                Assert.NotEqual(str_ID, str_Milestone);
                Assert.Contains("<PROJECTID>" + str_ID + "</PROJECTID>", obj_Install.Store);
            }
        }

        [Fact]
        public void UpdateEntityInstanceChangesAField()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Milestone;
                string str_ID = Create(obj_Install, out str_Milestone);
                // Only the key and NAME are given. Apollo must be replaced by Artemis, not stored
                // beside it.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("UpdateEntityInstance", "<PROJECT><PROJECTID>" + str_ID + "</PROJECTID><NAME>Artemis</NAME></PROJECT>"), "RETURN"));
                Assert.Contains("<NAME>Artemis</NAME>", obj_Install.Store);
                Assert.DoesNotContain("<NAME>Apollo</NAME>", obj_Install.Store);
            }
        }

        [Fact]
        public void CreateUpdateEntityInstancesRunsBothLists()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The first list holds a new PROJECT without a key, which is created. The second
                // updates the existing USER 102 with PHONENUMBER 777.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("CreateUpdateEntityInstances", "<ROOT><PROJECT><NAME>Gemini</NAME></PROJECT></ROOT>",
                    "<ROOT><USER><USERID>102</USERID><PHONENUMBER>777</PHONENUMBER></USER></ROOT>", "true"), "RETURN"));
                Assert.Contains("<NAME>Gemini</NAME>", obj_Install.Store);
                Assert.Contains("<PHONENUMBER>777</PHONENUMBER>", obj_Install.Store);
            }
        }

        [Fact]
        public void DeleteEntityInstanceRemovesTheEntityAndRefusesOneThatIsNotStored()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Milestone;
                string str_ID = Create(obj_Install, out str_Milestone);
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("DeleteEntityInstance", "PROJECT", str_ID), "RETURN"));
                // The store holds no other project, so any PROJECT element left behind fails the
                // check.
                Assert.DoesNotContain("<PROJECT>", obj_Install.Store);
                // Deleting the same key again returns the ENETITYDELETIONFAILED code instead of
                // null.
                Assert.Contains("ENETITYDELETIONFAILED", obj_Install.Iec("DeleteEntityInstance", "PROJECT", str_ID));
            }
        }

        [Fact]
        public void DeleteEntityInstancesRemovesEachListedEntity()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Milestone;
                string str_ID = Create(obj_Install, out str_Milestone);
                // The entity name is given as "Project" and still removes the stored PROJECT.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("DeleteEntityInstances",
                    "<ENTITYCOLLECTION><ENTITY EntityInstanceID=\"" + str_ID + "\" EntityName=\"Project\"/></ENTITYCOLLECTION>"), "RETURN"));
                Assert.DoesNotContain("<PROJECT>", obj_Install.Store);
            }
        }

        [Fact]
        public void DeleteFacetInstancesRemovesTheFacetRow()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Milestone;
                Create(obj_Install, out str_Milestone);
                // Removes the milestone by its key. The facet name is given as "Milestone".
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("DeleteFacetInstances",
                    "<FACETCOLLECTION><FACET FacetInstanceID=\"" + str_Milestone + "\" FacetName=\"Milestone\"/></FACETCOLLECTION>"), "RETURN"));
                Assert.DoesNotContain("<TITLE>Design</TITLE>", obj_Install.Store);
            }
        }

        [Fact]
        public void CopyEntityInstanceStoresACopyWithNewKeysAndOverrides()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Milestone;
                string str_ID = Create(obj_Install, out str_Milestone);
                // CODE is listed as omitted, so the copy has no CODE. With TRACKCHANGES YES, the
                // copy writes a CHANGELOG with SOLUTIONNAME Projects. PrimaryKayName is the
                // attribute name as the configuration uses it.
                string str_Config = "<ENTITY Name=\"PROJECT\" PrimaryKayName=\"PROJECTID\"><TRACKCHANGES>YES</TRACKCHANGES><SOLUTIONNAME_FOR_CHANGEMGMT>Projects</SOLUTIONNAME_FOR_CHANGEMGMT>"
                    + "<OMITTEDRELATIONS/><OMITTEDFIELDS><FIELD Name=\"CODE\" TargetObject=\"PROJECT\" DataType=\"STRING\" AutoPopulateData=\"false\"/></OMITTEDFIELDS><OMITTEDFILEFIELDS/></ENTITY>";
                // The arguments are the source key, the overriding fields and the copy
                // configuration. NAME "Apollo copy" replaces the copied name.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("CopyEntityInstance", str_ID, "<PROJECT><NAME>Apollo copy</NAME></PROJECT>", str_Config), "RETURN"));
                System.Xml.XmlDocument obj_Store = new System.Xml.XmlDocument();
                obj_Store.LoadXml(obj_Install.Store);
                // The copy is found by its overridden name, while the source keeps Apollo.
                System.Xml.XmlNode xn_Copy = obj_Store.SelectSingleNode("STORE/PROJECT[NAME='Apollo copy']");
                Assert.NotEqual(str_ID, xn_Copy.SelectSingleNode("PROJECTID").InnerText);
                // The copied facet gets a new key but keeps its TITLE.
                Assert.NotEqual(str_Milestone, xn_Copy.SelectSingleNode("PROJECT_MILESTONE/MILESTONE/MILESTONEID").InnerText);
                Assert.Equal("Design", xn_Copy.SelectSingleNode("PROJECT_MILESTONE/MILESTONE/TITLE").InnerText);
                Assert.Null(xn_Copy.SelectSingleNode("CODE"));
                Assert.NotNull(obj_Store.SelectSingleNode("STORE/CHANGELOG[SOLUTIONNAME='Projects']"));
            }
        }

        [Fact]
        public void GetAssociatedObjectTypeHierarchyListsFacetsAndRelatedEntities()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Facet types are listed under RELATEDFACETTYPECOLLECTION. Related entity types
                // such as USER are listed with their PRIMARYKEY.
                string str_Out = InfraInstall.Value(obj_Install.Iec("GetAssociatedObjectTypeHierarchy", "PROJECT", ""), "AssociatedTypeRelshipXML");
                Assert.Contains("<RELATEDFACETTYPECOLLECTION><TYPE RelationshipName=\"PROJECT_MILESTONE\"><TYPENAME>MILESTONE</TYPENAME>", str_Out);
                Assert.Contains("<TYPE RelationshipName=\"PROJECT_OWNER\"><TYPENAME>USER</TYPENAME><PRIMARYKEY>USERID</PRIMARYKEY></TYPE>", str_Out);
            }
        }

        [Fact]
        public void ProcessChangeXMLForRelationshipNamesTheRelatedUser()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = obj_Install.Iec("ProcessChangeXMLForRelationship", "ENTITY", "PROJECT", "<PROJECT><PROJECT_OWNER TYPE=\"RELATION\">102</PROJECT_OWNER></PROJECT>");
                // The relation value 102 is resolved to user 102's LOGINNAME field, shown as "Acme
                // Administrator".
                Assert.Contains("DisplayFieldName=\"LOGINNAME\" DisplayText=\"Acme Administrator\"", InfraInstall.Value(str_Out, "ChangeXML"));
            }
        }
    }
}
