/*
 * Shows, for the users picked, how many bb_log entries each has, alongside their name and email.
 * The count can be limited by an optional date range, and the grid supports sorting and paging.
 * Page_Load fills lxAvailable with every user id on the first GET, and the add and remove buttons
 * move users between the lists. Show, page changes and sort clicks all call bindGrid, which
 * rebuilds the query each time. Its AFrom argument ("S", "O" or "P") chooses how the ORDER BY is
 * built. The sort state lives in ViewState SORTFIELD and SORTORDER; the "S" call sets it, and both
 * "O" and "P" read it.
 */
namespace BugBye
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	public class TStatsUserLog : System.Web.UI.Page
	{
		private BugBye.TGeneral.TUser stUser;
	
		protected System.Web.UI.WebControls.ListBox lxAvailable;
		protected System.Web.UI.WebControls.Button btAdd;
		protected System.Web.UI.WebControls.Button btRemove;
		protected System.Web.UI.WebControls.ListBox lxSelected;
		protected System.Web.UI.WebControls.TextBox edDateFrom;
		protected System.Web.UI.WebControls.TextBox edDateTo;
		protected System.Web.UI.WebControls.Button btShow;
		protected System.Web.UI.WebControls.DataGrid grResult;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.DataSet dsData;

		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];
			if(!this.Page.IsPostBack)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					daData.SelectCommand.CommandText="SELECT userid FROM " + "bb_user";
					daData.Fill(dsData, "AVAILABLE");
					try
					{
						lxAvailable.DataBind();
					}
					finally
					{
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
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
			this.btShow.Click += new System.EventHandler(this.btShow_Click);
			this.grResult.PageIndexChanged +=new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grResult_PageIndexChanged);
			this.grResult.SortCommand +=new DataGridSortCommandEventHandler(this.grResult_SortCommand);
			this.cmDataSelect.Connection = this.dbConn;
			this.daData.SelectCommand = this.cmDataSelect;
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();
		}
		
		private void btShow_Click(object sender, System.EventArgs e)
		{
			// When validation fails, an error script is registered and no query runs.
			if (!Page.IsValid) { TGeneral.registerErrorScript(Page); return; }
			bindGrid("S", "");	
		}
		
		private void btAdd_Click(object sender, System.EventArgs e)
		{
			swapItems(lxAvailable, lxSelected);
		}
		
		private void btRemove_Click(object sender, System.EventArgs e)
		{
			swapItems(lxSelected, lxAvailable);
		}
		
		private void grResult_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			// The new page index is set before rebinding, so the grid shows the requested page of
			// freshly queried data.
			grResult.CurrentPageIndex=e.NewPageIndex;
			bindGrid("P", "");	
		}
		
		private void grResult_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			bindGrid("O", e.SortExpression);
		}
		
		private bool isSortExpression(string AExpression)
		{
			// Accepts only the default "u.userid #" or a non-empty SortExpression declared on a
			// grid column. bindGrid replaces any other value with the default before putting it
			// into the ORDER BY. The '#' marks where the direction goes.
			if(AExpression=="u.userid #")
				return true;
			foreach(DataGridColumn oColumn in grResult.Columns)
				if(oColumn.SortExpression!="" && oColumn.SortExpression==AExpression)
					return true;
			return false;
		}
		
		private void swapItems(ListBox lxFrom, ListBox lxTo)
		{
			// Iterates backward so that removing an item does not skip the next one; moved items
			// end up in reverse order.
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
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				// OLE DB '?' placeholders bind by position. Clearing first and then adding
				// datefrom before dateto keeps the parameters in the same order as the question
				// marks.
				daData.SelectCommand.Parameters.Clear();
				daData.SelectCommand.CommandText="SELECT u.userid, name, email, COUNT(*) AS total "
    											+ "FROM bb_log l, " 
    											+ " bb_user u "
    											+ "WHERE u.userid = l.userid ";
				// The leading '' keeps the IN list valid when no user is selected. The item Text
				// is what gets quoted, with single quotes doubled.
				daData.SelectCommand.CommandText+="AND u.userid IN ('' ";
				for(int ii=0;ii<lxSelected.Items.Count;ii++)
					daData.SelectCommand.CommandText+=", '" + lxSelected.Items[ii].Text.Replace("'", "''") + "'";
				daData.SelectCommand.CommandText+=") ";
				if(edDateFrom.Text!="")
				{
					daData.SelectCommand.CommandText+="AND logdate > ? ";
					// Reorders text in the form DD?MM?YYYY into YYYYMMDD and appends 000000. Text
					// shorter than ten characters makes Substring throw. The comparison with
					// logdate is between strings.
					daData.SelectCommand.Parameters.Add("@datefrom", System.Data.OleDb.OleDbType.VarChar).Value=
													edDateFrom.Text.Substring(6,4)
													+ edDateFrom.Text.Substring(3,2)
													+ edDateFrom.Text.Substring(0,2)
													+ "000000";
				}
				if(edDateTo.Text!="")
				{
					daData.SelectCommand.CommandText+="AND logdate < ? ";
					// The 999999 suffix reaches past any time on the to-date, so entries logged
					// that day pass the < test.
					daData.SelectCommand.Parameters.Add("@dateto", System.Data.OleDb.OleDbType.VarChar).Value=
													edDateTo.Text.Substring(6,4)
													+ edDateTo.Text.Substring(3,2)
													+ edDateTo.Text.Substring(0,2)
													+ "999999";
				}
				daData.SelectCommand.CommandText+="GROUP BY u.userid, name, email ";
				// "S" resets the sort to ascending user id and stores that state for later sort
				// and page requests.
				if(AFrom=="S")
				{	// sort by userid
					daData.SelectCommand.CommandText+="ORDER BY u.userid ASC";
					ViewState["SORTFIELD"]="u.userid #";
					ViewState["SORTORDER"]="ASC";
				}
				else if(AFrom=="O")
				{	// requested sort
					if(!isSortExpression(ASortExpression))
						ASortExpression="u.userid #";
					// This depends on an earlier "S" call having stored SORTFIELD. Clicking the
					// same field again flips the direction, for example "u.userid #" with ASC
					// becomes "ORDER BY u.userid  DESC". A different field starts at ASC and
					// becomes the new SORTFIELD.
					if(ViewState["SORTFIELD"].ToString()==ASortExpression)
						if(ViewState["SORTORDER"].ToString()=="ASC")
						{
							daData.SelectCommand.CommandText+="ORDER BY " + ASortExpression.Replace("#", " DESC");
							ViewState["SORTORDER"]="DESC";
						}
						else
						{
							daData.SelectCommand.CommandText+="ORDER BY " + ASortExpression.Replace("#", " ASC");
							ViewState["SORTORDER"]="ASC";
						}
					else
					{
						daData.SelectCommand.CommandText+="ORDER BY " + ASortExpression.Replace("#", " ASC");
						ViewState["SORTFIELD"]=ASortExpression;
						ViewState["SORTORDER"]="ASC";
					}
				}
				else
				{	// refresh current sorting
					// A page change reapplies the stored sort. The field is checked against the
					// allowed list again, and the order is limited to DESC or ASC.
					string sSortField=ViewState["SORTFIELD"].ToString();
					if(!isSortExpression(sSortField))
						sSortField="u.userid #";
					string sSortOrder=ViewState["SORTORDER"].ToString()=="DESC" ? "DESC" : "ASC";
					daData.SelectCommand.CommandText+="ORDER BY " + sSortField.Replace("#", " " + sSortOrder);
				}
					
				daData.Fill(dsData, "RESULT");
				try
				{
					grResult.DataBind();
				}
				finally
				{
					// RESULT is emptied after binding, even when binding throws.
					dsData.Tables["RESULT"].Clear();
				}
			}
			finally
			{
				dbConn.Close();
			}			
		}
	}
}
