/*
 * Creates a user or edits an existing one, depending on how the page was reached. From the users
 * list, that page supplies the user ID and a mode ("E" for edit, anything else for create); from
 * anywhere else, the signed-in user edits their own record. The mode and origin go into view state
 * so the Save, Delete and Back postbacks keep them, and setButton shapes the form for the mode and
 * the user's rights. Saving builds a single UPDATE or INSERT with an encrypted password. Deleting
 * first releases the user's open jobs and then removes the user, both in one transaction.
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
	/// <summary>
	/// Summary description for TUserEdit.
	/// </summary>
	public class TUserEdit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbUserID;
		protected System.Web.UI.WebControls.TextBox edUserID;
		protected System.Web.UI.WebControls.TextBox edName;
		protected System.Web.UI.WebControls.TextBox edPassword;
		protected System.Web.UI.WebControls.TextBox edConfirmPassword;
		protected System.Web.UI.WebControls.TextBox edEmail;
		protected System.Web.UI.WebControls.CheckBox chAdministrator;
		protected System.Web.UI.WebControls.CheckBoxList clNotify;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.WebControls.Label lbError;
		protected System.Web.UI.WebControls.RequiredFieldValidator fvUserID;
		protected System.Web.UI.WebControls.RequiredFieldValidator fvName;
		protected System.Web.UI.WebControls.RegularExpressionValidator evEmail;
		protected System.Web.UI.WebControls.ValidationSummary vsError;
		protected System.Web.UI.WebControls.CompareValidator coPassword;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbCommand cmDataDelete;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataInsert;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbCommand cmDataUpdate;
		protected System.Web.UI.WebControls.Label lbNotify;

		// Local globals
		private TGeneral.TUser stUser;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];

			if (!Page.IsPostBack)
			{
				// The user can access the user edit page from UsersList.aspx and Main.aspx
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "USERSLIST.ASPX")
				{
					// Get the user ID of the user want to edit/create in the user list page
					TUsersList usersPage = (TUsersList)Context.Handler;
					// After Server.Transfer, Context.Handler is still the users-list page, so its
					// UserID and DBFunction properties describe this request. FROM "UL" later
					// sends Save, Delete and Back back to that page.
					ViewState["USERID"] = usersPage.UserID;
					ViewState["DBFUNCTION"] = usersPage.DBFunction;
					ViewState["FROM"] = "UL";
				}
				else
				{
					// Get the user ID of the user want to edit in the first edit user page
					ViewState["USERID"] = stUser.UserID;
					// Any other origin means the signed-in user is editing their own record,
					// always in edit mode. FROM "M" keeps Save and Back on this page.
					ViewState["DBFUNCTION"] = "E";
					ViewState["FROM"] = "M";
				}
				
				TGeneral.dbOpenConnection(ref dbConn); 
				try
				{
					// Only edit mode loads the record; create mode leaves the form empty.
					// setButton runs afterwards because it checks the label that getUserData
					// fills.
					if (ViewState["DBFUNCTION"].ToString() == "E")
						getUserData();
					setButton();
				}
				finally
				{
					dbConn.Close();
				}
			}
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
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.cmDataDelete = new System.Data.OleDb.OleDbCommand();
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmDataInsert = new System.Data.OleDb.OleDbCommand();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.cmDataUpdate = new System.Data.OleDb.OleDbCommand();
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			// 
			// daData
			// 
			this.daData.DeleteCommand = this.cmDataDelete;
			this.daData.InsertCommand = this.cmDataInsert;
			this.daData.SelectCommand = this.cmDataSelect;
			this.daData.UpdateCommand = this.cmDataUpdate;
			// 
			// cmDataDelete
			// 
			this.cmDataDelete.Connection = this.dbConn;
			// 
			// cmDataInsert
			// 
			this.cmDataInsert.Connection = this.dbConn;
			// 
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			// 
			// cmDataUpdate
			// 
			this.cmDataUpdate.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// IsValid reflects the validators on the form. When it is false, the handler registers
			// an error script and saves nothing.
			if (Page.IsValid)
			{
				TGeneral.dbOpenConnection(ref dbConn); 
				try
				{
					string sqSql, sqAdministrator;
				
					// Save the record
					if (chAdministrator.Checked)
						sqAdministrator = "Y";
					else
						sqAdministrator = "N";
					if (ViewState["DBFUNCTION"].ToString() == "E")
					{
						TCipher tcCipher = new TCipher("CIPHER_KEY_PLACEHOLDER");
						// The password boxes come empty: the password changes only when a new one is typed.
						sqSql = "UPDATE bb_user " +
								"SET " + (edPassword.Text == "" ? "" : "pwd = '" + tcCipher.EncryptData(edPassword.Text).Replace("'", "''") + "', ") +
								"	name = '" + edName.Text.Replace("'", "''") + "', " +
								"	email = '" + edEmail.Text.Replace("'", "''") + "', " +
								"	administrator = '" + sqAdministrator + "' ";
						// The six notify flags follow the order of the clNotify items: add
						// project, change project, remove project, own job closed, assigned job
						// and removed job. Reordering those items would store the flags in the
						// wrong columns.
						if (clNotify.Items[0].Selected)
							sqSql = sqSql + ", notifyAddProject = 'Y'";
						else
							sqSql = sqSql + ", notifyAddProject = 'N'";

						if (clNotify.Items[1].Selected)
							sqSql = sqSql + ", notifyChgProject = 'Y'";
						else
							sqSql = sqSql + ", notifyChgProject = 'N'";

						if (clNotify.Items[2].Selected)
							sqSql = sqSql + ", notifyRemProject = 'Y'";
						else
							sqSql = sqSql + ", notifyRemProject = 'N'";

						if (clNotify.Items[3].Selected)
							sqSql = sqSql + ", notifyOwnJobClosed = 'Y'";
						else
							sqSql = sqSql + ", notifyOwnJobClosed = 'N'";

						if (clNotify.Items[4].Selected)
							sqSql = sqSql + ", notifyAssJob = 'Y'";
						else
							sqSql = sqSql + ", notifyAssJob = 'N'";

						if (clNotify.Items[5].Selected)
							sqSql = sqSql + ", notifyRemJob = 'Y'";
						else
							sqSql = sqSql + ", notifyRemJob = 'N'";

						// The key comes from lbUserID, which getUserData filled on the first load
						// and view state keeps across this postback.
						sqSql = sqSql + " WHERE userid = '" + lbUserID.Text.Replace("'", "''") + "'";
					}
					else
					{
						// Check if the UserID exists
						daData.SelectCommand.CommandText = "SELECT COUNT(*) FROM bb_user WHERE userid = '" + edUserID.Text.ToUpper().Replace("'", "''")  + "'";
						// IDs are stored upper-case, so the count compares the upper-cased input;
						// "abc" and "ABC" count as the same ID.
						int total = Convert.ToInt32(daData.SelectCommand.ExecuteScalar()); 
						if (total > 0)
						{
							// The duplicate error is shown and nothing is written. The finally
							// block still closes the connection.
							lbError.Visible = true;
							return;
						}
						// Insert
						TCipher tcCipher = new TCipher("CIPHER_KEY_PLACEHOLDER");
						sqSql = "INSERT INTO bb_user " +
								"(userid, " +
								" pwd, " +
								" name, " +
								" email, " + 
								" administrator, " +
								" notifyaddproject, " +
								" notifychgproject, " +
								" notifyremproject, " +
								" notifyownjobclosed, " +
								" notifyassjob, " +
								" notifyremjob) " +
								"VALUES ('" + edUserID.Text.ToUpper().Replace("'", "''") + "', " +
								"        '" + tcCipher.EncryptData(edPassword.Text).Replace("'", "''") + "', " +
								"        '" + edName.Text.Replace("'", "''") + "', " +
								"        '" + edEmail.Text.Replace("'", "''") + "', " +
								"        '" + sqAdministrator + "'";
						// The values appended from here fill notifyaddproject through notifyremjob
						// in the order of the column list, and the last one closes the
						// parenthesis.
						if (clNotify.Items[0].Selected)
							sqSql = sqSql + ", 'Y'";
						else
							sqSql = sqSql + ", 'N'";

						if (clNotify.Items[1].Selected)
							sqSql = sqSql + ", 'Y'";
						else
							sqSql = sqSql + ", 'N'";

						if (clNotify.Items[2].Selected)
							sqSql = sqSql + ", 'Y'";
						else
							sqSql = sqSql + ", 'N'";

						if (clNotify.Items[3].Selected)
							sqSql = sqSql + ", 'Y'";
						else
							sqSql = sqSql + ", 'N'";

						if (clNotify.Items[4].Selected)
							sqSql = sqSql + ", 'Y'";
						else
							sqSql = sqSql + ", 'N'";

						if (clNotify.Items[5].Selected)
							sqSql = sqSql + ", 'Y')";
						else
							sqSql = sqSql + ", 'N')";
					}
					// Both the UPDATE and the INSERT text run through this one command on the
					// shared connection.
					daData.InsertCommand.CommandText = sqSql;
					daData.InsertCommand.ExecuteNonQuery();
					// Back to users list
					if (ViewState["FROM"].ToString() == "UL")
						Server.Transfer("UsersList.aspx");
				}
				finally
				{
					dbConn.Close();
				}
			}
			else
				TGeneral.registerErrorScript(this);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			TGeneral.dbOpenConnection(ref dbConn); 
			try
			{
				// Both statements share one transaction, so jobs are released only if the user is
				// also removed, and the other way round.
				OleDbTransaction dbTrans = dbConn.BeginTransaction();
				try
				{
					daData.UpdateCommand.Transaction = dbTrans;
					daData.DeleteCommand.Transaction = dbTrans;
					
					// Remove references for open jobs assigned to the user being deleted
					daData.UpdateCommand.CommandText = "UPDATE bb_job " +
													   "SET    assignmentdate = NULL, " +
													   "       assigneduserid = NULL, " +
													   "       statusid = '1' " +
													   "WHERE  statusid <> '4' " +
													   "AND    assigneduserid = '" + lbUserID.Text.Replace("'", "''") + "'";
					// Jobs in any status other than '4' that point at the user lose their assignee
					// and date and go back to status '1'.
					daData.UpdateCommand.ExecuteNonQuery();
					
					// Delete the user from 'User' table
					daData.DeleteCommand.CommandText = "DELETE FROM bb_user WHERE userid = '" + lbUserID.Text.Replace("'", "''") + "'";
					daData.DeleteCommand.ExecuteNonQuery();
					
					dbTrans.Commit();
				}
				catch
				{
					// The handler rolls back and then rethrows, so the failure still reaches the
					// caller.
					dbTrans.Rollback();
					throw;
				}
				// Back to users list
				Server.Transfer("UsersList.aspx");
			}
			finally
			{
				dbConn.Close();
			}
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			// Back transfers only when the page came from the users list. From anywhere else the
			// click is just a postback.
			if (ViewState["FROM"].ToString() == "UL")
				Server.Transfer("UsersList.aspx");
		}
		
		private void getUserData()
		{
			string sqUserID;
			string sqSql;
			OleDbDataReader odrReader;
			
			sqUserID = ViewState["USERID"].ToString();
			
			// Fill the fields
			sqSql = "SELECT * FROM bb_user WHERE userid = '" + sqUserID.Replace("'","''") + "'";
			// Reads the row for the user ID stored in view state. The administrator and notify
			// columns hold 'Y' or 'N' text.
			odrReader = TGeneral.getReader(sqSql, ref dbConn); 
			try
			{
				odrReader.Read();
				lbUserID.Text = odrReader["USERID"].ToString();
				edName.Text = odrReader["NAME"].ToString();
				// A NULL or empty e-mail shows as an empty box.
				if (odrReader["EMAIL"] == DBNull.Value || odrReader["EMAIL"].ToString() == "")
					edEmail.Text = "";
				else
					edEmail.Text = odrReader["EMAIL"].ToString();
				if (odrReader["ADMINISTRATOR"].ToString() == "Y")
					chAdministrator.Checked = true;
				if (odrReader["NOTIFYADDPROJECT"].ToString() == "Y")
					clNotify.Items[0].Selected = true;
				if (odrReader["NOTIFYCHGPROJECT"].ToString() == "Y")
					clNotify.Items[1].Selected = true;
				if (odrReader["NOTIFYREMPROJECT"].ToString() == "Y")
					clNotify.Items[2].Selected = true;
				if (odrReader["NOTIFYOWNJOBCLOSED"].ToString() == "Y")
					clNotify.Items[3].Selected = true;
				if (odrReader["NOTIFYASSJOB"].ToString() == "Y")
					clNotify.Items[4].Selected = true;
				if (odrReader["NOTIFYREMJOB"].ToString() == "Y")
					clNotify.Items[5].Selected = true;
			}
			finally
			{
				odrReader.Close();
			}
		}

		private void setButton()
		{
			// Edit mode shows the ID as a fixed label. It also turns off the required-field check
			// on the hidden ID box, which would otherwise block saving.
			if (ViewState["DBFUNCTION"].ToString() == "E")
			{
				edUserID.Visible = false;
				lbUserID.Visible = true;
				btDelete.Visible = true;
				fvUserID.Enabled = false;
			}
			else
			{
				edUserID.Visible = true;
				lbUserID.Visible = false;
				btDelete.Visible = false;
			}
			// The account whose ID is "ADMIN" is also kept from deletion. The label holds an ID
			// only after getUserData has run.
			if (lbUserID.Text == "ADMIN" || stUser.UserID == ViewState["USERID"].ToString()) // You can't delete yourself!
				btDelete.Visible = false;
			// A URL naming this page means it was requested directly rather than reached by a
			// transfer, so Back is hidden.
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "USEREDIT.ASPX")
				btBack.Visible = false;
			// Non-administrators do not see the administrator checkbox. It still keeps the value
			// loaded by getUserData, and btSave writes that value back.
			if (stUser.Administrator == "N")
				chAdministrator.Visible = false;
		}
	}
}
