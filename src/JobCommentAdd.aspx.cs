/*
 * Adds a comment to one job and can only be reached by Server.Transfer from JobView.aspx, whose
 * JobID is kept in ViewState across postbacks. Saving numbers the comment per job under the
 * application lock, inserts it with the current user and time, and transfers back to JobView. An
 * invalid form shows the validator messages in an alert instead.
 */
using System;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace BugBye
{
	/// <summary>
	/// Adds a comment to the job that JobView shows.
	/// </summary>
	public class TJobCommentAdd : System.Web.UI.Page
	{
		protected TextBox edComment;
		protected RequiredFieldValidator rfComment;
		protected ValidationSummary vsGeneral;
		protected Button btSave;
		protected Button btBack;
		protected OleDbConnection dbConn;
		protected OleDbCommand cmData;
		private TGeneral.TUser stUser;

		public string JobID
		{
			// Throws NullReferenceException if read before the first load has stored the ID.
			get { return ViewState["JOBID"].ToString(); }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Set on every request, postbacks included, because btSave_Click runs after Page_Load
			// and needs the user.
			stUser = (TGeneral.TUser)Session["USER"];
			if (!Page.IsPostBack)
			{
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "JOBVIEW.ASPX")
					throw new TGeneral.ESecurityError();
				ViewState["JOBID"] = ((TJobView)Context.Handler).JobID;
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmData = new System.Data.OleDb.OleDbCommand();
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.cmData.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (Page.IsValid)
			{
				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					Application.Lock();
					try
					{
						cmData.CommandText = "SELECT MAX(commentid) FROM bb_jobcomment WHERE jobid = ?";
						// This parameter is kept for the INSERT, where it binds the first ?, and
						// parameters bind in the order added, which must match the column list.
						// With comments 1 and 2 on the job the new ID is 3; with none, MAX gives
						// DBNull and the ID is 1.
						cmData.Parameters.Add(new OleDbParameter("@jobid", int.Parse(JobID)));
						object vMax = cmData.ExecuteScalar();
						int vCommentID = vMax == DBNull.Value ? 1 : Convert.ToInt32(vMax) + 1;

						cmData.CommandText = "INSERT INTO bb_jobcomment (jobid, commentid, userid, insertdate, note) VALUES (?, ?, ?, ?, ?)";
						cmData.Parameters.Add(new OleDbParameter("@commentid", vCommentID));
						cmData.Parameters.Add(new OleDbParameter("@userid", stUser.UserID));
						cmData.Parameters.Add(new OleDbParameter("@insertdate", DateTime.Now.ToString("yyyyMMddHHmmss")));
						cmData.Parameters.Add(new OleDbParameter("@note", edComment.Text));
						cmData.ExecuteNonQuery();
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
				Server.Transfer("JobView.aspx");
			}
			else
				TGeneral.registerErrorScript(this.Page);
		}

		private void btBack_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("JobView.aspx");
		}
	}
}
