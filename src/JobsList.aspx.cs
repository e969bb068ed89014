/*
 * Shows the current user a filtered, paged and sortable list of jobs, and can export the same
 * result to an XML file or print it as a PDF. The filter lives in a TJobSearchField object kept in
 * Session. Page_Load reads it, the handlers change it and Page_Unload writes it back, so a search
 * can be restored when the page is reached through Server.Transfer from another page. getSqlQuery
 * builds a row query or a count query from that object and from the sort state in ViewState.
 * bindGrid runs the count to size the grid and then fetches only the rows of the current page.
 */
namespace BugBye

{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.Data.OleDb;
	using System.Globalization;
	using Root.Reports;
	
	/// <summary>
	/// Code-behind for the jobs list. Every handler shares the session objects stJobSearchField and
	/// stUser, and the sort keys ViewState["SORTFIELD"] and ViewState["SORTORDER"].
	/// </summary>
	public class TJobsList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid grJob;
    protected System.Web.UI.WebControls.DropDownList cbProject;
    protected System.Web.UI.WebControls.DropDownList cbInsertDate;
    protected System.Web.UI.WebControls.TextBox edInsertDateFrom;
    protected System.Web.UI.WebControls.TextBox edInsertDateTo;
    protected System.Web.UI.WebControls.DropDownList cbUserInsertedBy;
    protected System.Web.UI.WebControls.DropDownList cbJobType;
    protected System.Web.UI.WebControls.DropDownList cbAssignmentDate;
    protected System.Web.UI.WebControls.TextBox edAssignmentDateFrom;
    protected System.Web.UI.WebControls.TextBox edAssignmentDateTo;
    protected System.Web.UI.WebControls.DropDownList cbUserAssignedBy;
    protected System.Web.UI.WebControls.DropDownList cbStatus;
    protected System.Web.UI.WebControls.DropDownList cbCloseDate;
    protected System.Web.UI.WebControls.TextBox edCloseDateFrom;
    protected System.Web.UI.WebControls.TextBox edCloseDateTo;
    protected System.Web.UI.WebControls.DropDownList cbUserAssignedTo;
    protected System.Web.UI.WebControls.DropDownList cbPriority;
    protected System.Web.UI.WebControls.DropDownList cbExpiryDate;
    protected System.Web.UI.WebControls.TextBox edExpiryDateFrom;
    protected System.Web.UI.WebControls.TextBox edExpiryDateTo;
    protected System.Web.UI.WebControls.TextBox edTitle;
    protected System.Web.UI.WebControls.RadioButtonList rbHighlight;
    protected System.Web.UI.WebControls.Button btSearch;
    protected System.Web.UI.WebControls.Button btCreate;
    protected System.Web.UI.WebControls.Button btExport;
    protected System.Web.UI.WebControls.Button btPrint;
    protected System.Web.UI.WebControls.CustomValidator cvDates;
    /// <summary>
    /// One connection, command, adapter and dataset are created in InitializeComponent and reused
    /// by every query on the page. Each fill into dsData is followed by clearing that table,
    /// because Fill appends rows and a later fill would otherwise add to stale ones.
    /// </summary>
    protected System.Data.OleDb.OleDbConnection dbConn;
    protected System.Data.OleDb.OleDbCommand cmDataSelect;
    protected System.Data.OleDb.OleDbDataAdapter daData;
    protected System.Data.DataSet dsData;
      
    /// <summary>
    /// Search criteria, current page number and sort for this user, held in Session under
    /// "JOBSEARCHFIELD". getSqlQuery only reads the filters, but it writes SortExpressions and
    /// SortOrder, and bindGrid writes PageNumber.
    /// </summary>
    private TGeneral.TJobSearchField stJobSearchField;
    /// <summary>
    /// Current user from Session["USER"]. Its UserID goes into every query and every rights check
    /// on the page.
    /// </summary>
    private TGeneral.TUser stUser;
                
    /// <summary>
    /// Holds the ID of the clicked row. grJob_ItemCommand sets it just before Server.Transfer, and
    /// the target page runs in the same request. Nothing else on this page sets it.
    /// </summary>
    private string FJobID;
    public string JobID
    {
      get{ return FJobID; }
    }
    
    /// <summary>
    /// Both Session entries must already exist. Each cast gives null when its key is missing, and
    /// the code below dereferences both objects.
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e)
    {
      stJobSearchField = (TGeneral.TJobSearchField)Session["JOBSEARCHFIELD"];    
      stUser = (TGeneral.TUser)Session["USER"];

      // Only the first request loads the drop-downs and decides the Create button. On postbacks
      // the controls keep their items through view state. The finally closes the connection even
      // when a lookup query throws.
      if (!Page.IsPostBack)
      {
        TGeneral.dbOpenConnection(ref dbConn);
        try
        {
          loadCombo();
          setButton();
        } finally   {
          dbConn.Close();
        }
      }      

      // With Server.Transfer, Request.Url keeps the address of the page that made the transfer. So
      // this test is true only when JobsList.aspx is requested directly, and only then is the
      // stored search wiped. The & evaluates both operands, but the result is the same as &&.
      if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "JOBSLIST.ASPX" & !Page.IsPostBack)
      {
        stJobSearchField.AssignedByUser = "";
        stJobSearchField.AssignedToUser = "";
        stJobSearchField.AssignmentDateFrom = "";
        stJobSearchField.AssignmentDateRangeType = "";
        stJobSearchField.AssignmentDateTo = "";
        stJobSearchField.CloseDateFrom = "";
        stJobSearchField.CloseDateRangeType = "";
        stJobSearchField.CloseDateTo = "";
        stJobSearchField.ExpiryDateFrom = "";
        stJobSearchField.ExpiryDateRangeType = "";
        stJobSearchField.ExpiryDateTo = "";
        stJobSearchField.InsertDateFrom = "";
        stJobSearchField.InsertDateRangeType = "";
        stJobSearchField.InsertDateTo = "";
        stJobSearchField.InsertUser = "";
        stJobSearchField.JobTypeID = "";
        // "0" for ProjectID and "" for the ID fields are the values getSqlQuery treats as no
        // filter on that column.
        stJobSearchField.ProjectID = "0";
        stJobSearchField.PriorityID = "";
        stJobSearchField.StatusID = "";
        stJobSearchField.Title = "";
        stJobSearchField.PageNumber = 0;
        // With Search false, a later transfer back to this page binds nothing until btSearch_Click
        // stores fresh values.
        stJobSearchField.Search =false;
        // Both sort keys must be non-null on every request, because they are read with ToString()
        // in getSqlQuery, bindGrid callers and grJob_ItemCreated. Each first-request branch
        // therefore sets them.
        ViewState["SORTFIELD"] = "";
        ViewState["SORTORDER"] = "";
      }
      else
        if (!Page.IsPostBack)
      {
        // Restores a previous search. ID lists are matched by Value, while the three user lists
        // are matched by Text, because btSearch_Click stores the item Text for users. FindByValue
        // or FindByText returns null when nothing matches, IndexOf then gives -1, and a
        // SelectedIndex of -1 clears the selection.
        if (stJobSearchField.Search)
        {
          cbProject.SelectedIndex = cbProject.Items.IndexOf(cbProject.Items.FindByValue(stJobSearchField.ProjectID));
          cbJobType.SelectedIndex = cbJobType.Items.IndexOf(cbJobType.Items.FindByValue(stJobSearchField.JobTypeID));
          cbStatus.SelectedIndex = cbStatus.Items.IndexOf(cbStatus.Items.FindByValue(stJobSearchField.StatusID));
          cbPriority.SelectedIndex = cbPriority.Items.IndexOf(cbPriority.Items.FindByValue(stJobSearchField.PriorityID));
          edTitle.Text = stJobSearchField.Title;
          cbInsertDate.SelectedIndex = cbInsertDate.Items.IndexOf(cbInsertDate.Items.FindByValue(stJobSearchField.InsertDateRangeType));
          edInsertDateFrom.Text = stJobSearchField.InsertDateFrom;
          edInsertDateTo.Text = stJobSearchField.InsertDateTo;
          cbAssignmentDate.SelectedIndex = cbAssignmentDate.Items.IndexOf(cbAssignmentDate.Items.FindByValue(stJobSearchField.AssignmentDateRangeType));
          edAssignmentDateFrom.Text = stJobSearchField.AssignmentDateFrom;
          edAssignmentDateTo.Text = stJobSearchField.AssignmentDateTo;
          cbExpiryDate.SelectedIndex = cbExpiryDate.Items.IndexOf(cbExpiryDate.Items.FindByValue(stJobSearchField.ExpiryDateRangeType));
          edExpiryDateFrom.Text = stJobSearchField.ExpiryDateFrom;
          edExpiryDateTo.Text = stJobSearchField.ExpiryDateTo;
          cbCloseDate.SelectedIndex = cbCloseDate.Items.IndexOf(cbCloseDate.Items.FindByValue(stJobSearchField.CloseDateRangeType));
          edCloseDateFrom.Text = stJobSearchField.CloseDateFrom;
          edCloseDateTo.Text = stJobSearchField.CloseDateTo;
          cbUserInsertedBy.SelectedIndex = cbUserInsertedBy.Items.IndexOf(cbUserInsertedBy.Items.FindByText(stJobSearchField.InsertUser));
          cbUserAssignedBy.SelectedIndex = cbUserAssignedBy.Items.IndexOf(cbUserAssignedBy.Items.FindByText(stJobSearchField.AssignedByUser));
          cbUserAssignedTo.SelectedIndex = cbUserAssignedTo.Items.IndexOf(cbUserAssignedTo.Items.FindByText(stJobSearchField.AssignedToUser));

          ViewState["SORTFIELD"] = stJobSearchField.SortExpressions;
          ViewState["SORTORDER"] = stJobSearchField.SortOrder;
          // The saved page may no longer exist if jobs were removed. bindGrid("B") recounts the
          // rows and clamps the page to the last one.
          grJob.CurrentPageIndex = stJobSearchField.PageNumber;
          
          btExport.Enabled = true;
          btPrint.Enabled = true;
          bindGrid("B", ViewState["SORTFIELD"].ToString());
        }
        else
        {
          ViewState["SORTFIELD"] = "";
          ViewState["SORTORDER"] = "";
        }
      }
    }


    /// <summary>
    /// Runs at the end of every request, so page number and sort changes made during handlers and
    /// bindGrid are in Session for the next request.
    /// </summary>
    private void Page_Unload(object sender, System.EventArgs e)
    {
      Session["JOBSEARCHFIELD"] = stJobSearchField;
      Session["USER"] = stUser;
    }
    
    #region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches the Load and Unload handlers before base.OnInit, which is
		/// required for Page_Load and Page_Unload to run at all.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Calls the base OnInit after all event handlers have been attached.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
      this.dbConn = new System.Data.OleDb.OleDbConnection();
      this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
      this.daData = new System.Data.OleDb.OleDbDataAdapter();
      this.dsData = new System.Data.DataSet();
      ((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
      this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
      this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
      this.btExport.Click += new System.EventHandler(this.btExport_Click);
      this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
      this.cvDates.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.cvDates_ServerValidate);
      this.grJob.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grJob_ItemCreated);
      this.grJob.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grJob_ItemCommand);
      this.grJob.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grJob_PageIndexChanged);
      this.grJob.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grJob_SortCommand);
      this.grJob.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.grJob_ItemDataBound);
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
    /// Page.IsValid is false when cvDates fails. In that case the stored search is left untouched
    /// and no query runs.
    /// </summary>
    private void btSearch_Click(object sender, System.EventArgs e)
    {
      if (!Page.IsValid) { TGeneral.registerErrorScript(Page); return; }
      // User lists are stored by Text so that getSqlQuery can compare them with "<All>" and put
      // the user ID straight into the query. All other lists are stored by Value.
      stJobSearchField.AssignedByUser = cbUserAssignedBy.SelectedItem.Text;
      stJobSearchField.AssignedToUser = cbUserAssignedTo.SelectedItem.Text;
      stJobSearchField.AssignmentDateFrom = edAssignmentDateFrom.Text;
      stJobSearchField.AssignmentDateRangeType = cbAssignmentDate.SelectedItem.Value;
      stJobSearchField.AssignmentDateTo = edAssignmentDateTo.Text;
      stJobSearchField.CloseDateFrom = edCloseDateFrom.Text;
      stJobSearchField.CloseDateRangeType = cbCloseDate.SelectedItem.Value;
      stJobSearchField.CloseDateTo = edCloseDateTo.Text;
      stJobSearchField.ExpiryDateFrom = edExpiryDateFrom.Text;
      stJobSearchField.ExpiryDateRangeType = cbExpiryDate.SelectedItem.Value;
      stJobSearchField.ExpiryDateTo = edExpiryDateTo.Text;
      stJobSearchField.InsertDateFrom = edInsertDateFrom.Text;
      stJobSearchField.InsertDateRangeType = cbInsertDate.SelectedItem.Value;
      stJobSearchField.InsertDateTo = edInsertDateTo.Text;
      stJobSearchField.InsertUser = cbUserInsertedBy.SelectedItem.Text;
      stJobSearchField.JobTypeID = cbJobType.SelectedItem.Value;
      stJobSearchField.PriorityID = cbPriority.SelectedItem.Value;
      stJobSearchField.ProjectID = cbProject.SelectedItem.Value;
      stJobSearchField.StatusID = cbStatus.SelectedItem.Value;
      stJobSearchField.Title = edTitle.Text;
      stJobSearchField.Search=true;
      
      btExport.Enabled = true;
      btPrint.Enabled = true;
      // "S" makes bindGrid recount the rows and restart at page 0. The empty sort argument keeps
      // whatever sort field ViewState holds.
      bindGrid("S", "");
    }

    /// <summary>
    /// All four range checks must pass for the form to be valid. &amp;&amp; stops at the first
    /// range that fails, so later ranges are not checked once one fails.
    /// </summary>
    private void cvDates_ServerValidate(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
    {
      args.IsValid = TGeneral.isDateRange(cbInsertDate, edInsertDateFrom, edInsertDateTo) && TGeneral.isDateRange(cbAssignmentDate, edAssignmentDateFrom, edAssignmentDateTo)
        && TGeneral.isDateRange(cbCloseDate, edCloseDateFrom, edCloseDateTo) && TGeneral.isDateRange(cbExpiryDate, edExpiryDateFrom, edExpiryDateTo);
    }

    /// <summary>
    /// Server.Transfer ends this request's page processing once the target page has run.
    /// </summary>
    private void btCreate_Click(object sender, System.EventArgs e)
    {
      Server.Transfer("JobCreate.aspx");
    }

    /// <summary>
    /// Writes the whole filtered result, without paging, to a timestamped XML file under
    /// Application["EXPORTDIR"]. The file is then streamed back as a download.
    /// </summary>
    private void btExport_Click(object sender, System.EventArgs e)
    {
      string tmpFile;

      TGeneral.dbOpenConnection(ref dbConn);
      try 
      {
        // Name example: user "u1" at 14:05:09 on a day written YYYYMMDD gives
        // "JobsListu1YYYYMMDD140509.xml". The timestamp has one-second resolution.
        tmpFile = Application["EXPORTDIR"] + "JobsList" + stUser.UserID + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";

        // AFrom "S" keeps the stored direction. Only "O" flips it, so exporting never changes the
        // grid's sort.
        daData.SelectCommand.CommandText = getSqlQuery("S", ViewState["SORTFIELD"].ToString(), "S");
        daData.Fill(dsData, "JOBSLIST"); 
        try
        {
          dsData.WriteXml(tmpFile);
        } finally {
          // The table is cleared even when WriteXml throws, so the next fill starts empty.
          dsData.Tables["JOBSLIST"].Clear();  
        }

        Response.ClearContent(); 
        Response.ClearHeaders(); 
        Response.Buffer = true; 
        Response.ContentType = "application/octet-stream"; 
        Response.AddHeader("Content-Disposition", "attachment; filename=" + tmpFile); 
        Response.WriteFile(tmpFile); 
      } finally
      {
        dbConn.Close();
      }
      // Response.End stops the request after the file is sent. It sits after the finally, so the
      // connection is already closed when it runs.
      Response.End();
    }

    /// <summary>
    /// Builds a PDF of the same filtered rows, always ordered by job ID, and sends it in the
    /// response. Each AddCol takes a header text followed by a JOBSLIST column name.
    /// </summary>
    private void btPrint_Click(object sender, System.EventArgs e)
    {
      TGeneral.dbOpenConnection(ref dbConn);
      try
      {
        PDFList vPDF = new PDFList("JOBS LIST");
        vPDF.AddCol("ID", "JOBID", 27.3, 0.0, false);
        vPDF.AddCol("TITLE", "TITLE", 80.0, 0.0, false);
        vPDF.AddCol("PROJECT", "PROJECT", 40.0, 0.0, false);
        vPDF.AddCol("JOB TYPE", "JOBTYPE", 40.0, 0.5, false);
        vPDF.AddCol("STATUS", "STATUS", 40.0, 0.5, false);
        vPDF.AddCol("ASSIGNED TO", "ASSIGNEDUSERID", 60.0, 0.0, false);
 
        // "j.jobid #" passes isSortField, and with AFrom "S" the # becomes the stored direction.
        // With SORTORDER "DESC" the clause is "ORDER BY j.jobid DESC". If no sort field is stored
        // yet, getSqlQuery uses "ORDER BY jobid ASC" instead.
        daData.SelectCommand.CommandText = getSqlQuery("S", "j.jobid #", "S");
        daData.Fill(dsData, "JOBSLIST");
        try
        {
          vPDF.CreateGrid(dsData.Tables["JOBSLIST"]);
          RT.ResponsePDF(vPDF.getPDF(), Response);
        } finally {
          dsData.Tables["JOBSLIST"].Clear();
        }
      } finally
      {
        dbConn.Close();
      }      
    }

    /// <summary>
    /// "P" skips the count query. The row total comes from the VirtualItemCount the grid kept in
    /// its view state from the last search or restore.
    /// </summary>
    private void grJob_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
    {
      grJob.CurrentPageIndex   = e.NewPageIndex;
      bindGrid("P", ViewState["SORTFIELD"].ToString());
    }

    /// <summary>
    /// "O" tells getSqlQuery to flip the direction when the same column is clicked again, or to
    /// switch to ascending on a new column. The current page index is kept.
    /// </summary>
    private void grJob_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
    {
      bindGrid("O", e.SortExpression);
    }

    /// <summary>
    /// Header and pager cells are rebuilt on every request, including postbacks, so the sort arrow
    /// and the pager label are added here rather than once.
    /// </summary>
    private void grJob_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e) 
    {
      TableCell vPaginate;
      Label vPageNo;
      System.Web.UI.WebControls.Image vImageSelect;
      int vCounter;
      
      if ((e.Item.ItemType == ListItemType.Header))
      {
        for (vCounter = 0; vCounter < grJob.Columns.Count; vCounter++)
        {
          // Only the column whose SortExpression equals the stored field is marked. The default
          // "j.jobid #" is marked only if some column uses exactly that expression.
          if (ViewState["SORTFIELD"].ToString() == grJob.Columns[vCounter].SortExpression) 
          {
            vImageSelect = new System.Web.UI.WebControls.Image();
            if (ViewState["SORTORDER"].ToString() == "DESC") 
              vImageSelect.ImageUrl="images/SortDesc.Gif"; 
            else
              vImageSelect.ImageUrl="images/SortAsc.Gif";
            
            grJob.Columns[vCounter].HeaderStyle.CssClass="SelectedHeader";
            // Header cell index equals column index here, so the arrow is added to the clicked
            // column's header cell.
            e.Item.Cells[vCounter].Controls.Add(vImageSelect);
          }
          else 
            grJob.Columns[vCounter].HeaderStyle.CssClass="Header";
        }
      }
      
      if (e.Item.ItemType == ListItemType.Pager)
      {
        // In the pager row, control 0 is the cell holding the page links. The literal is inserted
        // before them. In numeric paging the current page is rendered as a Label and the others as
        // links, so only the current number gets the CurrentPage class.
        vPaginate = (TableCell)e.Item.Controls[0];
        vPaginate.Controls.AddAt(0, new LiteralControl(" Page Numbers: "));
        for (vCounter=0;vCounter < vPaginate.Controls.Count; vCounter++)
        {
          if (vPaginate.Controls[vCounter] is Label)
          {
            vPageNo = (Label)vPaginate.Controls[vCounter];
            vPageNo.CssClass="CurrentPage";
          }
        }
      }
    }
    
    /// <summary>
    /// For header, footer and pager items DataItem is null. vRowData is used only inside the
    /// data-item test below.
    /// </summary>
    private void grJob_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
    {
      DataRowView vRowData = (DataRowView)e.Item.DataItem;
      int vCounter=0;

      // rbHighlight needs at least four items. Item 1 colours rows by job type, item 2 by status
      // and item 3 by priority. Any other choice leaves rows uncoloured, and so does an ID value
      // not listed in a switch.
      if (((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem)))
      {
        //Evidenziazione per la tipologia di lavoro
        for (vCounter =0; vCounter<e.Item.Cells.Count; vCounter++)
        {
          if (rbHighlight.Items[1].Selected) 
          {
            switch (vRowData["JOBTYPEID"].ToString())
            {
              case "1" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffefd5"));} break;
              case "2" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffe4b5"));} break;
              case "3" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffdab9"));} break;
              case "4" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffcc99"));} break;
            }
          } 
          else if (rbHighlight.Items[2].Selected) 
          {
            switch (vRowData["STATUSID"].ToString())
            {
              case "1" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffefd5"));} break;
              case "2" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffe4b5"));} break;
              case "3" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffdab9"));} break;
              case "4" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffcc99"));} break;
            }
          }
          else if (rbHighlight.Items[3].Selected) 
          {
            switch (vRowData["PRIORITYID"].ToString())
            {
              case "0" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffefd5"));} break;
              case "1" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffe4b5"));} break;
              case "2" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffdab9"));} break;
              case "3" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#ffcc99"));} break;
              case "4" : { e.Item.Cells[vCounter].BackColor =  (System.Drawing.Color)(TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString("#f1c96f"));} break;
            }
          }

          // Control 3 of the first cell is shown when the user owns the job, is its assignee, or
          // has RIGHTID "0" on its project, and only while STATUSID is not "4". | evaluates all
          // three comparisons.
          if (((vRowData["OWNERUSERID"].ToString() == stUser.UserID) | (vRowData["ASSIGNEDUSERID"].ToString() == stUser.UserID) | (vRowData["RIGHTID"].ToString()=="0")) && (vRowData["STATUSID"].ToString() != "4"))
            e.Item.Cells[0].Controls[3].Visible=true;
          else
            e.Item.Cells[0].Controls[3].Visible=false;
        }
      }
    }

    /// <summary>
    /// Column 1 must show the job ID as plain cell text, since that text becomes JobID for the page
    /// reached by the transfer.
    /// </summary>
    private void grJob_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
    {
      if ((e.CommandName == "lkView") || (e.CommandName == "lkEdit"))
      {
        // Cells[1].Text must be set before Server.Transfer, because the transfer ends this page's
        // processing.
        FJobID = e.Item.Cells[1].Text;

        if (e.CommandName == "lkView")
          Server.Transfer("JobView.aspx");
        else if (e.CommandName == "lkEdit") 
          Server.Transfer("JobEdit.aspx");
      }
    }

    /// <summary>
    /// Each query adds the bb_app row with appid '1' to the lookup table through UNION ALL. Every
    /// table read with SELECT * must therefore have exactly two columns, matching the two selected
    /// from bb_app. Each table is cleared right after binding so dsData holds nothing stale.
    /// </summary>
    private void loadCombo()
    {
      daData.SelectCommand.CommandText = "SELECT textvalue AS statusid, description FROM bb_app WHERE appid = '1' " + 
                                         "UNION ALL " +
                                         "SELECT * FROM bb_status";
      daData.Fill(dsData, "STATUS");
      try
      {
        cbStatus.DataBind();
      }   finally  {
        dsData.Tables["STATUS"].Clear();
      }

      daData.SelectCommand.CommandText = "SELECT textvalue AS taskid, description FROM bb_app WHERE appid = '1' " + 
                                         "UNION ALL " +
                                         "SELECT * FROM bb_jobtype";              
      daData.Fill(dsData, "JOBTYPE");
      try
      {
        cbJobType.DataBind();
      }    finally {
        dsData.Tables["JOBTYPE"].Clear();
      }

      daData.SelectCommand.CommandText = "SELECT textvalue AS priorityid, description FROM bb_app WHERE appid = '1' " + 
                                         "UNION ALL " +
                                         "SELECT * FROM bb_priority";              
      daData.Fill(dsData, "PRIORITY");
      try
      {
        cbPriority.DataBind();
      }   finally  {
        dsData.Tables["PRIORITY"].Clear();
      }

      // The project list holds only projects linked to the current user in bb_userproject.
      daData.SelectCommand.CommandText = "SELECT numvalue AS projectid, description AS name FROM bb_app WHERE appid = '1' " + 
                                         "UNION ALL " +
                                         "SELECT p.projectid, p.name FROM bb_project p , bb_userproject up WHERE p.projectid = up.projectid AND userid = '" + stUser.UserID.Replace("'", "''") + "'";              
      daData.Fill(dsData, "PROJECT");
      try
      {
        cbProject.DataBind();
      }    finally {
        dsData.Tables["PROJECT"].Clear();
      }

      // One fill feeds the three user lists. User rows carry the user ID as both value and text,
      // which is why the text can be used as an ID in getSqlQuery.
      daData.SelectCommand.CommandText = "SELECT textvalue AS appvalue, description AS userid FROM bb_app WHERE appid = '1' " + 
                                         "UNION ALL " +
                                         "SELECT userid, userid FROM bb_user ";              
      daData.Fill(dsData, "USER");
      try
      {
        cbUserAssignedBy.DataBind();
        cbUserAssignedTo.DataBind();
        cbUserInsertedBy.DataBind();
      }    finally {
        dsData.Tables["USER"].Clear();
      }
    }
      
    /// <summary>
    /// AFrom says why the grid is bound: "S" is a new search, "B" restores a saved page, "P" is a
    /// page change and "O" is a sort click. Only "S" and "B" recount the rows; the others reuse the
    /// stored count.
    /// </summary>
    private void bindGrid(string AFrom, string ASortField)
    {
      OleDbDataReader vReader;
      
      TGeneral.dbOpenConnection(ref dbConn);
      try
      {
        if (AFrom == "S" || AFrom == "B")
        {
          // The count query is a UNION ALL of two COUNT(*) selects, so the reader returns two
          // rows. For example, 25 and 15 sum to 40.
          vReader = TGeneral.getReader(getSqlQuery("C", ASortField, AFrom), ref dbConn);
          try
          {
            // VirtualItemCount persists in the grid's view state, so it is reset before summing.
            grJob.VirtualItemCount = 0;
            while (vReader.Read())
              grJob.VirtualItemCount += vReader.GetInt32(0); 
            if (AFrom=="S") 
              grJob.CurrentPageIndex = 0;
            else
            {
              // Keeps a restored page number inside the new result: with 40 rows, PageSize 10 and
              // a saved page of 6, the last page is (40 - 1) / 10 = 3, so the grid moves to page 3.
              if (((grJob.VirtualItemCount - 1) / grJob.PageSize) < stJobSearchField.PageNumber)
                grJob.CurrentPageIndex = (grJob.VirtualItemCount - 1) / grJob.PageSize;
              else
                grJob.CurrentPageIndex = stJobSearchField.PageNumber;
            }
          } finally {
            vReader.Close();
          }
        }


        daData.SelectCommand.CommandText = getSqlQuery("S", ASortField, AFrom);
        // Fill skips CurrentPageIndex * PageSize records and keeps at most PageSize of them. For
        // example, page 2 with PageSize 10 gets records 20 to 29 of the ordered result.
        daData.Fill(dsData, grJob.CurrentPageIndex * grJob.PageSize, grJob.PageSize, "JOBSLIST");
        try 
        {
          grJob.DataBind();
          
          if (grJob.PageCount == 1)
            grJob.PagerStyle.Visible = false;
          else
            grJob.PagerStyle.Visible = true;
          
          // The page actually shown is saved here, and Page_Load reads it back when the search is
          // restored.
          stJobSearchField.PageNumber = grJob.CurrentPageIndex;
        } finally {
          dsData.Tables["JOBSLIST"].Clear();
        }
      } finally {
        dbConn.Close();
      }
    }

    //Funzione per la creazione della query
    private string getSqlQuery(string AQueryType, string ASortExpression, string AFrom)
    {
      // AQueryType "S" selects the row columns and any other value selects COUNT(*). Both forms
      // share the same FROM and WHERE, so the count always matches the rows.
      string vSqlSelect;
                    
      if (AQueryType == "S")
        vSqlSelect = "SELECT jobid, title, owneruserid, assigneduserid, j.projectid, j.priorityid, j.jobtypeid, j.statusid, t.description AS jobtype, r.description AS priority, s.description AS status, p.name AS project, up.rightid ";
      else
        vSqlSelect = "SELECT COUNT(*) ";

      // First half of the union: jobs in projects where the user's rightid is '0' or '2'. These
      // have no restriction on who inserted or holds the job.
      vSqlSelect = vSqlSelect + "FROM bb_job j, bb_project p, bb_jobtype t, bb_priority r, bb_status s, bb_userproject up WHERE j.projectid = p.projectid " +
                                    "AND j.jobtypeid = t.jobtypeid AND j.priorityid = r.priorityid AND j.statusid = s.statusid AND j.projectid = up.projectid AND up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND up.rightid IN ('0', '2') ";
      
      if (stJobSearchField.PriorityID != "")
        vSqlSelect = vSqlSelect + "AND j.priorityid = '" + stJobSearchField.PriorityID.Replace("'", "''") + "' ";
      
      if (stJobSearchField.ProjectID != "0")
        vSqlSelect = vSqlSelect + "AND j.projectid = " + Convert.ToInt64(stJobSearchField.ProjectID).ToString() + " ";

      if (stJobSearchField.JobTypeID != "")
        vSqlSelect = vSqlSelect + "AND j.jobtypeid = '" + stJobSearchField.JobTypeID.Replace("'", "''") + "' ";
      
      if (stJobSearchField.StatusID != "")
        vSqlSelect = vSqlSelect + "AND j.statusid = '" + stJobSearchField.StatusID.Replace("'", "''") + "' ";
      
      if (stJobSearchField.Title != "")
        vSqlSelect = vSqlSelect + "AND j.title LIKE '%" + stJobSearchField.Title.Replace("'", "''") + "%' ";

      // Date text is expected as dd/mm/yyyy and is rearranged into the yyyymmdd form used by the
      // stored dates. For example "DD/MM/YYYY" becomes "YYYYMMDD000000", and the upper bound of a
      // "W" range gets "999999" so that the whole end day is included. Text shorter than 10
      // characters is refused by cvDates before it is stored. "A" and "B" read only the From box, and
      // "W" reads both From and To.
      if (stJobSearchField.InsertDateRangeType != "") 
      {
        if (stJobSearchField.InsertDateRangeType == "A")
          vSqlSelect = vSqlSelect + "AND j.insertdate >= '" + (stJobSearchField.InsertDateFrom.Substring(6, 4) + stJobSearchField.InsertDateFrom.Substring(3, 2) + stJobSearchField.InsertDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
        if (stJobSearchField.InsertDateRangeType == "B")
          vSqlSelect = vSqlSelect + "AND j.insertdate <= '" + (stJobSearchField.InsertDateFrom.Substring(6, 4) + stJobSearchField.InsertDateFrom.Substring(3, 2) + stJobSearchField.InsertDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

        if (stJobSearchField.InsertDateRangeType == "W")
          vSqlSelect = vSqlSelect + "AND j.insertdate BETWEEN '" + (stJobSearchField.InsertDateFrom.Substring(6, 4) + stJobSearchField.InsertDateFrom.Substring(3, 2) + stJobSearchField.InsertDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.InsertDateTo.Substring(6, 4) + stJobSearchField.InsertDateTo.Substring(3, 2) + stJobSearchField.InsertDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
      }

       if (stJobSearchField.AssignmentDateRangeType != "") 
        {
          if (stJobSearchField.AssignmentDateRangeType == "A")
           vSqlSelect = vSqlSelect + "AND j.assignmentdate >= '" + (stJobSearchField.AssignmentDateFrom.Substring(6, 4) + stJobSearchField.AssignmentDateFrom.Substring(3, 2) + stJobSearchField.AssignmentDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
          if (stJobSearchField.AssignmentDateRangeType == "B")
           vSqlSelect = vSqlSelect + "AND j.assignmentdate <= '" + (stJobSearchField.AssignmentDateFrom.Substring(6, 4) + stJobSearchField.AssignmentDateFrom.Substring(3, 2) + stJobSearchField.AssignmentDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

          if (stJobSearchField.AssignmentDateRangeType == "W")
           vSqlSelect = vSqlSelect + "AND j.assignmentdate BETWEEN '" + (stJobSearchField.AssignmentDateFrom.Substring(6, 4) + stJobSearchField.AssignmentDateFrom.Substring(3, 2) + stJobSearchField.AssignmentDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.AssignmentDateTo.Substring(6, 4) + stJobSearchField.AssignmentDateTo.Substring(3, 2) + stJobSearchField.AssignmentDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
        }

      if (stJobSearchField.CloseDateRangeType != "") 
      {
        if (stJobSearchField.CloseDateRangeType == "A")
          vSqlSelect = vSqlSelect + "AND j.closedate >= '" + (stJobSearchField.CloseDateFrom.Substring(6, 4) + stJobSearchField.CloseDateFrom.Substring(3, 2) + stJobSearchField.CloseDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
        if (stJobSearchField.CloseDateRangeType == "B")
          vSqlSelect = vSqlSelect + "AND j.closedate <= '" + (stJobSearchField.CloseDateFrom.Substring(6, 4) + stJobSearchField.CloseDateFrom.Substring(3, 2) + stJobSearchField.CloseDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

        if (stJobSearchField.CloseDateRangeType == "W")
          vSqlSelect = vSqlSelect + "AND j.closedate BETWEEN '" + (stJobSearchField.CloseDateFrom.Substring(6, 4) + stJobSearchField.CloseDateFrom.Substring(3, 2) + stJobSearchField.CloseDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.CloseDateTo.Substring(6, 4) + stJobSearchField.CloseDateTo.Substring(3, 2) + stJobSearchField.CloseDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
      }

      if (stJobSearchField.ExpiryDateRangeType != "") 
      {
        if (stJobSearchField.ExpiryDateRangeType == "A")
          vSqlSelect = vSqlSelect + "AND j.expirydate >= '" + (stJobSearchField.ExpiryDateFrom.Substring(6, 4) + stJobSearchField.ExpiryDateFrom.Substring(3, 2) + stJobSearchField.ExpiryDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
        if (stJobSearchField.ExpiryDateRangeType == "B")
          vSqlSelect = vSqlSelect + "AND j.expirydate <= '" + (stJobSearchField.ExpiryDateFrom.Substring(6, 4) + stJobSearchField.ExpiryDateFrom.Substring(3, 2) + stJobSearchField.ExpiryDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

        if (stJobSearchField.ExpiryDateRangeType == "W")
          vSqlSelect = vSqlSelect + "AND j.expirydate BETWEEN '" + (stJobSearchField.ExpiryDateFrom.Substring(6, 4) + stJobSearchField.ExpiryDateFrom.Substring(3, 2) + stJobSearchField.ExpiryDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.ExpiryDateTo.Substring(6, 4) + stJobSearchField.ExpiryDateTo.Substring(3, 2) + stJobSearchField.ExpiryDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
      }

      // "<All>" in a user field means no filter on that column. Any other text is taken as a user
      // ID.
      if (stJobSearchField.InsertUser != "<All>")
        vSqlSelect = vSqlSelect + "AND j.insertuserid = '" + stJobSearchField.InsertUser.Replace("'", "''") + "' ";

      if (stJobSearchField.AssignedByUser != "<All>")
        vSqlSelect = vSqlSelect + "AND j.owneruserid = '" + stJobSearchField.AssignedByUser.Replace("'", "''") + "' ";
      
      if (stJobSearchField.AssignedToUser != "<All>")
        vSqlSelect = vSqlSelect + "AND j.assigneduserid = '" + stJobSearchField.AssignedToUser.Replace("'", "''") + "' ";

      // Second half of the union: jobs in projects where the user's rightid is '1' or '3'. It
      // repeats every filter of the first half, so both halves apply the same criteria and return
      // the same columns.
      if (AQueryType == "S")
        vSqlSelect = vSqlSelect + "UNION ALL SELECT jobid, title, owneruserid, assigneduserid, j.projectid, j.priorityid, j.jobtypeid, j.statusid, t.description AS jobtype, r.description AS priority, s.description AS status, p.name AS project, up.rightid ";
      else
        vSqlSelect = vSqlSelect + "UNION ALL SELECT COUNT(*) ";

      vSqlSelect = vSqlSelect + "FROM bb_job j, bb_project p, bb_jobtype t, bb_priority r, bb_status s, bb_userproject up WHERE j.projectid = p.projectid " +
                                    "AND j.jobtypeid = t.jobtypeid AND j.priorityid = r.priorityid AND j.statusid = s.statusid AND j.projectid = up.projectid AND up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND up.rightid IN ('1', '3') ";
      
      if (stJobSearchField.PriorityID != "")
        vSqlSelect = vSqlSelect + "AND j.priorityid = '" + stJobSearchField.PriorityID.Replace("'", "''") + "' ";
      
      if (stJobSearchField.ProjectID != "0")
        vSqlSelect = vSqlSelect + "AND j.projectid = " + Convert.ToInt64(stJobSearchField.ProjectID).ToString() + " ";

      if (stJobSearchField.JobTypeID != "")
        vSqlSelect = vSqlSelect + "AND j.jobtypeid = '" + stJobSearchField.JobTypeID.Replace("'", "''") + "' ";
      
      if (stJobSearchField.StatusID != "")
        vSqlSelect = vSqlSelect + "AND j.statusid = '" + stJobSearchField.StatusID.Replace("'", "''") + "' ";
      
      if (stJobSearchField.Title != "")
        vSqlSelect = vSqlSelect + "AND j.title LIKE '%" + stJobSearchField.Title.Replace("'", "''") + "%' ";

      if (stJobSearchField.InsertDateRangeType != "") 
      {
        if (stJobSearchField.InsertDateRangeType == "A")
          vSqlSelect = vSqlSelect + "AND j.insertdate >= '" + (stJobSearchField.InsertDateFrom.Substring(6, 4) + stJobSearchField.InsertDateFrom.Substring(3, 2) + stJobSearchField.InsertDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
        if (stJobSearchField.InsertDateRangeType == "B")
          vSqlSelect = vSqlSelect + "AND j.insertdate <= '" + (stJobSearchField.InsertDateFrom.Substring(6, 4) + stJobSearchField.InsertDateFrom.Substring(3, 2) + stJobSearchField.InsertDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

        if (stJobSearchField.InsertDateRangeType == "W")
          vSqlSelect = vSqlSelect + "AND j.insertdate BETWEEN '" + (stJobSearchField.InsertDateFrom.Substring(6, 4) + stJobSearchField.InsertDateFrom.Substring(3, 2) + stJobSearchField.InsertDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.InsertDateTo.Substring(6, 4) + stJobSearchField.InsertDateTo.Substring(3, 2) + stJobSearchField.InsertDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
      }

       if (stJobSearchField.AssignmentDateRangeType != "") 
        {
          if (stJobSearchField.AssignmentDateRangeType == "A")
           vSqlSelect = vSqlSelect + "AND j.assignmentdate >= '" + (stJobSearchField.AssignmentDateFrom.Substring(6, 4) + stJobSearchField.AssignmentDateFrom.Substring(3, 2) + stJobSearchField.AssignmentDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
          if (stJobSearchField.AssignmentDateRangeType == "B")
           vSqlSelect = vSqlSelect + "AND j.assignmentdate <= '" + (stJobSearchField.AssignmentDateFrom.Substring(6, 4) + stJobSearchField.AssignmentDateFrom.Substring(3, 2) + stJobSearchField.AssignmentDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

          if (stJobSearchField.AssignmentDateRangeType == "W")
           vSqlSelect = vSqlSelect + "AND j.assignmentdate BETWEEN '" + (stJobSearchField.AssignmentDateFrom.Substring(6, 4) + stJobSearchField.AssignmentDateFrom.Substring(3, 2) + stJobSearchField.AssignmentDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.AssignmentDateTo.Substring(6, 4) + stJobSearchField.AssignmentDateTo.Substring(3, 2) + stJobSearchField.AssignmentDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
        }

      if (stJobSearchField.CloseDateRangeType != "") 
      {
        if (stJobSearchField.CloseDateRangeType == "A")
          vSqlSelect = vSqlSelect + "AND j.closedate >= '" + (stJobSearchField.CloseDateFrom.Substring(6, 4) + stJobSearchField.CloseDateFrom.Substring(3, 2) + stJobSearchField.CloseDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
        if (stJobSearchField.CloseDateRangeType == "B")
          vSqlSelect = vSqlSelect + "AND j.closedate <= '" + (stJobSearchField.CloseDateFrom.Substring(6, 4) + stJobSearchField.CloseDateFrom.Substring(3, 2) + stJobSearchField.CloseDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

        if (stJobSearchField.CloseDateRangeType == "W")
          vSqlSelect = vSqlSelect + "AND j.closedate BETWEEN '" + (stJobSearchField.CloseDateFrom.Substring(6, 4) + stJobSearchField.CloseDateFrom.Substring(3, 2) + stJobSearchField.CloseDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.CloseDateTo.Substring(6, 4) + stJobSearchField.CloseDateTo.Substring(3, 2) + stJobSearchField.CloseDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
      }

      if (stJobSearchField.ExpiryDateRangeType != "") 
      {
        if (stJobSearchField.ExpiryDateRangeType == "A")
          vSqlSelect = vSqlSelect + "AND j.expirydate >= '" + (stJobSearchField.ExpiryDateFrom.Substring(6, 4) + stJobSearchField.ExpiryDateFrom.Substring(3, 2) + stJobSearchField.ExpiryDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";
        
        if (stJobSearchField.ExpiryDateRangeType == "B")
          vSqlSelect = vSqlSelect + "AND j.expirydate <= '" + (stJobSearchField.ExpiryDateFrom.Substring(6, 4) + stJobSearchField.ExpiryDateFrom.Substring(3, 2) + stJobSearchField.ExpiryDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' ";

        if (stJobSearchField.ExpiryDateRangeType == "W")
          vSqlSelect = vSqlSelect + "AND j.expirydate BETWEEN '" + (stJobSearchField.ExpiryDateFrom.Substring(6, 4) + stJobSearchField.ExpiryDateFrom.Substring(3, 2) + stJobSearchField.ExpiryDateFrom.Substring(0, 2)).Replace("'", "''") + "000000' AND '" + (stJobSearchField.ExpiryDateTo.Substring(6, 4) + stJobSearchField.ExpiryDateTo.Substring(3, 2) + stJobSearchField.ExpiryDateTo.Substring(0, 2)).Replace("'", "''") + "999999' ";
      }


      // Two parentheses open here and the one at the end closes the outer group. The effect is:
      // (inserted by or assigned to the current user) AND the user filters below.
      vSqlSelect = vSqlSelect + "AND ((j.insertuserid = '" + stUser.UserID.Replace("'", "''") + "' OR j.assigneduserid = '" + stUser.UserID.Replace("'", "''") + "') ";

      if (stJobSearchField.InsertUser != "<All>")
        vSqlSelect = vSqlSelect + "AND j.insertuserid = '" + stJobSearchField.InsertUser.Replace("'", "''") + "' ";

      if (stJobSearchField.AssignedByUser != "<All>")
        vSqlSelect = vSqlSelect + "AND j.owneruserid = '" + stJobSearchField.AssignedByUser.Replace("'", "''") + "' ";
      
      if (stJobSearchField.AssignedToUser != "<All>")
        vSqlSelect = vSqlSelect + "AND j.assigneduserid = '" + stJobSearchField.AssignedToUser.Replace("'", "''") + "' ";


      vSqlSelect = vSqlSelect + ")";

      // Sort state is settled only for row queries. Count queries take no ORDER BY and leave
      // ViewState unchanged.
      if (AQueryType == "S")
      {
        // Stored and requested fields must pass isSortField. An unknown stored field is dropped,
        // and an unknown requested one is replaced by the stored field. Only the default or a
        // grid-defined expression ever reaches ORDER BY.
        if (ViewState["SORTFIELD"].ToString() != "" && !isSortField(ViewState["SORTFIELD"].ToString()))
          ViewState["SORTFIELD"] = "";
        if (ViewState["SORTORDER"].ToString() != "DESC")
          ViewState["SORTORDER"] = "ASC";
        if (ASortExpression != "" && !isSortField(ASortExpression))
          ASortExpression = ViewState["SORTFIELD"].ToString();

        // When no field is stored yet, the requested expression is not used and the order falls
        // back to job ID ascending. Later calls then start from "j.jobid #".
        if (ViewState["SORTFIELD"].ToString() == "")
        {
          vSqlSelect = vSqlSelect + "ORDER BY jobid ASC";
          ViewState["SORTFIELD"] = "j.jobid #";
          ViewState["SORTORDER"] = "ASC";
        }
        else
          if (AFrom == "O")
            if (ViewState["SORTFIELD"].ToString() == ASortExpression)
              if (ViewState["SORTORDER"].ToString() == "ASC") {
                vSqlSelect = vSqlSelect + "ORDER BY " + ASortExpression.Replace("#"," DESC");
                ViewState["SORTORDER"] = "DESC";
              }
              else {
                vSqlSelect = vSqlSelect + "ORDER BY " + ASortExpression.Replace("#"," ASC");
                ViewState["SORTORDER"] = "ASC";
              }
            else
            {
              vSqlSelect = vSqlSelect + "ORDER BY " + ASortExpression.Replace("#"," ASC");
              ViewState["SORTFIELD"] = ASortExpression;
              ViewState["SORTORDER"] = "ASC";
            }
          else
            if (ASortExpression == "")
              vSqlSelect = vSqlSelect + "ORDER BY " + ViewState["SORTFIELD"].ToString().Replace("#", ViewState["SORTORDER"].ToString());
            else
              vSqlSelect = vSqlSelect + "ORDER BY " + ASortExpression.Replace("#", ViewState["SORTORDER"].ToString());

        // Copies the settled sort into the search object so that Page_Load can restore it after a
        // transfer back to this page.
        stJobSearchField.SortExpressions = ViewState["SORTFIELD"].ToString();
        stJobSearchField.SortOrder = ViewState["SORTORDER"].ToString();
      }
      
      return vSqlSelect;
    }

    /// <summary>
    /// Accepts "j.jobid #" even if no column uses it. Any other text must exactly equal a non-empty
    /// SortExpression of a grid column.
    /// </summary>
    private bool isSortField(string AField)
    {
      if (AField == "j.jobid #")
        return true;
      for (int vCounter = 0; vCounter < grJob.Columns.Count; vCounter++)
        if (grJob.Columns[vCounter].SortExpression != "" && grJob.Columns[vCounter].SortExpression == AField)
          return true;
      return false;
    }

    /// <summary>
    /// Runs on the connection Page_Load opened, since ExecuteScalar needs it open. It only hides
    /// Create, when the user has no project row with rightid '0' or '1'. On postbacks the button
    /// keeps that state through view state.
    /// </summary>
    private void setButton()
    {
      //bisogna verificare che l'utente abbia il diritto di creare un lavoro
      daData.SelectCommand.CommandText = "SELECT COUNT(*) FROM bb_userproject WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' AND rightid IN ('0', '1')";
             
      Int32 vNumber = Convert.ToInt32(daData.SelectCommand.ExecuteScalar());
      if (vNumber == 0)
        btCreate.Visible = false;
    }
}
}
