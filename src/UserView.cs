/*
 * Read-only view of a user's details and notification settings, loaded only on the first request.
 * The user ID is taken from the TUsersList page that transferred here, so this page only works
 * when reached through that transfer. The Back button transfers to UsersList.aspx, which restores
 * the saved search because the request path is not UsersList.aspx.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Microsoft.Web.UI.WebControls;

namespace BugBye {
	/// <summary>
	/// Summary description for UserView.
	/// </summary>
	public class UserView : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbUserID;
		protected System.Web.UI.WebControls.Label lbName;
		protected System.Web.UI.WebControls.Label lbEmail;
		protected System.Web.UI.WebControls.CheckBox chAdministrator;
		protected System.Web.UI.WebControls.CheckBoxList clNotify;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.HtmlControls.HtmlTable tbData;
		protected System.Web.UI.HtmlControls.HtmlTable tbError;
		protected System.Web.UI.WebControls.Label lbNotify;
		protected System.Data.OleDb.OleDbConnection dbConn;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack) {
				TGeneral.dbOpenConnection(ref dbConn);
				try {
					String SQL, UserID;
					// After Server.Transfer, Context.Handler is still the calling TUsersList
					// instance. If this page is requested directly, the handler is this page and
					// the cast throws.
					TUsersList usersPage = (TUsersList)Context.Handler;
					UserID = usersPage.UserID;
					// Quotes are doubled so that an ID containing a single quote stays inside the
					// string literal.
					SQL = "SELECT * FROM bb_user WHERE userid = '" + UserID.Replace("'", "''") + "'"; 
					OleDbDataReader dtr = TGeneral.getReader(SQL, ref dbConn);
					try {
						if (dtr.Read()) 
						{
							lbUserID.Text = dtr["USERID"].ToString();
							lbName.Text = dtr["NAME"].ToString();
							lbEmail.Text = dtr["EMAIL"].ToString();
							if (dtr["ADMINISTRATOR"].ToString() == "Y") chAdministrator.Checked = true; else chAdministrator.Checked = false;
							tbError.Visible = false;
							tbData.Visible = true;

							// Notification settings
							if (dtr["NOTIFYADDPROJECT"].ToString() == "Y") clNotify.Items[0].Selected = true;
							// Items are addressed by position, so the order of items in clNotify
							// must match these six columns. A flag that is not "Y" leaves its item
							// in its default state, because items are only ever selected here and
							// never cleared.
							if (dtr["NOTIFYCHGPROJECT"].ToString() == "Y") clNotify.Items[1].Selected = true;
							if (dtr["NOTIFYREMPROJECT"].ToString() == "Y") clNotify.Items[2].Selected = true;
							if (dtr["NOTIFYOWNJOBCLOSED"].ToString() == "Y") clNotify.Items[3].Selected = true;
							if (dtr["NOTIFYASSJOB"].ToString() == "Y") clNotify.Items[4].Selected = true;
							if (dtr["NOTIFYREMJOB"].ToString() == "Y") clNotify.Items[5].Selected = true;
							
						} 
						else 
						{
							tbError.Visible = true;
							tbData.Visible = false;
						}
					} finally {
						// The reader is closed before the connection, which is closed in the outer
						// finally.
						dtr.Close();
					}
				} finally {
					dbConn.Close();
				}
			} 
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			// The list page restores the saved criteria, sort and page from Session.
			Server.Transfer("UsersList.aspx");		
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
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
	#endregion
		}
	}
