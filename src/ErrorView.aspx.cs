/*
 * Shows one logged error and its recorded values, and can only be reached by Server.Transfer from
 * ErrorsList.aspx. On the first load it takes the error ID from the list page's handler and keeps
 * it in ViewState. It then fills the labels from the bb_error row and binds the repeater to the
 * bb_errorvalues rows. Postbacks skip all of this, and the back button transfers to the list.
 */
using System;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace BugBye
{
	/// <summary>
	/// One error the application recorded, with its values.
	/// </summary>
	public class TErrorView : System.Web.UI.Page
	{
		protected Label lbErrorID;
		protected Label lbErrorDate;
		protected Label lbUserID;
		protected Label lbPage;
		protected Label lbMessage;
		protected Repeater rpValues;
		protected Button btBack;
		protected OleDbConnection dbConn;
		protected OleDbCommand cmDataSelect;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// getPageName reads Request.FilePath, which still names the requested page after a
				// transfer, so a direct request for this page fails here.
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "ERRORSLIST.ASPX")
					throw new TGeneral.ESecurityError();
				ViewState["ERRORID"] = ((TErrorsList)Context.Handler).ErrorID;

				TGeneral.dbOpenConnection(ref dbConn);
				try
				{
					cmDataSelect.CommandText = "SELECT * FROM bb_error WHERE errorid = ?";
					// This parameter is added once and never cleared, so it also binds the ? of
					// the second query.
					cmDataSelect.Parameters.Add(new OleDbParameter("@errorid", int.Parse(ViewState["ERRORID"].ToString())));
					OleDbDataReader vReader = cmDataSelect.ExecuteReader();
					try
					{
						vReader.Read();
						lbErrorID.Text = vReader["ERRORID"].ToString();
						// ERRORDATE is stored as yyyyMMddHHmmss: characters 0 to 7 are the date
						// and 8 to 13 the time, so a time part 093005 shows as 09:30:05.
						lbErrorDate.Text = TGeneral.formatDate(vReader["ERRORDATE"].ToString().Substring(0, 8), vReader["ERRORDATE"].ToString().Substring(8, 6), false);
						lbUserID.Text = Server.HtmlEncode(vReader["USERID"].ToString());
						lbPage.Text = Server.HtmlEncode(vReader["PAGE"].ToString());
						lbMessage.Text = Server.HtmlEncode(vReader["MESSAGE"].ToString());
					}
					finally
					{
						vReader.Close();
					}

					cmDataSelect.CommandText = "SELECT name, value FROM bb_errorvalues WHERE errorid = ? ORDER BY valueid";
					vReader = cmDataSelect.ExecuteReader();
					try
					{
						rpValues.DataSource = vReader;
						rpValues.DataBind();
					}
					finally
					{
						vReader.Close();
					}
				}
				finally
				{
					dbConn.Close();
				}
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
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.cmDataSelect.Connection = this.dbConn;
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btBack_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("ErrorsList.aspx");
		}
	}
}
