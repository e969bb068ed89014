/*
 * Lists the current user's projects with name, right and creation-date filters, server-side
 * paging, column sorting and a PDF export. The filters, sort and page number are kept in a session
 * TProjectSearchField, which is written back in Page_Unload, so a return from the view or edit
 * page can restore the last search. getSqlQuery builds either a count query or a select query from
 * that object and from the sort in view state. bindGrid runs the count to size the grid and then
 * loads only the current page. Row commands set FProjectID or FDBFunction and call
 * Server.Transfer, and the target page reads them through the public properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Root.Reports;

namespace BugBye
{
	public class TProjectsList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox edName;
		protected System.Web.UI.WebControls.DropDownList cbRight;
		protected System.Web.UI.WebControls.DropDownList cbCreationDate;
		protected System.Web.UI.WebControls.TextBox edCreationDateFrom;
		protected System.Web.UI.WebControls.TextBox edCreationDateTo;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCreate;
		protected System.Web.UI.WebControls.DataGrid grProject;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.DataSet dsData;
		protected System.Web.UI.WebControls.Button btPrint;

		/// <summary>
		/// Loaded from session on every request and stored back in Page_Unload, so changes made by
		/// any handler are kept.
		/// </summary>
		private TGeneral.TProjectSearchField stProjectSearchField;
		private TGeneral.TUser stUser;
		/// <summary>
		/// Set just before Server.Transfer so the target page can read them from Context.Handler.
		/// </summary>
		private string FProjectID;
		private string FDBFunction;

		public string ProjectID
		{
			get { return this.FProjectID; }
		}

		public string DBFunction
		{
			get { return this.FDBFunction; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			stProjectSearchField = (TGeneral.TProjectSearchField)Session["PROJECTSEARCHFIELD"];
			stUser = (TGeneral.TUser)Session["USER"];
		
			if (!this.Page.IsPostBack)
			{
				TGeneral.dbOpenConnection(ref this.dbConn);
				try
				{
					// The first row comes from bb_app and the rest from bb_userright; UNION ALL
					// requires bb_userright to have exactly two columns in this order.
					daData.SelectCommand.CommandText = "SELECT textvalue AS rightid, description FROM bb_app WHERE appid = '1' UNION ALL SELECT * FROM bb_userright";
					daData.Fill(this.dsData, "RIGHT");
					try
					{
						this.cbRight.DataBind();
					}
					finally
					{
						this.dsData.Tables["RIGHT"].Clear();
					}
						
					// The page name is the list itself only when the request was made to this
					// page; after a transfer back, it is the name of the calling page.
					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "PROJECTSLIST.ASPX")
					{
						stProjectSearchField.CreationDateFrom = "";
						stProjectSearchField.CreationDateTo = "";
						stProjectSearchField.CreationDateRangeType = "";
						stProjectSearchField.Name = "";
						stProjectSearchField.LevelID = "";
						stProjectSearchField.Search = false;
					
						this.ViewState["SORTFIELD"] = "";
						this.ViewState["SORTORDER"] = "";
					}
					else if (stProjectSearchField.Search)
					{
						// Restores the form and the grid from the last search; bindGrid "B"
						// recounts and clamps the saved page.
						cbRight.SelectedIndex = cbRight.Items.IndexOf(cbRight.Items.FindByValue(stProjectSearchField.LevelID));
						edName.Text = stProjectSearchField.Name;
						edCreationDateFrom.Text = stProjectSearchField.CreationDateFrom;
						edCreationDateTo.Text = stProjectSearchField.CreationDateTo;
						cbCreationDate.SelectedIndex = cbCreationDate.Items.IndexOf(cbCreationDate.Items.FindByValue(stProjectSearchField.CreationDateRangeType));
					
						this.ViewState["SORTFIELD"] = stProjectSearchField.SortExpressions;
						this.ViewState["SORTORDER"] = stProjectSearchField.SortOrder;
						grProject.CurrentPageIndex = stProjectSearchField.PageNumber;
					
						bindGrid("B", this.ViewState["SORTFIELD"].ToString());
					
						btPrint.Enabled = true;
					}
					else
					{
						this.ViewState["SORTFIELD"] = "";
						this.ViewState["SORTORDER"] = "";
					}

					// Runs on both branches once the dropdowns are filled.
					setButton();
				}
				finally
				{
					dbConn.Close();
				}
			}
		}
		/// <summary>
		/// Runs on every request, postbacks included.
		/// </summary>
		private void Page_Unload(object sender, System.EventArgs e)
		{
			Session["PROJECTSEARCHFIELD"] = stProjectSearchField;
		}

		#region Codice generato da Progettazione Web Form

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{
			this.dsData = new System.Data.DataSet();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
			this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
			this.grProject.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grProject_ItemCreated);
			this.grProject.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grProject_ItemCommand);
			this.grProject.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grProject_PageIndexChanged);
			this.grProject.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grProject_SortCommand);
			this.grProject.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grProject_ItemDataBound);
			// 
			// daData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.cmDataSelect.Connection = this.dbConn;
			this.daData.SelectCommand = this.cmDataSelect;
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
		#endregion

		/// <summary>
		/// Copies the form into the session criteria, so the PDF and later restores use what was
		/// searched, not unsubmitted edits.
		/// </summary>
		private void btSearch_Click(object sender, System.EventArgs e)
		{	
			stProjectSearchField.CreationDateFrom = edCreationDateFrom.Text;
			stProjectSearchField.CreationDateRangeType = cbCreationDate.SelectedItem.Value;
			stProjectSearchField.CreationDateTo = edCreationDateTo.Text;
			stProjectSearchField.LevelID = cbRight.SelectedItem.Value;
			stProjectSearchField.Name = edName.Text;
			stProjectSearchField.Search = true;
					    
			btPrint.Enabled = true;
					    
			// "S" resets to page 0 and keeps the stored sort.
			bindGrid("S","");
		}

		private void btCreate_Click(object sender, System.EventArgs e)
		{
			// "A" is exposed through DBFunction to the edit page.
			FDBFunction = "A";
			Server.Transfer("ProjectEdit.aspx");
		}
		
		private void btPrint_Click(object sender, System.EventArgs e)
		{
			// The export uses the saved criteria and sort with no paging, so every matching row is
			// printed.
			PDFList listToPdf = new PDFList("PROJECTS LIST");
			
			listToPdf.AddCol("ID","PROJECTID",27.3,0,false);
			listToPdf.AddCol("NAME","NAME",200,0,false);
			listToPdf.AddCol("CREATION DATE","CREATIONDATE",60,0.5,true);
			
			daData.SelectCommand.CommandText = getSqlQuery("S","","S");
			// The connection stays open only for the Fill; building the PDF needs no database.
			TGeneral.dbOpenConnection(ref this.dbConn);
			try { daData.Fill(this.dsData,"PROJECTSLIST"); } finally { dbConn.Close(); }
			try
			{ 
				listToPdf.CreateGrid(this.dsData.Tables["PROJECTSLIST"]);
				RT.ResponsePDF(listToPdf.getPDF(),Response);
			}					
			finally
			{
				this.dsData.Tables["PROJECTSLIST"].Clear();
			}
		}
		
		private void grProject_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// "P" skips the count query and relies on the grid's current VirtualItemCount.
			grProject.CurrentPageIndex = e.NewPageIndex;
			bindGrid("P",this.ViewState["SORTFIELD"].ToString());
		}

		private void grProject_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// "O" switches the direction when the same column is clicked again and uses ascending
			// for a new column; the page index is left as it is.
			bindGrid("O",e.SortExpression);
		}

		private void grProject_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			System.Web.UI.WebControls.Image sortImage = new System.Web.UI.WebControls.Image();
			
			if (e.Item.ItemType == ListItemType.Header)
			{
				for (int i=0; i < grProject.Columns.Count; i++)
				{
					// Matching is done on the whole stored expression, marker included, such as
					// "p.projectid #", so column SortExpressions must use that same form.
					if (this.ViewState["SORTFIELD"].ToString() == grProject.Columns[i].SortExpression)
					{
						if (this.ViewState["SORTORDER"].ToString() == "DESC")
							sortImage.ImageUrl = "images/SortDesc.Gif";
						else
							sortImage.ImageUrl = "images/SortAsc.Gif";

						grProject.Columns[i].HeaderStyle.CssClass = "SelectedHeader";
						e.Item.Cells[i].Controls.Add(sortImage);
					}
					else
						grProject.Columns[i].HeaderStyle.CssClass = "Header";
				}
			}

			if (e.Item.ItemType == ListItemType.Pager)
			{
				TableCell pagerCell;
				Label pageLabel;
				
				// The code treats any Label in the pager cell as the current page number and
				// styles it.
				pagerCell = (TableCell)e.Item.Controls[0];
			
				pagerCell.Controls.AddAt(0, new LiteralControl(" Page Numbers: "));
				for (int i = 0; i < pagerCell.Controls.Count; i++)
				{
					if (pagerCell.Controls[i] is Label)
					{
						pageLabel = (Label)pagerCell.Controls[i];
						pageLabel.CssClass = "CurrentPage";
					}
				}
			}
		}
		
		private void grProject_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "lkView" || e.CommandName == "lkEdit")
			{
				// The project id is taken from the text of the second cell.
				this.FProjectID = e.Item.Cells[1].Text;
				
				if (e.CommandName == "lkView")
					Server.Transfer("ProjectView.aspx");
				else
				{
					this.FDBFunction = "E";	
					Server.Transfer("ProjectEdit.aspx");
				}
			}
		}
		
		private void grProject_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Uses the same "0" test as the view page: when the third cell is not "0", the fourth
			// control in the first cell is hidden.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
				if (e.Item.Cells[2].Text != "0")
					e.Item.Cells[0].Controls[3].Visible = false;
		}

		#region Funzioni Private

		/// <summary>
		/// AFrom is "S" for a search, "B" for a restore, "P" for a page change or "O" for a sort;
		/// only "S" and "B" run the count. The connection is always closed on exit, even when
		/// Page_Load opened it.
		/// </summary>
		private void bindGrid(string AFrom, string ASortField)
		{
			if (this.dbConn.State == ConnectionState.Closed) TGeneral.dbOpenConnection(ref this.dbConn);
			try
			{	
				if (AFrom == "S" || AFrom == "B")
				{
					daData.SelectCommand.CommandText = getSqlQuery("C",ASortField,AFrom);
					grProject.VirtualItemCount = Convert.ToInt32(daData.SelectCommand.ExecuteScalar());
					if (AFrom == "S") grProject.CurrentPageIndex = 0; else
					{
						// Clamps the saved page to the last page, (count-1)/PageSize. For example,
						// 25 rows at 10 per page give 24/10 = 2, so a saved page 5 becomes 2. With
						// 0 rows, -1/10 truncates to 0.
						if ((grProject.VirtualItemCount - 1) / grProject.PageSize < stProjectSearchField.PageNumber)
							grProject.CurrentPageIndex = (grProject.VirtualItemCount - 1) / grProject.PageSize;
						else
							grProject.CurrentPageIndex = stProjectSearchField.PageNumber;
					}
				}
					
				daData.SelectCommand.CommandText = getSqlQuery("S", ASortField, AFrom);
				// The adapter reads the full result and keeps only the rows of this page; for
				// example, page 2 with size 10 keeps rows 20 to 29.
				daData.Fill(this.dsData, grProject.CurrentPageIndex * grProject.PageSize, grProject.PageSize, "PROJECT");
				try
				{
					grProject.DataBind();
						
					if (grProject.PageCount == 1)
						grProject.PagerStyle.Visible = false;
					else
						grProject.PagerStyle.Visible = true;

					// Saves the page that is actually shown so a restore returns to it.
					stProjectSearchField.PageNumber = grProject.CurrentPageIndex;
				}
				finally
				{
					this.dsData.Tables["PROJECT"].Clear();
				}					    
			}
			finally
			{
				dbConn.Close();
			}
		}

		/// <summary>
		/// AQueryType "S" builds the row select with ORDER BY; any other value builds a count with
		/// no ORDER BY. Both apply the same filters.
		/// </summary>
		private string getSqlQuery(string AQueryType, string ASortExpression, string AFrom)
		{
			string sqlString;
					    
			if (AQueryType == "S") // Select
				sqlString = "SELECT p.projectid, name, creationdate, up.rightid FROM bb_project p, bb_userproject up WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' AND p.projectid = up.projectid ";
			else //count
				sqlString = "SELECT COUNT(*) FROM bb_project p, bb_userproject up WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' AND p.projectid = up.projectid ";
					    
			if (stProjectSearchField.Name != "") sqlString = sqlString + "AND name LIKE '%" + stProjectSearchField.Name.Replace("'", "''") + "%' ";
			if (stProjectSearchField.LevelID != "") sqlString = sqlString + "AND up.rightid = '" + stProjectSearchField.LevelID.Replace("'", "''") + "'";
			
			// Dates typed as dd/mm/yyyy are rearranged by Substring into yyyymmdd for the
			// comparison, so input shorter than ten characters throws. "A" means from, "B" means
			// up to and "W" means between both dates; any other type adds no condition.
			if (stProjectSearchField.CreationDateFrom != "")
			{
				if (stProjectSearchField.CreationDateRangeType == "A")
					sqlString = sqlString + "AND creationdate >= '" + stProjectSearchField.CreationDateFrom.Substring(6,4).Replace("'", "''") + stProjectSearchField.CreationDateFrom.Substring(3,2).Replace("'", "''") + stProjectSearchField.CreationDateFrom.Substring(0,2).Replace("'", "''") + "' ";
				if (stProjectSearchField.CreationDateRangeType == "B")
					sqlString = sqlString + "AND creationdate <= '" + stProjectSearchField.CreationDateFrom.Substring(6,4).Replace("'", "''") + stProjectSearchField.CreationDateFrom.Substring(3,2).Replace("'", "''") + stProjectSearchField.CreationDateFrom.Substring(0,2).Replace("'", "''") + "' ";
				if (stProjectSearchField.CreationDateRangeType == "W")
					sqlString = sqlString + "AND creationdate BETWEEN '" + stProjectSearchField.CreationDateFrom.Substring(6,4).Replace("'", "''") + stProjectSearchField.CreationDateFrom.Substring(3,2).Replace("'", "''") + stProjectSearchField.CreationDateFrom.Substring(0,2).Replace("'", "''") + "' AND '" + stProjectSearchField.CreationDateTo.Substring(6,4).Replace("'", "''") + stProjectSearchField.CreationDateTo.Substring(3,2).Replace("'", "''") + stProjectSearchField.CreationDateTo.Substring(0,2).Replace("'", "''") + "' ";
			}
								    
			if (AQueryType == "S")
			{
				// With no stored sort, the default is project id ascending. "#" marks where the
				// direction is inserted later.
				if (this.ViewState["SORTFIELD"].ToString() == "")
				{
					sqlString = sqlString + "ORDER BY p.projectid ASC";
					this.ViewState["SORTFIELD"] = "p.projectid #";
					this.ViewState["SORTORDER"] = "ASC";
				}
				else if (AFrom == "O")
					    if (this.ViewState["SORTFIELD"].ToString() == ASortExpression)
					    {
					    	if (this.ViewState["SORTORDER"].ToString() == "ASC")
					    	{
					    		sqlString = sqlString + "ORDER BY " + ASortExpression.Replace("#", " DESC");
					    		this.ViewState["SORTORDER"] = "DESC";
					    	}
					    	else
					    	{
					    		sqlString = sqlString + "ORDER BY " + ASortExpression.Replace("#", " ASC");
					    		this.ViewState["SORTORDER"] = "ASC";
					    	}
					    }
					    else
					    {
					    	sqlString = sqlString + "ORDER BY " + ASortExpression.Replace("#", " ASC");
					    	this.ViewState["SORTFIELD"] = ASortExpression;
					    	this.ViewState["SORTORDER"] = "ASC";
					    }
				else
				{
					// An empty ASortExpression falls back to the stored field, with "#" replaced
					// by the stored direction.
					if (ASortExpression == "")
						sqlString = sqlString + "ORDER BY " + this.ViewState["SORTFIELD"].ToString().Replace("#", this.ViewState["SORTORDER"].ToString());
					else
						sqlString = sqlString + "ORDER BY " + ASortExpression.Replace("#", this.ViewState["SORTORDER"].ToString());
				}
				
				// Mirrors the sort into the session object so a restore can rebuild the same
				// order.
				stProjectSearchField.SortExpressions = this.ViewState["SORTFIELD"].ToString();
				stProjectSearchField.SortOrder = this.ViewState["SORTORDER"].ToString();
			}
					    
			return(sqlString);
		}

		private void setButton()
		{
			// Only the value "N" hides Create.
			if (stUser.Administrator == "N")
				btCreate.Visible = false;
		}

		#endregion

		/// <summary>
		/// Passes the date string to formatDate and upper-cases the result.
		/// </summary>
		public string FormatUserDate(string ADate)
		{
			return(TGeneral.formatDate(ADate, false).ToUpper());
		}

	}
}
