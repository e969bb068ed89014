/*
 * Form for opening a new request. On first load it may only be reached by a transfer from the
 * requests list. It fills the project dropdown with the user's projects whose right is '1' or '3',
 * then the areas of the selected project, then job types and priorities, and picking another
 * project reloads the areas. On submit, inside a transaction and an application lock, it takes
 * MAX(requestid)+1 as the new id, inserts the request and its first history row, commits, and
 * transfers back to the list.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace BugBye
{
	public class TRequestCreate : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DropDownList cbProject;
		protected System.Web.UI.WebControls.DropDownList cbArea;
		protected System.Web.UI.WebControls.TextBox edTitle;
		protected System.Web.UI.WebControls.TextBox edDescription;
		protected System.Web.UI.WebControls.DropDownList cbPriority;
		protected System.Web.UI.WebControls.DropDownList cbJobType;
		protected System.Web.UI.WebControls.Button btSubmit;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.WebControls.ValidationSummary vsGeneral;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfTitle;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfDescription;
		protected System.Data.OleDb.OleDbCommand cmData;
		protected System.Data.OleDb.OleDbConnection dbConn;

		private TGeneral.TUser stUser;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Read on every request, because the field is not kept between postbacks.
			stUser = (TGeneral.TUser)Session["USER"];

			if (!this.Page.IsPostBack)
			{
				// Runs before any connection is opened; after a transfer the URL is still the
				// list's, so a direct request throws ESecurityError.
				checkInput();
				
				TGeneral.dbOpenConnection(ref this.dbConn);
				try
				{
					loadCombo();
				}
				finally
				{
					dbConn.Close();
				}
			}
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
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmData = new System.Data.OleDb.OleDbCommand();
			this.cbProject.SelectedIndexChanged += new System.EventHandler(this.cbProject_SelectedIndexChanged);
			this.btSubmit.Click += new System.EventHandler(this.btSubmit_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			// 
			// cmData
			// 
			this.cmData.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// This is a postback, and Page_Load opens a connection only on first load, so the handler
		/// opens and closes its own.
		/// </summary>
		private void cbProject_SelectedIndexChanged(object sender, System.EventArgs e)
		// change project: re-fill area combo
		{
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				loadComboAreas();
			}
			finally
			{
				dbConn.Close();
			}
		}

		private void btSubmit_Click(object sender, System.EventArgs e)
		{
			// IsValid covers the required validators for the title and description.
			if (this.Page.IsValid)
			{
				TGeneral.dbOpenConnection(ref this.dbConn);
				try
				{
					// Both inserts share this transaction; any exception rolls back and is
					// rethrown.
					OleDbTransaction dbTransaction = this.dbConn.BeginTransaction();
					try
					{
						// The lock serializes the MAX+1 read and the insert across requests in
						// this application, so two submits there cannot take the same id.
						Application.Lock();
						try
						{
							object numReq;
							int newRequestId;
							
							cmData.Transaction = dbTransaction;
							cmData.CommandText = "SELECT MAX(requestid) AS requestid FROM bb_request";
							numReq = cmData.ExecuteScalar();
							
							// An empty table gives a NULL MAX, so the id is 1; otherwise, for
							// example, a max of 41 gives 42.
							if (numReq == DBNull.Value) newRequestId = 1; else newRequestId = Int32.Parse(numReq.ToString()) + 1; 

							cmData.CommandText = "INSERT INTO bb_request (requestid, title, description, insertuserid, projectid, areaid, jobtypeid, progrid, priorityid) VALUES (" + newRequestId + ", '" + edTitle.Text.Replace("'","''") + "', '" + edDescription.Text.Replace("'","''") + "', '" + stUser.UserID.Replace("'","''") + "', " + cbProject.SelectedItem.Value + ", " + cbArea.SelectedItem.Value + ", '" + cbJobType.SelectedItem.Value + "', 1, ?)";
							// OleDb binds parameters by position, so this value fills the single
							// "?" in the command text.
							cmData.Parameters.Add(new OleDbParameter("@priorityid", cbPriority.SelectedItem.Value));
							cmData.ExecuteNonQuery();
							// Cleared so the history insert, which has no placeholder, runs
							// without leftover parameters.
							cmData.Parameters.Clear();
							
							// The first history row always has progrid 1 and status 1, with the
							// local time written as yyyyMMddHHmmss.
							cmData.CommandText = "INSERT INTO bb_requesthistory (requestid, progrid, notes, insertuserid, insertdate, requeststatusid) VALUES (" + newRequestId + ", 1, '', '" + stUser.UserID.Replace("'","''") + "', '" + DateTime.Now.ToString("yyyyMMddHHmmss") + "', 1)";
							cmData.ExecuteNonQuery();

							dbTransaction.Commit();
						}
						finally
						{
							Application.UnLock();
						}
					}
					catch
					{
						dbTransaction.Rollback();
						throw;
					}
					// Runs after the commit and outside the catch; the finally still closes the
					// connection when Transfer ends the request.
					Server.Transfer("RequestsList.aspx");
				}
				finally
				{
					dbConn.Close();
				}
			}
			else TGeneral.registerErrorScript(this.Page);
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("RequestsList.aspx");
		}
		private void checkInput()
		{
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "REQUESTSLIST.ASPX") throw new TGeneral.ESecurityError();
		}

		private void loadCombo()
		{
			OleDbDataReader dtrReader;
			string sqlQuery;

			// Only projects where the user's right is '1' or '3' are offered.
			sqlQuery = "SELECT p.projectid, p.name FROM bb_project p, bb_userproject up WHERE userid = '" + stUser.UserID.Replace("'","''") + "' AND p.projectid = up.projectid AND up.rightid IN('1', '3')";
			dtrReader = TGeneral.getReader(sqlQuery, ref dbConn);
			try
			{
				cbProject.DataSource = dtrReader;
				cbProject.DataBind();
			}
			finally
			{
				dtrReader.Close();
			}
			// Called after the project list is bound, so the areas belong to the first project;
			// each reader is closed before the next getReader call on the same connection.
			loadComboAreas();
			
			sqlQuery = "SELECT * FROM bb_jobtype";
			dtrReader = TGeneral.getReader(sqlQuery, ref dbConn);
			try
			{
				cbJobType.DataSource = dtrReader;
				cbJobType.DataBind();
			}
			finally
			{
				dtrReader.Close();
			}
			
			sqlQuery = "SELECT * FROM bb_priority";
			dtrReader = TGeneral.getReader(sqlQuery, ref dbConn);
			try
			{
				cbPriority.DataSource = dtrReader;
				cbPriority.DataBind();
			}
			finally
			{
				dtrReader.Close();
			}
		}

		private void loadComboAreas()
		{
			OleDbDataReader dtrReader;
			string sqlQuery;

			// A user with no project has no areas to choose
			if (cbProject.SelectedItem == null)
				return;
			// The project id value is placed directly into the query text.
			sqlQuery = "SELECT areaid, name FROM bb_area WHERE projectid = " + cbProject.SelectedItem.Value;
			dtrReader = TGeneral.getReader(sqlQuery, ref dbConn);
			try
			{
				cbArea.DataSource = dtrReader;
				cbArea.DataBind();
			}
			finally
			{
				dtrReader.Close();
			}
		}
	}
}
