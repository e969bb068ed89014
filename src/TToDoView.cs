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
	/// Summary description for TToDoView.
	/// </summary>
	public class TToDoView : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbProject;
		protected System.Web.UI.WebControls.Label lbArea;
		protected System.Web.UI.WebControls.Label lbTitle;
		protected System.Web.UI.WebControls.Label lbDescription;
		protected System.Web.UI.WebControls.Button btEdit;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Web.UI.WebControls.Label lbCreatedOn;
		protected System.Web.UI.WebControls.Label lbClosedOn;

		// Local globals
		private TGeneral.TUser stUser;

		/// <summary>
		/// Reads the ID that Page_Load saved on the first load; view state carries it across the
		/// Edit and Back postbacks.
		/// </summary>
		public string ToDoID
		{
			get 
			{ 
				return ViewState["TODOID"].ToString(); 
			}
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["User"];
			if (!Page.IsPostBack)
			{
				// This must run before the Context.Handler cast. After Server.Transfer the request
				// URL still names the sending page, so any origin other than the list or edit page
				// throws ESecurityError instead of failing the cast.
				checkInput();
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "TODOSLIST.ASPX")
				{
					TToDosList todoPage = (TToDosList)Context.Handler;
					ViewState["TODOID"] = todoPage.ToDoID;
				}
				else
				{
					TToDoEdit todoPage = (TToDoEdit)Context.Handler;
					ViewState["TODOID"] = todoPage.ToDoID;
				}
				TGeneral.dbOpenConnection(ref dbConn); 
				try
				{
					setDataForm();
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
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btEdit_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ToDoEdit.aspx");
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ToDosList.aspx");
		}

		private void setDataForm()
		{
			string sqSql;
			OleDbDataReader odrReader;
		
			sqSql = "SELECT p.name AS projectname, " +
					"a.name AS areaname, " +
					"t.title, " +
					"s.todostatusid, " +
					"t.creationdate,t.description, " +
					"s.description AS status, " +
					"t.closedate " +
					"FROM bb_todo t, " +
					"     bb_project p, " +
					"     bb_todostatus s, " +
					"     bb_area a " +
					"WHERE t.projectid = a.projectid " +
					"AND   t.todostatusid = s.todostatusid " +
					"AND   t.areaid = a.areaid " +
					"AND   t.projectid = p.projectid " +
					"AND   t.todoid = " + ViewState["TODOID"].ToString();
			odrReader = TGeneral.getReader(sqSql, ref dbConn); 
			try
			{
				odrReader.Read();
				lbProject.Text = odrReader["PROJECTNAME"].ToString();
				lbArea.Text = odrReader["AREANAME"].ToString();
				lbTitle.Text = Server.HtmlEncode(odrReader["TITLE"].ToString());
				
				// Encoding comes first, so any markup typed into the description is escaped while
				// the inserted <br> tags survive; for example "a<b\nc" becomes "a&lt;b<br>c".
				lbDescription.Text = Server.HtmlEncode(odrReader["DESCRIPTION"].ToString()).Replace("\n", "<br>");

				lbCreatedOn.Text = TGeneral.formatDate(odrReader["CREATIONDATE"].ToString(), true);
				// A NULL or empty close date, as on a to-do still open, shows as a blank label.
				if (odrReader["CLOSEDATE"] != DBNull.Value && odrReader["CLOSEDATE"].ToString() != "")
					lbClosedOn.Text = TGeneral.formatDate(odrReader["CLOSEDATE"].ToString(), true);
				else
					lbClosedOn.Text = " ";
				// This is called inside the reader block because the status comes from the same
				// row.
				setButton(odrReader["TODOSTATUSID"].ToString());
			}
			finally
			{
				odrReader.Close();
			}
		}

		private void checkInput()
		{
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "TODOSLIST.ASPX" &&
				TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "TODOEDIT.ASPX")
				throw new TGeneral.ESecurityError();
		}

		public void setButton(string AStatusID)
		{
			// Status "2" is treated as closed, and a closed to-do loses its Edit button. The list
			// page hides its own row control for the same value.
			if (AStatusID == "2") // CLOSED
				btEdit.Visible = false;
		}
	}
}
