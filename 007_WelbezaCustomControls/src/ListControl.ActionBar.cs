/*
 * Builds the list's action bar from an XML fragment and adds it to the item container. The bar
 * receives the fragment's inner XML, the tenant name and the localization placeholders. When
 * in-built actions are not shown as a popup, the method finds where the NumberOfSeriesRows control
 * sits among the visible controls of its alignment group and stores that index in
 * NoOfRowsCtrlOrder. In that mode it also hooks the bar's click and selection events to this
 * list's handlers.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Web.Security;
using System.Xml.XPath;

namespace Welbeza.CustomControls
{
    public partial class ListControl : SquareBlankSection
    {
        private void AddActionBar(XPathNavigator xpABNav)
        {
            // A null navigator means no action bar is created or added.
            if (xpABNav != null)
            {
                ActionBarCtrl = new ActionBar();
                ActionBarCtrl.ID = this.ID + "_ActionBar";
                ActionBarCtrl.TenantName = this.TenantName;
                ActionBarCtrl.InputXMLType = ActionBar.XMLType.XML;
                // Only the children of the given node are passed to the bar, not the node itself.
                ActionBarCtrl.InputXML = xpABNav.InnerXml;
                ActionBarCtrl.PlaceHoldersForLocalization = this.PlaceHoldersForLocalization;
                if (InBuiltActions != InBuiltActionMode.Popup)
                {
                    Hashtable alignments = new Hashtable();
                    // Entry 0 is never read from this table, because the left group gets its own
                    // expression below.
                    alignments[0] = "left";
                    alignments[1] = "center";
                    alignments[2] = "right";

                    XPathExpression xpAlignmentExpr = null;
                    XPathNodeIterator acNodes = null;
                    for (int i = 0, iSize = 3; i < iSize; i++)
                    {
                        if (i == 0)
                        {
                            string strLeftXPath = null;
                            // The left group takes every control whose alignment is neither RIGHT
                            // nor CENTER, so a missing or unknown Alignment lands here; translate
                            // uppercases the attribute so the match ignores case.
                            strLeftXPath = "ActionControlList/ActionControl[(translate(@Alignment,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')!='RIGHT')";
                            strLeftXPath += " and (translate(@Alignment,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')!='CENTER')";
                            // A control counts as visible when Visible equals TRUE in any letter
                            // case, or when Visible is absent.
                            strLeftXPath += " and ((translate(@Visible,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + Boolean.TrueString.ToUpper() + "') or not(@Visible))]";

                            xpAlignmentExpr = XPathExpression.Compile(strLeftXPath);
                        }
                        else
                        {
                            string strAlignmentXPath = null;
                            strAlignmentXPath = "ActionControlList/ActionControl[(translate(@Alignment,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + alignments[i].ToString().ToUpper() + "')";//uppercasing the string to make it a case-insensitive comparison.
                            strAlignmentXPath += " and ((translate(@Visible,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + Boolean.TrueString.ToUpper() + "') or not(@Visible))]";

                            xpAlignmentExpr = XPathExpression.Compile(strAlignmentXPath);
                        }

                        // Sorting Order as a number puts 10 after 2, where a text sort would put
                        // it before.
                        xpAlignmentExpr.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, ALCommon.GetCurrentCulture(), XmlDataType.Number);
                        acNodes = xpABNav.Select(xpAlignmentExpr);
                        // cnt is the position within the current alignment group only. For
                        // example, if the left group holds one control with Order 3 and
                        // NumberOfSeriesRows with Order 1, the sort puts NumberOfSeriesRows first
                        // and cnt gives "0".
                        int cnt = 0;
                        while (acNodes.MoveNext())
                        {
                            if (acNodes.Current.GetAttribute("Name", "") != null && String.Compare(acNodes.Current.GetAttribute("Name", ""), "NumberOfSeriesRows", true) == 0)//Case insensitive compare
                            {
                                NoOfRowsCtrlOrder = cnt.ToString();
                                break;
                            }
                            cnt++;
                        }
                        // Once the control is found, the remaining alignment groups are not
                        // searched.
                        if (!String.IsNullOrEmpty(NoOfRowsCtrlOrder))
                            break;
                    }

                    // These handlers are wired only outside popup mode, but the bar is added to
                    // the container in either mode.
                    ActionBarCtrl.Click += new EventHandler(ActionBar_Click);
                    ActionBarCtrl.SelectionChanged += new EventHandler(ActionBar_SelectionChanged);
                }
                ItemContainer.Controls.Add(ActionBarCtrl);
            }
        }
    }
}
