namespace BugBye 
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TErrorsList : System.Web.UI.Page
	{
		private string FErrorID;
		public string ErrorID
		{
			get {return FErrorID;}
		}

		protected System.Web.UI.WebControls.DataGrid grError;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.TextBox edDateTo;
		protected System.Web.UI.WebControls.TextBox edDateFrom;
		protected System.Web.UI.WebControls.DropDownList cbDate;
		protected System.Web.UI.WebControls.CustomValidator cvDates;

		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.DataSet dsData;
		
		protected System.Web.UI.HtmlControls.HtmlForm fmName;

		private TGeneral.TUser stUser;
		private TGeneral.TErrorSearchField stErrorSearchField;

		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];
			stErrorSearchField = (TGeneral.TErrorSearchField)Session["ERRORSEARCHFIELD"];

			if (!Page.IsPostBack) 
			{
				checkInput();

				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper()=="ERRORSLIST.ASPX") 
				{	
					stErrorSearchField.DateRangeType = "";
					stErrorSearchField.DateFrom = "";
					stErrorSearchField.DateTo = "";
					stErrorSearchField.SortExpressions = "";
					stErrorSearchField.SortOrder = "";
					ViewState["SORTFIELD"] = "";
					ViewState["SORTORDER"] = "";
				}
				else 
				{
					cbDate.SelectedIndex = cbDate.Items.IndexOf(cbDate.Items.FindByValue(stErrorSearchField.DateRangeType));
					edDateFrom.Text = stErrorSearchField.DateFrom;
					edDateTo.Text = stErrorSearchField.DateTo;

					ViewState["SORTFIELD"] = stErrorSearchField.SortExpressions;
					ViewState["SORTORDER"] = stErrorSearchField.SortOrder;
					grError.CurrentPageIndex = stErrorSearchField.PageNumber;
					bindGrid("B", ViewState["SORTFIELD"].ToString());
				}
			}
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
			Session["ERRORSEARCHFIELD"] = stErrorSearchField;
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
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.cvDates.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.cvDates_ServerValidate);
			this.grError.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grError_ItemCommand);
			this.grError.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.grError_PageIndexChanged);
			this.grError.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.grError_SortCommand);
			// 
			// daData
			// 
			this.daData.SelectCommand = this.cmDataSelect;
			// 
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			// 
			// dsData
			// 
			this.dsData.DataSetName = "NewDataSet";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
	
		private void cvDates_ServerValidate(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
		{
			args.IsValid = TGeneral.isDateRange(cbDate, edDateFrom, edDateTo);
		}

		private void btSearch_Click(object sender, System.EventArgs e)
		{
			if (!Page.IsValid) { TGeneral.registerErrorScript(Page); return; }
			stErrorSearchField.DateRangeType = cbDate.SelectedItem.Value;
			stErrorSearchField.DateFrom = edDateFrom.Text;
			stErrorSearchField.DateTo = edDateTo.Text;
			stErrorSearchField.Search = true;
			bindGrid("S", "");		
		}

		private void grError_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			grError.CurrentPageIndex = e.NewPageIndex;
			bindGrid("P", ViewState["SORTFIELD"].ToString());		
		}

		private void grError_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			bindGrid("O", e.SortExpression);		
		}
		
		private void grError_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "lkView":
					FErrorID = e.CommandArgument.ToString();
					Server.Transfer("ErrorView.aspx");
					break;
			}
		}

		private void bindGrid(string AFrom, string ASortField)
		{
			
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
			
				if (AFrom=="S"|AFrom=="B") 
				{
					daData.SelectCommand.CommandText = getSqlQuery("C", ASortField, AFrom);

					grError.VirtualItemCount = System.Convert.ToInt32(daData.SelectCommand.ExecuteScalar());

					if (AFrom=="S") 
						grError.CurrentPageIndex=0;
					else 
					{
						int pageCount = grError.VirtualItemCount/grError.PageSize;
						if (pageCount < stErrorSearchField.PageNumber) 
						{
							grError.CurrentPageIndex = stErrorSearchField.PageNumber -1;
						}
						else 
						{
							grError.CurrentPageIndex = stErrorSearchField.PageNumber;
						}
					}
				}
				
				daData.SelectCommand.CommandText = getSqlQuery("S", ASortField, AFrom);

				daData.Fill(dsData, grError.CurrentPageIndex * grError.PageSize, grError.PageSize, "ERRORSLIST");
				try
				{
					grError.DataBind();
					if (grError.PageCount == 1) 
					{
						grError.PagerStyle.Visible = false;
					}
					else 
					{
						grError.PagerStyle.Visible = true;
					}
					stErrorSearchField.PageNumber = grError.CurrentPageIndex;
				}
				finally
				{
					dsData.Tables["ERRORSLIST"].Clear();
				}
			}
			finally
			{
				dbConn.Close();
			}
		}
		
		private string getSqlQuery(string AQueryType, string ASortExpression, string AFrom)
		{
			string stSQL;

			if (AQueryType == "S")
				stSQL = "SELECT * FROM bb_error WHERE 1=1 ";
			else
				stSQL = "SELECT COUNT(*) FROM bb_error WHERE 1=1 ";
			
			daData.SelectCommand.Parameters.Clear();
			if (stErrorSearchField.DateRangeType != "") 
			{
				if (stErrorSearchField.DateRangeType == "A")
				{
					stSQL += "AND errordate >= ? ";
					daData.SelectCommand.Parameters.Add(new OleDbParameter("@DateFrom", stErrorSearchField.DateFrom.Substring(6, 4) + stErrorSearchField.DateFrom.Substring(3, 2) + stErrorSearchField.DateFrom.Substring(0, 2) + "000000"));
				}
				if (stErrorSearchField.DateRangeType == "B")
				{
					stSQL += "AND errordate <= ? ";
					daData.SelectCommand.Parameters.Add(new OleDbParameter("@DateFrom", stErrorSearchField.DateFrom.Substring(6, 4) + stErrorSearchField.DateFrom.Substring(3, 2) + stErrorSearchField.DateFrom.Substring(0, 2) + "000000"));
				}
				if (stErrorSearchField.DateRangeType == "W")
				{
					stSQL += "AND errordate BETWEEN ? AND ? ";
					daData.SelectCommand.Parameters.Add(new OleDbParameter("@DateFrom", stErrorSearchField.DateFrom.Substring(6, 4) + stErrorSearchField.DateFrom.Substring(3, 2) + stErrorSearchField.DateFrom.Substring(0, 2) + "000000"));
					daData.SelectCommand.Parameters.Add(new OleDbParameter("@DateTo", stErrorSearchField.DateTo.Substring(6, 4) + stErrorSearchField.DateTo.Substring(3, 2) + stErrorSearchField.DateTo.Substring(0, 2) + "999999"));
				}
			}
			if (AQueryType == "S") 
			{
				if (ViewState["SORTFIELD"].ToString() == "") 
				{
					stSQL += "ORDER BY errordate DESC";
					ViewState["SORTFIELD"] = "errordate #";
					ViewState["SORTORDER"] = "DESC";
				}
				else if (AFrom == "O") 
				{
					if (ViewState["SORTFIELD"].ToString() == ASortExpression) 
					{
						if (ViewState["SORTORDER"].ToString() == "ASC") 
						{
							stSQL += "ORDER BY " + ASortExpression.Replace("#", " DESC");
							ViewState["SORTORDER"] = "DESC";
						}
						else 
						{
							stSQL += "ORDER BY " + ASortExpression.Replace("#", " ASC");
							ViewState["SORTORDER"] = "ASC";
						}
					}
					else 
					{
						stSQL += "ORDER BY " + ASortExpression.Replace("#", " ASC");
						ViewState["SORTFIELD"] = ASortExpression;
						ViewState["SORTORDER"] = "ASC";
					}
				}
				else 
				{
					string stSortField = ViewState["SORTFIELD"].ToString();

					if (ASortExpression == "")
						stSQL += "ORDER BY " + stSortField.Replace("#", ViewState["SORTORDER"].ToString());
					else
						stSQL += "ORDER BY " + ASortExpression.Replace("#", ViewState["SORTORDER"].ToString());
				}		
				stErrorSearchField.SortExpressions = ViewState["SORTFIELD"].ToString();
				stErrorSearchField.SortOrder = ViewState["SORTORDER"].ToString();
			}
			
			return stSQL;

		}

		private void checkInput()
		{
			if (stUser.Administrator != "Y") 
			{
				throw new TGeneral.ESecurityError();
			}
		}

		public string FormatUserDate(string ADate, string ATime)
		{
			return TGeneral.formatDate(ADate, ATime, false).ToUpper();
		}
	}
}
