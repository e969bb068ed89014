/*
 * Lets the user pick projects in two list boxes, then shows for each chosen project how many jobs
 * are in status 1 to 4, plus an overall count, either in a grid or as an image. Page_Load fills
 * the available list once, from projects where the user's bb_userproject row has right '0'. The
 * add and remove buttons move selected items with swapItems. The show button runs bindResult:
 * fillTable loads per-status counts into RESULT, and elaborateTable turns them into one
 * FINALRESULT row per project. That table is also stored in session under TBSTATSPROJECT, where
 * TStatsProjectStatusChart reads it to draw pies.
 */
namespace BugBye
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Data.OleDb;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

public class StatsProjectStatus : System.Web.UI.Page
{
	protected System.Web.UI.WebControls.ListBox lxAvailable;
	protected System.Web.UI.WebControls.Button btAdd;
	protected System.Web.UI.WebControls.Button btRemove;
	protected System.Web.UI.WebControls.ListBox lxSelected;
	protected System.Web.UI.WebControls.RadioButtonList rlShow;
	protected System.Web.UI.WebControls.Button btShow;
	protected System.Web.UI.WebControls.Image imResult;
	/// <summary>
	/// dbConn, daData and dsData are created anew in InitializeComponent on every request, so any
	/// table filled into dsData lasts only for the current request.
	/// </summary>
	protected System.Data.OleDb.OleDbConnection dbConn;
	protected System.Data.OleDb.OleDbCommand cmDataSelect;
	protected System.Data.DataSet dsData;
	protected System.Data.OleDb.OleDbDataAdapter daData;
	protected System.Web.UI.WebControls.DataGrid grStats;
	protected System.Web.UI.WebControls.DataGrid grRequest;
	/// <summary>
	/// Read from session on every request, postbacks included; its UserID feeds the
	/// available-projects query.
	/// </summary>
	private TGeneral.TUser stUser;

	private void Page_Load(object sender, System.EventArgs e)
	{
		this.stUser = (TGeneral.TUser)this.Session["USER"];
		// The list is loaded only on the first request; postbacks do not reload it, so items moved
		// by swapItems stay where they were put.
		if(!this.Page.IsPostBack)
		{
			TGeneral.dbOpenConnection(ref this.dbConn);
			try
			{
				this.daData.SelectCommand.CommandText = "SELECT p.projectid, name " +
													    "  FROM bb_project p, bb_userproject up " +
													    " WHERE p.projectid = up.projectid AND " +
														"       up.userid = ? AND " +
														"       rightid = '0'";
				// The adapter's command is shared with fillTable, so old parameters are cleared
				// first; OleDb binds the ? placeholder by position, so the parameter name is only
				// a label.
				this.daData.SelectCommand.Parameters.Clear();
				this.daData.SelectCommand.Parameters.AddWithValue("@userid", stUser.UserID);
				this.daData.Fill(this.dsData, "AVAILABLE");
				try
				{
					this.lxAvailable.DataBind();
				}
				finally
				{
					// The rows are dropped from the dataset once the list has been bound; the list
					// box keeps its own items.
					this.dsData.Tables["AVAILABLE"].Clear();
				}
			}
			finally
			{
				this.dbConn.Close();
			}
		}
	}

	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		this.InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{    
		this.dbConn = new System.Data.OleDb.OleDbConnection();
		this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
		this.daData = new System.Data.OleDb.OleDbDataAdapter();
		this.dsData = new System.Data.DataSet();
		((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
		this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
		this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
		this.btShow.Click += new System.EventHandler(this.btShow_Click);
		// 
		// cmDataSelect
		// 
		this.cmDataSelect.Connection = this.dbConn;
		// 
		// daData
		// 
		this.daData.SelectCommand = this.cmDataSelect;
		// 
		// dsData
		// 
		this.dsData.DataSetName = "dsData";
		this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
		this.Load += new System.EventHandler(this.Page_Load);
		((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

	}

	private void btAdd_Click(object sender, System.EventArgs e)
	{
		this.swapItems(this.lxAvailable, this.lxSelected);
		// Any change to the selection hides the image, so a result drawn for the old selection is
		// not left on screen.
		this.imResult.Visible = false;
	}

	private void btRemove_Click(object sender, System.EventArgs e)
	{
		this.swapItems(this.lxSelected, this.lxAvailable);
		this.imResult.Visible = false;
	}

	private void btShow_Click(object sender, System.EventArgs e)
	{
		this.bindResult();
	}
		
	/// <summary>
	/// Moves every selected item from lxFrom to the end of lxTo. The loop runs backwards so that
	/// RemoveAt(i) only shifts items already visited. With A, B and C, and A and C selected, C
	/// moves at i = 2 and A at i = 0, so lxTo receives C and then A.
	/// </summary>
	private void swapItems(System.Web.UI.WebControls.ListBox lxFrom, System.Web.UI.WebControls.ListBox lxTo)
	{
		for(int i = lxFrom.Items.Count-1; i >= 0; i--)
			if(lxFrom.Items[i].Selected)
			{
				lxTo.Items.Add(lxFrom.Items[i]);
				lxFrom.Items.RemoveAt(i);
			}
	}

	/// <summary>
	/// Call at most once per request: elaborateTable adds a table named FINALRESULT to dsData, and
	/// a second add under the same name would throw. If the first radio item is selected, the grid
	/// is bound; any other choice hides the grid and shows imResult. The connection stays open for
	/// both steps and is closed in finally.
	/// </summary>
	private void bindResult()
	{
		TGeneral.dbOpenConnection(ref this.dbConn);
		try
		{		
			this.fillTable();
			this.elaborateTable();
			if(this.rlShow.Items[0].Selected)
			{
				this.grStats.Visible = true;
				this.grStats.DataBind();
				this.imResult.Visible = false;
			}
			else
			{
				this.grStats.Visible = false;
				this.imResult.Visible = true;
			}
		}
		finally
		{
			this.dbConn.Close();
		}
	}

	/// <summary>
	/// Returns the value in plain long form, or "0" when it does not parse. For example, "42" gives
	/// "42", " 7 " gives "7" because TryParse accepts surrounding white space, and "x1" gives "0".
	/// </summary>
	private string safeProjectID(string AValue)
	{
		long idValue;
		if(long.TryParse(AValue, out idValue)) return idValue.ToString();
		return "0";
	}

	/// <summary>
	/// Builds one statement of five UNION ALL branches over the selected project IDs. Branches '1'
	/// to '4' count jobs per project name for statusid '1' to '4', and branch '5' counts all of the
	/// project's jobs with no status filter. Each IN list opens with 0, so with no selection it
	/// still reads IN (0 ), and with IDs 3 and 8 it reads IN (0 , 3, 8). A status with no jobs
	/// yields no row, not a zero.
	/// </summary>
	private void fillTable()
	{
		this.daData.SelectCommand.CommandText = "SELECT " +
													 "'1' AS type, " +
													 "name AS projectname, " +
													 "COUNT(*) AS total " +
												"FROM " +
													 "bb_job j, " +
													 "bb_project p " +
												"WHERE " +
													 "j.projectid = p.projectid AND " +	
													 "j.statusid = '1' AND " +
													 "p.projectid IN (0 ";
		for(int idI = 0; idI < this.lxSelected.Items.Count; idI++)
			this.daData.SelectCommand.CommandText += ", " + this.safeProjectID(this.lxSelected.Items[idI].Value);
		this.daData.SelectCommand.CommandText += ") " +
												 "GROUP BY " +
												 "name " +
												 "UNION ALL " +
												 "SELECT " +
													 "'2' AS type, " +
													 "name AS projectname, " +
													 "COUNT(*) AS total " +
												 "FROM " +
													"bb_job j, " +
													"bb_project p " +
												"WHERE " +
													"j.projectid = p.projectid AND " +	
													"j.statusid = '2' AND " +
													"p.projectid IN (0 ";
		for(int idI = 0; idI < this.lxSelected.Items.Count; idI++)
			this.daData.SelectCommand.CommandText += ", " + this.safeProjectID(this.lxSelected.Items[idI].Value);
		this.daData.SelectCommand.CommandText += ") " +
												 "GROUP BY " +
												 "name " +
												 "UNION ALL " +
												 "SELECT " +
													 "'3' AS type, " +
													 "name AS projectname, " +
													 "COUNT(*) AS total " +
												 "FROM " +
													"bb_job j, " +
													"bb_project p " +
												"WHERE " +
													"j.projectid = p.projectid AND " +	
													"j.statusid = '3' AND " +
													"p.projectid IN (0 ";
		for(int idI = 0; idI < this.lxSelected.Items.Count; idI++)
			this.daData.SelectCommand.CommandText += ", " + this.safeProjectID(this.lxSelected.Items[idI].Value);
		this.daData.SelectCommand.CommandText += ") " +
												 "GROUP BY " +
												 "name " +
												 "UNION ALL " +
												 "SELECT " +
													 "'4' AS type, " +
													 "name AS projectname, " +
													 "COUNT(*) AS total " +
												 "FROM " +
													"bb_job j, " +
													"bb_project p " +
												"WHERE " +
													"j.projectid = p.projectid AND " +	
													"j.statusid = '4' AND " +
													"p.projectid IN (0 ";
		for(int idI = 0; idI < this.lxSelected.Items.Count; idI++)
			this.daData.SelectCommand.CommandText += ", " + this.safeProjectID(this.lxSelected.Items[idI].Value);
		this.daData.SelectCommand.CommandText += ") " +
												 "GROUP BY " +
												 "name " +
												 "UNION ALL " +
												 "SELECT " +
													 "'5' AS type, " +
													 "name AS projectname, " +
													 "COUNT(*) AS total " +
												 "FROM " +
													"bb_job j, " +
													"bb_project p " +
												"WHERE " +
													"j.projectid = p.projectid AND " +	
													"p.projectid IN (0 ";
		for(int idI = 0; idI < this.lxSelected.Items.Count; idI++)
			this.daData.SelectCommand.CommandText += ", " + this.safeProjectID(this.lxSelected.Items[idI].Value);
		// ORDER BY applies to the whole union, so all rows for one project name come out next to
		// each other.
		this.daData.SelectCommand.CommandText += ") " +
												 "GROUP BY " +
												 "name " +
												 "ORDER BY projectname";
		// The columns arrive as type, projectname and total. elaborateTable's upper-case lookups
		// still find them, because DataTable column lookup falls back to a case-insensitive match.
		this.daData.Fill(this.dsData, "RESULT");
	}
	
	/// <summary>
	/// Turns RESULT into FINALRESULT, one row per project name, with OPENED, ASSIGNED, SUSPENDED,
	/// CLOSED and TOTAL taken from types 1 to 5. Rows (1, Alpha, 3), (2, Alpha, 1) and (5, Alpha,
	/// 4) become Alpha, 3, 1, 0, 0, 4: types with no row keep the zero set when the row was
	/// created. Column order matters, because the chart page reads the name at index 0 and the four
	/// statuses at indexes 1 to 4.
	/// </summary>
	private void elaborateTable()
	{
		DataTable tbOldResultSet;
		DataTable tbNewResultSet = new DataTable();
		DataRow rwData = null;
		int idX;
		int idRow = 0;
		try
		{
			// Columns added without a type hold strings, so the counts are stored as text; the
			// chart page converts them back with int.Parse.
			tbNewResultSet.Columns.Add("PROJECTNAME");
			tbNewResultSet.Columns.Add("OPENED");
			tbNewResultSet.Columns.Add("ASSIGNED");
			tbNewResultSet.Columns.Add("SUSPENDED");
			tbNewResultSet.Columns.Add("CLOSED");
			tbNewResultSet.Columns.Add("TOTAL");
			tbNewResultSet.TableName = "FINALRESULT";
			tbOldResultSet = this.dsData.Tables["RESULT"];
			for(idX = 0; idX < tbOldResultSet.Rows.Count; idX++)
			{
				// projectInserted points idRow at the existing row for this project name; otherwise
				// a new zeroed row is appended and idRow moves to it.
				if(!this.projectInserted(tbOldResultSet.Rows[idX]["PROJECTNAME"].ToString(), ref idRow, ref tbNewResultSet))
				{
					rwData = tbNewResultSet.NewRow();
					rwData["PROJECTNAME"] = tbOldResultSet.Rows[idX]["PROJECTNAME"];
					rwData["OPENED"] = 0;
					rwData["ASSIGNED"] = 0;
					rwData["SUSPENDED"] = 0;
					rwData["CLOSED"] = 0;
					rwData["TOTAL"] = 0;
					tbNewResultSet.Rows.Add(rwData);
					idRow = tbNewResultSet.Rows.Count-1;
				}
				if(tbOldResultSet.Rows[idX]["TYPE"].ToString() == "1")	
					tbNewResultSet.Rows[idRow]["OPENED"] = tbOldResultSet.Rows[idX]["TOTAL"];
				if(tbOldResultSet.Rows[idX]["TYPE"].ToString() == "2")	
					tbNewResultSet.Rows[idRow]["ASSIGNED"] = tbOldResultSet.Rows[idX]["TOTAL"];
				if(tbOldResultSet.Rows[idX]["TYPE"].ToString() == "3")			
					tbNewResultSet.Rows[idRow]["SUSPENDED"] = tbOldResultSet.Rows[idX]["TOTAL"];
				if(tbOldResultSet.Rows[idX]["TYPE"].ToString() == "4")			
					tbNewResultSet.Rows[idRow]["CLOSED"] = tbOldResultSet.Rows[idX]["TOTAL"];
				if(tbOldResultSet.Rows[idX]["TYPE"].ToString() == "5")			
					tbNewResultSet.Rows[idRow]["TOTAL"] = tbOldResultSet.Rows[idX]["TOTAL"];
			}
			// Sorting the default view leaves Rows in insertion order, which is the order the
			// chart page walks.
			tbNewResultSet.DefaultView.Sort = "PROJECTNAME";
			this.dsData.Tables.Add(tbNewResultSet);
			// The session holds a reference to this same table; the chart page removes it after
			// drawing.
			this.Session["TBSTATSPROJECT"] = this.dsData.Tables["FINALRESULT"];		
		}
		finally
		{
			//Pulisco la Data Table di comodo per le join.
			this.dsData.Tables["RESULT"].Clear();			
		}
	}

	/// <summary>
	/// Searches row by row for the first row whose PROJECTNAME equals the name exactly. On a match
	/// it sets ARowID to that index and returns true; otherwise ARowID is left unchanged and the
	/// caller appends a new row.
	/// </summary>
	private bool projectInserted(string AProjectName, ref int ARowID, ref DataTable tbNewResultSet)
	{
		for(int idI = 0; idI < tbNewResultSet.Rows.Count; idI++)
			if(tbNewResultSet.Rows[idI]["PROJECTNAME"].ToString() == AProjectName) 
			{
				ARowID = idI;
				return true;				
			}
		return false;
	} 
}
}
