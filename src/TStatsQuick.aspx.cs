namespace BugBye
{
	using System;
	using System.Data.OleDb;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

public class TStatsQuick : System.Web.UI.Page
{
	protected System.Web.UI.WebControls.Label lbTitle;
	protected System.Web.UI.WebControls.ImageButton  imAP;
	protected System.Web.UI.WebControls.Label lbAP;
	protected System.Web.UI.WebControls.Repeater rpAPCJSBP;
	protected System.Web.UI.WebControls.Repeater rpAPOJSBP;
	protected System.Web.UI.WebControls.Repeater rpAPAJSBP;
	protected System.Web.UI.WebControls.Repeater rpAPCJSBS;
	protected System.Web.UI.WebControls.Repeater rpAPOJSBS;
	protected System.Web.UI.WebControls.Repeater rpAPAJSBS;
	protected System.Web.UI.WebControls.Repeater rpAPCJSBR;
	protected System.Web.UI.WebControls.Repeater rpAPOJSBR;
	protected System.Web.UI.WebControls.Repeater rpAPAJSBR;
	protected System.Web.UI.WebControls.Repeater rpAPCJSBT;
	protected System.Web.UI.WebControls.Repeater rpAPOJSBT;
	protected System.Web.UI.WebControls.Repeater rpAPAJSBT;
	protected System.Web.UI.WebControls.Panel pnAP;
	protected System.Web.UI.WebControls.ImageButton  imUP;
	protected System.Web.UI.WebControls.Label lbUP;
	protected System.Web.UI.WebControls.Repeater rpUPCJSBP;
	protected System.Web.UI.WebControls.Repeater rpUPAJSBP;
	protected System.Web.UI.WebControls.Repeater rpUPCJSBS;
	protected System.Web.UI.WebControls.Repeater rpUPAJSBS;
	protected System.Web.UI.WebControls.Repeater rpUPCJSBR;
	protected System.Web.UI.WebControls.Repeater rpUPAJSBR;
	protected System.Web.UI.WebControls.Repeater rpUPCJSBT;
	protected System.Web.UI.WebControls.Repeater rpUPAJSBT;
	protected System.Web.UI.WebControls.Panel pnUP;
	protected System.Data.OleDb.OleDbCommand cmData;
	protected System.Data.OleDb.OleDbConnection dbConn;
	private TGeneral.TUser stUser;

	private void Page_Load(object sender, System.EventArgs e)
	{
		this.stUser = (TGeneral.TUser)this.Session["USER"];	
		// Page_Load runs on postbacks too, so toggling a panel runs all twenty queries again.
		TGeneral.dbOpenConnection(ref this.dbConn);
		try
		{
			// Repeaters with C in their name take section I, those with O or A take the section of
			// that letter, and the last letter matches the builder used (P, S, R or T).
			this.bindRepeater(this.getSBPQuery("0", "I"), this.rpAPCJSBP);
			this.bindRepeater(this.getSBSQuery("0", "I"), this.rpAPCJSBS);
			this.bindRepeater(this.getSBRQuery("0", "I"), this.rpAPCJSBR);
			this.bindRepeater(this.getSBTQuery("0", "I"), this.rpAPCJSBT);
			this.bindRepeater(this.getSBPQuery("0", "O"), this.rpAPOJSBP);
			this.bindRepeater(this.getSBSQuery("0", "O"), this.rpAPOJSBS);
			this.bindRepeater(this.getSBRQuery("0", "O"), this.rpAPOJSBR);
			this.bindRepeater(this.getSBTQuery("0", "O"), this.rpAPOJSBT);
			this.bindRepeater(this.getSBPQuery("0", "A"), this.rpAPAJSBP);
			this.bindRepeater(this.getSBSQuery("0", "A"), this.rpAPAJSBS);
			this.bindRepeater(this.getSBRQuery("0", "A"), this.rpAPAJSBR);
			this.bindRepeater(this.getSBTQuery("0", "A"), this.rpAPAJSBT);
			this.bindRepeater(this.getSBPQuery("1", "I"), this.rpUPCJSBP);
			this.bindRepeater(this.getSBSQuery("1", "I"), this.rpUPCJSBS);
			this.bindRepeater(this.getSBRQuery("1", "I"), this.rpUPCJSBR);
			this.bindRepeater(this.getSBTQuery("1", "I"), this.rpUPCJSBT);
			this.bindRepeater(this.getSBPQuery("1", "A"), this.rpUPAJSBP);
			this.bindRepeater(this.getSBSQuery("1", "A"), this.rpUPAJSBS);
			this.bindRepeater(this.getSBRQuery("1", "A"), this.rpUPAJSBR);
			this.bindRepeater(this.getSBTQuery("1", "A"), this.rpUPAJSBT);
		}
		finally
		{
			this.dbConn.Close();
		}
	}

	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{    
		this.dbConn = new System.Data.OleDb.OleDbConnection();
		this.cmData = new System.Data.OleDb.OleDbCommand();
		this.imAP.Click += new ImageClickEventHandler(this.imAP_Click);
		this.imUP.Click += new ImageClickEventHandler(this.imUP_Click);
		// 
		// cmData
		// 
		this.cmData.Connection = this.dbConn;
		this.Load += new System.EventHandler(this.Page_Load);
	}

	/// <summary>
	/// Picks the image from the panel's state before the flip. A visible panel is hidden and its
	/// button shows Fill Down; a hidden panel is shown and its button shows Fill up.
	/// </summary>
	private void imAP_Click(object sender, ImageClickEventArgs e)
	{
		if(this.pnAP.Visible) this.imAP.ImageUrl = "Images/Fill Down.gif";	
		else this.imAP.ImageUrl = "Images/Fill up.gif";			
		this.pnAP.Visible = !this.pnAP.Visible;					
	}

	private void imUP_Click(object sender, ImageClickEventArgs e)
	{
		// Same toggle as imAP_Click, applied to pnUP and imUP.
		if(this.pnUP.Visible) this.imUP.ImageUrl = "Images/Fill Down.gif";	
		else this.imUP.ImageUrl = "Images/Fill up.gif";			
		this.pnUP.Visible = !this.pnUP.Visible;					
	}

	/// <summary>
	/// Runs ASql through TGeneral.getReader on the page's open connection and binds the repeater
	/// straight to the reader. The reader is closed in finally, whether binding succeeds or throws,
	/// so the next call in Page_Load can use the same connection.
	/// </summary>
	private void bindRepeater(string ASql, Repeater ARepeater)
	{
		OleDbDataReader dbrGrid;
		dbrGrid = TGeneral.getReader(ASql, ref this.dbConn);
		try
		{
			ARepeater.DataSource = dbrGrid;
			ARepeater.DataBind();
		}
		finally
		{
			dbrGrid.Close();
		}
	}

	/// <summary>
	/// Counts the user's jobs per project. Joining up.userid to the section's user column keeps
	/// only jobs whose project gives that same user a bb_userproject row with the requested right.
	/// A section other than I, O or A adds no user condition. UserID has its single quotes doubled
	/// so it stays one SQL literal: ab'c becomes 'ab''c'. ARightID is written in as given; callers
	/// pass "0" or "1".
	/// </summary>
	private string getSBPQuery(string ARightID, string ASection)
	{
		string sbQuery =  "SELECT " +
						  "p.projectid, " +
						  "name AS projectname, " +
						  "COUNT(*) AS total " +
						  "FROM " +
						  "bb_job b, " +
						  "bb_project p, " +
						  "bb_userproject up " +
						  "WHERE " +
						  "b.projectid = p.projectid AND " +
						  "up.rightid = '" + ARightID + "' AND " +
						  "b.projectid = up.projectid ";
		switch(ASection)
		{
			case "I":
				sbQuery += "AND up.userid = b.insertuserid " +
						   "AND b.insertuserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "O":
				sbQuery += "AND up.userid = b.owneruserid " +
						   "AND b.owneruserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "A":
				sbQuery += "AND up.userid = b.assigneduserid " +
						   "AND b.assigneduserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
		}
		sbQuery += "GROUP BY p.projectid, name";
		return sbQuery;
	}

	/// <summary>
	/// Uses the same right and section filters as getSBPQuery, joins bb_status on statusid and
	/// groups the counts by status ID and description.
	/// </summary>
	private string getSBSQuery(string ARightID, string ASection)
	{
		string sbQuery =  "SELECT " +
						  "s.statusid, " +
						  "s.description, " +
						  "COUNT(*) AS total " +
						  "FROM " +
						  "bb_job b, " +
						  "bb_project p, " +
						  "bb_userproject up, " +
						  "bb_status s " +
						  "WHERE " +
						  "b.projectid = p.projectid AND " +
						  "b.statusid = s.statusid AND " +
						  "up.rightid = '" + ARightID + "' AND " +
						  "b.projectid = up.projectid ";
		switch(ASection)
		{
			case "I":
				sbQuery += "AND up.userid = b.insertuserid " +
						   "AND b.insertuserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "O":
				sbQuery += "AND up.userid = b.owneruserid " +
						   "AND b.owneruserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "A":
				sbQuery += "AND up.userid = b.assigneduserid " +
						   "AND b.assigneduserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
		}
		sbQuery += "GROUP BY s.statusid, s.description";
		return sbQuery;
	}

	/// <summary>
	/// Uses the same filters again, joins bb_priority on priorityid and groups the counts by
	/// priority ID and description.
	/// </summary>
	private string getSBRQuery(string ARightID, string ASection)
	{
		string sbQuery =  "SELECT " +
						  "r.priorityid, " +
						  "r.description, " +
						  "COUNT(*) AS total " +
						  "FROM " +
						  "bb_job b, " +
						  "bb_project p, " +
						  "bb_userproject up, " +
						  "bb_priority r " +
						  "WHERE " +
						  "b.projectid = p.projectid AND " +
						  "b.priorityid = r.priorityid AND " +
						  "up.rightid = '" + ARightID + "' AND " +
						  "b.projectid = up.projectid ";
		switch(ASection)
		{
			case "I":
				sbQuery += "AND up.userid = b.insertuserid " +
						   "AND b.insertuserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "O":
				sbQuery += "AND up.userid = b.owneruserid " +
						   "AND b.owneruserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "A":
				sbQuery += "AND up.userid = b.assigneduserid " +
						   "AND b.assigneduserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
		}
		sbQuery += "GROUP BY r.priorityid, r.description";
		return sbQuery;
	}

	/// <summary>
	/// Uses the same filters again, joins bb_jobtype on jobtypeid and groups the counts by job type
	/// ID and description.
	/// </summary>
	private string getSBTQuery(string ARightID, string ASection)
	{
		string sbQuery =  "SELECT " +
						  "t.jobtypeid, " +
						  "t.description, " +
						  "COUNT(*) AS total " +
						  "FROM " +
						  "bb_job b, " +
						  "bb_project p, " +
						  "bb_userproject up, " +
						  "bb_jobtype t " +
						  "WHERE " +
						  "b.projectid = p.projectid AND " +
						  "b.jobtypeid = t.jobtypeid AND " +
						  "up.rightid = '" + ARightID + "' AND " +
						  "b.projectid = up.projectid ";
		switch(ASection)
		{
			case "I":
				sbQuery += "AND up.userid = b.insertuserid " +
						   "AND b.insertuserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "O":
				sbQuery += "AND up.userid = b.owneruserid " +
						   "AND b.owneruserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
			case "A":
				sbQuery += "AND up.userid = b.assigneduserid " +
						   "AND b.assigneduserid = '" + this.stUser.UserID.Replace("'", "''") + "' ";
				break;
		}
		sbQuery += "GROUP BY t.jobtypeid, t.description";
		return sbQuery;
	}	
}
}
