using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;
using System.Text;
using System.IO;
using Welbeza.Solutions;
using Welbeza.Solutions.Pages;
using Welbeza.DataAccess;

using Welbeza;
#region using Custom Control Namespaces
	using Welbeza.CustomControls.Container;
	using Welbeza.Validator;
	using Welbeza.CustomControls;
	using Welbeza.ActionCenter;
	using Welbeza.ReportConvert;
	using Welbeza.Business.Common;
#endregion using Custom Control Namespaces

namespace Welbeza.CustomControls
{
	[DefaultProperty("Source"), ToolboxData("<{0}:ListControl runat=server></{0}:ListControl>")]
	public partial class ListControl : SquareBlankSection
	{				
		#region Declarations
			#region private ALButtons
				/// <summary>
				/// These hidden buttons drive the page iterators, letting client script post back
				/// First, Previous, Next or Last.
				/// </summary>
				ALButton Hidden_NextBtn;
				ALButton Hidden_PreviousBtn;
				ALButton Hidden_FirstBtn;
				ALButton Hidden_LastBtn;
			#endregion private ALButtons
			
			/// GroupAndSubGroup UIType UI Control Declarations
			#region private vars
				HyperlinkControl[] ColumnList;
				/// <summary>
				/// Each jagged array is indexed first by row, then by the control's place within
				/// the row. Each control array is paired with an info array of the same shape.
				/// </summary>
				DropDownList[][] DDLList;
				FileUploadComponent[][] FUComponent;
				XMLFileUploadInfo[][] FUList;
				XMLDropDownInfo[][] DDLValueList;
				JCalendar[][] JCalList;
				XMLJCalInfo[][] JCalValueList;
				TextBox[][] EditBoxList;
				XMLEditBoxInfo[][] EditBoxValueList;
				TextBox[][] TextAreaList;
				XMLTextAreaInfo[][] TextAreaValueList;
				CheckBox[][] CheckBoxList;
				XMLCheckBoxInfo[][] CheckBoxValueList;
				RadioButton[][] RadioButtonList;
				XMLRadioInfo[][] RadioButtonValueList;
				ALButton[][] ALButtonList;
				XMLALButtonInfo[][] ButtonValueList;
				string DragDropEvent;
				private bool ImportEvent;
				private bool SortEvent;
				private bool IteratorEvent;
				int m_Source;
				int m_Destination;
				string m_UIType;
				int m_UpperBound;
				int m_LowerBound;
				int m_ColumnCount;
				bool m_EventOccurred;
				int m_SourceOrder;
				int m_DestinationOrder;
				int groupCount;
				string m_DragDropType;
			/// End GroupAndSubGroup UIType UI Control Declarations

			/// GroupAndSubGroup Control Declarations
			#region private controls
				ALButton HiddenDragDropBtn;
				ALButton HiddenManageAssetDoneButton;
				/// <summary>
				/// These hidden buttons let client script post back the built-in record actions
				/// without a visible control.
				/// </summary>
				ALButton HiddenAddRecordBtn;
				ALButton HiddenEditRecordsBtn;
				ALButton HiddenDeleteRecordBtn;
				ALButton HiddenImportRecordBtn;
				ALButton HiddenExportRecordBtn;	
				
				ALPopupControl ThumbnailPopupWindow;
				
				ALPopupControl InBuiltAddPopupWindow;
				ALPopupControl InBuiltEditPopupWindow;
				ALPopupControl InBuiltImportPopupWindow;
				ALPopupControl InBuiltExportPopupWindow;

				ALPopupControl ManageAssetsPopupWindow;
				ALPopupControl ViewAssetsPopupWindow;

				private Control m_upperIterators;
				private Control m_bottomIterators;

			#endregion private controls
			/// End GroupAndSubGroup Control Declarations
		
			/// GroupAndSubGroup Private Member Declarations for Properties
			private string AddRecordUrl;
			private string CopyRecordUrl;
			private string EditRecordUrl;
			private string DeleteRecordUrl;
			private string ImportRecordUrl;
			private string ExportRecordUrl;
			private string ManageAssetUrl;
			private string ViewAssetUrl;
			private string ExportRecordJSUrl;
			/// End GroupAndSubGroup Private Member Declarations for Properties
		
			/// GroupAndSubGroup Private Vars	
			Welbeza.Solutions.ALSolutionCommon ALSolutionCommonObj;
			ActionBar ActionBarCtrl;

			bool IsSourceUpdated;

			ListItem[] objListItems;

			/// <summary>
			/// Edits made through the Edit button set this flag. Deleted and added records are
			/// instead tracked as nodes inside the Source XML.
			/// </summary>
			public bool IsSourceModified; // Series used Internally on Server side. A SeriesRecordTable is said "IsSourceModified" "only" if it's records are Edited using the "Edit" button
										 // Deleted and Added records will be added to the "respectivly named XMLNodes (DeletedRecords & NewlyCreatedRecords" in the Source property                                 
			public string ShowPage;
			string NoOfRowsCtrlOrder;

			/// <summary>
			/// This gathers the IDs of records that are pre-selected while the rows are built.
			/// </summary>
			StringBuilder sbPreSelectedRecordIDs;
			bool IsChanged;
			bool IsNew;
			bool IsRowDeleted;

			/// <summary>
			/// This holds the parameters passed to the client script calls.
			/// </summary>
			Hashtable JSParamObject;

			string TargetObjectPrimaryKey;
			
			/// <summary>
			/// AjaxRef is used for AjaxPage ccalls
			/// </summary>
			public AjaxData AjaxRef;
			private string m_ExportJSUrl;			
			private string m_ImportJSUrl;			
			private string m_EditRecordsJSUrl;	

			private string m_DeletedRecords;

			
			// On CheckBox Select of any row/item, It contains the JSCall for show/hiding the Unhide Selection
			string OnChkBxSelect_List;

			
			#endregion private vars
			/// End GroupAndSubGroup Private Vars	

		#endregion
		
		#region Events

#if false // repeat: the event delegates are built from ListControl.Declarations.cs
			delegate void AddRowsEventHandler(string param);
			delegate void CopyRowsEventHandler(string param);
			delegate void DeleteRowsEventHandler();
			delegate void UpdateSourceDocEventHandler(string param); 			
			delegate void UpdateAssetEventHandler(string param);
			delegate void SortColumnEventHandler();
#endif

			/// <summary>
			/// Each action is raised through one of these single delegates. SortEventHandler reuses
			/// the UpdateSourceDoc signature, which takes a string argument.
			/// </summary>
			private AddRowsEventHandler AddRowsEvent;
			private CopyRowsEventHandler CopyRowsEvent;
			private DeleteRowsEventHandler DeleteRowsEvent;
			private UpdateSourceDocEventHandler UpdateSourceDocEvent;
			private UpdateSourceDocEventHandler SortEventHandler;
			private UpdateAssetEventHandler UpdateAssetEvent;
			private SortColumnEventHandler SortColumnEvent;

		#endregion Events
		
		#region Properties

#if false // repeat: SourceType is built from ListControl.Declarations.cs
		/// <summary>
		/// This tells whether Source and ActionBarXML hold a file path or the XML text itself.
		/// </summary>
		public enum SourceType {XMLPath,InnerXML};
#endif

		public bool AcrossPageSelection
		{
			get
			{
				bool retValue = false;
				// Selection across pages is off unless it is set explicitly.
				if(ViewState["AcrossPageSelection"] != null)
				{
					retValue = (bool)ViewState["AcrossPageSelection"];
				}

				return retValue;
			}
			set{ ViewState["AcrossPageSelection"] = value;}
		}

		public string SelectedRecordIDs
		{
			get{
					if(ViewState["SelectedRecordIDs"] != null)
					{
						return (string)ViewState["SelectedRecordIDs"];
					}
					else
						return String.Empty;			
			}
			set
			{
				int SelRecCount=0;
				// The incoming list is normalised before it is stored. Empty entries are dropped
				// and the rest are joined with single commas, while SelRecCount counts what is
				// kept. For example, "7,,12," is stored as "7,12" with a count of 2. Entries are
				// not trimmed or de-duplicated, so "7,7" counts as 2.
				if(!String.IsNullOrEmpty( value ) )
				{
					String[] SplitSelRec = value.Split(new String[]{","},StringSplitOptions.RemoveEmptyEntries);
					bool IsFirst = true;
					for(int i=0; i< SplitSelRec.Length; i++)
					{
						if( !String.IsNullOrEmpty( SplitSelRec[i] ) )
						{
							if( IsFirst )
							{
								ViewState["SelectedRecordIDs"] = SplitSelRec[i];
								IsFirst = false;
							}
							else
							{
								ViewState["SelectedRecordIDs"] += ","+SplitSelRec[i];	
							}
							SelRecCount++;
						}
					}
				}
				else
				{
					// A null or empty value is stored as given and leaves the count at 0.
					ViewState["SelectedRecordIDs"] = value;
				}

				// The selection-count area is rebuilt from scratch on every assignment. Clearing
				// it first keeps repeated sets from stacking duplicate spans and hidden inputs.
				SelectedRowCountAcrossPageCtrl.Controls.Clear();

				SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl(@"<span class=""TextSmall"">&nbsp;"+ Localization.GetString("ALResource", TenantName, "NoOfRowsSelected_Shared", "Number of rows selected:") + " </span>"));
				// The span and hidden input ids are built from this control's ID. This keeps
				// several lists on one page from clashing, and client script can find the count by
				// the same pattern.
				SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<span id=\"Div_SelectedRowCountAcrossPage_" + ((Control)this).ID + "\" class=\"TextSmallbold\">"));
				SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl(SelRecCount.ToString()));
				SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("</span>"));
				SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<input type=\"hidden\" name=\"Hidden_"+((Control)this).ID+"_SelRowCount\" id=\"Hidden_"+((Control)this).ID+"_SelRowCount\" value=\""+SelRecCount.ToString()+"\" />"));
				// This line reads back through the SelectedRecordIDs getter, so it must come after
				// the view state writes above. That way the hidden field carries the normalised
				// list, not the raw value.
				SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<input type=\"hidden\" name=\"Hidden_"+((Control)this).ID+"_SelRecIDs\" id=\"Hidden_"+((Control)this).ID+"_SelRecIDs\" value=\""+SelectedRecordIDs+"\" />"));


			}
		}

		public string ExportJSUrl
		{
			// These script URLs live in plain fields, not view state. They are empty on each new
			// request unless the page sets them again.
			get{ return m_ExportJSUrl;}
			set{ m_ExportJSUrl=value; }
		}

		public string ImportJSUrl
		{
			get { return m_ImportJSUrl;}
			set { m_ImportJSUrl = value; }
		}

		public string EditRecordsJSUrl
		{
			get { return m_EditRecordsJSUrl;}
			set { m_EditRecordsJSUrl = value; }
		}

		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string SessionID
		{
			get{ if(ViewState["SessionID"]!=null) return ViewState ["SessionID"].ToString();  return String.Empty;}
			set{ViewState["SessionID"] = value;}
		}

		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string UserID
		{
			get{ if(ViewState["UserID"]!=null) return ViewState ["UserID"].ToString();  return String.Empty;}
			set{ViewState["UserID"] = value;}
		}

		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string Language
		{
			get{ if(ViewState["Language"]!=null) return ViewState ["Language"].ToString();  return String.Empty;}
			set{ViewState["Language"] = value;}
		}

		/// <summary>
		/// Get\Set the css class of the IteratorBar background
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("IteratorBar")
		]
		public string cssIteratorsBackground
		{
			get{ if(ViewState["cssIteratorsBackground"]!=null) return ViewState ["cssIteratorsBackground"].ToString();  return "IteratorBar";}
			set{ViewState["cssIteratorsBackground"] = value;}
		}
		/// <summary>
		/// Get\Set the css class of the Iterators
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string cssIterators
		{
			// When unset this returns "TextSmallLink", not the empty string named in DefaultValue.
			get{ if(ViewState["cssIterators"]!=null) return ViewState ["cssIterators"].ToString();  return "TextSmallLink";}
			set{ViewState["cssIterators"] = value;}
		}
		/// <summary>
		/// Get\Set the cssIteratorTextLink of the Iterators
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("IteratorTextLink")
		]
		public string cssIteratorTextLink
		{
			get{ if(ViewState["cssIteratorTextLink"]!=null) return ViewState ["cssIteratorTextLink"].ToString();  return "IteratorTextLink";}
			set{ViewState["cssIteratorTextLink"] = value;}
		}
		/// <summary>
		/// Get\Set the cssIteratorText of the Iterators
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("IteratorText")
		]
		public string cssIteratorText
		{
			get{ if(ViewState["cssIteratorText"]!=null) return ViewState ["cssIteratorText"].ToString();  return "IteratorText";}
			set{ViewState["cssIteratorText"] = value;}
		}
		/// <summary>
		/// Get\Set the cssHeaderRow of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableHeaderBar")
		]
		public string cssHeaderRow
		{
			get{ if(ViewState["cssHeaderRow"]!=null) return ViewState ["cssHeaderRow"].ToString();  return "TableHeaderBar";}
			set{ViewState["cssHeaderRow"] = value;}
		}
		/// <summary>
		/// Get\Set the cssColumnHeadingSort of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableHeaderLink")
		]
		public string cssColumnHeadingSort
		{
			get{ if(ViewState["cssColumnHeadingSort"]!=null) return ViewState ["cssColumnHeadingSort"].ToString();  return "TableHeaderLink";}
			set{ViewState["cssColumnHeadingSort"] = value;}
		}
		
		
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableHeaderText")
		]
		public string cssColumnHeadingNoSort
		{
			get{ if(ViewState["cssColumnHeadingNoSort"]!=null) return ViewState ["cssColumnHeadingNoSort"].ToString();  return "TableHeaderText";}
			set{ViewState["cssColumnHeadingNoSort"] = value;}
		}
		
		/// <summary>
		/// Get\Set the cssDataRowAlternateFirst of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("AlternateFirstRowBar")
		]
		public string cssDataRowAlternateFirst
		{
			get{ if(ViewState["cssDataRowAlternateFirst"]!=null) return ViewState ["cssDataRowAlternateFirst"].ToString();  return "AlternateFirstRowBar";}
			set{ViewState["cssDataRowAlternateFirst"] = value;}
		}
		/// <summary>
		/// Get\Set the cssDataRowAlternateSecond of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("AlternateSecondRowBar")
		]
		public string cssDataRowAlternateSecond
		{
			get{ if(ViewState["cssDataRowAlternateSecond"]!=null) return ViewState ["cssDataRowAlternateSecond"].ToString();  return "AlternateSecondRowBar";}
			set{ViewState["cssDataRowAlternateSecond"] = value;}
		}
		/// <summary>
		/// Get\Set the cssColumnDataText of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string cssColumnDataText
		{
			// When unset the getter returns "Text".
			get{ if(ViewState["cssColumnDataText"]!=null) return ViewState ["cssColumnDataText"].ToString();  return "Text";}
			set{ViewState["cssColumnDataText"] = value;}
		}

		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("AlternateFirstRowText")
		]
		public string cssAlternateFirstRowText
		{
			get{ if(ViewState["cssAlternateFirstRowText"]!=null) return ViewState ["cssAlternateFirstRowText"].ToString();  return "AlternateFirstRowText";}
			set{ViewState["cssAlternateFirstRowText"] = value;}
		}
		/// <summary>
		/// Get\Set the cssAlternateSecondRowText of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("AlternateSecondRowText")
		]
		public string cssAlternateSecondRowText
		{
			get{ if(ViewState["cssAlternateSecondRowText"]!=null) return ViewState ["cssAlternateSecondRowText"].ToString();  return "AlternateSecondRowText";}
			set{ViewState["cssAlternateSecondRowText"] = value;}
		}
		/// <summary>
		/// Get\Set the cssColumnDataTextURL of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string cssColumnDataTextURL
		{
			// When unset the getter returns "TextLink".
			get{ if(ViewState["cssColumnDataTextURL"]!=null) return ViewState ["cssColumnDataTextURL"].ToString();  return "TextLink";}
			set{ViewState["cssColumnDataTextURL"] = value;}
		}
		/// <summary>
		/// Get\Set the cssAlternateFirstRowLink of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("AlternateFirstRowLink")
		]
		public string cssAlternateFirstRowLink
		{
			get{ if(ViewState["cssAlternateFirstRowLink"]!=null) return ViewState ["cssAlternateFirstRowLink"].ToString();  return "AlternateFirstRowLink";}
			set{ViewState["cssAlternateFirstRowLink"] = value;}
		}
		/// <summary>
		/// Get\Set the cssAlternateSecondRowLink of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("AlternateSecondRowLink")
		]
		public string cssAlternateSecondRowLink
		{
			get{ if(ViewState["cssAlternateSecondRowLink"]!=null) return ViewState ["cssAlternateSecondRowLink"].ToString();  return "AlternateSecondRowLink";}
			set{ViewState["cssAlternateSecondRowLink"] = value;}
		}
		
		/// <summary>
		/// Get\Set the cssGroupRow of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableGroupLevel1Bar")
		]
		public string cssGroupRow
		{
			get{ if(ViewState["cssGroupRow"]!=null) return ViewState ["cssGroupRow"].ToString();  return "TableGroupLevel1Bar";}
			set{ViewState["cssGroupRow"] = value;}
		}
		/// <summary>
		/// Get\Set the cssGroupText of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableGroupLevel1Text")
		]
		public string cssGroupText
		{
			get{ if(ViewState["cssGroupText"]!=null) return ViewState ["cssGroupText"].ToString();  return "TableGroupLevel1Text";}
			set{ViewState["cssGroupText"] = value;}
		}
		/// <summary>
		/// Get\Set the cssGroupTextURL of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableGroupLevel1Link")
		]
		public string cssGroupTextURL
		{
			get{ if(ViewState["cssGroupTextURL"]!=null) return ViewState ["cssGroupTextURL"].ToString();  return "TableGroupLevel1Link";}
			set{ViewState["cssGroupTextURL"] = value;}
		}
		
		/// <summary>
		/// Get\Set the cssGroupErrorMessageRow of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableGroupLevel1ErrorBar")
		]
		public string cssGroupErrorMessageRow
		{
			get{ if(ViewState["cssGroupErrorMessageRow"]!=null) return ViewState ["cssGroupErrorMessageRow"].ToString();  return "TableGroupLevel1ErrorBar";}
			set{ViewState["cssGroupErrorMessageRow"] = value;}
		}
		/// <summary>
		/// Get\Set the cssGroupErrorMessageText of the Table
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("TableGroupLevel1ErrorText")
		]
		public string cssGroupErrorMessageText
		{
			get{ if(ViewState["cssGroupErrorMessageText"]!=null) return ViewState ["cssGroupErrorMessageText"].ToString();  return "TableGroupLevel1ErrorText";}
			set{ViewState["cssGroupErrorMessageText"] = value;}
		}
		#region XULPath	
		/// <summary>
		/// Gets\Sets the constant SectionIDForAsset of the InBuilt Manage Asset UI
		/// </summary>
		public string SectionIDForAsset
		{
			// This returns an empty string rather than null when unset.
			get{ return (ViewState["SectionIDForAsset"]==null)? String.Empty : (string)ViewState["SectionIDForAsset"];	}
			set{ ViewState["SectionIDForAsset"] = value;}
		}

		public bool UseAllColumnsForImportExport
		{
			// When unset, import and export use all columns.
			get{return (ViewState["UseAllColumnsForImportExport"] == null)? true : (bool)ViewState["UseAllColumnsForImportExport"];}
			set{ViewState["UseAllColumnsForImportExport"] = value;}
		}
#if false // repeat: InBuiltActionMode is built from ListControl.Declarations.cs
		public	enum InBuiltActionMode{ None, ReadOnly, Editable, Popup}
#endif
		public InBuiltActionMode InBuiltActions
		{
			get{return (ViewState["InBuiltActions"] == null)? InBuiltActionMode.None : (InBuiltActionMode)ViewState["InBuiltActions"];}
			// Choosing a mode replaces the action bar definition with a fixed built-in one. The
			// type is set to InnerXML before the XML, so the string is treated as markup rather
			// than a path. Setting None only records the mode and leaves any earlier ActionBarXML
			// in place.
			set
			{
				ViewState["InBuiltActions"] = value;
				// Popup mode offers Add, Import and Export only. Its buttons take their text from
				// DisplayTextID resource keys.
				if(value == InBuiltActionMode.Popup)
				{
					ActionBarXMLType = SourceType.InnerXML;
					ActionBarXML = @"<ActionControlList ActionBarType='SectionButtonBar'>	
                                        <ActionControl Alignment='left' TooltipID='Add_Shared' DisplayTextID='Add_Shared' UIType='ALSmallButton' Name='AddSeriesRecord' Order='0' CausesValidation='False' Visible='true'>		                                    
                                        </ActionControl>                                        
                                        <ActionControl Alignment='left' TooltipID='ImportBtnTooltip_Shared' DisplayTextID='ImportBtn_Shared' UIType='ALSmallButton' Name='ImportSeriesRecord' Order='1' CausesValidation='False' Visible='true'>		                                   
                                        </ActionControl>
                                        <ActionControl Alignment='left' TooltipID='ExportBtnTooltip_Shared' DisplayTextID='ExportBtn_Shared' UIType='ALSmallButton' Name='ExportSeriesRecord' Order='2' CausesValidation='False' Visible='true'>		                                    
                                        </ActionControl>
                                    </ActionControlList>";
				}
				else if(value == InBuiltActionMode.Editable)
				{
					ActionBarXMLType = SourceType.InnerXML;
					ActionBarXML = @"<ActionControlList ActionBarType='SectionButtonBar'>	
                                            <ActionControl Alignment='left' Tooltip='Delete' TooltipID='Delete_Shared' UIType='ALSmallButton' Name='DeleteSeriesRecord' Order='0' CausesValidation='False' EventArgument='' Visible='true'>
                                                <DisplayText>X</DisplayText>
                                            </ActionControl>                                         
                                            <ActionControl Alignment='left' Tooltip='ALButton' UIType='Listbox' Name='NumberOfSeriesRows' Order='1' CausesValidation='False' Visible='true'>	                                        
                                                <Item Text='1' Value='1' Selected='True'/>
                                                <Item Text='2' Value='2' Selected='False'/>
                                                <Item Text='3' Value='3' Selected='False'/>
                                                <Item Text='4' Value='4' Selected='False'/>
                                                <Item Text='5' Value='5' Selected='False'/>
                                                <Item Text='10' Value='10' Selected='False'/>
                                                <Item Text='20' Value='20' Selected='False'/>
                                            </ActionControl>
                                            <ActionControl Alignment='left' Tooltip='Add' TooltipID='Add_Shared' DisplayTextID='Add_Shared' UIType='ALSmallButton' Name='AddSeriesRecord' Order='2' CausesValidation='False' Visible='true'>		                                    
                                                <DisplayText>Add</DisplayText>
                                            </ActionControl> 
                                            <ActionControl Alignment='left' Tooltip='Copy' TooltipID='Copy_Shared' DisplayTextID='Copy_Shared' UIType='ALSmallButton' Name='CopySeriesRecord' Order='3' CausesValidation='False' Visible='true'>		                                    
                                                <DisplayText>Copy</DisplayText>
                                            </ActionControl>                                       
                                            <ActionControl Alignment='left' Tooltip='Import' TooltipID='Import_Shared' DisplayTextID='Import_Shared' UIType='ALSmallButton' Name='ImportSeriesRecord' Order='4' CausesValidation='False' Visible='true'>		                                   
                                                <DisplayText>Import</DisplayText>
                                            </ActionControl>
                                            <ActionControl Alignment='left' Tooltip='Export' TooltipID='Export_Shared' DisplayTextID='Export_Shared' UIType='ALSmallButton' Name='ExportSeriesRecord' Order='5' CausesValidation='False' Visible='true'>		                                    
                                                <DisplayText>Export</DisplayText>
                                            </ActionControl>
                                        </ActionControlList>";
				}
				else if(value == InBuiltActionMode.ReadOnly)
				{
					ActionBarXMLType = SourceType.InnerXML;
					ActionBarXML = @"<ActionControlList ActionBarType='SectionButtonBar'>	
                                            <ActionControl Alignment='left' Tooltip='Export' TooltipID='Export_Shared' DisplayTextID='Export_Shared' UIType='ALSmallButton' Name='ExportSeriesRecord' Order='0' CausesValidation='False' Visible='true'>		                                    
                                                <DisplayText>Export</DisplayText>
                                            </ActionControl>
                                        </ActionControlList>";
				}
			}
		}


		public string DeletedRecords
		{
			// This is held only for the current request, like the script URLs, and is not kept in
			// view state.
			get { return m_DeletedRecords;}
			set { m_DeletedRecords = value; }
		}

		/// <summary>
		/// Gets\Sets the Title of the InBuilt Add Popup
		/// </summary>		
		public string AddPopupTitle
		{
			// When no title is set, the localized resource for the current tenant is looked up on
			// every read, not cached in view state.
			get{ return (ViewState["AddPopupTitle"]==null)? Localization.GetString("ALResource", TenantName, "Add_Record_Shared") : (string)ViewState["AddPopupTitle"];}
			set{ ViewState["AddPopupTitle"] = value;}
		}
		/// <summary>
		/// Gets\Sets the Title of the InBuilt Edit Popup
		/// </summary>
		public string EditPopupTitle
		{
			// Falls back to the tenant's localized edit-record title in the same way as the Add
			// title.
			get{ return (ViewState["EditPopupTitle"]==null)? Localization.GetString("ALResource", TenantName, "Edit_Record_Shared") : (string)ViewState["EditPopupTitle"];}
			set{ ViewState["EditPopupTitle"] = value;}
		}
		/// <summary>
		/// Gets\Sets the Width of the InBuilt Popup
		/// </summary>
		public int PopupWidth
		{
			// Built-in popups default to 600 wide and 400 high when no size is stored.
			get{ return (ViewState["PopupWidth"]==null)? 600 : (int)ViewState["PopupWidth"];}
			set{ ViewState["PopupWidth"] = value;}
		}
		/// <summary>
		/// Gets\Sets the Height of the InBuilt Popup
		/// </summary>
		public int PopupHeight
		{
			get{ return (ViewState["PopupHeight"]==null)? 400 : (int)ViewState["PopupHeight"];}
			set{ ViewState["PopupHeight"] = value;}
		}
		/// <summary>
		/// Gets\Sets the Path where the Temp Files are saved
		/// </summary>
		public string TempFilesPath
		{
			// This returns an empty string when unset, so callers must check for it before
			// building file paths.
			get{ return (ViewState["TempFilesPath"]==null)? String.Empty : (string)ViewState["TempFilesPath"];	}
			set{ ViewState["TempFilesPath"] = value;}
		}

		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public SourceType InputType
		{
			get
			{
				// When unset, Source is treated as a path to an XML file, not as inline XML.
				if(ViewState["InputType"]!=null)
					return (SourceType) ViewState ["InputType"];
				return SourceType.XMLPath;
			}
			set
			{
				// Only the two SourceType members, XMLPath (0) and InnerXML (1), are accepted. Any
				// other cast integer throws before view state is changed.
				if((int) value < 0 || (int) value > 1)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				ViewState["InputType"] = value;
			}
		}

		/// <summary>
		/// Get\Set the Path for Involing the listing Personalization
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string PersonalizationFilePath
		{
			// This is empty when no personalization file is configured.
			get{ if(ViewState["PersonalizationFilePath"]!=null) return ViewState ["PersonalizationFilePath"].ToString();  return String.Empty;}
			set{ViewState["PersonalizationFilePath"] = value;}
		}


		/// <summary>
		/// Get\Set a string which is used to determine the culture information
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string CultureInformation
		{
			// When unset, this follows the UI culture of the thread serving the request, so it can
			// differ from one request to the next.
			get{ if(ViewState["CultureInformation"]!=null) return ViewState ["CultureInformation"].ToString();  return Thread.CurrentThread.CurrentUICulture.ToString();}
			set{ViewState["CultureInformation"] = value;}
		}		
		#endregion XULPath Ends
		/// <summary>
		/// Get\Set the Source(XML Path or InnerXML) of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string Source
		{
			get
			{
				if(ViewState["Source"]!=null)
				{
					// Reading Source is not side-effect free. When NumberOfRows holds a positive
					// count, UpdateSourceXML runs before the stored XML is returned, so the caller
					// gets the source after that update. NumberOfRows is cast to string first, so
					// it must be stored as a string. When it is missing, Convert.ToInt32 of a null
					// string gives 0 and the update is skipped.
					if(Convert.ToInt32((string) ViewState["NumberOfRows"])>0)
					{
						UpdateSourceXML("Source");
					}
					// This returns whatever view state holds after the update above. With no
					// Source in view state the getter returns an empty string and does not touch
					// NumberOfRows.
					return ViewState ["Source"].ToString();
				}
				return String.Empty;
			}
			set
			{
				// Storing the new value also raises IsSourceUpdated, so later code in the same
				// request can tell the source was replaced rather than restored from view state.
				ViewState["Source"]=value;
				IsSourceUpdated = true;

				// On a postback the child controls were already built from the old source.
				// Clearing ChildControlsCreated and calling EnsureChildControls rebuilds them from
				// the new value at once. Without this the page would render the previous records
				// until the next request. On the first request nothing is rebuilt here, because
				// the normal lifecycle builds the controls later.
				if(this.Page != null && this.Page.IsPostBack)
				{
					this.ChildControlsCreated = false;
					EnsureChildControls();
				}
			}
		}
		/// <summary>
		/// Get\Set the Exported CurrentPage of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		private int CurrentPage
		{
			// The page number is kept in view state and parsed back from text, so it survives
			// postbacks. Paging starts at 1 when nothing is stored.
			get{ if(ViewState["CurrentPage"]!=null) return Int32.Parse (ViewState ["CurrentPage"].ToString());  return 1;}
			set{ViewState["CurrentPage"] = value;}
		}
		

		/// <summary>
		/// Get\Set the Exported FirstIteratorText of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string FirstIteratorText
		{
			// The iterator labels fall back to tenant-localized text, with the English word as the
			// last resort. The same pattern applies to Next, Previous and Last.
			get{ if(ViewState["FirstIteratorText"]!=null) return ViewState ["FirstIteratorText"].ToString();  return Localization.GetString("ALResource", TenantName, "First_Iterator_Shared", "First");}
			set{ViewState["FirstIteratorText"] = value;}
		}
		/// <summary>
		/// Get\Set the Exported NextIteratorText of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string NextIteratorText
		{
			get{ if(ViewState["NextIteratorText"]!=null) return ViewState ["NextIteratorText"].ToString();  return Localization.GetString("ALResource", TenantName, "Next_Iterator_Shared", "Next");}
			set{ViewState["NextIteratorText"] = value;}
		}
		/// <summary>
		/// Get\Set the Exported PreviousIteratorText of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string PreviousIteratorText
		{
			get{ if(ViewState["PreviousIteratorText"]!=null) return ViewState ["PreviousIteratorText"].ToString();  return Localization.GetString("ALResource", TenantName, "Prev_Iterator_Shared", "Previous");}
			set{ViewState["PreviousIteratorText"] = value;}
		}
		/// <summary>
		/// Get\Set the Exported LastIteratorText of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public string LastIteratorText
		{
			get{ if(ViewState["LastIteratorText"]!=null) return ViewState ["LastIteratorText"].ToString();  return Localization.GetString("ALResource", TenantName, "Last_Iterator_Shared", "Last");}
			set{ViewState["LastIteratorText"] = value;}
		}
		/// <summary>
		/// Get\Set the Exported EnableIterators of the Listing
		/// </summary>
		[
			Bindable(true),
			Localizable(true),
			Category("Appearance"),
			DefaultValue("")
		]
		public bool EnableIterators
		{
			get
			{
				// Iterators are shown by default. The stored value is parsed from its text form,
				// so anything stored here must print as "True" or "False".
				if(ViewState["EnableIterators"]!=null) return bool.Parse (ViewState ["EnableIterators"].ToString());  return true;
			}
			set{ViewState["EnableIterators"] = value;}
		}
		#endregion Properties
	}
}
