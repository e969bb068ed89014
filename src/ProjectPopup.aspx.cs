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
	/// Summary description for TProjectPopup.
	/// </summary>
	public class TProjectPopup : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbCreationDate;
		protected System.Web.UI.WebControls.Label lbName;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Web.UI.WebControls.Label lbDescription;

		private TGeneral.TUser stUser;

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
		private void InitializeComponent() {    
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];

			// open database connection
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				// input check
				checkInput();

				// fill labels
				string ASQLText;
				OleDbDataReader AReader;

				ASQLText = 
					"SELECT p.projectid, name, description, creationdate, insertuserid, up.rightid " +
					"FROM bb_project p, bb_userproject up " +
					"WHERE p.projectid = " + Request.QueryString["PROJECTID"] +
					" AND userid = '" + stUser.UserID.Replace("'", "''") + 
					"' AND p.projectid = up.projectid ";
				AReader = TGeneral.getReader(ASQLText, ref dbConn);
				try
				{
					// security check
					checkSecurity(AReader);

					// register input
					lbCreationDate.Text = TGeneral.formatDate(AReader["CREATIONDATE"].ToString().Substring(0, 8), false);
					lbName.Text = AReader["NAME"].ToString();
					lbDescription.Text = AReader["DESCRIPTION"].ToString();
				}
				finally
				{
					// close reader
					AReader.Close();
				}
			}
			finally
			{
				// close database connection
				dbConn.Close();
			}
		}

		private void checkInput()
		{
			int AProjectID;

			// check Project
			if (Request.QueryString["FROM"] != "JL")  // JobsList.aspx
				throw new TGeneral.EInputError();

			// check invalid input
			if (!int.TryParse(Request.QueryString["PROJECTID"], out AProjectID))
				throw new TGeneral.EInputError();
		}

		private void checkSecurity(OleDbDataReader AReader)
		{
			// check info available
			if (!AReader.Read())
				throw new TGeneral.ESecurityError();
		}
	}
}
