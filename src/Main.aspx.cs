/*
 * Builds the start page's three summaries of the current user's jobs, one each for the jobs they
 * created, own and are assigned to, counted by status. A click on a count fills the session job
 * search with that user and status and transfers to the jobs list. The user and search objects
 * come from the session on load and are written back on unload.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BugBye
{
	/// <summary>
	/// Summary description for BugByeMain.
	/// </summary>
	
	public class TMain : System.Web.UI.Page
	{
		protected Repeater rpCreatedJob;
		protected Repeater rpOwnedJob;
		protected Repeater rpAssignedJob;
    protected OleDbConnection dbConn;
    private TGeneral.TUser stUser;
    private TGeneral.TJobSearchField stJobSearchField;

    private void Page_Load(object sender, System.EventArgs e)
    {
      stUser = (TGeneral.TUser)Session["USER"];
      stJobSearchField = (TGeneral.TJobSearchField) Session["JOBSEARCHFIELD"];

      // The three repeaters share one connection, opened once and closed in the finally block even
      // if a bind fails.
      TGeneral.dbOpenConnection(ref dbConn);
      try
      {
				//need to build MANY queries
        //to bind repeaters
        BindRepeater(GetQuery("I"), ref dbConn, ref rpCreatedJob);
        BindRepeater(GetQuery("O"), ref dbConn, ref rpOwnedJob);
        BindRepeater(GetQuery("A"), ref dbConn, ref rpAssignedJob);
      }
      finally
      {
        dbConn.Close();
      }
    }

    /// <summary>
    /// Puts both objects back into the session at the end of every request, including requests that
    /// changed stJobSearchField.
    /// </summary>
    private void Page_Unload(object sender, System.EventArgs e)
    {
      Session["USER"] = stUser;
      Session["JOBSEARCHFIELD"] = stJobSearchField;
    }

    /// <summary>
    /// The repeater reads the data reader fully during DataBind. That is why the reader can be
    /// closed straight afterwards.
    /// </summary>
    private void BindRepeater(string ASql, ref OleDbConnection AConn, ref Repeater ARepeater)
    {
      OleDbDataReader oReader = TGeneral.getReader(ASql, ref AConn);
      try
      {
        ARepeater.DataSource = oReader;
        ARepeater.DataBind();
      }
      finally
      {
        oReader.Close();
      }
    }

    /// <summary>
    /// Builds a count of jobs per status for one section. "I" matches the creator, "O" the owner
    /// and "A" the assignee, each against the current user. The join with bb_userproject counts
    /// only jobs in projects where that same user has a membership row. Any other section code adds
    /// no user filter.
    /// </summary>
    private string GetQuery(string ASection)
    {
      string vSQL;

      vSQL = "SELECT s.statusid, s.description, COUNT(*) AS total";
      vSQL += " FROM bb_job b, bb_project p, bb_userproject up, bb_status s";
      vSQL += " WHERE b.projectid = p.projectid AND b.statusid = s.statusid AND b.projectid = up.projectid ";

      switch (ASection)
      {
        case "I": //insert
          // Single quotes in the user ID are doubled so the name stays inside the SQL string
          // literal; for example O'Neil becomes O''Neil.
          vSQL += "AND up.userid = b.insertuserid" + " AND b.insertuserid = '" + stUser.UserID.Replace("'", "''") + "' ";
          break;
        case "O": //owner
          vSQL += "AND up.userid = b.owneruserid" + " AND b.owneruserid = '" + stUser.UserID.Replace("'", "''") + "' ";
          break;
        case "A": //assigned
          vSQL += "AND up.userid = b.assigneduserid" + " AND b.assigneduserid = '" + stUser.UserID.Replace("'", "''") + "' ";
          break;
      }
      vSQL += "GROUP BY s.statusid, s.description";

      return vSQL;
    }

    /// <summary>
    /// The clicked item's CommandArgument is passed on as the status filter. The current user is
    /// set as creator, and the other two user filters are "&lt;All&gt;".
    /// </summary>
    private void rpCreatedJob_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
    {
      OpenJobsList("0", e.CommandArgument.ToString(), "", "", stUser.UserID, "<All>", "<All>");
    }

    private void rpOwnedJob_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
    {
      OpenJobsList("0", e.CommandArgument.ToString(), "", "", "<All>", stUser.UserID, "<All>");
    }

    private void rpAssignedJob_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
    {
      OpenJobsList("0", e.CommandArgument.ToString(), "", "", "<All>", "<All>", stUser.UserID);
    }

    /// <summary>
    /// Resets every date range, the title, the sort settings and the page number, so the jobs list
    /// is filtered only by the values given here. An empty project ID becomes "0", while empty
    /// status, priority and job type stay empty.
    /// </summary>
    private void OpenJobsList(string AProjectID, string AStatusID, string AJobTypeID, string APriorityID, string AInsertUserID, string AOwnerUserID, string AAssignedUserID)
    {
      stJobSearchField.Search = true;
			
      //values have to be empty to always pick all
      stJobSearchField.AssignmentDateFrom = "";
      stJobSearchField.AssignmentDateTo = "";
      stJobSearchField.AssignmentDateRangeType = "";
      stJobSearchField.CloseDateFrom = "";
      stJobSearchField.CloseDateTo = "";
      stJobSearchField.CloseDateRangeType = "";
      stJobSearchField.ExpiryDateFrom = "";
      stJobSearchField.ExpiryDateTo = "";
      stJobSearchField.ExpiryDateRangeType = "";
      stJobSearchField.InsertDateFrom = "";
      stJobSearchField.InsertDateTo = "";
      stJobSearchField.InsertDateRangeType = "";
      stJobSearchField.PageNumber = 0;
      stJobSearchField.InsertUser = AInsertUserID;
      stJobSearchField.AssignedByUser = AOwnerUserID;
      stJobSearchField.AssignedToUser = AAssignedUserID;

      //other values for given section
      if (AProjectID == "")
        stJobSearchField.ProjectID = "0";
      else
        stJobSearchField.ProjectID = AProjectID;

      if (AStatusID == "")
        stJobSearchField.StatusID = "";
      else
        stJobSearchField.StatusID = AStatusID;

      if (APriorityID == "")
        stJobSearchField.PriorityID = "";
      else
        stJobSearchField.PriorityID = APriorityID;

      if (AJobTypeID == "")
        stJobSearchField.JobTypeID = "";
      else
        stJobSearchField.JobTypeID = AJobTypeID;

      stJobSearchField.Title = "";
      stJobSearchField.SortExpressions = "";
      stJobSearchField.SortOrder = "";

      // The updated fields are put into the session before the transfer, because Server.Transfer
      // ends this request's code at that call.
      Session["JOBSEARCHFIELD"] = stJobSearchField;
			
      //go to JobsList.aspx page
      Server.Transfer("JobsList.aspx");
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
      this.dbConn = new System.Data.OleDb.OleDbConnection();
      this.rpCreatedJob.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.rpCreatedJob_ItemCommand);
      this.rpOwnedJob.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.rpOwnedJob_ItemCommand);
      this.rpAssignedJob.ItemCommand += new System.Web.UI.WebControls.RepeaterCommandEventHandler(this.rpAssignedJob_ItemCommand);
      this.Unload += new System.EventHandler(this.Page_Unload);
      this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
  }
}
