/*
 * Builds a per-user, per-project table of job counts (created, owned, assigned) for projects the
 * user picks. On the first GET, Page_Load fills lxAvailable with the user's projects. The add and
 * remove buttons then move items between the two list boxes, and the view state keeps those items
 * across postbacks. Show opens the connection and calls fillTable, which runs a three-part UNION
 * into table RESULT. It then calls elaborateTable, which pivots RESULT into FINALRESULT with one
 * row per user and project, and finally binds and reveals grStats. Each step that touches the
 * database opens dbConn and closes it in a finally block.
 */
namespace BugBye
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	public class TStatsUserActivity : System.Web.UI.Page
	{
		/// <summary>
		/// Read from the session on every request, before any postback event handler runs, because
		/// the handlers depend on it.
		/// </summary>
		private BugBye.TGeneral.TUser stUser;
		
		protected System.Web.UI.WebControls.ListBox lxAvailable;
		protected System.Web.UI.WebControls.Button btAdd;
		protected System.Web.UI.WebControls.Button btRemove;
		protected System.Web.UI.WebControls.ListBox lxSelected;
		protected System.Web.UI.WebControls.Button btShow;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.DataSet dsData;
		protected System.Web.UI.WebControls.DataGrid grStats;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];
			if(!this.Page.IsPostBack)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					// Only projects whose bb_userproject row for this user has rightid '0' are
					// listed. The user id has its single quotes doubled before it goes into the
					// SQL text.
					daData.SelectCommand.CommandText="SELECT p.projectid, name FROM " + "bb_project p, bb_userproject up " + " WHERE p.projectid = up.projectid " + "AND up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND rightid = '0'";
					daData.Fill(dsData, "AVAILABLE");
					try
					{
						// Binding must run before the finally block empties AVAILABLE. After the
						// bind, the list items live in view state, so later postbacks never run
						// this query again.
						lxAvailable.DataBind();
					}
					finally
					{
						// DataAdapter.Fill appends rows to an existing table, so emptying it stops
						// a later fill of the same name in this request from duplicating rows.
						dsData.Tables["AVAILABLE"].Clear();
					}
				}
				finally
				{
					dbConn.Close();
				}
			}		
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.cmDataSelect.Connection = this.dbConn;
			this.daData.SelectCommand = this.cmDataSelect;
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
			this.btShow.Click += new System.EventHandler(this.btShow_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();
		}
		
		private void btAdd_Click(object sender, System.EventArgs e)
		{
			swapItems(lxAvailable, lxSelected);
		}
		
		private void btRemove_Click(object sender, System.EventArgs e)
		{
			swapItems(lxSelected, lxAvailable);
		}
		
		private void btShow_Click(object sender, System.EventArgs e)
		{
			bindGrid("S", "");	
		}

		private void swapItems(ListBox lxFrom, ListBox lxTo)
		{
			// Walks backward so that RemoveAt never shifts an item that has not been visited yet.
			// For example, with items 1 and 3 selected, item 3 is removed first and item 1 keeps
			// its index. Moved items therefore arrive in the target list in reverse order.
			for(int ii=lxFrom.Items.Count-1;ii >= 0;ii--)
			{
				if(lxFrom.Items[ii].Selected)
				{
					lxTo.Items.Add(lxFrom.Items[ii]);
					lxFrom.Items.RemoveAt(ii);
				}
			}
		}

		private void bindGrid(string AFrom, string ASortExpression)
		{
			// The connection opens before fillTable and elaborateTable and always closes, even if
			// either step throws. The grid becomes visible only after the first successful Show.
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				fillTable();
				elaborateTable();
				grStats.DataBind();
				grStats.Visible=true;
			}
			finally
			{
				dbConn.Close();
			}
		}
		
		private void fillTable()
		// Table RESULT conatins the partial query results. Each quey inserts a value
		// in the 'type' field which indicates what kind of information this row
		// refers to. Possible values: 
		// 'i' inserted user, 
		// 'a' assigned user, 
		// 'o' owner user
		{
			// Produces text such as ", 3, 7" from the selected values. int.Parse throws a
			// FormatException on any non-numeric value before any SQL is built.
			string sProjectIds="";
			for(int ii=0;ii<lxSelected.Items.Count;ii++)
				sProjectIds+=", " + int.Parse(lxSelected.Items[ii].Value).ToString();
			// Each of the three parts groups by its own user column and the project name, so any
			// given tag, user and project combination appears at most once. The final ORDER BY
			// projectname applies to the whole UNION.
			daData.SelectCommand.CommandText="SELECT 'i' AS type, j.insertuserid AS userid, " 
									+ "p.name AS projectname, COUNT(*) AS total " 
									+ "FROM bb_job j, bb_project p "
									+ "WHERE p.projectid = j.projectid AND p.projectid IN (0 ";
			// The leading 0 in "IN (0 " keeps the clause valid when nothing is selected; it
			// becomes "IN (0 )" rather than an empty list.
			daData.SelectCommand.CommandText+=sProjectIds;
			daData.SelectCommand.CommandText+=") GROUP BY j.insertuserid, p.name "
			// NOTE: Access doesn't support NULL in queries.
			// Use '' WHERE field != ''
			+ "UNION ALL SELECT 'o', j.owneruserid, p.name AS projectname, COUNT(*) AS total " 
									+ "FROM bb_job j, bb_project p "
									+ "WHERE p.projectid = j.projectid AND p.projectid IN (0 ";
			daData.SelectCommand.CommandText+=sProjectIds;
			// Unlike the 'i' part, the 'o' and 'a' parts skip jobs whose user field is empty, so
			// an unowned or unassigned job adds no row.
			daData.SelectCommand.CommandText+=") AND j.owneruserid <> '' "  
			+ "GROUP BY j.owneruserid, p.name "
			// NOTE: Access doesn't support NULL in queries.
			// Use '' WHERE field != ''
			+ "UNION ALL SELECT 'a', j.assigneduserid, p.name AS projectname, COUNT(*) AS total " 
									+ "FROM bb_job j, bb_project p "
									+ "WHERE p.projectid = j.projectid AND p.projectid IN (0  ";
			daData.SelectCommand.CommandText+=sProjectIds;
			daData.SelectCommand.CommandText+=") AND j.assigneduserid <> '' "
			+ "GROUP BY j.assigneduserid, p.name ORDER BY projectname";
			// Columns arrive as type, userid, projectname and total. The later lookups by
			// upper-case name work because DataRow column lookup ignores case when the name is
			// unambiguous.
			daData.Fill(dsData, "RESULT");
		}
		
		private void elaborateTable()
		// creates a table with a format more suitable to bind into the grid
		// USERID	PROJECTNAME			JOBCREATED	JOBOWNED	JOBASSIGNED
		// devel	Projecdadfdf		123			1			12
		// devel2	Projecdadfdf		3			4			41241
		// devel2	Projecdadfdf		88			32			13
		// devel	ProjecBasfasdfafdfd	123			3			3231
		{
			DataTable tbResultSet;
			// Columns.Add with only a name creates string columns, so counts and the initial zeros
			// are stored as text.
			DataTable tbNewResultSet=new DataTable();
			DataRow drNewRow;
			int irowId;
			// Points at the FINALRESULT row being updated. userInserted sets it for an existing
			// pair, and the add branch sets it for a new row.
			int irowNewId=0;
			
			try
			{
				tbNewResultSet.Columns.Add("PROJECTNAME");
				tbNewResultSet.Columns.Add("USERID");
				tbNewResultSet.Columns.Add("JOBCREATED");
				tbNewResultSet.Columns.Add("JOBOWNED");
				tbNewResultSet.Columns.Add("JOBASSIGNED");
				tbNewResultSet.TableName="FINALRESULT";
				
				tbResultSet=dsData.Tables["RESULT"];
				
				for(irowId=0;irowId<tbResultSet.Rows.Count;irowId++)
				{
					// check if userid is present in new table and if not add a new row
					if(!userInserted(tbResultSet.Rows[irowId]["USERID"].ToString(), 
						tbResultSet.Rows[irowId]["PROJECTNAME"].ToString(), ref irowNewId, 
						ref tbNewResultSet))
					{	// user doesn't exist ==> add new row
						drNewRow=tbNewResultSet.NewRow();
						drNewRow["PROJECTNAME"]=tbResultSet.Rows[irowId]["PROJECTNAME"];
						drNewRow["USERID"]=tbResultSet.Rows[irowId]["USERID"];
						drNewRow["JOBCREATED"]=0;
						drNewRow["JOBOWNED"]=0;
						drNewRow["JOBASSIGNED"]=0;
						tbNewResultSet.Rows.Add(drNewRow);
						// The row just appended is always the last one.
						irowNewId=tbNewResultSet.Rows.Count-1;
					}
					// add column result
					if(tbResultSet.Rows[irowId]["TYPE"].ToString()=="i")
						tbNewResultSet.Rows[irowNewId]["JOBCREATED"]=tbResultSet.Rows[irowId]["TOTAL"];
					if(tbResultSet.Rows[irowId]["TYPE"].ToString()=="o")
						tbNewResultSet.Rows[irowNewId]["JOBOWNED"]=tbResultSet.Rows[irowId]["TOTAL"];
					if(tbResultSet.Rows[irowId]["TYPE"].ToString()=="a")
						tbNewResultSet.Rows[irowNewId]["JOBASSIGNED"]=tbResultSet.Rows[irowId]["TOTAL"];
				}
				// sort
				tbNewResultSet.DefaultView.Sort="PROJECTNAME";
				dsData.Tables.Add(tbNewResultSet);
			}
			finally
			{
				// RESULT is emptied even when the pivot throws, so no partial rows remain for a
				// later fill.
				dsData.Tables["RESULT"].Clear();
			}	
		}

		/// <summary>
		/// Performs a linear scan on the pair of user id and project name. It returns true and
		/// passes the found index out through ARowID. Because it runs once per RESULT row, the work
		/// grows with the product of the two table sizes.
		/// </summary>
		private bool userInserted(string AUserID, string AProjectName, ref int ARowID,
									ref DataTable tbNewResultSet)
		{
			for(int irowId=0;irowId<tbNewResultSet.Rows.Count;irowId++)
			{
				if(tbNewResultSet.Rows[irowId]["USERID"].ToString()==AUserID
					&&tbNewResultSet.Rows[irowId]["PROJECTNAME"].ToString()==AProjectName)
				{
					ARowID=irowId;
					return true;
				}
			}			
			return false;
		}
	}
}
