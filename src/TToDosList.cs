using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Root.Reports;

namespace BugBye
{
	/// <summary>
	/// Summary description for TToDosList.
	/// </summary>
	public class TToDosList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox edTitle;
		protected System.Web.UI.WebControls.DropDownList cbStatus;
		protected System.Web.UI.WebControls.DropDownList cbProject;
		protected System.Data.DataSet dsData;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCreate;
		protected System.Web.UI.WebControls.DataGrid grToDo;
		protected System.Web.UI.WebControls.Button btPrint;

		// Local globals
		private TGeneral.TToDoSearchField stToDoSearchField;
		private TGeneral.TUser stUser;
		private string FToDoID;

		/// <summary>
		/// grToDo_ItemCommand sets this just before Server.Transfer, and the view and edit pages
		/// read it through Context.Handler. On any other request it is unset.
		/// </summary>
		public string ToDoID
		{
			get
			{
				return FToDoID;
			}
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			stToDoSearchField = (TGeneral.TToDoSearchField)Session["TODOSEARCHFIELD"];
			stUser = (TGeneral.TUser)Session["USER"];

			if (!Page.IsPostBack)
			{
				TGeneral.dbOpenConnection(ref dbConn); 
				try
				{
					loadCombo();
					// After Server.Transfer the URL still names the sending page. This test is
					// therefore true when the list was requested directly and false when another
					// page transferred here.
					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "TODOSLIST.ASPX")
					{
						// First time we access the todo list
						stToDoSearchField.ProjectID = "0";
						stToDoSearchField.StatusID = "";
						stToDoSearchField.Title = "";
						stToDoSearchField.Search = false;
						ViewState["SORTFIELD"] = "";
						ViewState["SORTORDER"] = "";
					}
					else if (stToDoSearchField.Search)
					{
						// This branch runs when the user comes back from another page after a
						// search. It restores the controls, the sort and the page, then rebinds
						// with "B" so bindGrid can pull the saved page back within the current row
						// count.
						cbProject.SelectedIndex = cbProject.Items.IndexOf(cbProject.Items.FindByValue(stToDoSearchField.ProjectID));
						cbStatus.SelectedIndex = cbStatus.Items.IndexOf(cbStatus.Items.FindByValue(stToDoSearchField.StatusID));
						edTitle.Text = stToDoSearchField.Title;
						ViewState["SORTFIELD"] = stToDoSearchField.SortExpressions;
						ViewState["SORTORDER"] = stToDoSearchField.SortOrder;
						grToDo.CurrentPageIndex = stToDoSearchField.PageNumber;
						btPrint.Enabled = true;
						bindGrid("B", ViewState["SORTFIELD"].ToString());
					}
					else
					{
						ViewState["SORTFIELD"] = "";
						ViewState["SORTORDER"] = "";
					}
				}
				finally
				{
					dbConn.Close();
				}
			}
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
			// Writes the criteria object back to the session at the end of every request, so the
			// next load and any returning transfer see the latest search, sort and page.
			Session["TODOSEARCHFIELD"] = stToDoSearchField;
		}
		
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dsData = new System.Data.DataSet();
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
			this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
			this.grToDo.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grToDo_ItemCreated);
			this.grToDo.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grToDo_ItemCommand);
			this.grToDo.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grToDo_PageIndexChanged);
			this.grToDo.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grToDo_SortCommand);
			this.grToDo.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grToDo_ItemDataBound);
			// 
			// dsData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			// 
			// daData
			// 
			this.daData.SelectCommand = this.cmDataSelect;
			// 
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}

		private void btSearch_Click(object sender, System.EventArgs e)
		{
			// The form is copied into the session criteria before binding because getSqlQuery
			// builds its WHERE clause from those fields, not from the controls.
			stToDoSearchField.ProjectID = cbProject.SelectedItem.Value;
			stToDoSearchField.StatusID = cbStatus.SelectedItem.Value;
			stToDoSearchField.Title = edTitle.Text;
			stToDoSearchField.Search = true;
			btPrint.Enabled = true;
			grToDo.Visible = true;
			// "S" counts the matches and restarts at page 0. The empty sort argument keeps the
			// stored sort order.
			bindGrid("S", "");
		}

		private void btCreate_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ToDoCreate.aspx");
		}

		private void btPrint_Click(object sender, System.EventArgs e)
		{
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				// The PDF uses the same query as the grid but is filled without paging, so it
				// holds every matching row. Query type "S" also makes getSqlQuery reapply the
				// stored sort.
				PDFList pList = new PDFList("TODO LIST");
				pList.AddCol("ID", "TODOID", 27.3, 0, false);
				pList.AddCol("TITLE", "TITLE", 200, 0, false);
				pList.AddCol("STATUS", "STATUS", 60, 0.5, false);
				daData.SelectCommand.CommandText = getSqlQuery("S", "", "S");
				daData.Fill(dsData, "TODOSLIST");
				try
				{
					pList.CreateGrid(dsData.Tables["TODOSLIST"]);
					RT.ResponsePDF(pList.getPDF(), Response);
				}
				finally
				{
					// The table is cleared in finally because the next Fill into the same table
					// name would add to the rows already there.
					dsData.Tables["TODOSLIST"].Clear();
				}
			}
			finally
			{
				dbConn.Close();
			}
		}

		private void grToDo_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// DataItem is null for header, footer and pager rows, which carry no record.
			if (e.Item.DataItem != null)
			{
				DataRowView dr = (DataRowView)e.Item.DataItem;
				// Status "2" marks a closed to-do. On such rows the fourth control of the first
				// cell is hidden, matching the hidden Edit button on the view page.
				if (dr["TODOSTATUSID"].ToString() == "2")
					e.Item.Cells[0].Controls[3].Visible = false;
			}
		}

		private void grToDo_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			grToDo.CurrentPageIndex = e.NewPageIndex;
			// "P" skips the count query, so it relies on the VirtualItemCount kept from the
			// previous bind and on the stored sort field.
			bindGrid("P", ViewState["SORTFIELD"].ToString());
		}

		private void grToDo_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// "O" makes getSqlQuery flip the direction when the same column is clicked again, or
			// start ascending on a new column.
			bindGrid("O", e.SortExpression);
		}

		private void grToDo_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "lkView" || e.CommandName == "lkEdit")
			{
				FToDoID = e.CommandArgument.ToString();
				if (e.CommandName == "lkView")
					Server.Transfer("ToDoView.aspx");
				else
					Server.Transfer("ToDoEdit.aspx");
			}
		}

		private void grToDo_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Pager)
			{
				TableCell pagerCell = (TableCell) e.Item.Controls[0];
				// Adds a caption at the front of the numeric pager. The loop then styles the Label
				// that the pager uses for the current page number.
				pagerCell.Controls.AddAt(0, new LiteralControl(" Page Numbers: "));
				for (int i = 0; i < pagerCell.Controls.Count; i++)
				{
					if (pagerCell.Controls[i] is Label) 
					{
						Label currentPage = (Label) (pagerCell.Controls[i]);
						currentPage.CssClass = "CurrentPage";
					}
				}
			}
		}
		
		/// <summary>
		/// Fills the two search combos, each from a query that puts a catch-all row first. A bb_app
		/// row heads the user's projects, and an empty statusid with the text "&lt;All&gt;" heads
		/// the statuses, which matches getSqlQuery's no-status-filter test. Each table is cleared
		/// after binding because the DataSet is reused and Fill would add to it.
		/// </summary>
		private void loadCombo()
		{
			// Load search combos
			daData.SelectCommand.CommandText = "SELECT numvalue AS projectid, " +
											   "description AS name " +
											   "FROM bb_app " +
											   "WHERE appid = '1' " +
											   "UNION ALL " +
											   "SELECT p.projectid, p.name " +
											   "FROM bb_project p, " +
											   "     bb_userproject up " +
											   "WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' " +
											   "AND   p.projectid = up.projectid";
			// Only projects linked to the current user through bb_userproject follow the catch-all
			// row.
			daData.Fill(dsData, "PROJECTSLIST");
			try
			{
				cbProject.DataBind();
			}
			finally
			{
				dsData.Tables["PROJECTSLIST"].Clear();
			}

			daData.SelectCommand.CommandText = "SELECT '' AS statusid, " +
											   "'<All>' AS description " +
											   "FROM bb_app " +
											   "UNION ALL " +
											   "SELECT * " +
											   "FROM bb_todostatus";
			daData.Fill(dsData, "STATUS");
			try
			{
				cbStatus.DataBind();
			}
			finally
			{
				dsData.Tables["STATUS"].Clear();
			}
		}

		/// <summary>
		/// AFrom says where the refresh comes from: "S" is a new search, "B" a return from another
		/// page, "P" a page change and "O" a sort click. Only "S" and "B" run the count query. The
		/// method opens the connection if it is closed and closes it at the end.
		/// </summary>
		private void bindGrid(string AFrom, string ASortField)
		{
			if (dbConn.State == System.Data.ConnectionState.Closed)
				TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				if (AFrom == "S" || AFrom == "B")
				{
					// Find out how many items are in the data source, and adjust the GridPage CurrentPageIndex:
					daData.SelectCommand.CommandText = getSqlQuery("C", ASortField, AFrom);
					grToDo.VirtualItemCount = System.Convert.ToInt32(daData.SelectCommand.ExecuteScalar());
					if (AFrom == "S")
						grToDo.CurrentPageIndex = 0;
					else
					{
						// This is the index of the last page. With PageSize 10, 25 rows give
						// (25-1)/10 = 2, and 0 rows give -1/10 = 0 because integer division
						// truncates toward zero. A saved page past the end is pulled back to it.
						int totalPage = (grToDo.VirtualItemCount - 1) / grToDo.PageSize;
						if (totalPage < stToDoSearchField.PageNumber)
							grToDo.CurrentPageIndex = totalPage;
						else
							grToDo.CurrentPageIndex = stToDoSearchField.PageNumber;
					}
				}
				
				daData.SelectCommand.CommandText = getSqlQuery("S", ASortField, AFrom);
				// Fetches only the current page. Page 2 with PageSize 10 starts at record 20 and
				// takes at most 10 rows, which the grid shows as one page of VirtualItemCount.
				daData.Fill(dsData, grToDo.CurrentPageIndex * grToDo.PageSize, grToDo.PageSize, "TODOSLIST");
				try
				{
					grToDo.DataBind();
					if (grToDo.PageCount == 1)
						grToDo.PagerStyle.Visible = false;
					else
						grToDo.PagerStyle.Visible = true;
					// The page is saved so that a later return with "B" reopens the same page.
					stToDoSearchField.PageNumber = grToDo.CurrentPageIndex; //<-- PAY ATTENTION IN TERM OF RETRANSFER
				}
				finally
				{
					dsData.Tables["TODOSLIST"].Clear();
				}
			}
			finally
			{
				dbConn.Close();
			}
		}

		/// <summary>
		/// Builds either the row query ("S") or a COUNT query (any other type) with the same joins
		/// and filters, so the count and the page describe the same rows. Rows are limited to the
		/// current user. For "S" it also decides the ORDER BY and records the sort in view state
		/// and in the session criteria.
		/// </summary>
		private string getSqlQuery(string AQueryType, string ASortExpression, string AFrom)
		{
			string sqSql;
			
			if (AQueryType == "S")
				sqSql = "SELECT t.todoid, " +
						"       t.title, " +
						"       t.projectid, " +
						"       p.name AS project, " +
						"       t.todostatusid, " +
						"       s.description AS status ";
			else
				sqSql = "SELECT COUNT(*) ";
			
			sqSql = sqSql + "FROM bb_todo t, " +
							"     bb_todostatus s, " +
							"     bb_project p " +
							"WHERE t.projectid = p.projectid " +
							"AND   t.todostatusid = s.todostatusid " +
							"AND   t.userid = '" + stUser.UserID.Replace("'", "''") + "' ";

			if (stToDoSearchField.ProjectID != "0")
				sqSql = sqSql + "AND t.projectid = " + System.Convert.ToInt32(stToDoSearchField.ProjectID) + " ";
			if (stToDoSearchField.StatusID != "")
				sqSql = sqSql + "AND t.todostatusid = '" + stToDoSearchField.StatusID.Replace("'", "''") + "' ";
			if (stToDoSearchField.Title != "")
				sqSql = sqSql + "AND t.title LIKE '%" + stToDoSearchField.Title.Replace("'", "''") + "%' ";

			if (AQueryType == "S")
			{
				if (ViewState["SORTFIELD"].ToString() == "")
				{
					sqSql = sqSql + "ORDER BY t.todoid ASC";
					ViewState["SORTFIELD"] = "t.todoid #";
					ViewState["SORTORDER"] = "ASC";
				}
				else if (AFrom == "O")
					if (ViewState["SORTFIELD"].ToString() == ASortExpression)
						if (ViewState["SORTORDER"].ToString() == "ASC")
						{
							// Clicking the current column again while it is ascending flips it:
							// "t.title #" becomes "t.title  DESC".
							sqSql = sqSql + "ORDER BY " + ASortExpression.Replace("#", " DESC");
							ViewState["SORTORDER"] = "DESC";
						}
						else
						{
							sqSql = sqSql + "ORDER BY " + ASortExpression.Replace("#", " ASC");
							ViewState["SORTORDER"] = "ASC";
						}
					else
					{
						// A different column starts ascending and becomes the stored sort field.
						sqSql = sqSql + "ORDER BY " + ASortExpression.Replace("#", " ASC");
						ViewState["SORTFIELD"] = ASortExpression;
						ViewState["SORTORDER"] = "ASC";
					}
				else
					if (ASortExpression == "")
						sqSql = sqSql + "ORDER BY " + ViewState["SORTFIELD"].ToString().Replace("#", ViewState["SORTORDER"].ToString());
					else
						sqSql = sqSql + "ORDER BY " + ASortExpression.Replace("#", ViewState["SORTORDER"].ToString());

				stToDoSearchField.SortExpressions = ViewState["SORTFIELD"].ToString();
				stToDoSearchField.SortOrder = ViewState["SORTORDER"].ToString();
			}
			
			return sqSql;
		}

		private void checkInput()
		{
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "TODOCREATE.ASPX" &&
				TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "TODOEDIT.ASPX" &&
				TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "TODOVIEW.ASPX")
				throw new TGeneral.ESecurityError();
		}
	}
}
