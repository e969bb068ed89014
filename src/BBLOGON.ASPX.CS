namespace BugBye 
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TDefault : System.Web.UI.Page
	{
	    protected System.Web.UI.WebControls.Label lbWelcome;
		protected System.Web.UI.WebControls.TextBox edUserID;
		protected System.Web.UI.WebControls.TextBox edPassword;
		protected System.Web.UI.WebControls.Button btLogin;
		
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand daDataSelect;
		protected System.Data.OleDb.OleDbCommand daDataInsert;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.DataSet dsData;
		protected System.Web.UI.WebControls.Label lbError;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack && Request.Cookies["BUGBYE"] != null) 
			{
				edUserID.Text = Request.Cookies["BUGBYE"]["USERID"];
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Chiamata richiesta da Progettazione Web Form ASP.NET.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Metodo richiesto per il supporto del Progettazione - Non modificare 
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.daDataSelect = new System.Data.OleDb.OleDbCommand();
			this.daDataInsert = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btLogin.Click += new System.EventHandler(this.btLogin_Click);
			// 
			// daDataSelect
			// 
			this.daDataSelect.Connection = this.dbConn;
			// 
			// daDataInsert
			// 
			this.daDataInsert.Connection = this.dbConn;
			// 
			// daData
			// 
			this.daData.InsertCommand = this.daDataInsert;
			this.daData.SelectCommand = this.daDataSelect;
			// 
			// dsData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
	
	
		private void btLogin_Click(object sender, System.EventArgs e)
		{
			int itLogID;
			HttpCookie daCookie = new HttpCookie("BUGBYE");
			TGeneral.TUser stUser;
			object ret;
			TCipher daCipher = new TCipher("CIPHER_KEY_PLACEHOLDER");

			TGeneral.dbOpenConnection(ref dbConn);

			try 
			{

				daData.SelectCommand.CommandText = "SELECT * FROM bb_user WHERE userid = ?";
				daData.SelectCommand.Parameters.Clear();
				daData.SelectCommand.Parameters.Add(new OleDbParameter("@userid", edUserID.Text));
				daData.Fill(dsData, "USERDETAIL");

				try
				{
					if(dsData.Tables["USERDETAIL"].Rows.Count == 0) 
					{
						lbError.Text = "Unexisting UserID";
						return;
					}
				
					if(edPassword.Text != daCipher.DecryptData(dsData.Tables["USERDETAIL"].Rows[0]["PWD"].ToString())) 
					{
						lbError.Text = "Warning! Wrong Password";
						return;
					}
				
					Session["LOGGED"] = true;
					stUser.Administrator = dsData.Tables["USERDETAIL"].Rows[0]["ADMINISTRATOR"].ToString();
				}
				finally
				{
					dsData.Tables["USERDETAIL"].Clear();
				}

				stUser.UserID = edUserID.Text.ToUpper();
				Session["USER"] = stUser;
				daCookie.Expires = System.DateTime.Now.AddYears(1);
				daCookie.Values.Add("USERID", edUserID.Text.ToUpper());

				Response.AppendCookie(daCookie);

				daData.SelectCommand.Parameters.Clear();
				daData.SelectCommand.CommandText = "SELECT MAX(logid) FROM bb_log";
				
				Application.Lock();
				try
				{
					ret = daData.SelectCommand.ExecuteScalar();
					if (ret == System.DBNull.Value)
						itLogID = 1;
					else
						itLogID = int.Parse(ret.ToString()) + 1;

					daData.InsertCommand.CommandText = "INSERT INTO bb_log(logid, userid, logdate) VALUES (?, ?, ?)";
					daData.InsertCommand.Parameters.Clear();
					daData.InsertCommand.Parameters.Add(new OleDbParameter("@logid", itLogID.ToString()));
					daData.InsertCommand.Parameters.Add(new OleDbParameter("@userid", edUserID.Text));
					daData.InsertCommand.Parameters.Add(new OleDbParameter("@logdate", System.DateTime.Now.ToString("yyyyMMddhhmmss")));
					daData.InsertCommand.ExecuteNonQuery();

					Response.Redirect("frame.htm");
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
	}
}
