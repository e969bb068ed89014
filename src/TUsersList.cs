/*
 * Administrator page for searching users, with custom paging and sortable columns over a DataGrid.
 * Page_Load takes the search state from Session["USERSEARCHFIELD"], and Page_Unload writes it back
 * on every request, so criteria, sort and page number survive a Server.Transfer to UserEdit.aspx
 * or UserView.aspx and the return. bindGrid runs a COUNT query to set VirtualItemCount and then
 * fills only the rows of the current page, with both queries built by getSqlQuery. The sort column
 * and direction live in ViewState as an expression such as "userid #", where "#" is replaced by
 * ASC or DESC.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Microsoft.Web.UI.WebControls;

namespace BugBye {
	/// <summary>
	/// Summary description for TUsersList.
	/// </summary>
	public class TUsersList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.ImageButton imSearch;
		protected System.Web.UI.WebControls.Label lbSearchPanel;
		protected System.Web.UI.WebControls.TextBox edUserID;
		protected System.Web.UI.WebControls.TextBox edName;
		protected System.Web.UI.WebControls.DropDownList cbLevel;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCreate;
		protected System.Web.UI.WebControls.Panel pnSearch;
		protected System.Web.UI.WebControls.DataGrid grUser;
		protected System.Data.DataSet dsData;
		protected System.Data.OleDb.OleDbCommand daDataSelect;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbConnection dbConn;
		/// <summary>
		/// Set just before Server.Transfer so the target page can read it through Context.Handler,
		/// as UserView does. It is empty when creating a user.
		/// </summary>
		private String FUserID;
		/// <summary>
		/// "A" when sending to UserEdit.aspx to add a user, and "E" when opening an existing one.
		/// </summary>
		private String FDBFunction;
		private TGeneral.TUserSearchField stUserSearchField;
		private TGeneral.TUser stUser;

		public String UserID 
		{
			get { return FUserID; }
		}

		public String DBFunction 
		{
			get { return FDBFunction; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			stUserSearchField = (TGeneral.TUserSearchField)Session["USERSEARCHFIELD"];
			stUser = (TGeneral.TUser)Session["USER"];
			// Security, reset and restore happen only on the first request. Postbacks rely on
			// ViewState and the event handlers.
			if (!Page.IsPostBack) 
			{
				// Check if the current user has the autorization to use
				// this page
				checkSecurity();

				// A direct request for UsersList.aspx starts with empty criteria. After a
				// Server.Transfer the request path still names the calling page, as it does when
				// UserView's Back button returns here, so the saved search is restored instead.
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "USERSLIST.ASPX")
				{
					stUserSearchField.UserID = "";
					stUserSearchField.Name = "";
					stUserSearchField.Level = "";
					stUserSearchField.Search = false;
					ViewState["SORTFIELD"] = ""; 
					ViewState["SORTORDER"] = "";
				}
				else
				{
					// Check if a query have to be done
					if (stUserSearchField.Search)
					{
						// Assign the search field to the form controls
						edUserID.Text = stUserSearchField.UserID;
						edName.Text = stUserSearchField.Name;
						// If the saved level is not in the list, IndexOf returns -1 and no item is
						// selected.
						cbLevel.SelectedIndex = cbLevel.Items.IndexOf(cbLevel.Items.FindByValue(stUserSearchField.Level));
						ViewState["SORTFIELD"] = stUserSearchField.SortExpressions; 
						ViewState["SORTORDER"] = stUserSearchField.SortOrder;
						grUser.CurrentPageIndex = stUserSearchField.PageNumber;
						// Mode "B" counts again and clamps the saved page number, since the result
						// set may have shrunk in the meantime.
						bindGrid("B", ViewState["SORTFIELD"].ToString());
					}
					else
					{
						ViewState["SORTFIELD"] = ""; 
						ViewState["SORTORDER"] = "";
					}
				}
			}	
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
			// Written back on every unload so that changes made during this request, such as the
			// page number and sort, reach the next page through Session.
			Session["USERSEARCHFIELD"] = stUserSearchField;
		}

		private void btSearch_Click(object sender, System.EventArgs e)
		{
			// Assign the form controls value to the search field
			// structures
			stUserSearchField.UserID = edUserID.Text;
			stUserSearchField.Name = edName.Text;
			// The selected value is compared exactly against the administrator column. An empty
			// value means any level.
			stUserSearchField.Level = cbLevel.SelectedItem.Value;
			stUserSearchField.Search = true;
			// Launch the query and bind the datagrid to the result
			bindGrid("S", "");
		}

		private void btCreate_Click(object sender, System.EventArgs e)
		{
			// Set the variables to pass to the user details page
			FDBFunction = "A";
			FUserID = "";
			// Server.Transfer keeps this instance as Context.Handler, which is how the target page
			// reads UserID and DBFunction.
			Server.Transfer("UserEdit.aspx");
		}


		private void grUser_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			grUser.CurrentPageIndex = e.NewPageIndex;
			// Mode "P" skips the COUNT query and keeps the current sort.
			bindGrid("P", ViewState["SORTFIELD"].ToString());
		}

		private void grUser_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// Order the bind with the selected sorting
			bindGrid("O", e.SortExpression);
		}

		private void grUser_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			int i;
			System.Web.UI.WebControls.Image SortImage = new System.Web.UI.WebControls.Image();
			if (e.Item.ItemType == ListItemType.Header) {
				// Find the column with the sorting and change its color and style
				for (i = 0; i < grUser.Columns.Count; i++) {
					// Only the header whose SortExpression equals the stored sort field gets the
					// arrow image and the SelectedHeader class. All other headers are reset to the
					// Header class.
					if (ViewState["SORTFIELD"].ToString() == grUser.Columns[i].SortExpression) {
						if (ViewState["SORTORDER"].ToString() == "DESC") 
							SortImage.ImageUrl = "images/SortDesc.Gif";
						else
							SortImage.ImageUrl = "images/SortAsc.Gif";
						grUser.Columns[i].HeaderStyle.CssClass = "SelectedHeader";
						e.Item.Cells[i].Controls.Add(SortImage);
					} else {
						grUser.Columns[i].HeaderStyle.CssClass = "Header";
					}
				}
			}

			if (e.Item.ItemType == ListItemType.Pager) {
				// Add text to the left of the label with current page number and style the element
				TableCell objPageCell = (TableCell)e.Item.Controls[0];
				objPageCell.Controls.AddAt(0, new LiteralControl(" Page Numbers: "));
				for (i = 0; i < objPageCell.Controls.Count; i++) {
					if (objPageCell.Controls[i] is Label) {
						Label lblCurrent = (Label)objPageCell.Controls[i];
						lblCurrent.CssClass = "CurrentPage";
					}
				}
			}
		}


		private void grUser_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// If an button is pressed and a valid command is found, launch the selected user detail page
			if (e.CommandName == "lkView" || e.CommandName == "lkEdit") 
			{
				// The user ID is assumed to be in the second cell of the row, so this depends on
				// the order of the grid's columns.
				FUserID = e.Item.Cells[1].Text;
				FDBFunction = "E";
				if (e.CommandName == "lkView") Server.Transfer("UserView.aspx"); else Server.Transfer("UserEdit.aspx");
			} 
		}


		/// <summary>
		/// AFrom is "S" for a new search, "B" for a return with a saved search, "P" for a page
		/// change or "O" for a header click. Only "S" and "B" run the count. The connection is
		/// always closed in the finally block.
		/// </summary>
		private void bindGrid(String AFrom, String ASortField)
		{
			TGeneral.dbOpenConnection(ref dbConn);
			try {
				if (AFrom == "S" || AFrom == "B") 
				{
					//count the number of records
					daData.SelectCommand.CommandText = getSqlQuery("C", ASortField, AFrom);
					grUser.VirtualItemCount = Convert.ToInt32(daData.SelectCommand.ExecuteScalar());
					
					if (AFrom == "S")
						{
							grUser.CurrentPageIndex = 0;
						}
						else
						{
							// This is the last valid page index. With 25 rows and a PageSize of 10
							// it is 24 / 10 = 2, so a saved page of 5 becomes 2. With 0 rows it is
							// -1 / 10, which truncates to 0.
							int upbound = (grUser.VirtualItemCount - 1) / grUser.PageSize;
							if (upbound < stUserSearchField.PageNumber) 
								grUser.CurrentPageIndex = upbound;
							else
								grUser.CurrentPageIndex = stUserSearchField.PageNumber;
						}
				}

				//select records to be put in the grid
				daData.SelectCommand.CommandText = getSqlQuery("S", ASortField, AFrom);	
				// Fill skips CurrentPageIndex * PageSize rows of the full ordered result and keeps
				// at most PageSize rows. Page 2 with a size of 10 skips 20 rows and takes 10.
				daData.Fill(dsData, 
					grUser.CurrentPageIndex * grUser.PageSize,
					grUser.PageSize,
					"USERSLIST");
				try 
				{
					grUser.DataBind();
				} 
				finally 
				{
					// The table is cleared after binding so the next Fill does not append to the
					// rows of this page.
					dsData.Tables["USERSLIST"].Clear();
				}
				// Turn off the grid's paging user interface (UI) if there are enough 
				// records to display on only one page.
				if (grUser.PageCount == 1) grUser.PagerStyle.Visible = false; else grUser.PagerStyle.Visible = true;

				// Save the page number in the query structures
				stUserSearchField.PageNumber = grUser.CurrentPageIndex;
			} 
			finally 
			{
				// Reached even when the count, fill or bind throws.
				dbConn.Close();
			}
		}

		/// <summary>
		/// AQueryType "S" builds the SELECT for the grid, and any other value builds a COUNT. Only
		/// the "S" query gets ORDER BY and writes the sort back to ViewState and the search
		/// structure.
		/// </summary>
		private String getSqlQuery(String AQueryType, String ASortExpression, String AFrom) 
		{
			String SQL;

			// Creation of the Query
			if (AQueryType == "S") SQL = "SELECT userid, name, email, administrator FROM bb_user WHERE '1' = '1' "; else SQL = "SELECT COUNT(*) FROM bb_user WHERE 1 = 1 ";
			
			// Added the critera from the search panel

			if (stUserSearchField.UserID != "") SQL = SQL + "AND userid LIKE '" + stUserSearchField.UserID.Replace("'", "''") + "%' "; 
			// Each non-empty criterion adds an AND clause. User ID and name match as a prefix
			// through LIKE 'value%', and the level must equal the administrator column exactly.
			if (stUserSearchField.Name != "") SQL = SQL + "AND name LIKE '" + stUserSearchField.Name.Replace("'", "''") + "%' "; 
			if (stUserSearchField.Level != "") SQL = SQL + "AND administrator = '" + stUserSearchField.Level.Replace("'", "''") + "' ";

			// Add the sorting column
			if (ASortExpression != "") ASortExpression = checkSortExpression(ASortExpression);
			// Stored values are checked again: a field that matches no grid column falls back to
			// "userid #", and any order other than DESC becomes ASC.
			if (ViewState["SORTFIELD"].ToString() != "")
			{
				ViewState["SORTFIELD"] = checkSortExpression(ViewState["SORTFIELD"].ToString());
				ViewState["SORTORDER"] = checkSortOrder(ViewState["SORTORDER"].ToString());
			}

			if (AQueryType == "S") 
			{
				if (ViewState["SORTFIELD"].ToString() == "") 
				{
					SQL = SQL + "ORDER BY userid ASC";
					ViewState["SORTFIELD"] = "userid #";
					ViewState["SORTORDER"] = "ASC";
				} 
				else if (AFrom == "O")
				{
					// Clicking the column already sorted toggles the direction. With "name #"
					// stored as ASC, the query ends with "ORDER BY name DESC" and DESC is stored.
					// Clicking a different column always starts ascending.
					if (ViewState["SORTFIELD"].ToString() == ASortExpression)
					{
						if (ViewState["SORTORDER"].ToString() == "ASC") 
						{
							SQL = SQL + "ORDER BY " + ASortExpression.Replace("#", " DESC") ;
							ViewState["SORTORDER"] = "DESC";
						} 
						else 
						{
							SQL = SQL + "ORDER BY " + ASortExpression.Replace("#", " ASC");
							ViewState["SORTORDER"] = "ASC";
						}
					} 
					else 
					{
						SQL = SQL + "ORDER BY " + ASortExpression.Replace("#", " ASC");
						ViewState["SORTFIELD"] = ASortExpression;
						ViewState["SORTORDER"] = "ASC";
					}
				} 
				else 
				{
					if (ASortExpression == "") 
					{
						SQL = SQL + "ORDER BY " + ViewState["SORTFIELD"].ToString().Replace("#", ViewState["SORTORDER"].ToString());
					} 
					else 
					{
						SQL = SQL + "ORDER BY " + ASortExpression.Replace("#", ViewState["SORTORDER"].ToString());
					}
				}
				// Copied into the search structure so that the "B" restore in Page_Load can bring
				// back this sort.
				stUserSearchField.SortExpressions = ViewState["SORTFIELD"].ToString();
				stUserSearchField.SortOrder = ViewState["SORTORDER"].ToString();
			}
			return SQL;
		}

		private String checkSortExpression(String AExpression)
		{
			// The default expression is accepted even when no grid column carries it.
			if (AExpression == "userid #") return AExpression;
			for (int i = 0; i < grUser.Columns.Count; i++)
			{
				if (grUser.Columns[i].SortExpression != "" && grUser.Columns[i].SortExpression == AExpression) return AExpression;
			}
			return "userid #";
		}

		private String checkSortOrder(String AOrder)
		{
			if (AOrder == "DESC") return "DESC"; else return "ASC";
		}

		private void checkSecurity()
		{
			// Runs only on the first request. Any user whose Administrator value is not exactly
			// "Y" gets TGeneral.ESecurityError.
			if (stUser.Administrator != "Y") throw new TGeneral.ESecurityError();
		}

		public String setAdminImageUrl(String AAdmin)
		{
			// Exactly "Y" gives the Yes icon. Anything else, empty included, gives the No icon.
			if (AAdmin == "Y") return "images/16x16/Yes.gif"; else return "images/16x16/No.gif";
		}

	#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
			this.daDataSelect = new System.Data.OleDb.OleDbCommand();
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
			this.grUser.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grUser_ItemCreated);
			this.grUser.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grUser_ItemCommand);
			this.grUser.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grUser_PageIndexChanged);
			this.grUser.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grUser_SortCommand);
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.daDataSelect.Connection = dbConn;
			this.daData.SelectCommand = this.daDataSelect;
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
	#endregion
		}
	}
