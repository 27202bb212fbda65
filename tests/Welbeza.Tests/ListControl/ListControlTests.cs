/*
 * Drives the list control through one site fixture shared by every test: each test fetches the
 * page with Get or posts it back with Post, then pulls item values, ticked row IDs and the event
 * log out of the returned HTML with regular expressions. Tests that need other data rewrite the
 * site's SampleList.xml or Default.aspx and restore it in a finally block, so the other tests
 * still see the original files. Client-side behaviour is checked by running the page's onclick
 * script together with the tenant's list script in a Jint engine over a stub document built from
 * the page's fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Welbeza.Tests.ListControl
{
    /// <summary>The ListControl of part 007 as its example page hosts it, served over HTTP.</summary>
    public class ListControlTests : IClassFixture<ListControlSite>
    {
        /// <summary>
        /// One instance is shared by the whole class through IClassFixture, so any file a test
        /// changes under its Root must be put back before the test ends.
        /// </summary>
        private readonly ListControlSite obj_Site;

        public ListControlTests(ListControlSite obj_Site)
        {
            this.obj_Site = obj_Site;
        }

        /// <summary>
        /// Edit boxes are named EB_&lt;column&gt;_&lt;row&gt;, so this reads only column 1 (the
        /// item) of each rendered row, in page order, e.g. Bolts, Nuts, Washers on the first page.
        /// </summary>
        private static string[] Items(string str_Page)
        {
            return Regex.Matches(str_Page, "value=\"([^\"]*)\" size=\"50\" name=\"List1\\$List1_EB_1_\\d+\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Relies on the name, value, checked attribute order; a row that is not selected lacks
        /// checked and is skipped.
        /// </summary>
        private static string[] Ticked(string str_Page)
        {
            return Regex.Matches(str_Page, "name=\"Sel_List1_\" value=\"([^\"]*)\" checked=\"checked\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Events(string str_Page)
        {
            // The lazy match stops at the first closing span; when the span is absent, the failed
            // match's group gives an empty string.
            return Regex.Match(str_Page, "<span id=\"EventLog\">(.*?)</span>").Groups[1].Value;
        }

        [Fact]
        public void Get_RendersTheFirstPageOfTheListWithItsHeaderAndPager()
        {
            string str_Page = obj_Site.Get();
            Assert.Contains(">Stock</td>", str_Page);
            Assert.Contains(">Item</a><span class=\"Mandatory\">*</span>", str_Page);
            // The page size is three, so seven rows give the first page 1 - 3.
            Assert.Contains("1 - 3 of 7", str_Page);
            Assert.Equal(new[] { "Bolts", "Nuts", "Washers" }, Items(str_Page));
            Assert.Contains("<span class=\"Text\" title=\"\">Shelf A</span>", str_Page);
        }

        [Fact]
        public void Next_ShowsTheFollowingRowsAndRaisesNext()
        {
            // The post is raised for the upper pager's Next button; the page it starts from is the
            // fresh first page.
            string str_Page = obj_Site.Post(obj_Site.Get(), "List1$List1_List_UpperNext", "0$AL$");
            Assert.Contains("4 - 6 of 7", str_Page);
            Assert.Equal(new[] { "Screws", "Hinges", "Anchors" }, Items(str_Page));
            Assert.Equal("Next;", Events(str_Page));
        }

        [Fact]
        public void Sort_OrdersTheRowsByTheClickedColumnThenReversesOnTheSecondClick()
        {
            // The first click sorts ascending by ITEM; posting back from this page carries that
            // sort state, so the second click on the same column reverses it.
            string str_Page = obj_Site.Post(obj_Site.Get(), "List1$List1_Sort_ITEM", "0$AL$");
            Assert.Equal(new[] { "Anchors", "Bolts", "Hinges" }, Items(str_Page));
            Assert.Equal("Sort;", Events(str_Page));
            str_Page = obj_Site.Post(str_Page, "List1$List1_Sort_ITEM", "0$AL$");
            // Descending order gives the first three of seven as Washers, Screws, Rivets.
            Assert.Equal(new[] { "Washers", "Screws", "Rivets" }, Items(str_Page));
        }

        [Fact]
        public void InlineEdit_PostedBackIsWrittenIntoTheListXml()
        {
            // No event target: the edited boxes travel as ordinary fields and the ShowXml submit
            // button is what triggers the postback.
            string str_Page = obj_Site.Post(obj_Site.Get(), "", "", new Dictionary<string, string>
            {
                { "List1$List1_EB_1_1", "Bolts M8" }, { "List1$List1_EB_2_2", "310" }, { "ShowXml", "Show XML" }
            });
            // The XML inside the pre element is HTML-encoded twice, so it is decoded twice to get
            // plain markup.
            string str_Xml = HttpUtility.HtmlDecode(HttpUtility.HtmlDecode(Regex.Match(str_Page, "<pre id=\"SourceXml\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value));
            // EB_1_1 is column 1 of row 1, so only row 101's ITEM changes and its QUANTITY stays
            // 120; EB_2_2 sets row 102's QUANTITY to 310.
            Assert.Contains("<Row SelectionValue=\"101\" Order=\"1\"><Column Name=\"ITEM\">Bolts M8</Column><Column Name=\"QUANTITY\">120</Column>", str_Xml);
            Assert.Contains("<Row SelectionValue=\"102\" Order=\"2\"><Column Name=\"ITEM\">Nuts</Column><Column Name=\"QUANTITY\">310</Column>", str_Xml);
            Assert.Equal(new[] { "Bolts M8", "Nuts", "Washers" }, Items(str_Page));
        }

        [Fact]
        public void Delete_OfTheSelectedRowsRaisesDeleteRowsWithTheirIDs()
        {
            string str_Page = obj_Site.Post(obj_Site.Get(), "List1$List1_ActionBar$DeleteSeriesRecord", "101,103",
                new Dictionary<string, string> { { "Hidden_List1_SelRecIDs", "101,103" } });
            Assert.Equal("DeleteRows:101,103;", Events(str_Page));
            // After the delete, no selection checkbox is ticked any more.
            Assert.Empty(Ticked(str_Page));
        }

        [Fact]
        public void Selection_TicksARowOnlyWhenItsWholeIDIsSelected()
        {
            string str_List = Path.Combine(obj_Site.Root, "site", "SampleList.xml"), str_Sample = File.ReadAllText(str_List), str_Page;
            // Renumbering 101 to 7 and 102 to 17 makes one ID a substring of the other, so
            // selecting "17" must not also tick row 7.
            File.WriteAllText(str_List, str_Sample.Replace("SelectionValue=\"101\"", "SelectionValue=\"7\"").Replace("SelectionValue=\"102\"", "SelectionValue=\"17\""));
            // The file is restored as soon as the first page is fetched, even if Get throws.
            try { str_Page = obj_Site.Get(); }
            finally { File.WriteAllText(str_List, str_Sample); }
            str_Page = obj_Site.Post(str_Page, "", "", new Dictionary<string, string> { { "Hidden_List1_SelRecIDs", "17" } });
            Assert.Equal(new[] { "17" }, Ticked(str_Page));
        }

        /// <summary>The sample list with a change made to it, as the site shows it first; the sample is put back after.</summary>
        private string GetWith(string str_Old, string str_New)
        {
            // The replacement is plain text, so every occurrence of str_Old in the sample is
            // changed.
            string str_List = Path.Combine(obj_Site.Root, "site", "SampleList.xml"), str_Sample = File.ReadAllText(str_List);
            File.WriteAllText(str_List, str_Sample.Replace(str_Old, str_New));
            try { return obj_Site.Get(); }
            finally { File.WriteAllText(str_List, str_Sample); }
        }

        [Fact]
        public void HiddenRow_IsLeftOutAndThePageIsFilledWithTheNextRow()
        {
            // Hiding row 101 (Bolts) drops the total to 6 and pulls the fourth row, Screws, onto
            // the first page.
            string str_Page = GetWith("SelectionValue=\"101\" Order=\"1\"", "SelectionValue=\"101\" Order=\"1\" DisplayStatus=\"No\"");
            Assert.Contains("1 - 3 of 6", str_Page);
            Assert.Equal(new[] { "Nuts", "Washers", "Screws" }, Items(str_Page));
        }

        [Fact]
        public void AllRowsHidden_ShowsAnEmptyPage()
        {
            // Every row carries the text between its SelectionValue and Order attributes, so every
            // row gets DisplayStatus="No".
            string str_Page = GetWith("\" Order=\"", "\" DisplayStatus=\"No\" Order=\"");
            Assert.Contains("0 - 0 of 0", str_Page);
            Assert.Empty(Items(str_Page));
        }

        [Fact]
        public void Previous_StepsOverAnOrderWithNoRow()
        {
            // Removing row 102 leaves no row with Order 2; going Next and then Previous must still
            // rebuild the first page as Bolts, Washers, Screws.
            string str_Page = GetWith("<Row SelectionValue=\"102\" Order=\"2\"><Column Name=\"ITEM\">Nuts</Column><Column Name=\"QUANTITY\">300</Column><Column Name=\"PLACE\">Shelf A</Column></Row>", "");
            str_Page = obj_Site.Post(str_Page, "List1$List1_List_UpperNext", "0$AL$");
            str_Page = obj_Site.Post(str_Page, "List1$List1_List_UpperPrevious", "0$AL$");
            Assert.Equal(new[] { "Bolts", "Washers", "Screws" }, Items(str_Page));
            Assert.Equal("Previous;", Events(str_Page));
        }

        [Fact]
        public void TenantFromTheSession_StillIncludesTheListScript()
        {
            string str_Default = Path.Combine(obj_Site.Root, "site", "Default.aspx"), str_Aspx = File.ReadAllText(str_Default), str_Page;
            // Drops the page's TenantName attribute and sets the tenant in the session instead of
            // the SessionID; it also inserts a FindControl call for the action bar right after the
            // list is loaded.
            File.WriteAllText(str_Default, str_Aspx.Replace("TenantName=\"Acme\" ", "").Replace("List1.SessionID = Session.SessionID;", "Session[\"TenantName\"] = \"Acme\";")
                .Replace("(\"~/SampleList.xml\"));", "(\"~/SampleList.xml\"));\n            List1.FindControl(\"List1_ActionBar\");"));
            try { str_Page = obj_Site.Get(); }
            finally { File.WriteAllText(str_Default, str_Aspx); }
            // The list script's URL is still built under the tenant's folder.
            Assert.Contains("src=\"/Acme/Common/JS/CustomControls_Common.js", str_Page);
        }

        [Fact]
        public void Delete_AsksItsQuestionInTheResourceText()
        {
            string str_Page = obj_Site.Get();
            // The delete link runs its code from a javascript: href, which is HTML-decoded before
            // it is executed.
            string str_Delete = HttpUtility.HtmlDecode(Regex.Match(str_Page, "id=\"List1_List1_ActionBar_DeleteSeriesRecord\"[^>]*href=\"javascript:([^\"]*)\"").Groups[1].Value);
            // A row ID in the hidden selection field means there is something to delete; the stub
            // confirm records the question and answers no.
            Jint.Engine obj_Engine = Script(File.ReadAllText(Path.Combine(obj_Site.Install, "Acme", "Common", "JS", "CustomControls_Common.js")), ListControlSite.Fields(str_Page), "Hidden_List1_SelRecIDs", "101");
            obj_Engine.Execute(str_Delete);
            Assert.Equal("Delete the selected rows?", obj_Engine.GetValue("__question").AsString());
        }

        [Fact]
        public void Validation_RefusesAMissingItemAndAQuantityOutOfRangeOrNotANumber()
        {
            string str_Page = obj_Site.Get();
            string str_Submit = HttpUtility.HtmlDecode(Regex.Match(str_Page, "<input type=\"submit\" name=\"ShowXml\"[^>]*onclick=\"([^\"]*)\"").Groups[1].Value);
            // The submit button runs the list's field validation before posting.
            Assert.Contains("ValidateListFields('List1_List1'", str_Submit);
            string str_Script = File.ReadAllText(System.IO.Path.Combine(obj_Site.Install, "Acme", "Common", "JS", "CustomControls_Common.js"));
            Dictionary<string, string> dic_Fields = ListControlSite.Fields(str_Page);

            // Unchanged fields pass; each of the later calls breaks exactly one field: a blank
            // item in row 3, a non-numeric quantity in row 2, and a quantity of 1001 in row 1.
            Assert.True(Submit(str_Script, str_Submit, dic_Fields, null, null));
            Assert.False(Submit(str_Script, str_Submit, dic_Fields, "List1_List1_EB_1_3", " "));
            Assert.False(Submit(str_Script, str_Submit, dic_Fields, "List1_List1_EB_2_2", "abc"));
            Assert.False(Submit(str_Script, str_Submit, dic_Fields, "List1_List1_EB_2_1", "1001"));
        }

        /// <summary>Runs the submit button's script in a JavaScript engine over the page's fields, one field changed; true when the submit goes ahead.</summary>
        private static bool Submit(string str_Script, string str_OnClick, Dictionary<string, string> dic_Fields, string str_ChangedID, string str_Value)
        {
            // The onclick is wrapped in a function that returns true when it falls through, so
            // only a return false from validation makes the result false.
            return Script(str_Script, dic_Fields, str_ChangedID, str_Value).Execute("var __result = (function () { " + str_OnClick + "; return true; })();").GetValue("__result").AsBoolean();
        }

        /// <summary>A JavaScript engine with the list script over the page's fields, one field changed; a confirm question is kept in __question and answered no.</summary>
        private static Jint.Engine Script(string str_Script, Dictionary<string, string> dic_Fields, string str_ChangedID, string str_Value)
        {
            Jint.Engine obj_Engine = new Jint.Engine();
            // getElementById answers from __fields and gives null for unknown IDs; alert is
            // silent; confirm keeps its text in __question and returns false.
            obj_Engine.Execute("var __fields = {}, __question = null; var document = { getElementById: function (id) { return __fields[id] || null; } }; function alert(msg) { } function confirm(msg) { __question = msg; return false; }");
            foreach (KeyValuePair<string, string> obj_Field in dic_Fields)
            {
                // Posted names use $ as a separator where element IDs use _, e.g.
                // List1$List1_EB_1_3 becomes List1_List1_EB_1_3.
                string str_ID = obj_Field.Key.Replace('$', '_');
                // With a null changed ID no field matches, so every field keeps its page value.
                string str_FieldValue = str_ID == str_ChangedID ? str_Value : obj_Field.Value;
                // JavaScriptStringEncode escapes quotes and backslashes so each ID and value stays
                // within its single-quoted literal; className starts empty.
                obj_Engine.Execute("__fields['" + HttpUtility.JavaScriptStringEncode(str_ID) + "'] = { id: '" + HttpUtility.JavaScriptStringEncode(str_ID) + "', value: '" + HttpUtility.JavaScriptStringEncode(str_FieldValue) + "', className: '' };");
            }
            // The list script runs only after every field has been defined.
            obj_Engine.Execute(str_Script);
            return obj_Engine;
        }
    }
}
