/*
 * Builds and saves a new job record for a bug-tracking web form. On first load, and again when the
 * project changes, it opens one OLE DB connection and fills the project, job type, priority, area
 * and assignee drop-downs through one shared adapter. It does this by rewriting the adapter's
 * select text for each list and binding the result. Saving reads the highest job id and inserts
 * the job and its first history row in one transaction under the application lock, optionally
 * queues a notification, then transfers to the chosen page.
 */
using System;
using Microsoft.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;

namespace BugBye
{
	public class TJobCreate : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DropDownList cbProject;
		protected System.Web.UI.WebControls.DropDownList cbArea;
		protected System.Web.UI.WebControls.TextBox edTitle;
		protected System.Web.UI.WebControls.TextBox edDescription;
		protected System.Web.UI.WebControls.TextBox edNote;
		protected System.Web.UI.WebControls.TextBox edExpiryDate;
		protected System.Web.UI.WebControls.DropDownList cbJobType;
		protected System.Web.UI.WebControls.DropDownList cbPriority;
		protected System.Web.UI.WebControls.Label lbUserID;
		protected System.Web.UI.WebControls.DropDownList cbUserID;
		protected System.Web.UI.WebControls.Button btSaveNew;
		protected System.Web.UI.WebControls.Button btSaveList;
		protected System.Web.UI.WebControls.Button btList;
		protected System.Web.UI.WebControls.ValidationSummary vsGeneral;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfTitle;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfDescription;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbCommand cmDataInsert;
		/// <summary>
		/// The one adapter whose SelectCommand text every loader overwrites, so the loaders must
		/// run one after another on the connection opened by their caller.
		/// </summary>
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.DataSet dsData;
		/// <summary>
		/// Read from session on every request, so it must be set before any handler that builds SQL
		/// from UserID runs.
		/// </summary>
		private TGeneral.TUser stUser;

		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];
			// Lists are filled only on the first request; on postbacks the controls keep their
			// items and only the project change refills them.
			if(!Page.IsPostBack)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					// The order matters: loadCombo binds cbProject before setForm and the other
					// loaders read its SelectedItem, and setForm sets the visibility that
					// loadComboUsers tests.
					loadCombo();
					setForm();
					loadComboUsers();
					loadComboAreas();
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
			// CODEGEN: questa chiamata è richiesta da Progettazione Web Form.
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
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.cmDataInsert = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.cbProject.SelectedIndexChanged += new System.EventHandler(this.cbProject_SelectedIndexChanged);
			this.btSaveNew.Click += new System.EventHandler(this.btSaveNew_Click);
			this.btSaveList.Click += new System.EventHandler(this.btSaveList_Click);
			this.btList.Click += new System.EventHandler(this.btList_Click);
			// 
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			// 
			// cmDataInsert
			// 
			this.cmDataInsert.Connection = this.dbConn;
			// 
			// daData
			// 
			this.daData.InsertCommand = this.cmDataInsert;
			this.daData.SelectCommand = this.cmDataSelect;
			// 
			// dsData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
		#endregion

		/// <summary>
		/// Refills only what depends on the project, leaving job types and priorities as loaded.
		/// </summary>
		private void cbProject_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				setForm();
				loadComboUsers();
				loadComboAreas();
			}
			finally
			{
				dbConn.Close();
			}
		}

		private void btSaveNew_Click(object sender, System.EventArgs e)
		{
			saveJob("JobCreate.aspx");
		}

		private void btSaveList_Click(object sender, System.EventArgs e)
		{
			saveJob("JobsList.aspx");
		}

		private void btList_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("JobsList.aspx");
		}

		/// <summary>
		/// Each query is filled into a named table, bound, then cleared in finally, so a later Fill
		/// of the same name starts empty instead of appending rows. The bound list keeps its items
		/// after the clear.
		/// </summary>
		private void loadCombo()
		{
			//Selezioniamo i progetti
			daData.SelectCommand.CommandText = "SELECT p.projectid, name FROM bb_project p, bb_userproject up "
                                             + " WHERE p.projectid = up.projectid"
                                             + "   AND up.userid = '" + stUser.UserID.Replace("'", "''") + "'"
                                             + "   AND rightid IN ('0', '1')";
			daData.Fill(dsData, "PROJECTSLIST");
			try
			{
				cbProject.DataBind();
			}
			finally
			{
				dsData.Tables["PROJECTSLIST"].Clear();
			}			
			//Selezioniamo i tipi di lavoro
			daData.SelectCommand.CommandText = "SELECT * FROM bb_jobtype";
			daData.Fill(dsData, "JOBTYPE");
			try
			{
				cbJobType.DataBind();
			}
			finally
			{
				dsData.Tables["JOBTYPE"].Clear();
			}			
			//Selezioniamo le priorità
			daData.SelectCommand.CommandText = "SELECT * FROM bb_priority";
			daData.Fill(dsData, "PRIORITYLIST");
			try
			{
				cbPriority.DataBind();
			}
			finally
			{
				dsData.Tables["PRIORITYLIST"].Clear();
			}			
		}

		/// <summary>
		/// Expects one bb_userproject row for this user and project. A rightid of "0" shows the
		/// assignee label and list, and any other value hides them.
		/// </summary>
		private void setForm()
		{
			//Selezioniamo i diritti dell'amministratore del progetto nell'utilizzo dell'applicazione
			daData.SelectCommand.CommandText = "SELECT rightid "
				                             + "  FROM bb_userproject "
											 + " WHERE userid = '" + stUser.UserID.Replace("'", "''") + "'"
										     + "   AND projectid = " + Convert.ToInt64(cbProject.SelectedItem.Value).ToString();
			string vRetVal = daData.SelectCommand.ExecuteScalar().ToString();
			if (vRetVal != "0")
			{
				lbUserID.Visible = false;
				cbUserID.Visible = false;
			}
			else
			{
				lbUserID.Visible = true;
				cbUserID.Visible = true;
			}
		}

		/// <summary>
		/// When the list is visible, its first item comes from bb_app, followed by the project's
		/// users with rightid 0 or 1. UNION ALL keeps duplicates.
		/// </summary>
		private void loadComboUsers()
		{
			//Se l'utente non è amministratore carica solo l'elenco dei referenti, altrimenti anche quello degli amministratori
			if (cbUserID.Visible)
			{
				daData.SelectCommand.CommandText = "SELECT textvalue AS userid FROM bb_app WHERE appid = '1'"
                                                 + " UNION ALL "
                                                 + "SELECT userid FROM bb_userproject WHERE projectid = " + Convert.ToInt64(cbProject.SelectedItem.Value).ToString()
                                                 + "   AND rightid IN ('0', '1')";
				daData.Fill(dsData, "USERSLIST");
				try
				{
					cbUserID.DataBind();
				}
				finally
				{
					dsData.Tables["USERSLIST"].Clear();
				}				
			}
		}

		/// <summary>
		/// The project id passes through Convert.ToInt64 before it is concatenated, so a
		/// non-numeric value throws instead of reaching the SQL.
		/// </summary>
		private void loadComboAreas()
		{
			//Selezioniamo le aree
			daData.SelectCommand.CommandText = "SELECT areaid, name FROM bb_area WHERE projectid = " + Convert.ToInt64(cbProject.SelectedItem.Value).ToString();
			daData.Fill(dsData, "AREASLIST");
			try
			{
				cbArea.DataBind();
			}
			finally
			{
				dsData.Tables["AREASLIST"].Clear();
			}
		}

		/// <summary>
		/// APageName is where the request is transferred after a successful commit. When validation
		/// fails, nothing is written and the error script is registered instead.
		/// </summary>
		private void saveJob(string APageName)
		{
			if (Page.IsValid)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					string vStatusID;
					string vOwnerUserID;
					string vAssignmentDate;
					string vAssignedUserID;
					string vCloseDate = "";
					object vCount;
					int vJobID;
					TGeneral.TJobNotify vJNotify = new TGeneral.TJobNotify();
					OleDbTransaction vTran = dbConn.BeginTransaction();
					// Use global lock to get a correct assignment of the key
					Application.Lock();
					try
					{
						daData.SelectCommand.Transaction = vTran;
						daData.InsertCommand.Transaction = vTran;
						//Determinazione del prossimo id per il job in esame
						daData.SelectCommand.CommandText = "SELECT MAX(jobid) FROM bb_job";
						vCount = daData.SelectCommand.ExecuteScalar();
						// An empty table gives DBNull and the first id is 1. Otherwise the id is
						// one more than the maximum, so a maximum of 41 gives 42.
						if (vCount == DBNull.Value)
							vJobID = 1;
						else
							vJobID = Convert.ToInt32(vCount) + 1;
						// No usable assignee gives status "1" with empty owner, assignee and
						// assignment date. Otherwise status is "2", the current user becomes owner
						// and the assignment time is stamped.
						if ((!cbUserID.Visible) || (cbUserID.SelectedItem == null) || (cbUserID.SelectedItem.Text == "") )
						{
							vStatusID = "1";
							vAssignmentDate = "";
							vOwnerUserID = "";
							vAssignedUserID = "";
						}
						else
						{
							vOwnerUserID = stUser.UserID;
							vStatusID = "2";
							// Timestamps are stored as yyyyMMddHHmmss text, the same format used
							// for insertdate and changedate.
							vAssignmentDate = DateTime.Now.ToString("yyyyMMddHHmmss");
							vAssignedUserID = cbUserID.SelectedItem.Text;
						}
						//Inserimento del job
						daData.InsertCommand.CommandText = "INSERT INTO bb_job(jobid, title, description, projectid, areaid, statusid,"
                                                         + " priorityid, jobtypeid, insertuserid, insertnote, insertdate, owneruserid, ownernote,"
                                                         + " assigneduserid, expirydate, assignmentdate, closedate, closenote) "
                                                         + "VALUES (" + vJobID.ToString() + ", '" + edTitle.Text.Replace("'", "''") + "', '"
                                                         + edDescription.Text.Replace("'", "''") + "', " + Convert.ToInt64(cbProject.SelectedItem.Value).ToString() + ", "
										                 + Convert.ToInt64(cbArea.SelectedItem.Value).ToString() + ", '" + vStatusID + "', '"
										                 + cbPriority.SelectedItem.Value.Replace("'", "''") + "', '" + cbJobType.SelectedItem.Value.Replace("'", "''") + "', '"
										                 + stUser.UserID.Replace("'", "''") + "', '" + edNote.Text.Replace("'", "''") + "', '"
										                 + DateTime.Now.ToString("yyyyMMddHHmmss") + "', '"
										                 + vOwnerUserID.Replace("'", "''") + "', '" + edNote.Text.Replace("'", "''")
										                 + "', '" + vAssignedUserID.Replace("'", "''") + "', ";
						// An empty expiry is stored as an empty string. Otherwise the text is read
						// by position as DD?MM?YYYY and reordered to YYYYMMDD, so a value shorter
						// than ten characters makes Substring throw.
						if (edExpiryDate.Text == "")
							daData.InsertCommand.CommandText += "'', ";
						else
							daData.InsertCommand.CommandText += "'" + edExpiryDate.Text.Substring(6, 4).Replace("'", "''") + edExpiryDate.Text.Substring(3, 2).Replace("'", "''") +
																edExpiryDate.Text.Substring(0, 2).Replace("'", "''") + "',";											
						daData.InsertCommand.CommandText += "'" + vAssignmentDate + "', '" + vCloseDate + "', '')";
						daData.InsertCommand.ExecuteNonQuery();
						//Aggiornamento dello history del job
						daData.InsertCommand.CommandText = "INSERT INTO bb_jobhistory (jobid, historyid, owneruserid,"
														 + " assigneduserid, statusid, priorityid, assignmentdate, changedate) "
										                 + "VALUES (" + vJobID.ToString() + ", 1, '"
                                                         + vOwnerUserID.Replace("'", "''") + "', '" + vAssignedUserID.Replace("'", "''")
                                                         + "', '" + vStatusID + "', '" + cbPriority.SelectedItem.Value.Replace("'", "''") + "', '"
                                                         + vAssignmentDate + "', '" + DateTime.Now.ToString("yyyyMMddHHmmss") + "')";
						daData.InsertCommand.ExecuteNonQuery();
						//Se viene assegnato un responsabile, allora invia la notifica relativa
						if (vStatusID == "2")
						{
							vJNotify.JobID = vJobID.ToString();
							vJNotify.Title = edTitle.Text;
							vJNotify.Project = cbProject.SelectedItem.Text;
							vJNotify.Area = cbArea.SelectedItem.Text;
							vJNotify.Description = edDescription.Text;
							vJNotify.ExpiryDate = edExpiryDate.Text;
							vJNotify.Priority = cbPriority.SelectedItem.Text;
							vJNotify.Type = cbJobType.SelectedItem.Text;
							TGeneral.insertJobNotify("JA", vAssignedUserID, vJNotify, ref daData);
						}
						vTran.Commit();
					}
					catch
					{
						// Any failure undoes the job and history rows and is rethrown to the
						// caller; the finally below releases the application lock on every path.
						vTran.Rollback();
						throw;
					}
					finally
					{
						Application.UnLock();
					}
					// Runs after the commit and the unlock, outside the rollback block. The outer
					// finally still closes the connection when the transfer ends the request.
					Server.Transfer(APageName);
				}
				finally
				{
					dbConn.Close();
				}
			}
			else
				TGeneral.registerErrorScript(this.Page);
		}
	}
}
