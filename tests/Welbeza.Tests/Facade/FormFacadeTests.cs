/*
 * Exercises FormFacade on the Project form by building a fresh facade per call, feeding it either
 * stored data (DATA) or a hand-written field list, and reading the resulting XML back through
 * small XPath helpers. Most tests chain two calls: GetFormInputXML produces the field list and the
 * object keys, which GetFormDataXML, the search calls or GetUpdatedFormXml then consume. Some
 * tests swap the configuration for an inline form string (INNERXML) to isolate one field type, and
 * a few seed records with AddToStore or write series files into the temp path first. A null return
 * from the facade methods is success; a failure comes back as a message string.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Welbeza.ALWebServiceInterface;
using Welbeza.CustomControls;
using Welbeza.Solutions.Facade.CommonFacade;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>FormFacade (part 001) on the Project form of tenant Acme, as the form page calls it.</summary>
    public class FormFacadeTests
    {
        /// <summary>
        /// One project (key 7, code B-1, status Open) holding one milestone (key 9, title Survey)
        /// under the PROJECT_MILESTONE relation; some tests derive variants with Replace, such as
        /// dropping CODE or adding a DUEDATE before the closing PROJECT tag.
        /// </summary>
        private const string DATA = "<PROJECTCOLLECTION><PROJECT><PROJECTID>7</PROJECTID><NAME>Bridge</NAME><CODE>B-1</CODE><STATUS>Open</STATUS>"
            + "<PROJECT_MILESTONE><MILESTONE><MILESTONEID>9</MILESTONEID><TITLE>Survey</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT></PROJECTCOLLECTION>";

        /// <summary>
        /// Returns a new facade on every call, so anything set on one instance, such as a rule
        /// added with AddRuleDefination, does not carry over to the next; the rule test calls this
        /// again to start from a clean facade.
        /// </summary>
        private static FormFacade Project()
        {
            FormFacade obj_Facade = new FormFacade("1", "102", "Acme", "English");
            obj_Facade.FormName = "Project";
            obj_Facade.ConfigurationXMLType = "XMLPath";
            return obj_Facade;
        }

        /// <summary>The Project form with its configuration given inline.</summary>
        private static FormFacade Project(string str_Configuration)
        {
            // Keeps FormName and the constructor arguments of the plain overload, but switches the
            // type to INNERXML so the string passed in is taken as the whole form configuration.
            FormFacade obj_Facade = Project();
            obj_Facade.ConfigurationXMLType = "INNERXML";
            obj_Facade.ConfigurationXML = str_Configuration;
            return obj_Facade;
        }

        /// <summary>
        /// Asserts the call returned null, i.e. success, before handing back the field list; the
        /// object list comes out through lst_Objects so callers can pass it on to GetFormDataXML.
        /// </summary>
        private static string InputXml(string str_Mode, string str_Data, out List<ObjectInfo> lst_Objects)
        {
            string str_Input;
            Assert.Null(Project().GetFormInputXML(str_Mode, str_Data, out str_Input, out lst_Objects));
            return str_Input;
        }

        /// <summary>
        /// The XPath is evaluated from the document node, so paths start with the root element name
        /// (FieldList, PROJECTCOLLECTION); returns null when nothing matches.
        /// </summary>
        private static XmlNode Node(string str_Xml, string str_XPath)
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml(str_Xml);
            return obj_Doc.SelectSingleNode(str_XPath);
        }

        /// <summary>
        /// Returns null for a missing node but "" for a present, empty one, which the tests use to
        /// tell an absent field from a field with no text.
        /// </summary>
        private static string Value(string str_Xml, string str_XPath)
        {
            XmlNode xn_Node = Node(str_Xml, str_XPath);
            return xn_Node == null ? null : xn_Node.InnerText;
        }

        [Fact]
        public void GetFormInputXMLGivesANewFormItsDefaultsAndTheTenantsWorkingWeek()
        {
            // CREATE with null data: the edit-mode field list carries the configured default name,
            // and AdditionalInformation carries the week settings of 5 working days with
            // Saturday,Sunday as the weekend.
            using (new FacadeInstall())
            {
                List<ObjectInfo> lst_Objects;
                string str_Input = InputXml("CREATE", null, out lst_Objects);
                Assert.Equal("New project", Value(str_Input, "FieldList[@DisplayMode='EDIT']/Field[@Name='ProjectName']"));
                Assert.Equal("5", Value(str_Input, "FieldList/AdditionalInformation/NumberOfWeekDays"));
                Assert.Equal("Saturday,Sunday", Value(str_Input, "FieldList/AdditionalInformation/WeekEndDays"));
            }
        }

        [Fact]
        public void GetFormInputXMLListsTheNamedHierarchysValuesBesideTheStoredValue()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // Seeds the PROJECTSTATUS hierarchy with Open (41) then Closed (42); the status
                // field lists them as Items in that order, so Item[2] is Closed, while the field's
                // own Value is Open, taken from DATA's STATUS.
                obj_Install.AddToStore("<NAMEDHIERARCHY><NAMEDHIERARCHYID>40</NAMEDHIERARCHYID><NAME>PROJECTSTATUS</NAME><NAMEDHIERARCHY_VALUE>"
                    + "<NAMEDHIERARCHYVALUE><NAMEDHIERARCHYVALUEID>41</NAMEDHIERARCHYVALUEID><NAME>Open</NAME></NAMEDHIERARCHYVALUE>"
                    + "<NAMEDHIERARCHYVALUE><NAMEDHIERARCHYVALUEID>42</NAMEDHIERARCHYVALUEID><NAME>Closed</NAME></NAMEDHIERARCHYVALUE></NAMEDHIERARCHY_VALUE></NAMEDHIERARCHY>");
                List<ObjectInfo> lst_Objects;
                string str_Input = InputXml("EDIT", DATA, out lst_Objects);
                Assert.Equal("Closed", Value(str_Input, "FieldList/Field[@Name='ProjectStatus']/Item[2]/Value"));
                Assert.Equal("Open", Value(str_Input, "FieldList/Field[@Name='ProjectStatus']/Value"));
            }
        }

        [Fact]
        public void GetFormDataXMLTurnsTheFormsValuesIntoDataOfTheEntityAndItsFacet()
        {
            using (new FacadeInstall())
            {
                List<ObjectInfo> lst_Objects;
                // The EDIT field list and its object list are kept together; the list holds the
                // entity key first, then the facet key (PROJECTID=7, MILESTONEID=9), and
                // GetFormDataXML uses it to write those keys back.
                Form obj_Form = new Form();
                obj_Form.InputXML = InputXml("EDIT", DATA, out lst_Objects);
                Assert.Equal(new[] { "PROJECTID=7", "MILESTONEID=9" }, lst_Objects.ConvertAll(o => o.PrimaryKeyName + "=" + o.PrimaryKeyValue).ToArray());
                string str_Data;
                Assert.Null(Project().GetFormDataXML("EDIT", "DATAFIELD", obj_Form, lst_Objects, out str_Data));
                // Compared as an exact string, so the output has no PROJECTCOLLECTION wrapper, the
                // relation element carries TYPE="RELATION", and the milestone's MODIFIED flag is
                // written with single quotes.
                Assert.Equal("<PROJECT><PROJECTID>7</PROJECTID><NAME>Bridge</NAME><CODE>B-1</CODE><STATUS>Open</STATUS><PROJECT_MILESTONE TYPE=\"RELATION\">"
                    + "<MILESTONE MODIFIED='TRUE'><MILESTONEID>9</MILESTONEID><TITLE>Survey</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT>", str_Data);
            }
        }

        [Fact]
        public void GetNSearchInputXMLBuildsASearchThatFindsTheStoredProject()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // Two projects that differ only in key, name and code, so the search below has to
                // use the name filter to tell them apart.
                obj_Install.AddToStore("<PROJECT><PROJECTID>7</PROJECTID><NAME>Bridge</NAME><CODE>B-1</CODE><STATUS>Open</STATUS></PROJECT>"
                    + "<PROJECT><PROJECTID>8</PROJECTID><NAME>Tunnel</NAME><CODE>T-1</CODE><STATUS>Open</STATUS></PROJECT>");
                Form obj_Form = new Form();
                // The field list holds only the partial name "Bri"; no other field constrains the
                // search.
                obj_Form.InputXML = "<FieldList FormName=\"Project\"><Field Name=\"ProjectName\" UIType=\"EDITBOX\"><Value>Bri</Value></Field></FieldList>";
                string str_Output, str_Search, str_Combination, str_Result = null;
                int int_Filters;
                // The search XML from the facade is run as-is through
                // SearchConfiguration.GetHierarchialData, built with the same four constructor
                // arguments; the result holds project 7 and not Tunnel, so the partial name
                // matched Bridge alone.
                Assert.Null(Project().GetNSearchInputXML("EDIT", "DATAFIELD", obj_Form, null, out str_Output, out str_Search, out str_Combination, out int_Filters));
                Assert.Null(new SearchConfiguration("1", "102", "Acme", "English").GetHierarchialData(str_Search, ref str_Result));
                Assert.Equal("7", Value(str_Result, "PROJECTCOLLECTION/PROJECT/PROJECTID"));
                Assert.DoesNotContain("Tunnel", str_Result);
            }
        }

        [Fact]
        public void GetSearchAndFieldCollectionXMLAndCreateDataXMLGiveTheFormsDataSkeleton()
        {
            using (new FacadeInstall())
            {
                string str_Search, str_Fields, str_Data;
                FormFacade obj_Facade = Project();
                // In CREATE mode the search XML names only the target object and its type, and the
                // field collection passed to CreateDataXML yields an empty skeleton: NAME, CODE
                // and STATUS of the project plus the milestone's TITLE under the relation, with no
                // key elements.
                Assert.Null(obj_Facade.GetSearchAndFieldCollectionXML("CREATE", out str_Search, out str_Fields));
                Assert.Equal("<SEARCH><TARGETOBJECT>PROJECT</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE></SEARCH>", str_Search);
                Assert.Null(obj_Facade.CreateDataXML(str_Fields, out str_Data));
                Assert.Equal("<PROJECTCOLLECTION><PROJECT><NAME></NAME><CODE></CODE><STATUS></STATUS><PROJECT_MILESTONE TYPE=\"RELATION\"><MILESTONE><TITLE></TITLE>"
                    + "</MILESTONE></PROJECT_MILESTONE></PROJECT></PROJECTCOLLECTION>", str_Data);
            }
        }

        [Fact]
        public void GetHierarchicalSearchXMLAndCreateHierarchicalDataXMLGiveTheSameSkeleton()
        {
            using (new FacadeInstall())
            {
                string str_Search, str_Data;
                FormFacade obj_Facade = Project();
                // Unlike GetSearchAndFieldCollectionXML, the hierarchical search XML already
                // carries FIELD elements, and CreateHierarchicalDataXML builds the same skeleton
                // from it alone.
                Assert.Null(obj_Facade.GetHierarchicalSearchXML("CREATE", out str_Search));
                Assert.StartsWith("<SEARCH><TARGETOBJECT>PROJECT</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FIELD ", str_Search);
                Assert.Null(obj_Facade.CreateHierarchicalDataXML(str_Search, out str_Data));
                Assert.Equal("<PROJECTCOLLECTION><PROJECT><NAME></NAME><CODE></CODE><STATUS></STATUS><PROJECT_MILESTONE TYPE=\"RELATION\"><MILESTONE><TITLE></TITLE>"
                    + "</MILESTONE></PROJECT_MILESTONE></PROJECT></PROJECTCOLLECTION>", str_Data);
            }
        }

        [Fact]
        public void ARuleHidesTheSectionItNamesFromTheFieldCollection()
        {
            using (new FacadeInstall())
            {
                string str_Search, str_Fields;
                FormFacade obj_Facade = Project();
                // With the rule value "closed" the TITLE field is missing from the field
                // collection; a new facade with "Open" keeps it, so the outcome depends on the
                // value passed to the rule.
                obj_Facade.AddRuleDefination("STATUS", "closed");
                Assert.Null(obj_Facade.GetSearchAndFieldCollectionXML("CREATE", out str_Search, out str_Fields));
                Assert.DoesNotContain("TITLE", str_Fields);
                obj_Facade = Project();
                obj_Facade.AddRuleDefination("STATUS", "Open");
                Assert.Null(obj_Facade.GetSearchAndFieldCollectionXML("CREATE", out str_Search, out str_Fields));
                Assert.Contains("FIELDNAME=\"TITLE\"", str_Fields);
            }
        }

        [Fact]
        public void GetUpdatedFormXmlFillsTheNamedFieldsAndPassesOverUnknownOnes()
        {
            using (new FacadeInstall())
            {
                List<ObjectInfo> lst_Objects;
                string str_Input = InputXml("EDIT", DATA, out lst_Objects);
                // The dictionary keys are arbitrary; each entry names a form field and the value
                // to put in it. The entry for NoSuchField must be skipped without stopping the
                // ProjectCode update to B-2.
                Dictionary<string, WebServiceParamList> dic_Params = new Dictionary<string, WebServiceParamList>();
                dic_Params["a"] = new WebServiceParamList { ParameterFormFieldName = "NoSuchField", ParameterValue = "x" };
                dic_Params["b"] = new WebServiceParamList { ParameterFormFieldName = "ProjectCode", ParameterValue = "B-2" };
                string str_OM = null, str_Config = null;
                // Nothing is returned to check; the updated field list comes back through the ref
                // str_Input. With both flags false the values come from dic_Params rather than
                // str_OM, and a null last argument means no filter.
                Project().GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, false, false, null);
                Assert.Equal("B-2", Value(str_Input, "FieldList/Field[@Name='ProjectCode']/Value"));
            }
        }

        [Fact]
        public void GetUpdatedFormXmlWithAFilterValueFillsTheFieldOfThatFilter()
        {
            using (new FacadeInstall())
            {
                // Two fields share the name ProjectCode and differ only by FilterValue; passing
                // "2024" as the filter updates that one to C and leaves the 2023 field at A.
                string str_Input = "<FieldList FormName=\"Project\"><Field Name=\"ProjectCode\" FilterValue=\"2023\" UIType=\"EDITBOX\"><Value>A</Value></Field>"
                    + "<Field Name=\"ProjectCode\" FilterValue=\"2024\" UIType=\"EDITBOX\"><Value>B</Value></Field></FieldList>";
                Dictionary<string, WebServiceParamList> dic_Params = new Dictionary<string, WebServiceParamList>();
                dic_Params["b"] = new WebServiceParamList { ParameterFormFieldName = "ProjectCode", ParameterValue = "C" };
                string str_OM = null, str_Config = null;
                Project().GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, false, false, "2024");
                Assert.Equal("A", Value(str_Input, "FieldList/Field[@FilterValue='2023']/Value"));
                Assert.Equal("C", Value(str_Input, "FieldList/Field[@FilterValue='2024']/Value"));
            }
        }

        [Fact]
        public void GetUpdatedFormXmlFromDataFillsFieldsAndTheirFacetFields()
        {
            using (new FacadeInstall())
            {
                List<ObjectInfo> lst_Objects;
                string str_Input = InputXml("CREATE", null, out lst_Objects);
                // With dic_Params null and the first flag true, values are read from the data in
                // str_OM: NAME fills ProjectName, and TITLE inside the PROJECT_MILESTONE relation
                // fills the facet field MilestoneTitle.
                Dictionary<string, WebServiceParamList> dic_Params = null;
                string str_OM = "<PROJECT><NAME>Bridge</NAME><PROJECT_MILESTONE TYPE=\"RELATION\"><MILESTONE><TITLE>Design</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT>";
                string str_Config = null;
                Project().GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, true, false, null);
                Assert.Equal("Bridge", Value(str_Input, "FieldList/Field[@Name='ProjectName']/Value"));
                Assert.Equal("Design", Value(str_Input, "FieldList/Field[@Name='MilestoneTitle']/Value"));
            }
        }

        [Fact]
        public void AFieldsDEFAULTVALUEIsItsOneValueOnlyWhereTheDataHasNone()
        {
            using (new FacadeInstall())
            {
                // A single ProjectCode field with DEFAULTVALUE P-0. The first call's data has CODE
                // B-1, so the slice from the first <Value> to the first </Field> is exactly
                // <Value>B-1</Value>, with no second value from the default; with CODE removed
                // from the data the slice is <Value>P-0</Value>.
                FormFacade obj_Facade = Project("<Form Name=\"Project\" TARGETOBJECTTYPE=\"ENTITY\" TARGETOBJECTNAME=\"PROJECT\" TARGETOBJECTPRIMARYKEY=\"PROJECTID\"><Section Order=\"1\"><Column>"
                    + "<Field Name=\"ProjectCode\" FIELDNAME=\"CODE\" OBJECTTYPE=\"ENTITY\" OBJECTTYPENAME=\"PROJECT\" UIType=\"EDITBOX\" DEFAULTVALUE=\"P-0\" /></Column></Section></Form>");
                string str_Input;
                List<ObjectInfo> lst_Objects;
                Assert.Null(obj_Facade.GetFormInputXML("EDIT", DATA, out str_Input, out lst_Objects));
                Assert.Equal("<Value>B-1</Value>", str_Input.Substring(str_Input.IndexOf("<Value>"), str_Input.IndexOf("</Field>") - str_Input.IndexOf("<Value>")));
                Assert.Null(obj_Facade.GetFormInputXML("EDIT", DATA.Replace("<CODE>B-1</CODE>", ""), out str_Input, out lst_Objects));
                Assert.Equal("<Value>P-0</Value>", str_Input.Substring(str_Input.IndexOf("<Value>"), str_Input.IndexOf("</Field>") - str_Input.IndexOf("<Value>")));
            }
        }

        [Fact]
        public void GetFormInputXMLWithoutAFormNameIsRefused()
        {
            using (new FacadeInstall())
            {
                FormFacade obj_Facade = Project();
                // Without a form name the call returns the message "FormName is not specified" and
                // leaves the output field list null.
                obj_Facade.FormName = null;
                string str_Input;
                List<ObjectInfo> lst_Objects;
                Assert.Equal("FormName is not specified", obj_Facade.GetFormInputXML("CREATE", null, out str_Input, out lst_Objects));
                Assert.Null(str_Input);
            }
        }

        [Fact]
        public void GetUpdatedFormXmlKeepsACheckboxValueWithAnAmpersandAsText()
        {
            using (new FacadeInstall())
            {
                // The existing checkbox Item holds R&amp;D in the XML, and the parameter holds the
                // raw R&D. The resulting ValueList/Value reads back as R&D through InnerText, so
                // it is escaped once and not twice, and the matching Item is marked
                // Selected="Yes".
                FormFacade obj_Facade = Project("<Form Name=\"Project\"><Section Order=\"1\"><Column><Field Name=\"Teams\" UIType=\"CHECKBOX\" /></Column></Section></Form>");
                string str_Input = "<FieldList FormName=\"Project\"><Field Name=\"Teams\" UIType=\"CHECKBOX\"><Item><Value>R&amp;D</Value></Item></Field></FieldList>";
                Dictionary<string, WebServiceParamList> dic_Params = new Dictionary<string, WebServiceParamList>();
                dic_Params["t"] = new WebServiceParamList { ParameterFormFieldName = "Teams", ParameterValue = "R&D" };
                string str_OM = null, str_Config = null;
                obj_Facade.GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, false, false, null);
                Assert.Equal("R&D", Value(str_Input, "FieldList/Field/ValueList/Value"));
                Assert.Contains("<Item Selected=\"Yes\">", str_Input);
            }
        }

        [Fact]
        public void GetUpdatedFormXmlReadsEachCalendarFieldsDateOnItsOwn()
        {
            using (new FacadeInstall())
            {
                // Two calendar fields updated in one call. Start gets "11/5/2024 10:05:00" and
                // ends with Day="5", so this text is read as month/day/year. Due gets "2024-12-01"
                // and ends with no Day and an empty Value, so Start's date is not copied onto it.
                // GetAttribute returns "" for a missing attribute, so "" here also covers an
                // attribute that was never written.
                FormFacade obj_Facade = Project("<Form Name=\"Project\"><Section Order=\"1\"><Column><Field Name=\"Start\" UIType=\"CALENDAR\" />"
                    + "<Field Name=\"Due\" UIType=\"CALENDAR\" /></Column></Section></Form>");
                string str_Input = "<FieldList FormName=\"Project\"><Field Name=\"Start\" UIType=\"CALENDAR\" /><Field Name=\"Due\" UIType=\"CALENDAR\" /></FieldList>";
                Dictionary<string, WebServiceParamList> dic_Params = new Dictionary<string, WebServiceParamList>();
                dic_Params["s"] = new WebServiceParamList { ParameterFormFieldName = "Start", ParameterValue = "11/5/2024 10:05:00" };
                dic_Params["d"] = new WebServiceParamList { ParameterFormFieldName = "Due", ParameterValue = "2024-12-01" };
                string str_OM = null, str_Config = null;
                obj_Facade.GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, false, false, null);
                Assert.Equal("5", ((XmlElement)Node(str_Input, "FieldList/Field[@Name='Start']")).GetAttribute("Day"));
                Assert.Equal("", ((XmlElement)Node(str_Input, "FieldList/Field[@Name='Due']")).GetAttribute("Day"));
                Assert.Equal("", Value(str_Input, "FieldList/Field[@Name='Due']/Value"));
            }
        }

        [Fact]
        public void GetUpdatedFormXmlFromDataMergesEachAttributeOfAListRowIntoItsSeries()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // A LISTCONTROL field whose rows are LINE records keyed by LINEID, as set by the
                // List element's TARGETOBJECTPRIMARYKEY.
                FormFacade obj_Facade = Project("<Form Name=\"Project\" TARGETOBJECTNAME=\"PROJECT\"><Section Order=\"1\"><Column><Field Name=\"Lines\" FIELDNAME=\"LINE\" "
                    + "OBJECTTYPENAME=\"LINE\" UIType=\"LISTCONTROL\"><Configuration><DisplayLayout><List TARGETOBJECTPRIMARYKEY=\"LINEID\" /></DisplayLayout></Configuration></Field></Column></Section></Form>");
                string str_Temp = Welbeza.Solutions.ALSolutionCommon.GetTempPath("1");
                File.WriteAllText(str_Temp + "Project_Lines_Series.xml",
                    "<SEARCHOUTPUTXML><LINECOLLECTION><LINE><LINEID>1</LINEID><QTY Unit=\"kg\">2</QTY><PRICE>1</PRICE></LINE></LINECOLLECTION></SEARCHOUTPUTXML>");
                string str_Input = "<FieldList FormName=\"Project\"><Field Name=\"Lines\" FIELDNAME=\"LINE\" RELATIONSHIPNAME=\"PROJECT_LINE\" UIType=\"LISTCONTROL\" /></FieldList>";
                // The data row has the same key 1 but QTY 3 with an extra Note attribute and PRICE
                // 4. The operation file marks it Operation="Update" and keeps both QTY attributes,
                // Unit and Note, with the new values 3 and 4.
                string str_OM = "<PROJECT><PROJECT_LINE><LINE><LINEID>1</LINEID><QTY Unit=\"kg\" Note=\"n\">3</QTY><PRICE>4</PRICE></LINE></PROJECT_LINE></PROJECT>";
                Dictionary<string, WebServiceParamList> dic_Params = null;
                string str_Config = null;
                obj_Facade.GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, true, false, null);
                Assert.Equal("<OPERATION><LINE Operation=\"Update\"><LINEID>1</LINEID><QTY Unit=\"kg\" Note=\"n\">3</QTY><PRICE>4</PRICE></LINE></OPERATION>",
                    File.ReadAllText(str_Temp + "Project_Lines_SeriesOperationXML.xml"));
            }
        }

        [Fact]
        public void GetUpdatedFormXmlFillsASubformOfAnInnerXmlConfigurationFromItsOwnForm()
        {
            using (new FacadeInstall())
            {
                // The subform's configuration sits inline inside the field, and its FilterField
                // names CODE, so data rows are matched to the subform by their CODE value.
                FormFacade obj_Facade = Project("<Form Name=\"Project\" TARGETOBJECTNAME=\"PROJECT\"><Section Order=\"1\"><Column><Field Name=\"Milestones\" FIELDNAME=\"MILESTONE\" "
                    + "UIType=\"SUBFORM\" SubFormName=\"Milestone\"><Form Name=\"Milestone\" TARGETOBJECTNAME=\"PROJECT\"><FilterField FIELDNAME=\"CODE\" /><Section Order=\"1\"><Column>"
                    + "<Field Name=\"MilestoneTitle\" FIELDNAME=\"TITLE\" OBJECTTYPENAME=\"MILESTONE\" UIType=\"EDITBOX\" /></Column></Section></Form></Field></Column></Section></Form>");
                // The subform is filtered to M2, and its title field currently holds A.
                string str_Input = "<FieldList FormName=\"Project\"><Field Name=\"Milestones\" FIELDNAME=\"MILESTONE\" RELATIONSHIPNAME=\"PROJECT_MILESTONE\" UIType=\"SUBFORM\">"
                    + "<FieldList FormName=\"Milestone\"><FilterList><Filter Value=\"M2\" /></FilterList><Field Name=\"MilestoneTitle\" FIELDNAME=\"TITLE\" "
                    + "RELATIONSHIPNAME=\"PROJECT_MILESTONE\" FilterValue=\"M2\" UIType=\"EDITBOX\"><Value>A</Value></Field></FieldList></Field></FieldList>";
                // The data has M1 Survey and M2 Design; the subform field ends up with Design, the
                // title of the row whose CODE equals the filter value M2, replacing A.
                string str_OM = "<PROJECT><PROJECT_MILESTONE><MILESTONE><CODE>M1</CODE><TITLE>Survey</TITLE></MILESTONE>"
                    + "<MILESTONE><CODE>M2</CODE><TITLE>Design</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT>";
                Dictionary<string, WebServiceParamList> dic_Params = null;
                string str_Config = null;
                obj_Facade.GetUpdatedFormXml(ref dic_Params, ref str_OM, ref str_Input, ref str_Config, true, false, null);
                Assert.Equal("Design", Value(str_Input, "FieldList/Field/FieldList/Field/Value"));
            }
        }

        [Fact]
        public void GetFormInputXMLWritesTheBinderFileOfANewFormsUploadField()
        {
            using (new FacadeInstall())
            {
                // A BINDER upload field allowing two files; in CREATE mode the field gets a
                // BinderXML attribute naming a file on disk, whose text starts exactly with the
                // UploadComponent tag carrying FileCount="2", including the space before the
                // closing bracket.
                FormFacade obj_Facade = Project("<Form Name=\"Project\" TARGETOBJECTTYPE=\"ENTITY\" TARGETOBJECTNAME=\"PROJECT\" TARGETOBJECTPRIMARYKEY=\"PROJECTID\"><Section Order=\"1\"><Column>"
                    + "<Field Name=\"Plans\" FIELDNAME=\"PLANS\" OBJECTTYPE=\"ENTITY\" OBJECTTYPENAME=\"PROJECT\" UIType=\"BINDER\" FileCount=\"2\" /></Column></Section></Form>");
                string str_Input;
                List<ObjectInfo> lst_Objects;
                Assert.Null(obj_Facade.GetFormInputXML("CREATE", null, out str_Input, out lst_Objects));
                XmlDocument obj_Doc = new XmlDocument();
                obj_Doc.LoadXml(str_Input);
                string str_Binder = ((XmlElement)obj_Doc.SelectSingleNode("FieldList/Field[@Name='Plans']")).GetAttribute("BinderXML");
                Assert.StartsWith("<UploadComponent FileCount=\"2\" >", File.ReadAllText(str_Binder));
            }
        }

        /// <summary>
        /// ProjectName sits in section 1 and the Due calendar in section 2; Due is marked
        /// FIELDCONTENTTYPE SAMPLEFIELD, while ProjectName has no content type.
        /// </summary>
        private const string DUE = "<Form Name=\"Project\" TARGETOBJECTTYPE=\"ENTITY\" TARGETOBJECTNAME=\"PROJECT\" TARGETOBJECTPRIMARYKEY=\"PROJECTID\"><Section Order=\"1\"><Column>"
            + "<Field Name=\"ProjectName\" FIELDNAME=\"NAME\" OBJECTTYPE=\"ENTITY\" OBJECTTYPENAME=\"PROJECT\" UIType=\"EDITBOX\" /></Column></Section><Section Order=\"2\"><Column>"
            + "<Field Name=\"Due\" FIELDNAME=\"DUEDATE\" OBJECTTYPE=\"ENTITY\" OBJECTTYPENAME=\"PROJECT\" UIType=\"CALENDAR\" FIELDCONTENTTYPE=\"SAMPLEFIELD\" /></Column></Section></Form>";

        /// <summary>
        /// The calendar value is given only as Day, Month and Year attributes (5, 11, 2024), with
        /// no Value child.
        /// </summary>
        private static Form DueForm()
        {
            Form obj_Form = new Form();
            obj_Form.InputXML = "<FieldList FormName=\"Project\"><Field Name=\"ProjectName\" UIType=\"EDITBOX\"><Value>Bridge</Value></Field>"
                + "<Field Name=\"Due\" UIType=\"CALENDAR\" Day=\"5\" Month=\"11\" Year=\"2024\" /></FieldList>";
            return obj_Form;
        }

        [Fact]
        public void GetFormInputXMLClosesAnEditFormsFieldTagsOnce()
        {
            using (new FacadeInstall())
            {
                FormFacade obj_Facade = Project(DUE);
                string str_Input;
                List<ObjectInfo> lst_Objects;
                // EDIT with null data still emits both fields, with empty text (Value returns ""
                // rather than null). With a DUEDATE of DAY 5, MONTH 11, YEAR 2024 in the data, the
                // Due field's whole text becomes "5 November 2024".
                Assert.Null(obj_Facade.GetFormInputXML("EDIT", null, out str_Input, out lst_Objects));
                Assert.Equal("", Value(str_Input, "FieldList/Field[@Name='ProjectName']"));
                Assert.Equal("", Value(str_Input, "FieldList/Field[@Name='Due']"));
                Assert.Null(obj_Facade.GetFormInputXML("EDIT", DATA.Replace("</PROJECT>", "<DUEDATE><DAY>5</DAY><MONTH>11</MONTH><YEAR>2024</YEAR></DUEDATE></PROJECT>"),
                    out str_Input, out lst_Objects));
                Assert.Equal("5 November 2024", Value(str_Input, "FieldList/Field[@Name='Due']"));
            }
        }

        [Fact]
        public void GetOnlyChangedFormDataXMLCountsADateThePreviousDataLacksAsAChange()
        {
            using (new FacadeInstall())
            {
                FormFacade obj_Facade = Project(DUE);
                string str_Data;
                // The previous data has NAME only, so the date taken from the form's
                // Day/Month/Year attributes counts as changed and is written out with DAY, MONTH
                // and YEAR children.
                Assert.Null(obj_Facade.GetOnlyChangedFormDataXML("CREATE", "DATAFIELD", "<PROJECTCOLLECTION><PROJECT><NAME>Bridge</NAME></PROJECT></PROJECTCOLLECTION>",
                    DueForm(), null, out str_Data));
                Assert.Contains("<DUEDATE><DAY>5</DAY><MONTH>11</MONTH><YEAR>2024</YEAR>", str_Data);
            }
        }

        [Fact]
        public void GetFormDataXMLReportsAFieldItCannotReadInsteadOfLeavingItOut()
        {
            using (new FacadeInstall())
            {
                FormFacade obj_Facade = Project(DUE);
                Form obj_Form = DueForm();
                // The page gives the state of the first section only, so the date's section 2 has no entry.
                obj_Form.ListOfSections = new List<Form.SectionInfo> { new Form.SectionInfo { ConditionalFieldInfo = new List<Form.ConditionalField>() } };
                string str_Data;
                // Both the DATAFIELD and the SAMPLEFIELD passes return a non-null message and
                // leave the output data null.
                Assert.NotNull(obj_Facade.GetFormDataXML("CREATE", "DATAFIELD", obj_Form, null, out str_Data));
                Assert.Null(str_Data);
                Assert.NotNull(obj_Facade.GetFormDataXML("CREATE", "SAMPLEFIELD", obj_Form, null, out str_Data));
                Assert.Null(str_Data);
            }
        }
    }
}
