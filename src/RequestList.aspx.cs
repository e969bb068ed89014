/*
 * Lists change requests for the signed-in user in a paged, sortable DataGrid, filtered by level,
 * project, job type, status and title, and can print the result as a PDF. Search criteria, page
 * number and sort live in a session object that is read in Page_Load and written back in
 * Page_Unload, so a later return from the view or edit page can rebuild the last search. The sort
 * is also kept in ViewState between postbacks. Every query is built by getSqlQuery from the live
 * level dropdown and the stored criteria, and bindGrid uses it twice for a new search: once to
 * count rows, once to fetch one page. Handlers open dbConn themselves and close it in finally
 * blocks.
 */
namespace BugBye
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data.OleDb;

	/// <summary>
	/// Summary description for RequestsList.
	/// </summary>
	public class TRequestsList : System.Web.UI.Page {
		/// <summary>
		/// dbConn, cmDataSelect, daData and dsData form one chain wired in InitializeComponent:
		/// daData fills from cmDataSelect, which runs on dbConn, so every query here only replaces
		/// CommandText before Fill or ExecuteScalar.
		/// </summary>
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.DataSet dsData;

		protected System.Web.UI.WebControls.DropDownList cbLevel;
		protected System.Web.UI.WebControls.DropDownList cbProject;
		protected System.Web.UI.WebControls.DropDownList cbJobType;
		protected System.Web.UI.WebControls.DropDownList cbStatus;
		protected System.Web.UI.WebControls.TextBox edTitle;
		protected System.Web.UI.WebControls.RadioButtonList rbHighlight;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCreate;

		protected System.Web.UI.WebControls.Button btPrint;
  
		/// <summary>
		/// Holds the search criteria, grid page number and sort. It is read from Session at the
		/// start of each request, changed by the handlers and bindGrid, and written back on unload,
		/// so a later request reached through Server.Transfer can restore the same search.
		/// </summary>
		private TGeneral.TRequestSearchField stRequestSearchField;
		private TGeneral.TUser stUser;
		/// <summary>
		/// Set in grRequest_ItemCommand just before Server.Transfer; the target page reads it
		/// through RequestID on the page object it finds in Context.Handler.
		/// </summary>
		private string FRequestID;
		protected System.Web.UI.WebControls.DataGrid grRequest;
		public string RequestID {
			get {
				return FRequestID;
			}
		}

		/// <summary>
		/// Page_Load event.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			// Get global variables
			stUser = (TGeneral.TUser)Session["USER"];
			stRequestSearchField = (TGeneral.TRequestSearchField)Session["REQUESTSEARCHFIELD"];
			// Dropdowns, defaults and the restored grid are set up only on the first request; on
			// postbacks the controls keep their view state and only the event handlers run.
			if (!(this.Page.IsPostBack)) {

				// Open the database connection
				TGeneral.dbOpenConnection(ref dbConn);
				// bindGrid reuses this open connection and closes it itself, so the finally below
				// may close a connection that is already closed.
				try {
					// Load dropdown
					loadCombo();

					// Set Create button visibility
					setButton();
				
					// Check if the form comes from another form, if so load search data.
					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
						== "REQUESTSLIST.ASPX") {
						// No search data stored, init search fields
						stRequestSearchField.JobTypeID = "";
						// Defaults apply when this page is requested directly: after
						// Server.Transfer the request URL still names the page that transferred,
						// so matching this page's own name means no other page handed over. A
						// ProjectID of "0" and empty strings make getSqlQuery add no filter.
						stRequestSearchField.LevelID = "3";
						stRequestSearchField.ProjectID = "0";
						stRequestSearchField.StatusID = "";
						stRequestSearchField.Title = "";
						stRequestSearchField.PageNumber = 0;
						stRequestSearchField.Search = false;
						// Empty sort values make the first getSqlQuery fall back to ORDER BY
						// r.requestid ASC, and they give grRequest_ItemCreated non-null values to
						// read.
						ViewState["SORTFIELD"] = "";
						ViewState["SORTORDER"] = "";
					} else {
						// Check if the form comes from another form, if button back has been pressed, if so load search data.
						if (stRequestSearchField.Search) {
							// Data stored in session, load form: the level first, then its projects
							cbLevel.SelectedIndex = cbLevel.Items.IndexOf(cbLevel.Items.FindByValue(stRequestSearchField.LevelID));
							// The level is restored first because loadComboProjects picks its
							// query from cbLevel; setButton runs after it because it counts the
							// reloaded project items.
							loadComboProjects();
							setButton();
							// A stored value missing from the list makes FindByValue return null
							// and IndexOf return -1.
							cbProject.SelectedIndex = cbProject.Items.IndexOf(cbProject.Items.FindByValue(stRequestSearchField.ProjectID));
							cbJobType.SelectedIndex = cbJobType.Items.IndexOf(cbJobType.Items.FindByValue(stRequestSearchField.JobTypeID));
							cbStatus.SelectedIndex = cbStatus.Items.IndexOf(cbStatus.Items.FindByValue(stRequestSearchField.StatusID));
							edTitle.Text = stRequestSearchField.Title;

							// Load grid
							grRequest.CurrentPageIndex = stRequestSearchField.PageNumber;
							// The sort is restored before bindGrid("B") so getSqlQuery builds
							// ORDER BY from the stored field and direction; "B" also re-counts
							// rows and clamps the stored page number.
							ViewState["SORTFIELD"] = stRequestSearchField.SortExpressions;
							ViewState["SORTORDER"] = stRequestSearchField.SortOrder;
							// Print relies on stored criteria, so it is enabled only once a search
							// exists.
							btPrint.Enabled = true;
							bindGrid("B", ViewState["SORTFIELD"].ToString());
						} else {
							// Search not necessary
							ViewState["SORTFIELD"] = "";
							ViewState["SORTORDER"] = "";
						}
					}
				}
				finally {
					dbConn.Close();
				}
			}
		}

		/// <summary>
		/// Page_Unload event.
		/// </summary>
		private void Page_Unload(object sender, System.EventArgs e) {
			// Store global variables
			Session["USER"] = stUser;
			// Unload runs after the event handlers, so the values they changed, including the page
			// number bindGrid stores, are the ones saved.
			Session["REQUESTSEARCHFIELD"] = stRequestSearchField;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the Load, Unload and control handlers
			// are attached before those events are raised.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.cbLevel.SelectedIndexChanged += new System.EventHandler(this.cbLevel_SelectedIndexChanged);
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
			this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
			this.grRequest.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grRequest_ItemCreated);
			this.grRequest.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grRequest_ItemCommand);
			this.grRequest.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grRequest_PageIndexChanged);
			this.grRequest.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grRequest_SortCommand);
			this.grRequest.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grRequest_ItemDataBound);
			//
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			//
			// daData
			// 
			this.daData.SelectCommand = this.cmDataSelect;
			//
			// dsData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
		#endregion

		/// <summary>
		/// Execute when the cbLevel dropdown selectedindex changes.
		/// </summary>
		private void cbLevel_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Open the database connection
			TGeneral.dbOpenConnection(ref dbConn);
			try {
				// A new level changes both the project list and the rights getSqlQuery uses, so
				// the grid from the old level is hidden until the next search, and setButton is
				// re-evaluated with the new project count.
				loadComboProjects();
				grRequest.Visible = false;
				setButton();
			}
			finally {
				dbConn.Close();
			}
		}

		/// <summary>
		/// Execute when the btSearch button is clicked.
		/// </summary>
		private void btSearch_Click(object sender, System.EventArgs e) {
			// Store search criterias in a variable
			stRequestSearchField.JobTypeID = cbJobType.SelectedItem.Value;
			// Only this handler copies criteria from the controls; paging, sorting and printing
			// reuse the stored values even if the dropdowns were changed since. The level is the
			// exception: getSqlQuery always reads cbLevel directly.
			stRequestSearchField.LevelID = cbLevel.SelectedItem.Value;
			stRequestSearchField.ProjectID = cbProject.SelectedItem.Value;
			stRequestSearchField.StatusID = cbStatus.SelectedItem.Value;
			stRequestSearchField.Title = edTitle.Text;

			stRequestSearchField.Search = true;

			grRequest.Visible = true;
			btPrint.Enabled = true;
			// "S" counts rows and starts at page 0; an empty sort expression keeps the stored
			// field and direction.
			bindGrid("S", "");
		}

		/// <summary>
		/// Execute when the btCreate button is clicked.
		/// </summary>
		private void btCreate_Click(object sender, System.EventArgs e) {
			Server.Transfer("RequestCreate.aspx");
		}
  
		/// <summary>
		/// Execute when the btPrint button is clicked.
		/// </summary>
		private void btPrint_Click(object sender, System.EventArgs e) {
			// Open the database connection
			TGeneral.dbOpenConnection(ref dbConn);
			try{
			// The PDF gets every matching row, not one page: the Fill below has no start or max
			// record, and AFrom "S" orders by the stored sort without toggling it.
			PDFList pdf = new PDFList("REQUESTS LIST");

			// Define columns of the table
			pdf.AddCol("ID", "REQUESTID", 17.3, 0, false);

			pdf.AddCol("TITLE", "TITLE", 180, 0, false);

			pdf.AddCol("PROJECT", "PROJECT", 60, 0, false);

			pdf.AddCol("STATUS", "STATUS", 30, 0.5, false);

			// Get requests
			daData.SelectCommand.CommandText = getSqlQuery("S", "", "S");

			daData.Fill(dsData, "REQUESTSLIST");
			try {
				// Create table
				pdf.CreateGrid(dsData.Tables["REQUESTSLIST"]);

				// Finally output the PDF document
				Root.Reports.RT.ResponsePDF(pdf.getPDF(), Response);

			} finally {
				// Fill adds rows to an existing table, so the table is emptied for the next Fill
				// under the same name.
				dsData.Tables["REQUESTSLIST"].Clear();
			}
			} finally {
				dbConn.Close();
			}
		}

		/// <summary>
		/// Execute when an item has been created in the grid, in this case
		/// set him the right css class to show the sorted field with a different
		/// color (and an image showing the sort direction).
		/// </summary>
		private void grRequest_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e) {
			int i=0;
			System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
			// Execute only if the item to show is a header
			if (e.Item.ItemType == ListItemType.Header) {
				// Column SortExpressions are compared with the stored field ignoring case; the
				// matching column gets SelectedHeader and the arrow image, and every other column
				// is reset to Header so an earlier highlight does not remain.
				for (i=0; i<grRequest.Columns.Count;i++) {
					// Check if there is the need to change header css class
					if (ViewState["SORTFIELD"].ToString().ToUpper()
						== grRequest.Columns[i].SortExpression.ToUpper()) {

						// Add image with sort direction
						if (ViewState["SORTORDER"].ToString() == "DESC")
							img.ImageUrl = "images/SortDesc.Gif";
						else
							img.ImageUrl = "images/SortAsc.Gif";

						// Set CSS
						grRequest.Columns[i].HeaderStyle.CssClass = "SelectedHeader";

						// Add image to the header
						e.Item.Cells[i].Controls.Add(img);
					} else 
						grRequest.Columns[i].HeaderStyle.CssClass = "Header";
				}
			}

			// Execute only if the item to show is a pager
			if (e.Item.ItemType == ListItemType.Pager) {
				// The first control of the pager row is the cell holding the page links. The
				// current page is rendered as a Label instead of a link, which is how the loop
				// finds it; the inserted LiteralControl at index 0 is not a Label and is skipped.
				TableCell pagerCell = (TableCell)e.Item.Controls[0] ;
				pagerCell.Controls.AddAt(0, new LiteralControl(" Page Numbers: "));

				for (i=0; i<pagerCell.Controls.Count; i++) {
					// Check if it's the label of the current page, and format it
					if (pagerCell.Controls[i] is Label) {
						Label curPage = (Label)pagerCell.Controls[i];
						curPage.CssClass = "CurrentPage";
					}
		   		}
			}
		}

		/// <summary>
		/// Execute when an item ha been bound to his data.
		/// </summary>
		private void grRequest_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e) {
			// DataItem is null for header, footer and pager rows; rv is read only inside the item
			// check below.
			DataRowView rv = (DataRowView)e.Item.DataItem;
			if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)) {
				
				// Hide button edit unless the level is 0 and the request status is 1,
				// or the level is "1, 3" and the request status is 3

				if (!((cbLevel.SelectedItem.Value == "0") && (rv["REQUESTSTATUSID"].ToString()=="1"))
					&& !((cbLevel.SelectedItem.Value == "1, 3") && (rv["REQUESTSTATUSID"].ToString()=="3"))) {
					// Controls[3] of the first cell is taken as the edit control, so this index
					// depends on the layout of that column's template. The status pairs match
					// TRequestView.setButton, where the right ID is used instead of the level
					// value.
					e.Item.Cells[0].Controls[3].Visible = false;
				}
			}
		}

		/// <summary>
		/// Execute when the user click on a grid page.
		/// </summary>
		private void grRequest_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e) {
			// "P" skips the count query and reuses the VirtualItemCount from the last search or
			// restore; the new index set here decides which slice bindGrid fetches.
			grRequest.CurrentPageIndex = e.NewPageIndex;
			bindGrid("P", ViewState["SORTFIELD"].ToString());
		}

		/// <summary>
		/// Execute when the user clicked a grid field for sorting its data.
		/// </summary>
		private void grRequest_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e) {
			// "O" reverses the direction when the clicked column is already the sort field and
			// otherwise sorts it ascending; the current page index is kept.
			bindGrid("O", e.SortExpression);
		}

		/// <summary>
		/// Execute when the user has clicked the detail or edit link buttons.
		/// </summary>
		private void grRequest_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e) {
			// Paging and sorting clicks also raise ItemCommand; their command names fail this test
			// and are handled by their own events.
			if ((e.CommandName == "lkView")
				|| (e.CommandName == "lkEdit")) {
				// Store request ID
				FRequestID = e.CommandArgument.ToString();

				// Transfer to Request detail/edit
				if (e.CommandName == "lkView")
					Server.Transfer("RequestView.aspx");
				else
					Server.Transfer("RequestEdit.aspx");
			}
		}

		/// <summary>
		/// Load combos.
		/// </summary>
		private void loadCombo() {
			// Status
			daData.SelectCommand.CommandText = "SELECT '' AS statusid, '<All>' AS description FROM bb_app UNION ALL SELECT * FROM bb_requeststatus";

			// The "<All>" row with an empty value comes from bb_app through UNION ALL and is
			// listed first; an empty StatusID later means no status filter. The table is cleared
			// after binding, as for every Fill in this class.
			daData.Fill(dsData, "STATUS");
			try {
				cbStatus.DataBind();
			} finally {
				dsData.Tables["STATUS"].Clear();
			}

			// JobType
			daData.SelectCommand.CommandText = "SELECT '' AS taskid, '<All>' AS description FROM bb_app UNION ALL SELECT * FROM bb_jobtype";

			daData.Fill(dsData, "JOBTYPE");
			try {
				cbJobType.DataBind();
			} finally {
				dsData.Tables["JOBTYPE"].Clear();
			}

			// Projects
			loadComboProjects();
		}

		/// <summary>
		/// Load projects combo.
		/// </summary>
		private void loadComboProjects() {
			// Projects
			if (cbLevel.SelectedItem.Value == "1, 3")
				daData.SelectCommand.CommandText = "SELECT numvalue AS projectid, description AS name FROM bb_app WHERE appid = '1' UNION ALL SELECT p.projectid, p.name FROM bb_project p, bb_userproject up WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' AND p.projectid = up.projectid AND up.rightid IN ('1', '3')";
			else
				daData.SelectCommand.CommandText = "SELECT numvalue AS projectid, description AS name FROM bb_app WHERE appid = '1' UNION ALL SELECT p.projectid, p.name FROM bb_project p, bb_userproject up WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' AND p.projectid = up.projectid AND up.rightid IN ('0')";

			// The two queries differ only in the right IDs, '1', '3' against '0', matching the
			// rights getSqlQuery uses for the same level; the first row comes from bb_app.
			daData.Fill(dsData, "PROJECTSLIST");
			try {
				cbProject.DataBind();
			} finally {
				dsData.Tables["PROJECTSLIST"].Clear();
			}
		}

		/// <summary>
		/// Prepare the grid for showing data.
		/// </summary>
		private void bindGrid(string AFrom, string ASortField) {
			// Open the database connection
			if (dbConn.State == ConnectionState.Closed)
				TGeneral.dbOpenConnection(ref dbConn);

			// Check if the query has to be executed on all the records or only on 1 page
			try {
				// "S" (new search) and "B" (restore) run a COUNT(*) with the same filters to set
				// VirtualItemCount. The data query then fetches only the current page: Fill skips
				// CurrentPageIndex * PageSize rows and keeps PageSize rows, so page 2 with size 10
				// takes rows 21 to 30.
				if ((AFrom == "S") || (AFrom == "B")) {
					// Get number of rows to show
					daData.SelectCommand.CommandText = getSqlQuery("C", ASortField, AFrom);

					grRequest.VirtualItemCount = Convert.ToInt32(daData.SelectCommand.ExecuteScalar());

					// Check if there is the need to go back to page 0 (search)
					// Check if pagenumber is greater than the data count
					if (AFrom == "S")
						grRequest.CurrentPageIndex = 0;
					else {
						// Last valid page index: 25 rows with size 10 give (25 - 1) / 10 = 2, so a
						// stored page 5 is pulled back to 2 when rows have disappeared; 0 rows
						// give -1 / 10 = 0 in integer division.
						Int32 page = (grRequest.VirtualItemCount - 1) / grRequest.PageSize;
						if (page < stRequestSearchField.PageNumber)
							grRequest.CurrentPageIndex = page;
						else
							grRequest.CurrentPageIndex = stRequestSearchField.PageNumber;
					}
				}

				// Get data needed
				daData.SelectCommand.CommandText = getSqlQuery("S", ASortField, AFrom);

				// Fill the dataset with the rows of the current page
				daData.Fill(dsData, grRequest.CurrentPageIndex * grRequest.PageSize, grRequest.PageSize, "REQUESTSLIST");
				// After binding, the pager is hidden when PageCount is 1, and the page actually
				// shown is saved in the search fields for a later "B" restore.
				try {
					// Bind the grid with data
					grRequest.DataBind();

					// Remove pager if there is one page only
					if (grRequest.PageCount == 1)
						grRequest.PagerStyle.Visible = false;
					else
						grRequest.PagerStyle.Visible = true;

					// Store page number
					stRequestSearchField.PageNumber = grRequest.CurrentPageIndex;
				} finally {
					dsData.Tables["REQUESTSLIST"].Clear();
				}
			}

			finally {
				// Closes the connection even when the caller opened it, as Page_Load does before
				// the restore bind.
				dbConn.Close();
			}
		}

		/// <summary>
		/// Builds the select query for AQueryType "S" and a COUNT(*) query for any other type.
		/// Level "0" limits rows to projects where the user has right '0'; any other level uses
		/// rights '1' and '3', and exactly "1, 3" also limits rows to requests the user inserted.
		/// Only the "S" form adds ORDER BY, and as a side effect it updates the sort in ViewState
		/// and in the search fields.
		/// </summary>
		private string getSqlQuery(string AQueryType, string ASortExpression, string AFrom) {
			string sqlText = "";
			string sqlLevel = "";

			if (AQueryType == "S")
				sqlText = "SELECT r.requestid, title, r.projectid, p.name AS project, h.requeststatusid, s.description AS status ";
			else
				sqlText = "SELECT COUNT(*) ";

			// User level
			if (cbLevel.SelectedItem.Value == "0")
				sqlLevel = "'0'";
			else
				sqlLevel = "'1', '3'";

			// Text values go inside single quotes with each ' doubled so they stay inside the
			// literal, while ProjectID passes through Convert.ToInt64, which throws
			// FormatException for non-numeric text.
			sqlText = sqlText + "FROM bb_request r, bb_requesthistory h, bb_requeststatus s, bb_project p, bb_userproject up WHERE r.projectid = p.projectid AND h.requeststatusid = s.requeststatusid AND r.projectid = up.projectid AND up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND up.rightid IN (" + sqlLevel + ") AND r.requestid = h.requestid AND r.progrid = h.progrid ";

			// Check if there is a filter for request inserted by the user
			if (cbLevel.SelectedItem.Value == "1, 3")
				sqlText = sqlText + "AND r.insertuserid = '" + stUser.UserID.Replace("'", "''") + "' ";

			// Check if there is a filter for project
			if (stRequestSearchField.ProjectID !="0")
				sqlText = sqlText + "AND r.projectid = " + Convert.ToInt64(stRequestSearchField.ProjectID).ToString() + " ";

			// Check if there is a filter for jobtype
			if (stRequestSearchField.JobTypeID != "")
				sqlText = sqlText + "AND r.jobtypeid = '" + stRequestSearchField.JobTypeID.Replace("'", "''") + "' ";

			// Check if there is a filter for request status
			if (stRequestSearchField.StatusID != "")
				sqlText = sqlText + "AND h.requeststatusid = '" + stRequestSearchField.StatusID.Replace("'", "''") + "' ";

			// Check if there is a filter for title
			if (stRequestSearchField.Title != "")
				sqlText = sqlText + "AND r.title LIKE '%" + stRequestSearchField.Title.Replace("'", "''") + "%' ";

			// Order by
			if (AQueryType == "S") {
				// Only sort expressions of the grid columns and known directions are used
				ASortExpression = checkSortField(ASortExpression);
				// The requested and stored fields both pass checkSortField, so only grid sort
				// expressions or the default reach ORDER BY. A '#' marks where the direction goes:
				// "r.requestid #" with DESC becomes "r.requestid DESC".
				ViewState["SORTFIELD"] = checkSortField(ViewState["SORTFIELD"].ToString());
				ViewState["SORTORDER"] = checkSortOrder(ViewState["SORTORDER"].ToString());

				// With no stored field (first search) the default order is used and saved, so the
				// header arrow and later toggles have a value.
				if (ViewState["SORTFIELD"].ToString() == "") {
					sqlText += "ORDER BY r.requestid ASC";
					ViewState["SORTFIELD"] = "r.requestid #"; // DEFAULT
					ViewState["SORTORDER"] = "ASC"; // DEFAULT
				} else {
					// Example: stored "r.requestid #" with ASC and a click on that same column
					// gives ORDER BY r.requestid DESC and stores DESC; a click on a different
					// column starts it at ASC.
					if (AFrom == "O")
						if (ViewState["SORTFIELD"].ToString() == ASortExpression) {
							// Sort in the way contrary to the original one
							if (ViewState["SORTORDER"].ToString() == "ASC") { // Change sort direction
								sqlText = sqlText + "ORDER BY " + ASortExpression.Replace("#", " DESC");
								ViewState["SORTORDER"] = "DESC";
							} else { 
								sqlText = sqlText + "ORDER BY " + ASortExpression.Replace("#", " ASC");
								ViewState["SORTORDER"] = "ASC";
							}
						} else { // New sort column
							sqlText = sqlText + "ORDER BY " + ASortExpression.Replace("#", " ASC");
							ViewState["SORTFIELD"] = ASortExpression;
							ViewState["SORTORDER"] = "ASC";
						} 
					else { // Order by based upon stored form data
						// Outside "O" the direction never changes: an empty expression (search,
						// print) uses the stored field, otherwise the given one (page change,
						// restore) with the stored direction.
						if (ASortExpression == "")
							sqlText = sqlText + "ORDER BY " + ViewState["SORTFIELD"].ToString().Replace("#", ViewState["SORTORDER"].ToString());
						else 
							sqlText = sqlText + "ORDER BY " + ASortExpression.Replace("#", ViewState["SORTORDER"].ToString());
					}
				}

				// Backup sort variables to Session object
				stRequestSearchField.SortExpressions = ViewState["SORTFIELD"].ToString();
				// Copied into the search fields so the "B" path in Page_Load can restore them
				// after a Server.Transfer round trip.
				stRequestSearchField.SortOrder = ViewState["SORTORDER"].ToString();
			}
			
			return sqlText;
		}

		/// <summary>
		/// Return the sort expression if it belongs to a grid column, otherwise the default one.
		/// </summary>
		private string checkSortField(string ASortExpression) {
			// Empty or null stays empty, which selects the default order in getSqlQuery; any text
			// that is neither the default nor a column's SortExpression becomes "r.requestid #".
			if ((ASortExpression == null) || (ASortExpression == ""))
				return "";
			if (ASortExpression == "r.requestid #")
				return ASortExpression;
			for (int i = 0; i < grRequest.Columns.Count; i++) {
				if (grRequest.Columns[i].SortExpression == ASortExpression)
					return ASortExpression;
			}
			return "r.requestid #";
		}

		/// <summary>
		/// Return a valid sort direction.
		/// </summary>
		private string checkSortOrder(string ASortOrder) {
			// Empty or null stays empty, "DESC" is kept, and anything else, lower-case "desc"
			// included, becomes "ASC".
			if ((ASortOrder == null) || (ASortOrder == ""))
				return "";
			if (ASortOrder == "DESC")
				return "DESC";
			return "ASC";
		}

		/// <summary>
		/// Controlla all'avvio che il form provenga da una pagina BugBye
		/// </summary>
		private void checkInput() {
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
				!= "REQUESTCREATE.ASPX")
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
					!= "REQUESTEDIT.ASPX")
					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
						!= "REQUESTVIEW.ASPX")
						throw new TGeneral.ESecurityError();
		}

		/// <summary>
		/// Create visible method for Create button according to level combo and Projects combo
		/// (If the user hasn't projects, here's no reason for displaying the button!!!
		/// </summary>
		private void setButton() {
			// Create is hidden for level "0", and for level "1, 3" when the project list holds a
			// single entry.
			if ((cbLevel.SelectedItem.Value == "0")
				|| ((cbLevel.SelectedItem.Value == "1, 3") &&
					(cbProject.Items.Count == 1)))
				btCreate.Visible = false;
			else
				btCreate.Visible = true;
		}
	}
}
