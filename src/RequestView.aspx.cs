/*
 * Shows one request with its status history and is reached only by Server.Transfer from the
 * requests list, the job view or the edit page. On the first request Page_Load reads the request
 * ID, and the job ID when coming from the job view, from the previous page through
 * Context.Handler, and keeps them and the origin in ViewState. It then loads the detail and the
 * history over one open connection. The Edit button and the Back target depend on these stored
 * values, and RequestID and JobID expose them to the next page. The PDF print rebuilds its text
 * from the labels already filled.
 */
namespace BugBye
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data.OleDb;

	/// <summary>
	/// Summary description for RequestView.
	/// </summary>
	public class TRequestView : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label lbRequest, lbProject, lbArea, lbTitle, lbDescription, lbJobType, lbStatus;
		protected Microsoft.Web.UI.WebControls.TabStrip TabStrip;
		protected Microsoft.Web.UI.WebControls.MultiPage MultiPage;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.WebControls.Button btEdit;
		protected System.Web.UI.WebControls.Button btPrint;

		protected Repeater rpHistory;
		protected System.Data.OleDb.OleDbConnection dbConn;

		private TGeneral.TUser stUser;

		/// <summary>
		/// Backed by ViewState, so the ID survives postbacks and the next page can read it through
		/// Context.Handler after Server.Transfer.
		/// </summary>
		public string RequestID {
			get {return ViewState["REQUESTID"].ToString();}
		}

		public string JobID {
			get {return ViewState["JOBID"].ToString();}
		}

		private void Page_Load(object sender, System.EventArgs e) {
			// Get global variables
			stUser = (TGeneral.TUser)Session["User"];

			// checkInput throws ESecurityError unless the request URL, which after Server.Transfer
			// still names the calling page, names one of three allowed pages, so the final else
			// below is reached only from the edit page.
			if (!(this.Page.IsPostBack)) {
				// Set security input
				checkInput();
			
				// Requests are selected from another form, from there is present
				// the RequestID and the JobID if it is selected
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "REQUESTSLIST.ASPX") {
					// During a transfer Context.Handler is still the calling page object, so its
					// public properties can be read.
					TRequestsList RequestsList = (TRequestsList)Context.Handler;
					ViewState["REQUESTID"] = RequestsList.RequestID;
					ViewState["JOBID"] = "";
					// The origin codes "RL", "JV" and "RE" decide the Back target: only "JV"
					// returns to the job view, every other origin goes to the requests list.
					ViewState["FROM"] = "RL";
				} else {
					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "JOBVIEW.ASPX") {
						TJobView JobView = (TJobView)Context.Handler;
						ViewState["REQUESTID"] = JobView.RequestID;
						ViewState["JOBID"] = JobView.JobID;
						ViewState["FROM"] = "JV";
					} else {
						TRequestEdit RequestEdit = (TRequestEdit)Context.Handler;
						ViewState["REQUESTID"] = RequestEdit.RequestID;
						ViewState["JOBID"] = "";
						ViewState["FROM"] = "RE";
					}
				}

				// Open the database connection
				TGeneral.dbOpenConnection(ref dbConn);
				// Both readers share this connection, closed in the finally whether loading
				// succeeds or throws.
				try {
					// Load form
					setDataForm();

					// Load history data
					setHistoryForm();
				}
				finally {
					dbConn.Close();
				}
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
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
			this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
			this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Execute when the button btEdit is clicked.
		/// </summary>
		private void btEdit_Click(object sender, System.EventArgs e) {
			Server.Transfer("RequestEdit.aspx");
		}

		/// <summary>
		/// Execute when the button btBack is clicked.
		/// </summary>
		private void btBack_Click(object sender, System.EventArgs e) {
			if (ViewState["FROM"].ToString() == "JV")
				Server.Transfer("JobView.aspx");
			else
				Server.Transfer("RequestsList.aspx");
		}

		/// <summary>
		/// Execute when the button btPrint is clicked.
		/// </summary>
		private void btPrint_Click(object sender, System.EventArgs e) {
			// The title is not printed. The description reverses its HTML form: "a&lt;b<br>c"
			// becomes "a<b\nc".
			PDFDetail pdf = new PDFDetail("REQUEST DETAIL");
			// Request data
			pdf.AddField("Project: " + lbProject.Text, false);
			pdf.AddField("Area: " + lbArea.Text, false);
			pdf.AddField("Description: " + Server.HtmlDecode(lbDescription.Text.Replace("<br>", "\n")), false);
			pdf.AddField("Status: " + lbStatus.Text, false);
			pdf.AddField("Job Type: " + lbJobType.Text, false);

			// Create PDF
			pdf.CreatePDF();

			// Send it to client browser
			Root.Reports.RT.ResponsePDF(pdf.getPDF(), Response);
		}
		
		/// <summary>
		/// query the request detail.
		/// </summary>
		private void setDataForm() {
			OleDbDataReader dr;
			string sqlText;

			// The history row whose progrid equals the request's progrid supplies the current
			// status, and bb_userproject supplies this user's right on the project for setButton;
			// the request ID passes through Convert.ToInt64 before it enters the SQL.
			sqlText = "SELECT p.name AS projectname, a.name AS areaname, r.title, r.description, t.description AS jobtypedescr, s.description AS status, h.requeststatusid,  up.rightid FROM bb_request r, bb_requesthistory h, bb_project p, bb_requeststatus s, bb_jobtype t, bb_area a, bb_userproject up WHERE r.jobtypeid = t.jobtypeid AND h.requeststatusid = s.requeststatusid AND r.projectid = a.projectid AND r.areaid = a.areaid AND r.projectid = p.projectid AND up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND r.requestid = " + Convert.ToInt64(ViewState["REQUESTID"].ToString()).ToString() + " AND h.progrid = r.progrid AND h.requestid = r.requestid AND up.projectid = r.projectid";

			dr = TGeneral.getReader(sqlText, ref dbConn);
			try {
				// Load data of the grid
				dr.Read();

				// Show data needed
				lbProject.Text = dr["PROJECTNAME"].ToString();
				lbArea.Text = dr["AREANAME"].ToString();
				lbTitle.Text = Server.HtmlEncode(dr["TITLE"].ToString());
				// Encoding runs before the newline replacement, so database text is shown
				// literally while the inserted <br> tags stay markup.
				lbDescription.Text = Server.HtmlEncode(dr["DESCRIPTION"].ToString()).Replace("\n", "<br>");
				lbJobType.Text = dr["JOBTYPEDESCR"].ToString();
				lbStatus.Text = dr["STATUS"].ToString();
				setButton(dr["REQUESTSTATUSID"].ToString(), dr["RIGHTID"].ToString());
			} finally {
				dr.Close();
			}
		}

		/// <summary>
		/// Query the request history detail.
		/// </summary>
		private void setHistoryForm() {
			OleDbDataReader dr;
			string sqlText;

			// Query string definition
			sqlText = "SELECT notes, insertuserid, insertdate, description AS status FROM bb_requesthistory h, bb_requeststatus s WHERE h.requeststatusid = s.requeststatusid AND requestid = " + Convert.ToInt64(ViewState["REQUESTID"].ToString()).ToString() + " ORDER BY progrid";
									
			// Bind Request History grid
			dr = TGeneral.getReader(sqlText, ref dbConn);

			try {
				// History rows are ordered by progrid; the repeater binds straight from the
				// reader, which is then closed.
				rpHistory.DataSource = dr;
				rpHistory.DataBind();	
			} finally {
				dr.Close();
			}
		}

		/// <summary>
		/// Format date.
		/// </summary>
		public string FormatUserDate(string ADate, string ATime) {
			// Passes false to TGeneral.formatDate and upper-cases the result.
			return TGeneral.formatDate(ADate, ATime, false).ToUpper();
		}

		/// <summary>
		/// Controlla all'avvio che il form provenga da una pagina BugBye
		/// </summary>
		private void checkInput() {
			if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
				!= "REQUESTSLIST.ASPX")
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
					!= "REQUESTEDIT.ASPX")
					if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()
						!= "JOBVIEW.ASPX")
						throw new TGeneral.ESecurityError();
		}

		/// <summary>
		/// Set the visibility of the edit button.
		/// </summary>
		public void setButton(string AStatusID, string ARightID) {
			// Edit appears for right "0" with status "1", or right "1" or "3" with status "3";
			// these are the same status pairs the requests list uses for its grid edit control.
			if (((ARightID == "0") && (AStatusID == "1")) || ((ARightID == "1" || ARightID == "3") && (AStatusID == "3")))
				btEdit.Visible = true;
			else
				btEdit.Visible = false;
		}
	}
}
