/*
 * Shows one job read-only. On the first load it takes the job ID from the page that transferred
 * here, keeps it in view state, fills the property labels from one joined query, binds the comment
 * and history repeaters, and shows or hides the action buttons from the user's right on the job's
 * project. Postbacks do not touch the database; they rely on view state and on the label texts
 * kept from the first load. The buttons move on with Server.Transfer, so the target page can read
 * JobID and RequestID from this instance, and Print turns the label texts into a PDF.
 */
using System;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BugBye
{
	/// <summary>
	/// Summary description for BugByeJobView.
	/// </summary>
	public class TJobView : System.Web.UI.Page
	{
		protected Label lbJobID;
		protected Label lbProject;
		protected Label lbStatus;
		protected Label lbPriority;
		protected Label lbJobType;
		protected Label lbCreatedOn;
		protected Label lbCreatedBy;
		protected Label lbOwnedBy;
		protected Label lbAssignedOn;
		protected Label lbAssignedTo;
		protected Label lbExpiryDate;
		protected Label lbClosedOn;
		protected Label lbInsertNote;
		protected Label lbOwnerNote;
		protected Label lbCloseNote;

    /// <summary>
    /// Exposes the job ID to pages reached by Server.Transfer from here. It is set only on the
    /// first load, so reading it before that load throws on the missing view state entry.
    /// </summary>
    public string JobID
    {
      get { return ViewState["JOBID"].ToString(); }
    }
    /// <summary>
    /// Holds an empty string when the job has no request; setButton uses it to decide whether View
    /// Request is shown.
    /// </summary>
    public string RequestID
    {
      get { return ViewState["REQUESTID"].ToString(); }
    }

		/// <summary>
		/// Session["USER"] is read on every request because setButton and the postback handlers
		/// need it. The job data itself is loaded only when the page is not a postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			string vStatusID = "";
			string vAssignedUserID = "";
			string vOwnerUserID = "";
			string vSQL = "";
			
			stUser = (TGeneral.TUser) Session["USER"];
			if(!Page.IsPostBack) //the first time the page is loaded
			{
				// Throws ESecurityError unless the request came from one of the allowed pages, so
				// nothing below runs on a direct hit.
				checkInput();
				//-------------------------------------------
				//getting job ID
				//-------------------------------------------
        if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "JOBSLIST.ASPX")
        {
          TJobsList vJobLst = (TJobsList)Context.Handler;
          ViewState["JOBID"] = vJobLst.JobID;
        }
        else if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "JOBEDIT.ASPX")
        {
          TJobEdit vJobEdt = (TJobEdit)Context.Handler;
          ViewState["JOBID"] = vJobEdt.JobID;
        }
        else
        {
          if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "REQUESTVIEW.ASPX")
          {
            TRequestView vReqView = (TRequestView)Context.Handler;
            ViewState["JOBID"] = vReqView.JobID;
          }
          else
          {
            // Any other page that passed checkInput is handled as TJobCommentAdd.
            TJobCommentAdd vJobCmtAdd = (TJobCommentAdd)Context.Handler;
            ViewState["JOBID"] = vJobCmtAdd.JobID;
          }
        }

				// The one connection serves the three readers and the rights query in setButton,
				// so it stays open until the finally below.
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					//job details are shown on labels not on a datagrid
					//because the labels are more flexible.
					//-----------------------------
					//Job Properties
					//-----------------------------
          vSQL = "SELECT j.jobid, j.title, j.description AS jobdescription, j.insertuserid, insertnote, insertdate, owneruserid, ownernote, assigneduserid, expirydate, assignmentdate, closedate, closenote, t.description AS jobtype, r.description AS priority, s.description AS status, p.name AS projectname, a.name AS areaname, j.projectid, j.statusid, j.requestid";
					vSQL += " FROM bb_job j, bb_project p, bb_area a, bb_jobtype t, bb_priority r, bb_status s";
					vSQL += " WHERE (j.projectid = p.projectid) AND (j.areaid = a.areaid AND j.projectid = a.projectid)";
					vSQL += " AND j.jobtypeid = t.jobtypeid AND j.priorityid = r.priorityid AND j.statusid = s.statusid";
					// The job ID is appended straight into the SQL text. The inner joins also mean
					// a job with no matching project, area, type, priority or status row returns
					// nothing.
					vSQL += " And j.jobid = " + ViewState["JOBID"].ToString();
					OleDbDataReader oReader = TGeneral.getReader(vSQL, ref dbConn);
					try
					{
						//each label has it's relevant text
						//because they're plain labels
						//not datagrid hyperlinks
						oReader.Read();
						//-------------------------------------
						lbJobID.Text = "Job Properties - ID # " + Server.HtmlEncode(oReader["JOBID"].ToString()) + " - " + Server.HtmlEncode(oReader["TITLE"].ToString());
						lbProject.Text = Server.HtmlEncode(oReader["PROJECTNAME"].ToString());
						lbArea.Text = Server.HtmlEncode(oReader["AREANAME"].ToString());
						// Encoding happens before the newline replacement, so the added <br> tags
						// survive as markup while any markup in the text stays encoded.
						// btPrint_Click reverses both steps.
						lbDescription.Text = Server.HtmlEncode(oReader["JOBDESCRIPTION"].ToString()).Replace("\n", "<br>");
						lbStatus.Text = Server.HtmlEncode(oReader["STATUS"].ToString());
						lbPriority.Text = Server.HtmlEncode(oReader["PRIORITY"].ToString());
						lbJobType.Text = Server.HtmlEncode(oReader["JOBTYPE"].ToString());
						
						// INSERTDATE is read as a 14-character stamp: the first 8 characters are
						// the date and the next 6 the time. For "20040517143000" that gives
						// "20040517" and "143000". A shorter value makes Substring throw.
						lbCreatedOn.Text = TGeneral.formatDate(oReader["INSERTDATE"].ToString().Substring(0, 8), oReader["INSERTDATE"].ToString().Substring(8, 6), true);
						lbCreatedBy.Text = Server.HtmlEncode(oReader["INSERTUSERID"].ToString());
						if (oReader["OWNERUSERID"] == System.DBNull.Value)
							lbOwnedBy.Text = "[No owner]";
						else
							lbOwnedBy.Text = Server.HtmlEncode(oReader["OWNERUSERID"].ToString());

						// An assignee stored as null or as an empty string shows the same
						// placeholder. vAssignedUserID is left empty for setButton in both cases.
						if (oReader["ASSIGNEDUSERID"] == System.DBNull.Value || oReader["ASSIGNEDUSERID"].ToString() == "")
						{
							vAssignedUserID = "";
							lbAssignedTo.Text = "[Not assigned]";
						}
						else
						{
							vAssignedUserID = oReader["ASSIGNEDUSERID"].ToString();
							lbAssignedTo.Text = Server.HtmlEncode(oReader["ASSIGNEDUSERID"].ToString());
						}
						// Notes that are null leave the label with whatever text the markup gave
						// it.
						if (oReader["INSERTNOTE"] != System.DBNull.Value)
							lbInsertNote.Text = Server.HtmlEncode(oReader["INSERTNOTE"].ToString());
						if (oReader["OWNERNOTE"] != System.DBNull.Value)
							lbOwnerNote.Text = Server.HtmlEncode(oReader["OWNERNOTE"].ToString());
						if (oReader["CLOSENOTE"] != System.DBNull.Value)
							lbCloseNote.Text = Server.HtmlEncode(oReader["CLOSENOTE"].ToString());
						
						if (oReader["ASSIGNMENTDATE"] != System.DBNull.Value && oReader["ASSIGNMENTDATE"].ToString() != "")
							lbAssignedOn.Text = TGeneral.formatDate(oReader["ASSIGNMENTDATE"].ToString().Substring(0, 8), oReader["ASSIGNMENTDATE"].ToString().Substring(8, 6), true);
						else
							lbAssignedOn.Text = "";
						if (oReader["EXPIRYDATE"] != System.DBNull.Value && oReader["EXPIRYDATE"].ToString() != "")
							lbExpiryDate.Text = TGeneral.formatDate(oReader["EXPIRYDATE"].ToString(), true);
						else
							lbExpiryDate.Text = "";
						if (oReader["CLOSEDATE"] != System.DBNull.Value && oReader["CLOSEDATE"].ToString() != "")
							lbClosedOn.Text = TGeneral.formatDate(oReader["CLOSEDATE"].ToString().Substring(0, 8), oReader["CLOSEDATE"].ToString().Substring(8, 6), true);
						else
							lbClosedOn.Text = "";
						//getting some values
						//to check button status
						
						vStatusID = oReader["STATUSID"].ToString();
						if (oReader["ASSIGNEDUSERID"] != System.DBNull.Value)
							vAssignedUserID = oReader["ASSIGNEDUSERID"].ToString();
						if (oReader["OWNERUSERID"] != System.DBNull.Value)
							vOwnerUserID = oReader["OWNERUSERID"].ToString();
						// REQUESTID is always written, even as an empty string, because RequestID
						// and setButton read it with ToString and would fail on a missing entry.
						if (oReader["REQUESTID"] != System.DBNull.Value)
							ViewState["REQUESTID"] = oReader["REQUESTID"].ToString();
						else
							ViewState["REQUESTID"] = "";
						
					}
					finally
					{
						oReader.Close();
					}

					//-----------------------------
					//Comments
					//-----------------------------
          vSQL = "SELECT * FROM bb_jobcomment WHERE jobid = " + ViewState["JOBID"].ToString() + " ORDER BY insertdate";
					oReader = TGeneral.getReader(vSQL, ref dbConn);
					try
					{
						//it is better to place a repeater on a tabstrip's multipage section
						//it screws up if you put the repeater directly on the page
						rpComment.DataSource = oReader;
						rpComment.DataBind();
					}
					finally
					{
						oReader.Close();
					}

					//-----------------------------
					//History
					//-----------------------------
					vSQL = "SELECT assigneduserid, assignmentdate, owneruserid, s.description AS status, p.description AS priority, changedate FROM bb_jobhistory h";
					vSQL += " , bb_status s, bb_priority p";
					vSQL += " WHERE h.statusid = s.statusid AND h.priorityid = p.priorityid";
					vSQL += " AND jobid = " + ViewState["JOBID"].ToString() + " ORDER BY changedate";
					oReader = TGeneral.getReader(vSQL, ref dbConn);
					try
					{
						//it is better to place a repeater on a tabstrip's multipage section
						//it screws up if you put the repeater directly on the page
						rpHistory.DataSource = oReader;
						rpHistory.DataBind();
					}
					finally
					{
						oReader.Close();
					}

					//setting buttons on or off
					//depends on user access permission for this job
					setButton(vStatusID, vAssignedUserID, vOwnerUserID, ref cmSelect);
				}
				finally
				{
					dbConn.Close();
				}
			}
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
			this.cmSelect = new System.Data.OleDb.OleDbCommand();
			this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
			this.btViewRequest.Click += new System.EventHandler(this.btViewRequest_Click);
			this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.btCommentAdd.Click += new System.EventHandler(this.btCommentAdd_Click);
			this.cmSelect.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		
		/// <summary>
		/// Server.Transfer keeps this instance as Context.Handler, so JobEdit.aspx can read JobID.
		/// It also ends the current request, so no code after it runs.
		/// </summary>
		private void btEdit_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("JobEdit.aspx");
		}

		private void btViewRequest_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("RequestView.aspx");
		}

		/// <summary>
		/// Rebuilds the job from the label texts rather than from the database, because a postback
		/// does not reload the job. Labels that were HTML-encoded are decoded here. The date labels
		/// were never encoded, so they are copied as they are.
		/// </summary>
		private void btPrint_Click(object sender, System.EventArgs e)
		{
			PDFDetail p;

			p = new PDFDetail("JOB DETAIL");
			p.AddField("Project: " + Server.HtmlDecode(lbProject.Text), false);
			p.AddField("Area: " + Server.HtmlDecode(lbArea.Text), false);
			// The <br> tags must be turned back into newlines before decoding. Decoding first
			// would make encoded text that happens to read "<br>" look like a line break.
			p.AddField("Description: " + Server.HtmlDecode(lbDescription.Text.Replace("<br>", "\n")), false);
			p.AddField("Status: " + Server.HtmlDecode(lbStatus.Text), false);
			p.AddField("Priority: " + Server.HtmlDecode(lbPriority.Text), false);
			p.AddField("Job Type" + Server.HtmlDecode(lbJobType.Text), false);
			p.AddField("Created On: " + lbCreatedOn.Text, false);
			p.AddField("Created By: " + Server.HtmlDecode(lbCreatedBy.Text), false);
			p.AddField("Owned By: " + Server.HtmlDecode(lbOwnedBy.Text), false);
			p.AddField("Assigned On: " + lbAssignedOn.Text, false);
			p.AddField("Assigned To: " + Server.HtmlDecode(lbAssignedTo.Text), false);
			p.AddField("Expiry Date: " + lbExpiryDate.Text, false);
			p.AddField("Closed On: " + lbClosedOn.Text, false);
			p.CreatePDF();
			// Sends the finished report into the current response, so the browser gets a PDF
			// instead of the page.
			Root.Reports.RT.ResponsePDF(p.getPDF(), Response);
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("JobsList.aspx");
		}

		private void btCommentAdd_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("JobCommentAdd.aspx");
		}

		/// <summary>
		/// The page name is compared case-insensitively by upper-casing both sides. The list
		/// includes JOBPRINT.ASPX, which Page_Load has no branch of its own for.
		/// </summary>
		private void checkInput()
		{
			string vPageName;
			vPageName = TGeneral.getPageName(Request.Url.AbsolutePath);
			if(vPageName.ToUpper() != "JOBSLIST.ASPX" 
				&& vPageName.ToUpper() != "JOBEDIT.ASPX"
				&& vPageName.ToUpper() != "JOBCOMMENTADD.ASPX"
				&& vPageName.ToUpper() != "JOBPRINT.ASPX"
				&& vPageName.ToUpper() != "REQUESTVIEW.ASPX")
			throw new TGeneral.ESecurityError();
		}

		/// <summary>
		/// Both Edit and Add Comment are shown only when three things hold: the user has a right
		/// row for the job's project, the job's status is not "4", and the right is "0", or the
		/// right is "1" and the user is not both the assignee and the owner. For example, with
		/// right "1", a user who is the owner but not the assignee sees the buttons, while a user
		/// who is both does not.
		/// </summary>
		private void setButton(string AStatusID, string AAssignedUserID, string AOwnerID, ref OleDbCommand ACommand)
		{
			//if a job has been assigned to the current user or the current user IS the owner
			//it canNOT be edited or a new comment cannot be added
			//to edit a job that has been assigned to the user OR to add a coment to a job that is owned
			//by the current user, and he/she has editing access, he/she must change the access rights to editing
			//and save before making a change or adding a comment
			//this is to avoid inconsistencies
			ACommand.CommandText = "SELECT rightid FROM bb_userproject up, bb_job j WHERE up.projectid = j.projectid"
				+ " AND userid = '" + stUser.UserID.Replace("'", "''") + "' AND jobid = " + ViewState["JOBID"].ToString();
			// Convert.ToString turns both a missing row (null) and a DBNull into "", so a user
			// with no right row on the project gets the buttons hidden.
			string vRight = Convert.ToString(ACommand.ExecuteScalar());
			if (vRight != ""
				&& (vRight  == "0" || (vRight == "1" && (AAssignedUserID != stUser.UserID || AOwnerID != stUser.UserID) ) )
				&& AStatusID != "4"  ) //not closed
			{
				btEdit.Visible = true;
				btCommentAdd.Visible = true;
			}
			else
			{
				btEdit.Visible = false;
				btCommentAdd.Visible = false;
			}
			btViewRequest.Visible = !ViewState["REQUESTID"].ToString().Equals("");
		}

		// Public methods ***************************************
		public string FormatUserDate(string ADate, string ATime)
		{
			return TGeneral.formatDate(ADate, ATime, true);
		}

		/// <summary>
		/// Splits a 14-character stamp into its 8-character date and 6-character time. A DBNull
		/// field turns into "" through ToString and returns "", but a null argument throws.
		/// </summary>
		public string FormatUserDate(object ADateTime)
		{
			if (ADateTime.ToString() != "")
				return TGeneral.formatDate(ADateTime.ToString().Substring(0, 8), ADateTime.ToString().Substring(8, 6), true);
			else
				return "";
		}

    protected Microsoft.Web.UI.WebControls.TabStrip TabStrip;
    protected Microsoft.Web.UI.WebControls.MultiPage MultiPage;
    protected Button btCommentAdd;
    protected Button btBack;
    protected Button btEdit;
    protected Button btPrint;
    protected Repeater rpComment;
    protected Repeater rpHistory;
    protected Panel pnDescription;
    protected Literal lbDescription;
    protected OleDbConnection dbConn;
    protected OleDbCommand cmSelect;
    private TGeneral.TUser stUser;
    protected Label lbArea;
    protected Button btViewRequest;
  }
}
