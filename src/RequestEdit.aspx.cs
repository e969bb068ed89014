/*
 * Shows a single request and lets the user submit, accept, reject or delete it, or go back; the
 * page is only reached by Server.Transfer from RequestsList.aspx or RequestView.aspx. On first
 * load it copies the request id from the calling page into ViewState, remembers which page it came
 * from, and fills the labels and visible buttons from the request's latest history row. Each
 * action button opens the shared connection and runs its statements in one transaction on the
 * three commands held by daData, then transfers to the list. Postbacks rely on ViewState keeping
 * REQUESTID and FROM, and on the session user.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BugBye
{
	public class TRequestEdit : System.Web.UI.Page
	{
		/// <summary>
		/// Filled once by setForm; only the title and description are HTML-encoded before display.
		/// </summary>
		protected System.Web.UI.WebControls.Label lbProject;
		protected System.Web.UI.WebControls.Label lbArea;
		protected System.Web.UI.WebControls.Label lbTitle;
		protected System.Web.UI.WebControls.Label lbDescription;
		protected System.Web.UI.WebControls.Label lbJobType;
		protected System.Web.UI.WebControls.TextBox edReason;
		protected System.Web.UI.WebControls.Button btSubmit;
		protected System.Web.UI.WebControls.Button btAccept;
		protected System.Web.UI.WebControls.Button btReject;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfReason;
		protected System.Web.UI.WebControls.ValidationSummary vsSummary;
		/// <summary>
		/// The three commands share dbConn; each click handler binds them to its own transaction
		/// before use.
		/// </summary>
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbCommand cmDataInsert;
		protected System.Data.OleDb.OleDbCommand cmDataUpdate;
		/// <summary>
		/// Serves only as a holder for the three commands; no Fill or Update is called on it.
		/// </summary>
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbConnection dbConn;
		/// <summary>
		/// Read from Session on every request, postbacks included, because the click handlers and
		/// setForm use its UserID.
		/// </summary>
		private TGeneral.TUser stUser;

		/// <summary>
		/// Returns the id stored on first load; ViewState carries it across postbacks.
		/// </summary>
		public string RequestID
		{
			get { return ViewState["REQUESTID"].ToString(); }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser) Session["USER"];
			// Only on first load; later postbacks keep REQUESTID and FROM in ViewState instead of
			// reading them again.
			if (!Page.IsPostBack)
			{
				// Runs before the casts below, so a request not coming from one of the two allowed
				// pages throws before Context.Handler is cast.
				checkInput();

				// Under Server.Transfer, Request.Url still names the calling page and
				// Context.Handler is that page's instance, so the page name tells which handler
				// type to cast.
				if(TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "REQUESTSLIST.ASPX")
				{
					TRequestsList oHandler = (TRequestsList) Context.Handler;
					ViewState["REQUESTID"] = oHandler.RequestID;
					ViewState["FROM"] = "RL";
				}
				else
				{
					// By checkInput the only other caller is RequestView.aspx.
					TRequestView oHandler = (TRequestView) Context.Handler;
					ViewState["REQUESTID"] = oHandler.RequestID;
					ViewState["FROM"] = "RV";
				}

				setForm();
			}

			
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must run before base.OnInit so the click handlers and Page_Load are
		/// wired before the Load event fires.
		/// </summary>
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
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmDataInsert = new System.Data.OleDb.OleDbCommand();
			this.cmDataUpdate = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.btSubmit.Click += new System.EventHandler(this.btSubmit_Click);
			this.btAccept.Click += new System.EventHandler(this.btAccept_Click);
			this.btReject.Click += new System.EventHandler(this.btReject_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			// 
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			// 
			// cmDataInsert
			// 
			this.cmDataInsert.Connection = this.dbConn;
			// 
			// cmDataUpdate
			// 
			this.cmDataUpdate.Connection = this.dbConn;
			// 
			// daData
			// 
			this.daData.InsertCommand = this.cmDataInsert;
			this.daData.SelectCommand = this.cmDataSelect;
			this.daData.UpdateCommand = this.cmDataUpdate;
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Submits the request: takes the next progrid, points bb_request at it and appends a
		/// history row with status 1.
		/// </summary>
		private void btSubmit_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid) { TGeneral.registerErrorScript(Page); return; }
			
			TGeneral.dbOpenConnection(ref dbConn);

			try 
			{
				System.Data.OleDb.OleDbTransaction dbTR = dbConn.BeginTransaction();

				try
				{
					daData.SelectCommand.Transaction = dbTR;
					daData.InsertCommand.Transaction = dbTR;
					daData.UpdateCommand.Transaction = dbTR;

					// The next progrid is the largest one for this request plus one, e.g. existing
					// rows 1 and 2 give 3.
					daData.SelectCommand.CommandText = "SELECT MAX(progrid) + 1 AS progrid FROM bb_requesthistory WHERE requestid = " + ViewState["REQUESTID"].ToString();
					string holdProgrid = daData.SelectCommand.ExecuteScalar().ToString();

					daData.UpdateCommand.CommandText = "UPDATE bb_request SET progrid = " + holdProgrid + " WHERE requestid = " + ViewState["REQUESTID"].ToString();
					daData.UpdateCommand.ExecuteNonQuery();

					// Quotes are doubled so the text fits inside a SQL string literal; the time is
					// stored as fourteen digits (year, month, day, 24-hour hour, minute, second);
					// the final 1 is the status this action sets, where accept uses 2 and reject
					// 3.
					daData.InsertCommand.CommandText =
						"INSERT INTO bb_requesthistory (requestid, progrid, notes, insertuserid, insertdate, requeststatusid) VALUES (" + 
						ViewState["REQUESTID"].ToString() + ", " + 
						holdProgrid + ", '" +
						edReason.Text.Replace("'", "''") + "', '" +
						stUser.UserID.Replace("'", "''") + "', '" +
						DateTime.Now.ToString("yyyyMMddHHmmss") + "', 1)";
					
					daData.InsertCommand.ExecuteNonQuery();

					dbTR.Commit();
				} 
				catch (Exception E)
				{
					// Rollback then rethrow, so nothing is half written and the outer finally
					// still closes the connection.
					dbTR.Rollback();
					throw(E);
				}

				// Reached only after Commit; Server.Transfer ends the page with a
				// ThreadAbortException, and the finally block still closes the connection.
				Server.Transfer("RequestsList.aspx");
			}
			finally 
			{
				dbConn.Close();
			}
		}

		/// <summary>
		/// Accepts the request: creates a job from it with its first job history row, then appends
		/// request history with status 2 and moves bb_request to that progrid.
		/// </summary>
		private void btAccept_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid) { TGeneral.registerErrorScript(Page); return; }

			TGeneral.dbOpenConnection(ref dbConn);
			// Use global lock to get a correct assignment of the job key
			Application.Lock();
			try 
			{
				System.Data.OleDb.OleDbTransaction dbTR = dbConn.BeginTransaction();

				try
				{
					daData.SelectCommand.Transaction = dbTR;
					daData.InsertCommand.Transaction = dbTR;
					daData.UpdateCommand.Transaction = dbTR;

					daData.SelectCommand.CommandText = "SELECT MAX(jobid) FROM bb_job";
					object holdJobID = daData.SelectCommand.ExecuteScalar();

					int intJobID;
					// MAX over an empty bb_job returns DBNull, so numbering starts at 1; otherwise
					// max plus one, e.g. 41 gives 42.
					if (holdJobID == System.DBNull.Value)
						intJobID = 1; 
					else
						intJobID = 	int.Parse(holdJobID.ToString()) + 1;

					// Copies title, description, project, area, job type and priority from the
					// request joined to its latest history row; status starts at 1, owner and
					// assignee are empty, the dates are null, and requestid links the job back.
					daData.InsertCommand.CommandText =
						"INSERT INTO bb_job (jobid, title, description, projectid, areaid, statusid, jobtypeid, priorityid, insertuserid, insertnote, insertdate, owneruserid, ownernote, assigneduserid, expirydate, assignmentdate, closedate, closenote, requestid) " +
						"SELECT " + intJobID.ToString() + ", r.title, r.description, r.projectid, r.areaid, 1, r.jobtypeid, r.priorityid, '" +	stUser.UserID.Replace("'", "''") + "', '', '" + DateTime.Now.ToString("yyyyMMddHHmmss") + "', '', '', '', null, null, null, null, "  + ViewState["REQUESTID"].ToString() +
						" FROM bb_request r, bb_requesthistory h WHERE r.requestid = "  + ViewState["REQUESTID"].ToString() + " AND r.requestid = h.requestid AND h.progrid = (SELECT MAX(progrid) FROM bb_requesthistory h WHERE requestid = " + ViewState["REQUESTID"].ToString() + ")";

					daData.InsertCommand.ExecuteNonQuery();

					// The first job history row has historyid 1 and takes its priority from the
					// job inserted just above, so it must run after that insert.
					daData.InsertCommand.CommandText = 				
						"INSERT INTO bb_jobhistory (jobid, historyid, owneruserid, assigneduserid, statusid, priorityid, assignmentdate, changedate) " + 
						"VALUES (" + intJobID.ToString() + ", 1, '', '', 1, (SELECT priorityid FROM bb_job WHERE jobid = " + intJobID.ToString() + "), '', '" +	DateTime.Now.ToString("yyyyMMddHHmmss") + "')";


					daData.InsertCommand.ExecuteNonQuery();

					daData.SelectCommand.CommandText = "SELECT MAX(progrid) + 1 AS progrid FROM bb_requesthistory WHERE requestid = " + ViewState["REQUESTID"].ToString();
					string holdProgrid = daData.SelectCommand.ExecuteScalar().ToString();

					daData.InsertCommand.CommandText =
						"INSERT INTO bb_requesthistory (requestid, progrid, notes, insertuserid, insertdate, requeststatusid) VALUES (" + 
						ViewState["REQUESTID"].ToString() + ", " + 
						holdProgrid + ", '" +
						edReason.Text.Replace("'", "''") + "', '" +
						stUser.UserID.Replace("'", "''") + "', '" +
						DateTime.Now.ToString("yyyyMMddHHmmss") + "', 2)";
					
					daData.InsertCommand.ExecuteNonQuery();

					daData.UpdateCommand.CommandText = "UPDATE bb_request SET progrid = " + holdProgrid + " WHERE requestid = " + ViewState["REQUESTID"].ToString();
					daData.UpdateCommand.ExecuteNonQuery();

					dbTR.Commit();
				} 
				catch (Exception E)
				{
					dbTR.Rollback();
					throw(E);
				}

				Server.Transfer("RequestsList.aspx");
			}
			finally 
			{
				// Releases the application lock even when the transaction fails or Transfer aborts
				// the page.
				Application.UnLock();
				dbConn.Close();
			}
		}

		/// <summary>
		/// Rejects the request: appends a history row with status 3 and moves bb_request to it;
		/// unlike accept, no job is created.
		/// </summary>
		private void btReject_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid) { TGeneral.registerErrorScript(Page); return; }
			
			TGeneral.dbOpenConnection(ref dbConn);

			try 
			{
				System.Data.OleDb.OleDbTransaction dbTR = dbConn.BeginTransaction();
				try
				{
					daData.SelectCommand.Transaction = dbTR;
					daData.InsertCommand.Transaction = dbTR;
					daData.UpdateCommand.Transaction = dbTR;

					daData.SelectCommand.CommandText = "SELECT MAX(progrid) + 1 AS progrid FROM bb_requesthistory WHERE requestid = " + ViewState["REQUESTID"].ToString();
					string holdProgrid = daData.SelectCommand.ExecuteScalar().ToString();

					daData.InsertCommand.CommandText =
						"INSERT INTO bb_requesthistory (requestid, progrid, notes, insertuserid, insertdate, requeststatusid) VALUES (" + 
						ViewState["REQUESTID"].ToString() + ", " + 
						holdProgrid + ", '" +
						edReason.Text.Replace("'", "''") + "', '" +
						stUser.UserID.Replace("'", "''") + "', '" +
						DateTime.Now.ToString("yyyyMMddHHmmss") + "', 3)";
					
					daData.InsertCommand.ExecuteNonQuery();

					daData.UpdateCommand.CommandText = "UPDATE bb_request SET progrid = " + holdProgrid + " WHERE requestid = " + ViewState["REQUESTID"].ToString();
					daData.UpdateCommand.ExecuteNonQuery();

					dbTR.Commit();
				} 
				catch
				{
					dbTR.Rollback();
					// A bare throw rethrows the original exception with its stack trace.
					throw;
				}
				Server.Transfer("RequestsList.aspx");
			}
			finally 
			{
				dbConn.Close();
			}
		}

		/// <summary>
		/// Deletes the request and all its history; it does not check Page.IsValid.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			TGeneral.dbOpenConnection(ref dbConn);

			try 
			{
				System.Data.OleDb.OleDbTransaction dbTR = dbConn.BeginTransaction();
				try
				{
					daData.UpdateCommand.Transaction = dbTR;

					// The command is shared, so earlier parameters are cleared; the one positional
					// parameter binds to the ? in each of the two statements in turn.
					daData.UpdateCommand.Parameters.Clear();
					// int.Parse throws FormatException if the stored id is not a number.
					daData.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@requestid", int.Parse(ViewState["REQUESTID"].ToString())));
					// History rows go first, then the request row they refer to.
					daData.UpdateCommand.CommandText = "DELETE FROM bb_requesthistory WHERE requestid = ?";
					daData.UpdateCommand.ExecuteNonQuery();
					daData.UpdateCommand.CommandText = "DELETE FROM bb_request WHERE requestid = ?";
					daData.UpdateCommand.ExecuteNonQuery();

					dbTR.Commit();
				} 
				catch
				{
					dbTR.Rollback();
					throw;
				}
				Server.Transfer("RequestsList.aspx");
			}
			finally 
			{
				dbConn.Close();
			}
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			// FROM is "RL" when the page was opened from the list, otherwise it came from the
			// request view.
			if (ViewState["FROM"].ToString() == "RL")
				Server.Transfer("RequestsList.aspx");
			else
				Server.Transfer("RequestView.aspx");
		}

		private void setForm()
		{
			TGeneral.dbOpenConnection(ref dbConn);

			try 
			{
				// The row is returned only if the current user is listed in bb_userproject for the
				// request's project, and it is joined to the request's latest history row for the
				// status.
				string holdSQL = "SELECT p.name AS projectname, a.name AS areaname, r.title, r.description, t.description AS jobtypedescr, h.notes, s.requeststatusid, up.rightid FROM bb_request r, bb_requesthistory h, bb_userproject up, bb_project p, bb_requeststatus s, bb_jobtype t, bb_area a WHERE(up.projectid = r.projectid) AND up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND r.jobtypeid = t.jobtypeid AND h.requeststatusid = s.requeststatusid And r.projectid = a.projectid AND r.areaid = a.areaid And r.projectid = p.projectid AND r.requestid = " + ViewState["REQUESTID"].ToString() + " AND h.progrid = (SELECT MAX(progrid) FROM bb_requesthistory h WHERE requestid = " + ViewState["REQUESTID"].ToString() + ")";
				System.Data.OleDb.OleDbDataReader dr = TGeneral.getReader(holdSQL, ref dbConn);

				try
				{
					// The result of Read is not checked; with no matching row, the column reads
					// below throw InvalidOperationException.
					dr.Read();
					lbProject.Text = dr["PROJECTNAME"].ToString();
					lbArea.Text = dr["AREANAME"].ToString();
					lbTitle.Text = Server.HtmlEncode(dr["TITLE"].ToString());
					lbDescription.Text = Server.HtmlEncode(dr["DESCRIPTION"].ToString());
					lbJobType.Text = dr["JOBTYPEDESCR"].ToString();
				
					// Right 0 shows only Accept and Reject; any other right with status 1 shows
					// only Delete; any other status shows Submit and Delete.
					if (dr["RIGHTID"].ToString() == "0")
						setButton(false, true, true, false);
					else
						if (dr["REQUESTSTATUSID"].ToString() == "1")
							setButton(false, false, false, true);
						else
							setButton(true, false, false, true);
				} 
				finally 
				{
					dr.Close();
				}
			}
			finally 
			{
				dbConn.Close();
			}
		}
		/// <summary>
		/// Throws ESecurityError unless the calling page is RequestsList.aspx or RequestView.aspx,
		/// compared case-insensitively via ToUpper.
		/// </summary>
		private void checkInput()
		{
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "REQUESTSLIST.ASPX" 
				&& TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "REQUESTVIEW.ASPX")
				throw new TGeneral.ESecurityError();
		}
		/// <summary>
		/// Arguments are in the order Submit, Accept, Reject, Delete; Back is never hidden.
		/// </summary>
		private void setButton(bool ASubmit, bool AAccept, bool AReject, bool ADelete)
		{
			btSubmit.Visible = ASubmit;
			btAccept.Visible = AAccept;
			btReject.Visible = AReject;
			btDelete.Visible = ADelete;
		}
	}
}
