namespace BugBye 
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.IO;
	using System.Collections;

	public class TBackupRestore : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btBackup;
		protected System.Web.UI.WebControls.Button btRestore;
		protected System.Web.UI.WebControls.Label lbResult;
		protected System.Web.UI.HtmlControls.HtmlTable tbBackup;
		
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdFileName;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbCommand cmDataInsert;
		protected System.Data.OleDb.OleDbCommand cmDataDelete;
		protected System.Data.OleDb.OleDbDataAdapter daData;
		protected System.Data.DataSet dsData;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				loadFileList();
			}
			loadTableList();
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
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.cmDataInsert = new System.Data.OleDb.OleDbCommand();
			this.cmDataDelete = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.btBackup.Click += new System.EventHandler(this.btBackup_Click);
			this.btRestore.Click += new System.EventHandler(this.btRestore_Click);
			// 
			// cmDataSelect
			// 
			this.cmDataSelect.Connection = this.dbConn;
			// 
			// cmDataInsert
			// 
			this.cmDataInsert.Connection = this.dbConn;
			// 
			// cmDataDelete
			// 
			this.cmDataDelete.Connection = this.dbConn;
			// 
			// daData
			// 
			this.daData.DeleteCommand = this.cmDataDelete;
			this.daData.InsertCommand = this.cmDataInsert;
			this.daData.SelectCommand = this.cmDataSelect;
			// 
			// dsData
			// 
			this.dsData.DataSetName = "dsData";
			this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();

		}
	
		private void btBackup_Click(object sender, System.EventArgs e)
		{
			TGeneral.dbOpenConnection(ref dbConn);
			
			try
			{
				Application["BACKUPRESTORE"] = true;

				try
				{
					for (int it=0; it<FListaTabelle.Count; it++)
					{
						daData.SelectCommand.CommandText = "SELECT * FROM " + FListaTabelle[it].ToString();
						daData.Fill(dsData, FListaTabelle[it].ToString());
					}

					dsData.WriteXml(Application["BACKUPDIR"].ToString() + @"\Backup" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xml", XmlWriteMode.WriteSchema);
					loadFileList();
					lbResult.Text = "Backup Completed";
					
				}
				finally
				{
					Application["BACKUPRESTORE"] = false;
					dsData.Tables.Clear();
				}
			}
			finally
			{
				dbConn.Close();
			}
		}

		private void btRestore_Click(object sender, System.EventArgs e)
		{
			int itTable;
			int itRow;
			int itColumn;
			string stSQL = "";

			TGeneral.dbOpenConnection(ref dbConn);

			try
			{
				Application["BACKUPRESTORE"] = true;

				dsData.ReadXml(Application["BACKUPDIR"].ToString() + @"\" +  hdFileName.Value);

				OleDbTransaction dbTrans;
				dbTrans = dbConn.BeginTransaction();

				try
				{
					daData.DeleteCommand.Transaction = dbTrans;
					daData.InsertCommand.Transaction = dbTrans;

					for (itTable=dsData.Tables.Count-1; itTable>=0; itTable--)
					{
						daData.DeleteCommand.CommandText = "DELETE FROM " + dsData.Tables[itTable].TableName;
						daData.DeleteCommand.ExecuteNonQuery();
					}

					for (itTable=0; itTable<dsData.Tables.Count; itTable++)
					{
						for (itRow=0; itRow<dsData.Tables[itTable].Rows.Count; itRow++)
						{
							stSQL = "INSERT INTO " + dsData.Tables[itTable].TableName + " (";
							daData.InsertCommand.Parameters.Clear();
							// COLUMNS
							for (itColumn=0; itColumn<dsData.Tables[itTable].Columns.Count; itColumn++)
								stSQL += dsData.Tables[itTable].Columns[itColumn].ColumnName + ",";

							stSQL = stSQL.Remove(stSQL.LastIndexOf(","),1) + ") VALUES (";

							for (itColumn=0; itColumn<dsData.Tables[itTable].Columns.Count; itColumn++)
								if (dsData.Tables[itTable].Rows[itRow][itColumn] == System.DBNull.Value)
									stSQL += "null ,";
								else
								{
									stSQL += "?,";
									daData.InsertCommand.Parameters.Add(new OleDbParameter("@p" + itColumn.ToString(), dsData.Tables[itTable].Rows[itRow][itColumn]));
								}

							stSQL = stSQL.Remove(stSQL.LastIndexOf(","),1) + ") ";

							daData.InsertCommand.CommandText = stSQL;
							daData.InsertCommand.ExecuteNonQuery();
						}
					}

					dbTrans.Commit();
					loadFileList();
					lbResult.Text = "Restore Completed";
				}
				catch
				{
					dbTrans.Rollback();
					throw;
				}
			}
			finally
			{
				Application["BACKUPRESTORE"] = false;
				dsData.Tables.Clear();
				dbConn.Close();
			}

		}

		private void loadFileList()
		{
			string stFolderName = Application["BACKUPDIR"].ToString();
			string stFileName;
			int it;
			FileInfo daFileInfo;
			HtmlTableRow daRow;
			HtmlTableCell daCell;

			Array daFileList = Directory.GetFiles(stFolderName, "Backup*.xml");
			for (it=0; it<daFileList.Length; it++) 
			{
				stFileName = daFileList.GetValue(it).ToString();

				daRow = new HtmlTableRow();
				daRow.Height = "30px";
				
				// RADIO
				daCell = new HtmlTableCell();
				daCell.InnerHtml = "<input type='radio' name='rbSelRow' runat='server' onClick=\"javascript:SelRow(this, '" + stFileName.Substring(stFolderName.Length+1, stFileName.Length-stFolderName.Length-1) + "')\">";
				daRow.Cells.Add(daCell);

				// FILENAME
				daCell = new HtmlTableCell();
				daCell.InnerText = stFileName.Substring(stFolderName.Length+1, stFileName.Length-stFolderName.Length-1);
				daRow.Cells.Add(daCell);

				// CREATIONDATE
				daCell = new HtmlTableCell();
				daCell.InnerText = File.GetCreationTime(stFileName).ToString("dd MMM yyyy HH:mm:ss");
				daRow.Cells.Add(daCell);

				// FILESIZE
				daCell = new HtmlTableCell();
				daFileInfo = new FileInfo(stFileName);
				daCell.InnerText = daFileInfo.Length.ToString();
				daCell.Align = "right";
				daRow.Cells.Add(daCell);
				
				tbBackup.Rows.Insert(tbBackup.Rows.Count-1, daRow);
			}
		}

		private void loadTableList()
		{
			FListaTabelle.Add("BB_APP");
			FListaTabelle.Add("BB_REQUESTSTATUS");
			FListaTabelle.Add("BB_STATUS");
			FListaTabelle.Add("BB_JOBTYPE");
			FListaTabelle.Add("BB_PRIORITY");
			FListaTabelle.Add("BB_USER");
			FListaTabelle.Add("BB_LOG");
			FListaTabelle.Add("BB_PROJECT");
			FListaTabelle.Add("BB_USERRIGHT");
			FListaTabelle.Add("BB_USERPROJECT");
			FListaTabelle.Add("BB_AREA");
			FListaTabelle.Add("BB_ERROR");
			FListaTabelle.Add("BB_ERRORVALUES");
			FListaTabelle.Add("BB_JOB");
			FListaTabelle.Add("BB_JOBCOMMENT");
			FListaTabelle.Add("BB_JOBHISTORY");
			FListaTabelle.Add("BB_REQUEST");
			FListaTabelle.Add("BB_REQUESTHISTORY");
			FListaTabelle.Add("BB_TODOSTATUS");
			FListaTabelle.Add("BB_TODO");
		}

		private ArrayList FListaTabelle = new ArrayList();
	
	}
}
