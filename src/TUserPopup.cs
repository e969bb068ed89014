/*
 * Shows one bb_user row, chosen by the USERID query-string value, as read-only labels and a
 * checkbox, or shows an error table when no row matches. The work runs on every load, postbacks
 * included. The reader and the connection are each closed in their own finally block, the reader
 * first.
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
	/// Summary description for TUserPopup.
	/// </summary>
	public class TUserPopup : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbUserID;
		protected System.Web.UI.WebControls.Label lbName;
		protected System.Web.UI.WebControls.Label lbEmail;
		protected System.Web.UI.WebControls.CheckBox chAdministrator;
		protected System.Web.UI.HtmlControls.HtmlTable tbData;
		protected System.Web.UI.HtmlControls.HtmlInputButton btClose;
		protected System.Web.UI.HtmlControls.HtmlTable tbError;
		/// <summary>
		/// Created in InitializeComponent and opened at the start of every Page_Load. It is closed
		/// in that method's outer finally.
		/// </summary>
		protected OleDbConnection dbConn;

		private void Page_Load(object sender, System.EventArgs e)
		{
			TGeneral.dbOpenConnection(ref dbConn);
			try {
				// Quotes are doubled so an ID with a single quote stays inside the literal. A
				// request without USERID makes Replace throw before any query runs, and the outer
				// finally still closes the connection.
				String SQL = "SELECT * FROM bb_user WHERE userid = '" + Request.QueryString["USERID"].Replace("'", "''") + "'";
				OleDbDataReader dtr = TGeneral.getReader(SQL, ref dbConn);
				try {
					// Only the first matching row is read. With no match, the data table is hidden
					// and the error table shown instead.
					if (dtr.Read()) 
					{
						lbUserID.Text = dtr["USERID"].ToString();
						lbName.Text = dtr["NAME"].ToString();
						lbEmail.Text = dtr["EMAIL"].ToString();
						// Only the exact value "Y" checks the box, so "y", an empty string or a
						// DBNull value (whose ToString is empty) all leave it unchecked.
						if (dtr["ADMINISTRATOR"].ToString() == "Y") chAdministrator.Checked = true; else chAdministrator.Checked = false;
						tbError.Visible = false;
						tbData.Visible = true;
					} 
					else 
					{
						tbError.Visible = true;
						tbData.Visible = false;
					}
				} finally {
					// The reader must be closed before the connection in the outer finally is
					// closed.
					dtr.Close();
				}
			} finally {
				dbConn.Close();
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
			this.Load += new System.EventHandler(this.Page_Load);

		}
	#endregion
		}
	}
