namespace BugBye
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TToDoEdit : System.Web.UI.Page
	{
		private BugBye.TGeneral.TUser stUser;

		protected System.Web.UI.WebControls.DropDownList cbProject;
		protected System.Web.UI.WebControls.DropDownList cbArea;
		protected System.Web.UI.WebControls.TextBox edTitle;
		protected System.Web.UI.WebControls.TextBox edDescription;
		protected System.Web.UI.WebControls.DropDownList cbStatus;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlInputButton btDelete;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.DataSet dsData;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbCommand cmDataDelete;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbCommand cmDataUpdate;

		public string ToDoID
		{
			get{return ViewState["TODOID"].ToString();}
		}

		private void Page_Load(object sender, System.EventArgs e)
		// Entry point of web access (GET). Do here all initialization. 
		{
			stUser = (TGeneral.TUser)Session["USER"];
			if(!this.Page.IsPostBack)
			{	// first access: initialize all
				checkInput();
				if(TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()=="TODOSLIST.ASPX")
				{
					// During a Server.Transfer, Context.Handler is still the calling page's
					// instance. The cast matches the page name checked just above.
					TToDosList oCallerPage=(TToDosList)this.Context.Handler;
					ViewState["TODOID"]=oCallerPage.ToDoID;
					ViewState["FROM"]="TL";
				}
				else
				{
					TToDoView oCallerPage=(TToDoView)this.Context.Handler;
					ViewState["TODOID"]=oCallerPage.ToDoID;
					ViewState["FROM"]="TV";
				}
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					loadCombo();
					// prepare and fill table
					daData.SelectCommand.CommandText="SELECT title, projectid, areaid, "
													+ "todostatusid, description, "
													+ "creationdate, closedate "
													+ "FROM bb_todo "
													+ "WHERE todoid = " + int.Parse(ViewState["TODOID"].ToString()).ToString();
					daData.Fill(dsData, "TODODETAIL");	
					try
					{	// fill fields
						// The project must be selected before loadComboAreas, because the areas
						// are queried for the selected project. Rows[0] throws if no record
						// matches the id.
						cbProject.SelectedIndex = cbProject.Items.IndexOf(cbProject.Items.FindByValue(dsData.Tables["TODODETAIL"].Rows[0]["PROJECTID"].ToString()));
						loadComboAreas();
						cbArea.SelectedIndex = cbArea.Items.IndexOf(cbArea.Items.FindByValue(dsData.Tables["TODODETAIL"].Rows[0]["AREAID"].ToString()));
						edTitle.Text=dsData.Tables["TODODETAIL"].Rows[0]["TITLE"].ToString();
						edDescription.Text=dsData.Tables["TODODETAIL"].Rows[0]["DESCRIPTION"].ToString();
						cbStatus.SelectedIndex = cbStatus.Items.IndexOf(cbStatus.Items.FindByValue(dsData.Tables["TODODETAIL"].Rows[0]["TODOSTATUSID"].ToString()));
					}
					finally
					{
						dsData.Tables["TODODETAIL"].Clear();
					}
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
			this.dsData = new System.Data.DataSet();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.cmDataDelete = new System.Data.OleDb.OleDbCommand();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.cmDataUpdate = new System.Data.OleDb.OleDbCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.cbProject.SelectedIndexChanged += new System.EventHandler(this.cbProject_SelectedIndexChanged);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.btDelete.ServerClick += new System.EventHandler(this.btDelete_ServerClick);
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.daData.DeleteCommand = this.cmDataDelete;
			this.daData.SelectCommand = this.cmDataSelect;
			this.daData.UpdateCommand = this.cmDataUpdate;
			this.cmDataDelete.Connection = this.dbConn;
			this.cmDataSelect.Connection = this.dbConn;
			this.cmDataUpdate.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();
		}

		private void btBack_Click(object sender, System.EventArgs e)
		// pressed back button - go to caller page
		{
			if(ViewState["FROM"].ToString()=="TL")
				Server.Transfer("ToDosList.aspx");
			else
				Server.Transfer("ToDoView.aspx");
		}

		private void cbProject_SelectedIndexChanged(object sender, System.EventArgs e)
		// change project: re-load areas for selected project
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
		// update to-do data
		{
			if(this.Page.IsValid)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					daData.UpdateCommand.CommandText = "UPDATE bb_todo SET "
													+ "title = '" + edTitle.Text.Replace("'","''") + "', "
													+ "description = '" + edDescription.Text.Replace("'","''") + "', "
													+ "projectid = " + int.Parse(cbProject.SelectedItem.Value).ToString() + ", "
													+ "areaid = " + int.Parse(cbArea.SelectedItem.Value).ToString() + ", " 
													+ "todostatusid = '" + cbStatus.SelectedItem.Value.Replace("'","''") + "' ";
					// Only the status value "2" sets closedate, using today's date in yyyyMMdd
					// form.
					if(cbStatus.SelectedItem.Value=="2") // closed: set closedate
						daData.UpdateCommand.CommandText+=", closedate = '" + DateTime.Now.ToString("yyyyMMdd") + "' ";
					daData.UpdateCommand.CommandText+=" WHERE todoid = " + int.Parse(ViewState["TODOID"].ToString()).ToString();
					daData.UpdateCommand.ExecuteNonQuery();

					// Returns to whichever page started the edit, according to the FROM value
					// stored on first load.
					if(ViewState["FROM"].ToString()=="TL")
						Server.Transfer("ToDosList.aspx");
					else
						Server.Transfer("ToDoView.aspx");
				}
				finally
				{
					dbConn.Close();
				}
			}
			else   // Non-valid data
				TGeneral.registerErrorScript(this.Page);
		}
		
		private void btDelete_ServerClick(object sender, System.EventArgs e)
		// delete todo
		{
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				daData.DeleteCommand.CommandText="DELETE FROM bb_todo WHERE todoid = " + int.Parse(ViewState["TODOID"].ToString()).ToString();
				daData.DeleteCommand.ExecuteNonQuery();
				// The transfer ends the request by throwing, and the finally block still closes
				// the connection.
				Server.Transfer("ToDosList.aspx");
			}
			finally
			{
				dbConn.Close();
			}
		}

		private void loadCombo()
		// load combos
		{
			// Each list table is emptied after its bind, so the shared dsData does not keep rows
			// between fills.
			daData.SelectCommand.CommandText="SELECT p.projectid, name FROM bb_project p, bb_userproject up WHERE up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND p.projectid = up.projectid ";
			daData.Fill(dsData, "PROJECTSLIST");	
			try
			{	// fill fields
				cbProject.DataBind();
			}
			finally
			{
				dsData.Tables["PROJECTSLIST"].Clear();
			}
			daData.SelectCommand.CommandText="SELECT * FROM bb_todostatus";
			daData.Fill(dsData, "STATUSLIST");	
			try
			{	// fill fields
				cbStatus.DataBind();
			}
			finally
			{
				dsData.Tables["STATUSLIST"].Clear();
			}
		}
		
		private void loadComboAreas()
		// fill combo area for current project
		{
			// Needs a selected project; on first load, Page_Load selects one before calling this.
			daData.SelectCommand.CommandText="SELECT areaid, name FROM bb_area WHERE projectid = " + int.Parse(cbProject.SelectedItem.Value).ToString();
			daData.Fill(dsData, "AREASLIST");	
			try
			{	// fill fields
				cbArea.DataBind();
			}
			finally
			{
				dsData.Tables["AREASLIST"].Clear();
			}
		}

		private void checkInput()
		// called from first load, check caller page if is ToDosList or ToDoView: if caller page is something
		// else go to security error page
		{
			// Either calling page is accepted. Because Request.Url keeps the original URL across
			// Server.Transfer, a direct request to this page throws.
			if(TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()!="TODOSLIST.ASPX"
				&& TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()!="TODOVIEW.ASPX")
				throw new TGeneral.ESecurityError();
		}
	}
}
