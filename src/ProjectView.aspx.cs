/*
 * Shows one project's details to the current user after a Server.Transfer from the projects list
 * or the project edit page. On first load it reads the project id from the transferring page
 * instance into view state, loads the project row joined to the user's own bb_userproject row,
 * fills the labels, builds a tree of users grouped under each right, and hides Edit unless the
 * user's right is "0". Page_Load opens one connection that bindSelectedUsers reuses, and it is
 * closed in a finally. Edit transfers onward with DBFUNCTION set to "E", which DBFunction exposes
 * to the next page.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace BugBye
{
	using Microsoft.Web.UI.WebControls;
	public class TProjectView : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable tbData;
		protected System.Web.UI.WebControls.Label lbCreationDate;
		protected System.Web.UI.WebControls.Label lbCreationUserID;
		protected System.Web.UI.WebControls.Label lbName;
		protected System.Web.UI.WebControls.Label lbDescription;
		protected Microsoft.Web.UI.WebControls.TreeView tvSelectedUsers;
		protected System.Web.UI.WebControls.Button btEdit;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Data.DataSet dsData;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Web.UI.HtmlControls.HtmlTable tbUsers;
		private TGeneral.TUser stUser;

		/// <summary>
		/// Set only on first load, then carried across postbacks by view state; reading it before
		/// it is set throws a NullReferenceException from ToString.
		/// </summary>
		public string ProjectID
		{
			get { return(this.ViewState["PROJECTID"].ToString()); }
		}

		/// <summary>
		/// Holds a value only after btEdit_Click has run, so it is meant to be read by the page
		/// this one transfers to.
		/// </summary>
		public string DBFunction
		{
			get { return(this.ViewState["DBFUNCTION"].ToString()); }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Read on every request, postbacks included, because the field is not kept between
			// requests.
			stUser = (TGeneral.TUser)Session["USER"];
		
			if (!this.Page.IsPostBack)
			{
				TGeneral.dbOpenConnection(ref this.dbConn);
				try
				{
					// After Server.Transfer the request URL is still the caller's, so reaching
					// this page directly fails here with ESecurityError.
					checkSecurity();

					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "PROJECTSLIST.ASPX")
					{
						// Context.Handler is the page instance that called Server.Transfer, so its
						// ProjectID property is still readable.
						TProjectsList thisPage = (TProjectsList)this.Context.Handler;	
						this.ViewState["PROJECTID"] = thisPage.ProjectID;
					}
					else
					{
						TProjectEdit thisPage = (TProjectEdit)this.Context.Handler;	
						this.ViewState["PROJECTID"] = thisPage.ProjectID;
					}

					// Filtering on the current user's row means a user without a right on the
					// project gets no rows, and Rows[0] below then throws.
					daData.SelectCommand.CommandText = "SELECT p.projectid, name, description, creationdate, insertuserid, up.rightid FROM bb_project p, bb_userproject up WHERE p.projectid = " + this.ViewState["PROJECTID"] + " AND userid = '" + stUser.UserID.Replace("'","''") + "' AND p.projectid = up.projectid ";
					daData.Fill(this.dsData, "PROJECTDATA");
					try
					{	
						// Only the first eight characters of creationdate are passed to
						// formatDate.
						lbCreationDate.Text = TGeneral.formatDate(this.dsData.Tables["PROJECTDATA"].Rows[0]["CREATIONDATE"].ToString().Substring(0, 8), false);
						lbCreationUserID.Text = this.dsData.Tables["PROJECTDATA"].Rows[0]["INSERTUSERID"].ToString();
						lbName.Text = this.dsData.Tables["PROJECTDATA"].Rows[0]["NAME"].ToString();
						lbDescription.Text = this.dsData.Tables["PROJECTDATA"].Rows[0]["DESCRIPTION"].ToString();
						// Runs while dbConn is still open and before PROJECTDATA is cleared, so
						// RIGHTID can still be read afterwards.
						bindSelectedUsers();

						setButton(this.dsData.Tables["PROJECTDATA"].Rows[0]["RIGHTID"].ToString());
					}
					finally
					{
						this.dsData.Tables["PROJECTDATA"].Clear();
					}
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
			this.dsData = new System.Data.DataSet();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			// 
			// daData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("");
			this.cmDataSelect.Connection = this.dbConn;
			this.daData.SelectCommand = this.cmDataSelect;
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();
		}
		#endregion

		private void btEdit_Click(object sender, System.EventArgs e)
		{	
			this.ViewState["DBFUNCTION"] = "E";						    
			Server.Transfer("ProjectEdit.aspx");
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ProjectsList.aspx");
		}

		private void bindSelectedUsers()
		{
			TreeNode grNode = null;
			TreeNode nNode = null;
			
			// Users are tagged 'U' and right descriptions 'A'; ordering by rightid and then by
			// column 3 puts each right's 'A' heading row before its 'U' users, because 'A' sorts
			// before 'U'.
			daData.SelectCommand.CommandText = "SELECT userid AS rowtext, rightid, 'U' AS rowtype FROM bb_userproject WHERE projectid = " + this.ViewState["PROJECTID"].ToString() + " UNION ALL SELECT description, rightid, 'A' FROM bb_userright ORDER BY rightid, 3";
		    daData.Fill(this.dsData, "USERS");
		    try
			{
		    	for (int i=0; i < dsData.Tables["USERS"].Rows.Count; i++)
		    	{
					nNode = new TreeNode();
					nNode.Text = dsData.Tables["USERS"].Rows[i]["ROWTEXT"].ToString();

					// A heading row becomes a root node and the current group; each following user
					// row is added under the most recent heading.
					if (dsData.Tables["USERS"].Rows[i]["ROWTYPE"].ToString() == "A")
					{
						this.tvSelectedUsers.Nodes.Add(nNode);
						grNode = nNode;
						nNode.Expanded = true;
					}
					else
						grNode.Nodes.Add(nNode);	
		    	}
		    }
		    finally
			{
		    	this.dsData.Tables["USERS"].Clear();
			}
		}

		private void setButton(string ARightID)
		{
			// Any right other than "0" hides Edit; with "0" the button keeps its markup
			// visibility.
			if (ARightID != "0") btEdit.Visible = false;
		}

		#region Funzioni Private

		private void checkSecurity()
		{
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "PROJECTSLIST.ASPX" && TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "PROJECTEDIT.ASPX")
				throw new TGeneral.ESecurityError();
		}

		#endregion
		
	}
}
