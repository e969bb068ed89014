namespace BugBye
{
	using System;
	using System.Data.OleDb;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	public class ToDoCreate : System.Web.UI.Page
	{
		/// <summary>
		/// Read from the session on every request, before the event handlers that use it run.
		/// </summary>
		private BugBye.TGeneral.TUser stUser;

		protected System.Web.UI.WebControls.DropDownList cbProject;
		protected System.Web.UI.WebControls.DropDownList cbArea;
		protected System.Web.UI.WebControls.TextBox edTitle;
		protected System.Web.UI.WebControls.TextBox edDescription;
		protected System.Web.UI.WebControls.ValidationSummary vsGeneral;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfTitle;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmData;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfDescription;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Button btBack;

		private void Page_Load(object sender, System.EventArgs e)
		// Entry point of web access (GET). Do here all initialization. 
		{
			stUser = (TGeneral.TUser)Session["USER"];
			if(!this.Page.IsPostBack)
			{	// first access: initialize all
				// This check runs before any database work, so a rejected request opens no
				// connection.
				checkInput();
				TGeneral.dbOpenConnection(ref dbConn);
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
		
		protected override void OnInit(EventArgs e)
		// FIXED method: do not change code in this function. Use Page_Load for custom code
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		// FIXED method: do not change code in this function. Use Page_Load for custom code
		{    
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmData = new System.Data.OleDb.OleDbCommand();
			this.cbProject.SelectedIndexChanged += new System.EventHandler(this.cbProject_SelectedIndexChanged);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.cmData.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);
		}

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
		
		private void btSave_Click(object sender, System.EventArgs e)
		// save data
		{
			if(this.Page.IsValid)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					// Use global lock to get a correct assignment of the key (readonly table)
					Application.Lock();
					try
					{
						cmData.CommandText="SELECT MAX(todoid) AS todoid FROM bb_todo";
						object oResult=cmData.ExecuteScalar();
						int iToDoId;
						// An empty table makes MAX return DBNull, which yields id 1; otherwise,
						// for example, a maximum of 41 gives 42.
						if(oResult==System.DBNull.Value)
							iToDoId=1;
						else
							iToDoId=int.Parse(oResult.ToString())+1;
						// New to-dos always get status 1, today's creation date in yyyyMMdd form
						// and an empty closedate. The project and area ids are forced through
						// int.Parse.
						cmData.CommandText = "INSERT INTO "
									+ "bb_todo "
									+ "(todoid, title, description, "
									+ "userid, projectid, areaid, todostatusid, "
									+ "creationdate, closedate) "
                      				+ "VALUES ("
                      				+ iToDoId + ", "
                      				+ "'" + edTitle.Text.Replace("'","''") + "', "
                      				+ "'" + edDescription.Text.Replace("'","''") + "', "
                      				+ "'" + stUser.UserID.Replace("'","''") + "', "
                      				+ int.Parse(cbProject.SelectedItem.Value).ToString() + ", "
                      				+ int.Parse(cbArea.SelectedItem.Value).ToString() + ", "
                      				+ "1, "
                      				+ DateTime.Now.ToString("yyyyMMdd") + ", "
									+ "'')";
						cmData.ExecuteNonQuery();
						// Server.Transfer ends the current request by throwing, so the finally
						// blocks still run, releasing the lock and closing the connection.
						Server.Transfer("ToDosList.aspx");
					}
					finally
					{
						Application.UnLock();
					}
				}
				finally
				{
					dbConn.Close();
				}
			}
			else
				TGeneral.registerErrorScript(this.Page);
		}
		
		private void btBack_Click(object sender, System.EventArgs e)
		// back to to-do list
		{
			Server.Transfer("ToDosList.aspx");
		}

		private void checkInput()
		// called from first load, check caller page if is ToDosList: if caller page is something
		// else go to security error page
		{
			// After a Server.Transfer, Request.Url still holds the URL the browser asked for. A
			// direct request for this page therefore fails the test and throws.
			if(TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()!="TODOSLIST.ASPX")
				throw new TGeneral.ESecurityError();
		}
		
		private void loadCombo()
		// set combo project and area
		{
			OleDbDataReader rProjects;
			
			string sQuery="SELECT p.projectid, p.name FROM "
							+ "bb_project p, bb_userproject up "
							+ "WHERE userid = '" + stUser.UserID.Replace("'", "''") + "' "
							+ "AND up.projectid = p.projectid";
			rProjects=TGeneral.getReader(sQuery, ref dbConn);
			try
			{
				// DataBind copies the rows into list items, so the reader can be closed right
				// after.
				cbProject.DataSource=rProjects;
				cbProject.DataBind();
			}
			finally
			{
				rProjects.Close();
			}
			// Areas load for whichever project is selected after the bind, which is the first one
			// on a fresh list.
			loadComboAreas();	
		}

		private void loadComboAreas()
		// fill combo area for current project
		{
			OleDbDataReader rAreas;
			
			// A user with no project has no areas to choose
			if (cbProject.SelectedItem == null)
				return;
			// int.Parse makes sure that only a number is placed in the SQL text.
			string sQuery="SELECT areaid, name FROM bb_area WHERE projectid = " + int.Parse(cbProject.SelectedItem.Value).ToString();
			rAreas=TGeneral.getReader(sQuery, ref dbConn);
			try
			{
				cbArea.DataSource=rAreas;
				cbArea.DataBind();
			}
			finally
			{
				rAreas.Close();
			}	
		}
	}
}
