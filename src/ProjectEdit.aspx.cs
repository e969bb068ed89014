/*
 * Adds or edits one project: its name, its description, the users grouped under right nodes in a
 * tree, and a list of areas. On the first request the page reads the calling page through
 * Context.Handler and stores the project id, the mode ("A" add, "E" edit) and the origin in
 * ViewState, then loads the controls. The include, exclude and area handlers only change controls
 * across postbacks and write nothing to the database. btSave_Click writes the project, rewrites
 * its user rows, records notifications from a before/after comparison and syncs the areas in one
 * transaction. ViewState keys PROJECTID, DBFUNCTION, FROM and MAXAREAID carry state between
 * requests.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using Microsoft.Web.UI.WebControls;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;

namespace BugBye
{
	/// <summary>
	/// Summary description for TProjectEdit.
	/// </summary>
	public class TProjectEdit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.CustomValidator cvUser;
		protected System.Web.UI.WebControls.RequiredFieldValidator fvName;
		protected System.Web.UI.WebControls.RequiredFieldValidator fvDescription;
		protected System.Web.UI.WebControls.ValidationSummary vsError;
		protected System.Web.UI.WebControls.CustomValidator cvAreas;
		protected System.Web.UI.WebControls.Label lbCreationDate;
		protected System.Web.UI.WebControls.Label lbCreationUserID;
		protected System.Web.UI.WebControls.TextBox edName;
		protected System.Web.UI.WebControls.TextBox edDescription;
		protected System.Web.UI.WebControls.ListBox lxAvailableUsers;
		protected System.Web.UI.WebControls.Button btInclude;
		protected System.Web.UI.WebControls.Button btExclude;
		protected Microsoft.Web.UI.WebControls.TreeView tvSelectedUsers;
		protected System.Web.UI.WebControls.Label lbError;
		protected System.Web.UI.WebControls.TextBox edAreaName;
		protected System.Web.UI.WebControls.Button btAdd;
		protected System.Web.UI.WebControls.ListBox lxArea;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.HtmlControls.HtmlInputButton btRemove;
		protected System.Data.OleDb.OleDbConnection dbConn;
		protected System.Data.OleDb.OleDbCommand cmDataSelect;
		protected System.Data.OleDb.OleDbCommand cmDataInsert;
		protected System.Data.OleDb.OleDbCommand cmDataUpdate;
		protected System.Data.OleDb.OleDbCommand cmDataDelete;
		/// <summary>
		/// One adapter whose four commands all use dbConn; each command's text is reassigned just
		/// before it runs, so a text only holds until the next assignment.
		/// </summary>
		protected System.Data.OleDb.OleDbDataAdapter daData;

		/// <summary>
		/// Set from Session["USER"] on every Page_Load, postbacks included, because the handlers
		/// and the SQL filters use the current user's id.
		/// </summary>
		private TGeneral.TUser stUser;
		protected System.Data.DataSet dsData;
		protected System.Web.UI.HtmlControls.HtmlInputButton btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		/// <summary>
		/// Reads ViewState, which only the first Page_Load fills, or btSave_Click after an insert;
		/// before then ViewState["PROJECTID"] is null and ToString throws.
		/// </summary>
		public string ProjectID
		{
			get
			{
				return(ViewState["PROJECTID"].ToString());
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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
		private void InitializeComponent()
		{    
			this.dbConn = new System.Data.OleDb.OleDbConnection();
			this.cmDataSelect = new System.Data.OleDb.OleDbCommand();
			this.cmDataInsert = new System.Data.OleDb.OleDbCommand();
			this.cmDataUpdate = new System.Data.OleDb.OleDbCommand();
			this.cmDataDelete = new System.Data.OleDb.OleDbCommand();
			this.daData = new System.Data.OleDb.OleDbDataAdapter();
			this.dsData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsData)).BeginInit();
			this.cvUser.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.cvUser_ServerValidate);
			this.cvAreas.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.cvAreas_ServerValidate);
			this.btInclude.Click += new System.EventHandler(this.btInclude_Click);
			this.btExclude.Click += new System.EventHandler(this.btExclude_Click);
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			this.lxArea.SelectedIndexChanged += new System.EventHandler(this.lxArea_SelectedIndexChanged);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.btRemove.ServerClick += new System.EventHandler(this.btRemove_ServerClick);
			this.btDelete.ServerClick += new System.EventHandler(this.btDelete_ServerClick);
          this.cmDataSelect.Connection = this.dbConn;
          this.cmDataInsert.Connection = this.dbConn;
          this.cmDataUpdate.Connection = this.dbConn;
          this.cmDataDelete.Connection = this.dbConn;
          this.daData.DeleteCommand = this.cmDataDelete;
          this.daData.InsertCommand = this.cmDataInsert;
          this.daData.SelectCommand = this.cmDataSelect;
          this.daData.UpdateCommand = this.cmDataUpdate;
          this.dsData.DataSetName = "dsData";
          this.dsData.Locale = new System.Globalization.CultureInfo("");
          this.btSave.Click += new System.EventHandler(this.btSave_Click);
          this.Load += new System.EventHandler(this.Page_Load);
          ((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();
      }
		#endregion

		/// <summary>
		/// Initial setup runs only on the first request; on postbacks the controls come back from
		/// view state, so nothing is reloaded from the database.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			stUser = (TGeneral.TUser)Session["USER"];

			if (!Page.IsPostBack)
			{
				// control de seguridad
				checkSecurity();

				// guardo la procedencia en una variable de estado
				if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "PROJECTSLIST.ASPX")
				{
					// During Server.Transfer, Context.Handler is still the calling page, so this
					// cast needs the request to have come from that page; checkSecurity has
					// already checked the page name.
					TProjectsList APage = (TProjectsList)Context.Handler;
					ViewState["PROJECTID"] = APage.ProjectID;
					ViewState["DBFUNCTION"] = APage.DBFunction;
					// "PL" and "PE" are read back by btBack_Click to choose the page to return to.
					ViewState["FROM"] = "PL";
				}
				else  // ProjectView.aspx
				{		
					TProjectView APage = (TProjectView)Context.Handler;
					ViewState["PROJECTID"] = APage.ProjectID;
					ViewState["DBFUNCTION"] = APage.DBFunction;
					ViewState["FROM"] = "PE";
				}

				// open database connection
				TGeneral.dbOpenConnection(ref dbConn);
				// The finally closes the connection even when setAdd or setEdit throws.
				try
				{
					// initial settings
					if (ViewState["DBFUNCTION"].ToString() == "A") 
						setAdd(); 
					else   // "E"
                        setEdit();
				}
				finally
				{
					// close database connection
					dbConn.Close();
				}
			}
		}

		/// <summary>
		/// Top-level tree nodes are rights and their children are users, with indexes such as "2"
		/// and "2.1". The text before the dot picks the right node, so selecting "2.1" adds the
		/// user under right "2".
		/// </summary>
		private void btInclude_Click(object sender, System.EventArgs e)
		{
			if (lxAvailableUsers.SelectedIndex != -1)
			{
				TreeNode AParentNode;
				TreeNode AChildNode;
				
				// get selected node of tree				
				if (tvSelectedUsers.SelectedNodeIndex.IndexOf(".") == -1)
					AParentNode = tvSelectedUsers.GetNodeFromIndex(tvSelectedUsers.SelectedNodeIndex);
				else
					AParentNode = tvSelectedUsers.GetNodeFromIndex(tvSelectedUsers.SelectedNodeIndex.Substring(0, tvSelectedUsers.SelectedNodeIndex.IndexOf(".")));

				// include new node
				AChildNode = new TreeNode();
				// The user text moves from the list into the tree and is then removed from the
				// list, so each user shows in only one place.
				AChildNode.Text = lxAvailableUsers.Items[lxAvailableUsers.SelectedIndex].Text;
				AParentNode.Nodes.Add(AChildNode);

				// delete from list
				lxAvailableUsers.Items.RemoveAt(lxAvailableUsers.SelectedIndex);
			}
		}

		/// <summary>
		/// Only child indexes contain a dot, so only user nodes can be excluded; right nodes stay
		/// in the tree.
		/// </summary>
		private void btExclude_Click(object sender, System.EventArgs e)
		{
			if (tvSelectedUsers.SelectedNodeIndex.IndexOf(".") != -1)
			{
				TreeNode ANode = tvSelectedUsers.GetNodeFromIndex(tvSelectedUsers.SelectedNodeIndex);
				lxAvailableUsers.Items.Add(ANode.Text);
				ANode.Remove();
			}
		}

		/// <summary>
		/// One button serves two modes: "Save" renames the selected area and "Add" appends a new
		/// one. lxArea_SelectedIndexChanged sets "Save", and each successful path sets "Add" again.
		/// </summary>
		private void btAdd_Click(object sender, System.EventArgs e)
		{
			if (edAreaName.Text == "")
			{
				lbError.Text = "Area name is empty";
				lbError.Visible = true;
			}
			else
				// check if it is an update
				if (btAdd.Text == "Save")
					if ((lxArea.Items.FindByText(edAreaName.Text) != null) &&
						(lxArea.Items.FindByText(edAreaName.Text).Value != lxArea.SelectedItem.Value))
					{
						// In Save mode a name clashes only with a different item; keeping the
						// selected item's own name is allowed because its Value matches.
						lbError.Text = "Area name already exists";
						lbError.Visible = true;
					}
					else
					{
						// Only Text changes and Value stays the same, so btSave_Click finds the
						// existing area id and updates its row instead of inserting one.
						lxArea.SelectedItem.Text = edAreaName.Text;
						btAdd.Text = "Add";
						edAreaName.Text = "";
						lbError.Visible = false;
						lxArea.SelectedIndex = -1;
					}
				else
					if (lxArea.Items.FindByText(edAreaName.Text) == null)
					{
						// The counter goes up before use: in add mode it starts at 0, so the first
						// area gets id 1. In edit mode, with areas 1, 2, 3 stored, setEdit sets 4
						// and the next new area gets 5.
						ViewState["MAXAREAID"] = Convert.ToInt32(ViewState["MAXAREAID"]) + 1;
						ListItem AListItem = new ListItem();
						AListItem.Text = edAreaName.Text;
						AListItem.Value = ViewState["MAXAREAID"].ToString();
						lxArea.Items.Add(AListItem);
						edAreaName.Text = "";
						lbError.Visible = false;
						lxArea.SelectedIndex = -1;
					}
					else
					{
						lbError.Text = "Area name already exists";
						lbError.Visible = true;
					}
		}

		/// <summary>
		/// The item leaves the list only; btSave_Click deletes its row because the id is no longer
		/// in the list. The form then returns to Add mode.
		/// </summary>
		private void btRemove_ServerClick(object sender, System.EventArgs e)
		{
			lxArea.Items.Remove(lxArea.SelectedItem);
			btRemove.Disabled = true;
			btAdd.Text = "Add";
			edAreaName.Text = "";
			lbError.Visible = false;
			lxArea.SelectedIndex = -1;
		}

		/// <summary>
		/// Choosing an area loads it into the edit box and switches the Add button to Save mode.
		/// </summary>
		private void lxArea_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btRemove.Disabled = false;
			lbError.Visible = false;
			btAdd.Text = "Save";
			edAreaName.Text = lxArea.SelectedItem.Text;
		}

		/// <summary>
		/// IsValid depends on the name and description validators, on cvUser (a user under the
		/// first right) and on cvAreas (at least one area).
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (Page.IsValid)
			{
				// open database connection
				TGeneral.dbOpenConnection(ref dbConn);
				// Server.Transfer is called after the inner try, so the exception it raises to end
				// the request skips the rollback; the outer finally still closes the connection.
				try
				{
					int i, j, k, m, n;
					TreeNode ANode, ASubnode;
					object AField;
					OleDbTransaction ATransaction;

					// Each adapter command is given the transaction, so all writes below commit or
					// roll back together.
					ATransaction = dbConn.BeginTransaction();
					try
					{
						// associate transaction with database commands
						daData.SelectCommand.Transaction = ATransaction;
						daData.InsertCommand.Transaction = ATransaction;
						daData.DeleteCommand.Transaction = ATransaction;
						daData.UpdateCommand.Transaction = ATransaction;

						TGeneral.TProjectNotify stProjectNotify = new
							TGeneral.TProjectNotify();

						// common operations
						if (ViewState["DBFUNCTION"].ToString() == "E")
						{
							// update Project
							daData.UpdateCommand.CommandText = 
								"UPDATE bb_project " +
								"SET name = '" + edName.Text.Replace("'", "''") + "', " +
								"description = '" + edDescription.Text.Replace("'", "''") + "' " +
								"WHERE projectid = " + ViewState["PROJECTID"].ToString();
							// n is the project id used by every later insert, update and delete in
							// this method.
							n = int.Parse(ViewState["PROJECTID"].ToString());
							daData.UpdateCommand.ExecuteNonQuery();
						}
						else  // ADD mode
						{
							// look for more recent projectid
							daData.SelectCommand.CommandText = "SELECT MAX(projectid) " +
								"FROM bb_project";
							// The new id is MAX + 1: if the table is empty, MAX returns DBNull and
							// n is 1; if MAX is 7, n is 8.
							AField = daData.SelectCommand.ExecuteScalar();
							if (AField == DBNull.Value)
								n = 1;
							else
								n = int.Parse(AField.ToString()) + 1;

							// insert row in project
							daData.InsertCommand.CommandText =
								"INSERT INTO bb_project (" +
								"projectid, name, description, creationdate, insertuserid) " +
								"VALUES (" + 
								n + ", '" +
								edName.Text.Replace("'", "''") + "', '" +
								edDescription.Text.Replace("'", "''") + "', '" +
								DateTime.Now.ToString("yyyyMMdd") + "', '" +
								stUser.UserID.Replace("'", "''") + "')";
							// The creation date is stored as a yyyyMMdd string, which is the
							// layout setEdit parses.
							daData.InsertCommand.ExecuteNonQuery();

							// keep new project id
							ViewState["PROJECTID"] = n;
						}

						// Delete UserProject rows
						daData.SelectCommand.CommandText = 
							"SELECT * FROM bb_userproject WHERE projectid = " +
							ViewState["PROJECTID"].ToString();
						// The project's user rows are read before they are deleted, so they can be
						// compared with the new rows to send notifications.
						daData.Fill(dsData, "PROJECTBEFORE");
						try
						{
							daData.DeleteCommand.CommandText = 
								"DELETE FROM bb_userproject WHERE projectid = " + 
								ViewState["PROJECTID"].ToString();
							// Every user row of the project is deleted and then rebuilt from the
							// tree.
							daData.DeleteCommand.ExecuteNonQuery();

							// insert rows in UserProject
							for (i = 0;i < 4;i++)
							{
								// The right id written is the node's top-level position from
								// GetNodeIndex. The tree is built in rightid order by
								// bindSelectedUsers.
								ANode = tvSelectedUsers.Nodes[i];
								for (j = 0;j < ANode.Nodes.Count;j++)
								{
									ASubnode = ANode.Nodes[j];
									daData.InsertCommand.CommandText =
										"INSERT INTO bb_userproject " + 
										"(projectid, userid, rightid) " +
										"VALUES (" + n + ", '" +
										ASubnode.Text.Replace("'", "''") + "', '" +
										ANode.GetNodeIndex() + "')";
									daData.InsertCommand.ExecuteNonQuery();
								}
							}
							daData.SelectCommand.CommandText = 
								"SELECT * FROM bb_userproject WHERE projectid = " + 
								ViewState["PROJECTID"].ToString();
							// Snapshot of the rows just inserted; with PROJECTBEFORE it yields
							// three kinds of notification.
							daData.Fill(dsData, "PROJECTAFTER");
							try
							{
								// email changes
								for (j = 0;j <= dsData.Tables["PROJECTBEFORE"].Rows.Count-1;j++)
								{
									for (k = 0;k <= dsData.Tables["PROJECTAFTER"].Rows.Count-1;k++)
										if (dsData.Tables["PROJECTBEFORE"].Rows[j]["USERID"].ToString() ==
											dsData.Tables["PROJECTAFTER"].Rows[k]["USERID"].ToString())
											break;
									// The inner loop leaves k at Count when no row matches. For
									// before {u1:0, u2:1} and after {u1:2, u3:1}: u1 gets "PC"
									// (right changed) and u2 gets "PR" (removed).
									if (k <= dsData.Tables["PROJECTAFTER"].Rows.Count-1)
									{
										if (dsData.Tables["PROJECTAFTER"].Rows[k]["RIGHTID"].ToString() != 
												dsData.Tables["PROJECTBEFORE"].Rows[j]["RIGHTID"].ToString())
										{
											stProjectNotify.Project = edName.Text;
											stProjectNotify.NewRightID = dsData.Tables["PROJECTAFTER"].Rows[k]["RIGHTID"].ToString();
											stProjectNotify.OldRightID = dsData.Tables["PROJECTBEFORE"].Rows[j]["RIGHTID"].ToString();
											TGeneral.InsertProjectNotify("PC", 
												dsData.Tables["PROJECTAFTER"].Rows[k]["USERID"].ToString(),
												stProjectNotify, ref daData);
										}
									}
									else
									{
										stProjectNotify.Project = edName.Text;
										stProjectNotify.NewRightID = "";
										stProjectNotify.OldRightID = "";
										TGeneral.InsertProjectNotify("PR", 
											dsData.Tables["PROJECTBEFORE"].Rows[j]["USERID"].ToString(),
											stProjectNotify, ref daData);
									}
								}
								for (k = 0;k <= dsData.Tables["PROJECTAFTER"].Rows.Count-1;k++)
								{
									for (j = 0;j <= dsData.Tables["PROJECTBEFORE"].Rows.Count-1;j++)
										if (dsData.Tables["PROJECTBEFORE"].Rows[j]["USERID"].ToString() ==
											dsData.Tables["PROJECTAFTER"].Rows[k]["USERID"].ToString())
											break;
									// The same reasoning in reverse: a user found only in the
									// after rows gets "PA", so in the example above u3 gets it
									// with NewRightID 1.
									if (j > dsData.Tables["PROJECTBEFORE"].Rows.Count-1)
									{
										stProjectNotify.Project = edName.Text;
										stProjectNotify.NewRightID = dsData.Tables["PROJECTAFTER"].Rows[k]["RIGHTID"].ToString();
										stProjectNotify.OldRightID = "";
										TGeneral.InsertProjectNotify("PA", 
											dsData.Tables["PROJECTAFTER"].Rows[k]["USERID"].ToString(),
											stProjectNotify, ref daData);
									}
								}

								// update areas list
								daData.SelectCommand.CommandText = 
									"SELECT * FROM bb_area WHERE projectid = " + n;
								// The stored areas are read to match them against lxArea item
								// Values, which hold area ids.
								daData.Fill(dsData, "AREASLIST");
								try
								{
									// include or update input records
									for (k = 0;k < lxArea.Items.Count;k++)
									{
										for (j = 0;j < dsData.Tables["AREASLIST"].Rows.Count;j++)
											if (dsData.Tables["AREASLIST"].Rows[j]["AREAID"].ToString() == 
													lxArea.Items[k].Value)
											{
												// A matching id only needs an update when the name
												// changed; the break leaves j below Count, so the
												// insert below is skipped.
												if (dsData.Tables["AREASLIST"].Rows[j]["NAME"].ToString() != 
													lxArea.Items[k].Text)
												{
													daData.UpdateCommand.CommandText =
														"UPDATE bb_area " +
														"SET name = '" + 
														lxArea.Items[k].Text.Replace("'", "''") + 
														"' WHERE projectid = " + n + 
														" AND areaid = " + lxArea.Items[k].Value;
													daData.UpdateCommand.ExecuteNonQuery();
												}												
												break;
											}
										// j equals Count only when no stored row has this id, so
										// the area is new and is inserted.
										if (j == dsData.Tables["AREASLIST"].Rows.Count)  // no existia
										{
											daData.InsertCommand.CommandText =
												"INSERT INTO bb_area " + 
												"(projectid, areaid, name) " +
												"VALUES (" + n + ", " + 
												lxArea.Items[k].Value + ", '" +
												lxArea.Items[k].Text.Replace("'", "''") + "')";
											daData.InsertCommand.ExecuteNonQuery();
										}
									}
									// delete unused records
									for (j = 0;j < dsData.Tables["AREASLIST"].Rows.Count;j++)
									{
										for (k = 0;k < lxArea.Items.Count;k++)
											if (dsData.Tables["AREASLIST"].Rows[j]["AREAID"].ToString() == 
												lxArea.Items[k].Value)
												break;
										// A stored area whose id matches no list item was removed
										// on the page, so its row is deleted.
										if (k == lxArea.Items.Count)
										{
											daData.DeleteCommand.CommandText =
												"DELETE FROM bb_area " +
												"WHERE projectid = " + n + 
												" AND areaid = " + dsData.Tables["AREASLIST"].Rows[j]["AREAID"].ToString();
											daData.DeleteCommand.ExecuteNonQuery();
										}
									}
								}
								finally
								{
									// Fill appends rows to an existing table, so each named table
									// is cleared in a finally before the name is filled again.
									dsData.Tables["AREASLIST"].Clear();
								}
							}
							finally
							{
								dsData.Tables["PROJECTAFTER"].Clear();
							}
						}
						finally
						{
							dsData.Tables["PROJECTBEFORE"].Clear();
						}

						// delete AreaID = 0
						daData.DeleteCommand.CommandText =
							"DELETE FROM bb_area " +
							"WHERE projectid = " + n + 
							" AND areaid = 0";
						daData.DeleteCommand.ExecuteNonQuery();

						// commit transaction
						ATransaction.Commit();
					}
					catch
					{
						// The rollback undoes every write of this save; the rethrow passes the
						// error on, and the outer finally still closes the connection.
						ATransaction.Rollback();
						throw;
					}

					// switch to ProjectsList
					Server.Transfer("ProjectsList.aspx");
				}
				finally
				{
					// close database connection
					dbConn.Close();
				}
			}
			else
				TGeneral.registerErrorScript(Page);
		}

		/// <summary>
		/// Deletes the project row whose id is held in ViewState, then returns to the projects
		/// list.
		/// </summary>
		private void btDelete_ServerClick(object sender, System.EventArgs e)
		{
			// open database connection
			TGeneral.dbOpenConnection(ref dbConn);
			try
			{
				// delete project
				daData.DeleteCommand.CommandText =
					"DELETE FROM bb_project WHERE projectid = " + 
					ViewState["PROJECTID"].ToString();
				// The database removes the project's user and area rows with it.
				daData.DeleteCommand.ExecuteNonQuery();

				// switch to ProjectsList
				Server.Transfer("ProjectsList.aspx");
			}
			finally
			{
				// close database connection
				dbConn.Close();
			}
		}

		/// <summary>
		/// The target page depends on the FROM value saved on the first request.
		/// </summary>
		private void btBack_Click(object sender, System.EventArgs e)
		{
			// return to caller
			if (ViewState["FROM"].ToString() == "PL")
				Server.Transfer("ProjectsList.aspx");
			else  // ProjectView.aspx
				Server.Transfer("ProjectView.aspx");
		}

		/// <summary>
		/// Nodes[0] is the first right node in rightid order; the page is valid only if at least
		/// one user sits under it.
		/// </summary>
		private void cvUser_ServerValidate(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
		{
			TreeNode AAdminNode = tvSelectedUsers.Nodes[0];

			if (AAdminNode.Nodes.Count == 0)
				args.IsValid = false;
			else
				args.IsValid = true;
		}

		/// <summary>
		/// The project must have at least one area before it can be saved.
		/// </summary>
		private void cvAreas_ServerValidate(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
		{
			if (lxArea.Items.Count == 0)
				args.IsValid = false;
			else
				args.IsValid = true;
		}

		private void setAdd()
		{
			// Starting at 0 means the first area added gets id 1 in btAdd_Click.
			ViewState["MAXAREAID"] = 0;

			// bind lists
			bindAvailableUsers("A");  // without users
			bindSelectedUsers("A");   // only Admin

			// labels
			lbCreationDate.Text = TGeneral.formatDate(DateTime.Now.ToString("yyyyMMdd"), false);
			// In add mode the creator shown is the current session user, who is also the
			// insertuserid written by btSave_Click.
			lbCreationUserID.Text = stUser.UserID;

			// correcciones visuales
			btDelete.Visible = false;
		}

		/// <summary>
		/// The project is joined to the current user's user row, so a row comes back only if that
		/// user belongs to the project; with no row, Rows[0] below throws.
		/// </summary>
		private void setEdit()
		{
			string ADate;
			DateTime AParsedDate;

			// get project
			daData.SelectCommand.CommandText = 
				"SELECT p.projectid, name, description, creationdate, insertuserid, up.rightid " +
				"FROM bb_project p, bb_userproject up " +
				"WHERE p.projectid = " + ViewState["PROJECTID"].ToString() + 
				" AND userid = '" + stUser.UserID.Replace("'", "''") + 
				"' AND p.projectid = up.projectid ";
			daData.Fill(dsData, "PROJECTDETAILS");
			try
			{
				// get areas
				daData.SelectCommand.CommandText = 
					"SELECT areaid, name FROM bb_area WHERE projectid = " + 
					ViewState["PROJECTID"] + " ORDER BY areaid";
				daData.Fill(dsData, "AREASLIST");
				// The list is bound while AREASLIST holds the rows, before the finally clears
				// them.
				lxArea.DataBind();
				try
				{
					// look for more recent areaid, the last in areaid order
					if (dsData.Tables["AREASLIST"].Rows.Count == 0)
						ViewState["MAXAREAID"] = 0;
					else
						ViewState["MAXAREAID"] = int.Parse(dsData.Tables["AREASLIST"].Rows[dsData.Tables["AREASLIST"].Rows.Count-1]["AREAID"].ToString()) + 1;

					// register fields
					ADate = dsData.Tables["PROJECTDETAILS"].Rows[0]["CREATIONDATE"].ToString();
					// Characters 0–3 are the year, 4–5 the month and 6–7 the day of the yyyyMMdd
					// string.
					AParsedDate = new DateTime(
						int.Parse(ADate.Substring(0, 4)),
						int.Parse(ADate.Substring(4, 2)),
						int.Parse(ADate.Substring(6, 2)));
					lbCreationDate.Text = AParsedDate.ToString("dd MMM yyyy");
					lbCreationUserID.Text = dsData.Tables["PROJECTDETAILS"].Rows[0]["INSERTUSERID"].ToString();
					edName.Text = dsData.Tables["PROJECTDETAILS"].Rows[0]["NAME"].ToString();
					edDescription.Text = dsData.Tables["PROJECTDETAILS"].Rows[0]["DESCRIPTION"].ToString();
				}
				finally
				{
					dsData.Tables["AREASLIST"].Clear();
				}

				// bind lists
				bindSelectedUsers("E");  // only with users
				// The tree is loaded before the list, each from its own query on the project's
				// user rows.
				bindAvailableUsers("E");  // without users
			}
			finally
			{
				dsData.Tables["PROJECTDETAILS"].Clear();
			}
		}

		/// <summary>
		/// "E" lists only users not yet on this project, so nobody appears both here and in the
		/// tree; any other value lists every user.
		/// </summary>
		private void bindAvailableUsers(string ATypeQuery)
		{
			// prepare SQL
			if (ATypeQuery == "E")
				daData.SelectCommand.CommandText = 
					"SELECT userid " +
					"FROM bb_user " +
					"WHERE userid NOT IN " +
					"(SELECT userid FROM bb_userproject WHERE projectid = " + 
					ViewState["PROJECTID"] + ")";
			else
				daData.SelectCommand.CommandText = 
					"SELECT userid FROM bb_user";

			// bind list
			daData.Fill(dsData, "AVAILABLEUSERS");
			try
			{
				lxAvailableUsers.DataBind();
			}
			finally
			{
				dsData.Tables["AVAILABLEUSERS"].Clear();
			}
		}

		/// <summary>
		/// The rows are ordered by rightid and then column 3, and 'A' sorts before 'U', so each
		/// right row comes before its users. For (Admin,0,A), (u1,0,U), (Dev,1,A) the tree is Admin
		/// with child u1, then Dev.
		/// </summary>
		private void bindSelectedUsers(string ATypeQuery)
		{
			int i;
			TreeNode ARootNode = null;
			TreeNode ANode = null;

			// look for Project administrator
			if (ATypeQuery == "A")
				daData.SelectCommand.CommandText = 
					"SELECT description AS rowtext, rightid, 'A' AS rowtype " +
					"FROM bb_userright " +
					"ORDER BY rightid, 3";
			else
				daData.SelectCommand.CommandText = 
					"SELECT userid AS rowtext, rightid, 'U' AS rowtype " +
					"FROM bb_userproject " +
					"WHERE projectid = " + ViewState["PROJECTID"] + 
					" UNION ALL " +
					"SELECT description, rightid, 'A' " +
					"FROM bb_userright " +
					"ORDER BY rightid, 3";
			daData.Fill(dsData, "SELECTEDUSERS");
			try
			{
				// create a node for each type of right
				for (i = 0;i < dsData.Tables["SELECTEDUSERS"].Rows.Count;i++)
				{
					ANode = new TreeNode();
					ANode.Text = dsData.Tables["SELECTEDUSERS"].Rows[i]["ROWTEXT"].ToString();
					// An 'A' row becomes a new top-level node and the parent for the 'U' rows that
					// follow it.
					if (dsData.Tables["SELECTEDUSERS"].Rows[i]["ROWTYPE"].ToString() == "A")  // type administratior
					{
						tvSelectedUsers.Nodes.Add(ANode);
						ARootNode = ANode;
					}
					else  // type userid
						ARootNode.Nodes.Add(ANode);
				}
			}
			finally
			{
				dsData.Tables["SELECTEDUSERS"].Clear();
			}
		}

		/// <summary>
		/// After Server.Transfer, Request.Url still names the calling page, so only transfers from
		/// those two pages pass; a direct request names this page and throws.
		/// </summary>
		private void checkSecurity()
		{
			// check valid return pages
			if ((TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "PROJECTSLIST.ASPX") &&
				(TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "PROJECTVIEW.ASPX"))
				throw new TGeneral.ESecurityError();
		}
	}
}
