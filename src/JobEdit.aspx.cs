/*
 * Edits one job record in an ASP.NET page. On first load it finds out which page transferred here
 * (the jobs list or the job view) and takes the job id from that page. It then reads the current
 * user's right on the job's project, fills the dropdowns from lookup tables, copies the job row
 * into the controls, and keeps the old owner, assignee, status, priority and assignment date in
 * ViewState. Save builds one UPDATE from the chosen status and may add a history row and
 * notifications, all inside a single transaction. Every handler opens dbConn, runs queries through
 * daData's commands, and closes dbConn in a finally block.
 */
using System;
using System.Web;
using System.Data;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace BugBye
{
    /// <summary>
    /// All database work goes through one connection, one adapter and one dataset. Each query
    /// overwrites the adapter's command text, and each filled table is cleared after binding, so
    /// the same objects can be reused for the next query.
    /// </summary>
    public class TJobEdit : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.DropDownList cbProject;
        protected System.Web.UI.WebControls.DropDownList cbArea;
        protected System.Web.UI.WebControls.TextBox edTitle;
        protected System.Web.UI.WebControls.TextBox edDescription;
        protected System.Web.UI.WebControls.DropDownList cbPriority;
        protected System.Web.UI.WebControls.DropDownList cbJobType;
        protected System.Web.UI.WebControls.DropDownList cbStatus;
        protected System.Web.UI.WebControls.DropDownList cbUserID;
        protected System.Web.UI.WebControls.TextBox edExpiryDate;
        protected System.Web.UI.WebControls.TextBox edOwnerNote;
        protected System.Web.UI.WebControls.TextBox edCloseNote;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.WebControls.Button btBack;
        protected System.Web.UI.HtmlControls.HtmlInputButton btDelete;
        /// <summary>
        /// Shared connection. InitializeComponent attaches all four commands to it, so every
        /// handler must open it before running any query.
        /// </summary>
        protected System.Data.OleDb.OleDbConnection dbConn;
        protected System.Data.OleDb.OleDbCommand cmDataSelect;
        protected System.Data.OleDb.OleDbCommand cmDataInsert;
        protected System.Data.OleDb.OleDbCommand cmDataUpdate;
        protected System.Data.OleDb.OleDbCommand cmDataDelete;
        /// <summary>
        /// Only the command objects are reused, never the adapter's update mechanism. Each query
        /// sets CommandText just before it runs.
        /// </summary>
        protected System.Data.OleDb.OleDbDataAdapter daData;
        /// <summary>
        /// Holds named tables such as JOBDETAIL and PROJECTSLIST. They are filled just before a
        /// DataBind and cleared right after, so a later Fill into the same name does not add to old
        /// rows.
        /// </summary>
        protected System.Data.DataSet dsData;

        /// <summary>
        /// Read from Session on every request, postbacks included, because page fields do not
        /// survive between requests.
        /// </summary>
        TGeneral.TUser stUser;

        /// <summary>
        /// Valid only after the first load has stored JOBID in ViewState. Before that,
        /// ViewState["JOBID"] is null and ToString throws NullReferenceException.
        /// </summary>
        public String JobID
        {
            get { return ViewState["JOBID"].ToString(); }
        }

        /// <summary>
        /// Runs setup only on the first request. Postbacks rely on ViewState for the job id, the
        /// calling page and the old values.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            stUser = (TGeneral.TUser)Session["USER"];

            if (!this.IsPostBack)
            {
                // Throws before any data is read if the request path is neither the list page nor
                // the view page.
                checkInput();

                // After Server.Transfer, Request.Url still holds the caller's URL and
                // Context.Handler is the caller's page object, so the page name identifies which
                // page type to cast to.
                if (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() == "JOBSLIST.ASPX")
                {
                    TJobsList p = (TJobsList)this.Context.Handler;
                    ViewState["JOBID"] = p.JobID;
                    // JL or JV is read back by Save and Back to decide which page to transfer to.
                    ViewState["FROM"] = "JL";
                }
                else
                {
                    TJobView p = (TJobView)this.Context.Handler;
                    ViewState["JOBID"] = p.JobID;
                    ViewState["FROM"] = "JV";
                }

                TGeneral.dbOpenConnection(ref this.dbConn);

                try
                {
                    // ExecuteScalar returns null when the user has no bb_userproject row for the
                    // job's project, and ToString then throws. The user must therefore be linked
                    // to that project.
                    daData.SelectCommand.CommandText = "SELECT rightid FROM bb_userproject up, bb_job j WHERE up.projectid = j.projectid AND userid = '" + stUser.UserID.Replace("'", "''") + "' AND jobid = " + ViewState["JOBID"].ToString();
                    String RightID =  daData.SelectCommand.ExecuteScalar().ToString();
                    // Dropdowns are filled before the job row is read, so the FindByValue lookups
                    // below have items to match.
                    loadCombo(RightID);

                    daData.SelectCommand.CommandText = "SELECT title, projectid, areaid, statusid, priorityid, jobtypeid, assigneduserid, expirydate, ownernote, owneruserid, assignmentdate, description FROM bb_job WHERE jobid = " + ViewState["JOBID"].ToString();

                    daData.Fill(dsData, "JOBDETAIL");
                    try
                    {
                        DataTable t = dsData.Tables["JOBDETAIL"];
                    
                        // IndexOf of a null item is -1, so a value missing from the list leaves
                        // nothing selected. The project must be selected before loadComboAreas,
                        // which reads cbProject.SelectedItem.
                        cbProject.SelectedIndex = cbProject.Items.IndexOf(cbProject.Items.FindByValue(t.Rows[0]["PROJECTID"].ToString()));
                        loadComboAreas();
                        cbArea.SelectedIndex = cbArea.Items.IndexOf(cbArea.Items.FindByValue(t.Rows[0]["AREAID"].ToString()));
                        
                        edTitle.Text = t.Rows[0]["TITLE"].ToString();
                        edDescription.Text = t.Rows[0]["DESCRIPTION"].ToString();
                        
                        cbPriority.SelectedIndex = cbPriority.Items.IndexOf(cbPriority.Items.FindByValue(t.Rows[0]["PRIORITYID"].ToString()));
                        cbJobType.SelectedIndex = cbJobType.Items.IndexOf(cbJobType.Items.FindByValue(t.Rows[0]["JOBTYPEID"].ToString()));
                        
                        cbStatus.SelectedIndex = cbStatus.Items.IndexOf(cbStatus.Items.FindByValue(t.Rows[0]["STATUSID"].ToString()));

                        // The assignee is matched by item text, not by value. OLDASSIGNEDUSERID
                        // becomes an empty string for a null column, which is what Save compares
                        // against cbUserID.SelectedItem.Text.
                        if (t.Rows[0]["ASSIGNEDUSERID"] == DBNull.Value)
                        {
                            cbUserID.SelectedIndex = -1;
                            ViewState["OLDASSIGNEDUSERID"] = "";
                        }
                        else
                        {
                            cbUserID.SelectedIndex = cbUserID.Items.IndexOf(cbUserID.Items.FindByText(t.Rows[0]["ASSIGNEDUSERID"].ToString()));
                            ViewState["OLDASSIGNEDUSERID"] = t.Rows[0]["ASSIGNEDUSERID"].ToString();
                        }
                        
                        // The stored value is read as yyyyMMdd: characters 6–7 are the day, 4–5
                        // the month and 0–3 the year, displayed as dd/MM/yyyy. A non-empty value
                        // shorter than 8 characters makes Substring throw.
                        if ((t.Rows[0]["EXPIRYDATE"] != DBNull.Value) && (t.Rows[0]["EXPIRYDATE"].ToString() != ""))
                            edExpiryDate.Text = t.Rows[0]["EXPIRYDATE"].ToString().Substring(6, 2) + "/" + t.Rows[0]["EXPIRYDATE"].ToString().Substring(4, 2) + "/" + t.Rows[0]["EXPIRYDATE"].ToString().Substring(0, 4);
                        
                        if (t.Rows[0]["OWNERNOTE"] != DBNull.Value)
                            edOwnerNote.Text = t.Rows[0]["OWNERNOTE"].ToString();
                        // Old owner, assignment date, priority and status go into ViewState. Save
                        // uses them to decide which columns keep their value and what the history
                        // row records.
                        if (t.Rows[0]["OWNERUSERID"] != DBNull.Value)
                            ViewState["OLDOWNERUSERID"] = t.Rows[0]["OWNERUSERID"];
                        else
                            ViewState["OLDOWNERUSERID"] = "";
                        
                        if (t.Rows[0]["ASSIGNMENTDATE"] != DBNull.Value)
                            ViewState["OLDASSIGNMENTDATE"] = t.Rows[0]["ASSIGNMENTDATE"];
                        else
                            ViewState["OLDASSIGNMENTDATE"] = "";

                        ViewState["OLDPRIORITYID"] = t.Rows[0]["PRIORITYID"].ToString();
                        ViewState["OLDSTATUSID"] = t.Rows[0]["STATUSID"].ToString();
                   
                        cbJobType.SelectedIndex = cbJobType.Items.IndexOf(cbJobType.Items.FindByValue(t.Rows[0]["JOBTYPEID"].ToString()));
                     
                        // Runs after the controls are filled, so the rights-based limits apply to
                        // the loaded page.
                        setButton(RightID);
                    }
                    finally
                    {
                        // Clears the table even if a control lookup threw, so the dataset does not
                        // carry stale rows.
                        dsData.Tables["JOBDETAIL"].Clear();
                    }
                }
                finally
                {
                    this.dbConn.Close();
                }
            }
    }

  #region Web Form Designer generated code
    /// <summary>
    /// InitializeComponent runs before base.OnInit, so the Load handler and button handlers are
    /// subscribed before those events can fire.
    /// </summary>
    protected override void OnInit(EventArgs e)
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
        this.cbProject.SelectedIndexChanged += new System.EventHandler(this.cbProject_SelectedIndexChanged);
        this.btSave.Click += new System.EventHandler(this.btSave_Click);
        this.btBack.Click += new System.EventHandler(this.btBack_Click);
        this.btDelete.ServerClick += new System.EventHandler(this.btDelete_ServerClick);
        // 
        // cmDataSelect
        // 
        this.cmDataSelect.Connection = this.dbConn;
        // 
        // cmDataInsert
        // 
        this.cmDataInsert.Connection = this.dbConn;
        // 
        // cmDataUpdate
        // 
        this.cmDataUpdate.Connection = this.dbConn;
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
        this.daData.UpdateCommand = this.cmDataUpdate;
        // 
        // dsData
        // 
        this.dsData.DataSetName = "dsData";
        this.dsData.Locale = new System.Globalization.CultureInfo("it-IT");
        this.Load += new System.EventHandler(this.Page_Load);
        ((System.ComponentModel.ISupportInitialize)(this.dsData)).EndInit();
  }
  #endregion

        /// <summary>
        /// Each request starts with the connection closed, so it is reopened here only to reload
        /// the areas for the newly chosen project.
        /// </summary>
        private void cbProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            TGeneral.dbOpenConnection(ref this.dbConn);

            try
            {
                loadComboAreas();
            }
            finally
            {
                this.dbConn.Close();
            }
        }

        /// <summary>
        /// Saves the edited job. Nothing is written unless page validation passes.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            // Each string holds an SQL fragment for the UPDATE. It is either a quoted literal or a
            // bare column name; a bare column name makes the column keep its current value.
            String CloseDate, LoginAssign, AssignmentDate, CloseNote, UserAssign, OwnerNote;
            TGeneral.TJobNotify stJobNotify;

            CloseDate = "";
            UserAssign = "";
            LoginAssign = "";
            AssignmentDate = "";
            CloseNote = "";
            OwnerNote = "";

            if (this.Page.IsValid == true)
            {
                TGeneral.dbOpenConnection(ref this.dbConn);

                try
                {

                // OleDb requires every command on a connection with an open transaction to have
                // its Transaction set, so all four adapter commands are enlisted before any query
                // runs.
                OleDbTransaction oleTrans = dbConn.BeginTransaction();
                try
                {
                    daData.SelectCommand.Transaction = oleTrans;
                    daData.InsertCommand.Transaction = oleTrans;
                    daData.DeleteCommand.Transaction = oleTrans;
                    daData.UpdateCommand.Transaction = oleTrans;
                    
                    // Each of the four handled status values sets all six fragments that the
                    // UPDATE below places after its equals signs.
                    switch (cbStatus.SelectedItem.Value)
                    {
                        case "1":
                            // Status 1: if the status did not change, the owner keeps its value.
                            // Otherwise the current user becomes owner. Assignee, assignment date,
                            // close date and close note are blanked.
                            if (ViewState["OLDSTATUSID"].ToString() == cbStatus.SelectedItem.Value)
                                LoginAssign = " owneruserid "; // ereditiert
                            else
                                LoginAssign = "'" + stUser.UserID.Replace("'", "''") + "'";
                            
                            UserAssign = "''";
                            AssignmentDate = "''";
                            CloseDate = "''";
                            CloseNote = "''";
                            OwnerNote = "'" + edOwnerNote.Text.Replace("'", "''") + "'";
                            
                            break;

                        // Status 2: the assignee comes from the dropdown. If it is the same person
                        // as before, the assignment date, owner and owner note are kept. Otherwise
                        // the record is stamped with the time and the current user, and a JA
                        // notification is queued for the new assignee.
                        case "2":
                            UserAssign = "'" + cbUserID.SelectedItem.Text.Replace("'", "''") + "'";

                            if (cbUserID.SelectedItem.Text == ViewState["OLDASSIGNEDUSERID"].ToString())
                            {
                                AssignmentDate = " assignmentdate "; // ereditiert
                                LoginAssign = " owneruserid "; // ereditiert
                                OwnerNote = " ownernote "; // ereditiert
                            }
                            else
                            {
                                // The timestamp is 14 digits in yyyyMMddHHmmss form, the same
                                // format used for the close date and history change date.
                                AssignmentDate = "'" + DateTime.Now.ToString("yyyyMMddHHmmss")  + "'";
                                LoginAssign = "'" + stUser.UserID.Replace("'", "''") + "'";
                                OwnerNote = "'" + edOwnerNote.Text.Replace("'", "''") + "'";
                                
                                stJobNotify.JobID = ViewState["JOBID"].ToString();
                                stJobNotify.Title = edTitle.Text;
                                stJobNotify.Project = cbProject.SelectedItem.Text;
                                stJobNotify.Area = cbArea.SelectedItem.Text;
                                stJobNotify.Description = edDescription.Text;
                                stJobNotify.ExpiryDate = edExpiryDate.Text;
                                stJobNotify.Priority = cbPriority.SelectedItem.Text;
                                stJobNotify.Type = cbJobType.SelectedItem.Text;
                                TGeneral.insertJobNotify("JA", cbUserID.SelectedItem.Text, stJobNotify, ref daData);
                                
                                // Notifico all'utente al quale è stata revocata l'assegnazione
                                if (ViewState["OLDASSIGNEDUSERID"].ToString() != "" && ViewState["OLDASSIGNEDUSERID"].ToString() != stUser.UserID)
                                {
                                    stJobNotify.JobID = ViewState["JOBID"].ToString();
                                    stJobNotify.Title = edTitle.Text;
                                    stJobNotify.Project = cbProject.SelectedItem.Text;
                                    stJobNotify.Area = cbArea.SelectedItem.Text;
                                    stJobNotify.Description = edDescription.Text;
                                    stJobNotify.ExpiryDate = edExpiryDate.Text;
                                    stJobNotify.Priority = cbPriority.SelectedItem.Text;
                                    stJobNotify.Type = cbJobType.SelectedItem.Text;
                                    TGeneral.insertJobNotify("JR", ViewState["OLDASSIGNEDUSERID"].ToString(), stJobNotify, ref daData);            
                                }
                            }

                            CloseDate = "''";
                            CloseNote = "''";
                            break;

                        // Status 3: keeps the assignee and assignment date, and records the
                        // current user as owner together with the typed owner note.
                        case "3":
                            UserAssign = " assigneduserid ";
                            AssignmentDate = " assignmentdate ";
                            LoginAssign = "'" + stUser.UserID.Replace("'", "''") + "'";
                            OwnerNote = "'" + edOwnerNote.Text.Replace("'", "''") + "'";
                            
                            CloseDate = "''";
                            CloseNote = "''";
                            break;

                        // Status 4: handles the assignee the same way as status 2 but sends no
                        // assignment notifications. It also stamps the close date, stores the
                        // close note, and sends a JC notification to the old owner.
                        case "4":

                            if (cbUserID.SelectedItem.Text == ViewState["OLDASSIGNEDUSERID"].ToString())
                            {
                                AssignmentDate = " assignmentdate "; // ereditiert
                                UserAssign = " assigneduserid "; // ereditiert
                                LoginAssign = " owneruserid "; // ereditiert
                                OwnerNote = " ownernote "; // ereditiert
                            }
                            else
                            {
                                AssignmentDate = "'" + DateTime.Now.ToString("yyyyMMddHHmmss") + "'";
                                UserAssign = "'" + cbUserID.SelectedItem.Text.Replace("'", "''") + "'";
                                LoginAssign = "'" + stUser.UserID.Replace("'", "''") + "'";
                                OwnerNote = "'" + edOwnerNote.Text.Replace("'", "''") + "'";
                            }

                            CloseDate = "'" + DateTime.Now.ToString("yyyyMMddHHmmss") + "'";
                            CloseNote = "'" + edCloseNote.Text.Replace("'", "''") + "'";
                            
                            stJobNotify.JobID = ViewState["JOBID"].ToString();
                            stJobNotify.Title = edTitle.Text;
                            stJobNotify.Project = cbProject.SelectedItem.Text;
                            stJobNotify.Area = cbArea.SelectedItem.Text;
                            stJobNotify.Description = edDescription.Text;
                            stJobNotify.ExpiryDate = edExpiryDate.Text;
                            stJobNotify.Priority = cbPriority.SelectedItem.Text;
                            stJobNotify.Type = cbJobType.SelectedItem.Text;
                            TGeneral.insertJobNotify("JC", ViewState["OLDOWNERUSERID"].ToString(), stJobNotify, ref daData);
                            break;
                    }
                    
                    // && binds tighter than ||, so an assignee change counts only when the new
                    // status is not 1. Any change of owner, priority or status also triggers a
                    // history row. An owner different from the current user always triggers one.
                    if ((ViewState["OLDOWNERUSERID"].ToString() != stUser.UserID) || 
                        (ViewState["OLDASSIGNEDUSERID"].ToString() != cbUserID.SelectedItem.Text) && (cbStatus.SelectedItem.Value != "1") ||
                        (ViewState["OLDPRIORITYID"].ToString() != cbPriority.SelectedItem.Value) ||
                        (ViewState["OLDSTATUSID"].ToString() != cbStatus.SelectedItem.Value))
                    {
                        // The next history number is MAX plus one, or 1 when the job has no
                        // history yet (MAX returns DBNull). For example, with rows 1–3 the new row
                        // gets 4. This read runs inside the transaction.
                        daData.SelectCommand.CommandText = "SELECT MAX(historyid) FROM bb_jobhistory WHERE jobid = " + ViewState["JOBID"].ToString();
                        Object oResp = daData.SelectCommand.ExecuteScalar();
                        int HistoryID;

                        if (oResp == DBNull.Value)
                            HistoryID = 1;
                        else
                            HistoryID = Convert.ToInt32(oResp) + 1;

                        // The history row records the values as they were before this save, plus
                        // the time of the change.
                        daData.InsertCommand.CommandText = "INSERT INTO bb_jobhistory (jobid, historyid, owneruserid, assigneduserid, statusid, priorityid, assignmentdate, changedate) VALUES (" + ViewState["JOBID"].ToString() + ", " + HistoryID.ToString() + ", '" + ViewState["OLDOWNERUSERID"].ToString().Replace("'", "''") + "', '" + ViewState["OLDASSIGNEDUSERID"].ToString().Replace("'", "''") + "', '" + ViewState["OLDSTATUSID"].ToString() + "', '" + ViewState["OLDPRIORITYID"].ToString() + "', '" + ViewState["OLDASSIGNMENTDATE"].ToString() + "', '" + DateTime.Now.ToString("yyyyMMddHHmmss") + "')";
                        daData.InsertCommand.ExecuteNonQuery();
                    }


                    // projectid and areaid are written unquoted, while status, job type and
                    // priority are written as quoted strings. The statement ends with a comma
                    // because more assignments follow.
                    daData.UpdateCommand.CommandText = "UPDATE bb_job SET title = '" + edTitle.Text.Replace("'", "''") + "', description = '" + edDescription.Text.Replace("'", "''") + "', projectid = " + cbProject.SelectedItem.Value + ", areaid = " + cbArea.SelectedItem.Value + ", statusid = '" + cbStatus.SelectedItem.Value + "', jobtypeid = '" + cbJobType.SelectedItem.Value + "', priorityid = '" + cbPriority.SelectedItem.Value + "', ";
                    
                    // Input is read as dd/MM/yyyy: characters 6–9 are the year, 3–4 the month and
                    // 0–1 the day, stored as yyyyMMdd. An empty box leaves expirydate unchanged.
                    // Non-empty input shorter than 10 characters makes Substring throw.
                    if (edExpiryDate.Text != "")
                        daData.UpdateCommand.CommandText = daData.UpdateCommand.CommandText + "expirydate = '" + (edExpiryDate.Text.Substring(6, 4) + edExpiryDate.Text.Substring(3, 2) + edExpiryDate.Text.Substring(0, 2)).Replace("'", "''") + "', ";
                
                    // The status fragments are pasted as they are, so a bare column name here
                    // keeps that column's current value.
                    daData.UpdateCommand.CommandText = daData.UpdateCommand.CommandText + "owneruserid = " + LoginAssign + ", ownernote = " + OwnerNote + ", assigneduserid = " + UserAssign + ", closenote = " + CloseNote + ", closedate = " + CloseDate + ", assignmentdate = " + AssignmentDate + " WHERE jobid = " + ViewState["JOBID"].ToString();
                    daData.UpdateCommand.ExecuteNonQuery();

                    // Commits only after the history insert and the update have both succeeded.
                    oleTrans.Commit();
                }
                catch
                {
                    // Any failure rolls back the history row and the update, then rethrows so the
                    // caller sees the original exception.
                    oleTrans.Rollback();
                    throw;
                }
                    
                // Server.Transfer runs after Commit and outside the rollback block. The
                // ThreadAbortException it raises therefore cannot undo the save, and the outer
                // finally still closes the connection.
                if (ViewState["FROM"].ToString() == "JL")
                    Server.Transfer("JobsList.aspx");
                else
                    Server.Transfer("JobView.aspx");
                }
                finally
                {
                    this.dbConn.Close();
                }
            }
            else
                TGeneral.registerErrorScript(this.Page);
        }

        /// <summary>
        /// Deletes the job row with a single statement, without a transaction or a history row.
        /// Only users with right 0 can see this button (see setButton).
        /// </summary>
        private void btDelete_ServerClick(object sender, EventArgs e)
        {
            TGeneral.dbOpenConnection(ref this.dbConn);
            
            try
            {
                daData.DeleteCommand.CommandText = "DELETE FROM bb_job WHERE jobid = " + ViewState["JOBID"].ToString();
                daData.DeleteCommand.ExecuteNonQuery();
                // The transfer happens inside try, so the finally block closes the connection even
                // as the request is aborted.
                Server.Transfer("JobsList.aspx");
            }
            finally
            {
                this.dbConn.Close();
            }
        }

        /// <summary>
        /// Returns to whichever page opened the editor, as recorded in FROM on the first load.
        /// </summary>
        private void btBack_Click(object sender, EventArgs e)
        {
            if (ViewState["FROM"].ToString() == "JL")
                Server.Transfer("JobsList.aspx");
            else
                Server.Transfer("JobView.aspx");
        }

        /// <summary>
        /// Needs an open connection and a set JOBID. It fills projects, job types, priorities,
        /// users and statuses in order, binding each list while its table still holds rows.
        /// </summary>
        private void loadCombo(String ARightID)
        {
            // Lists only projects where the user's right is 0 or 1.
            daData.SelectCommand.CommandText = "SELECT p.projectid, name FROM bb_project p, bb_userproject up WHERE up.userid = '" + stUser.UserID.Replace("'", "''") + "' AND p.projectid = up.projectid AND up.rightid IN ('0', '1')";
            daData.Fill(dsData, "PROJECTSLIST");

            try
            {
                cbProject.DataBind();
            }
            finally
            {
                dsData.Tables["PROJECTSLIST"].Clear();
            }
            
            daData.SelectCommand.CommandText = "SELECT * FROM bb_jobtype";
            daData.Fill(dsData, "JOBTYPE");
            try
            {
                cbJobType.DataBind();
            }
            finally
            {
                dsData.Tables["JOBTYPE"].Clear();
            }

            daData.SelectCommand.CommandText = "SELECT * FROM bb_priority";
            daData.Fill(dsData, "PRIORITYLIST");
            try
            {
                cbPriority.DataBind();
            }
            finally
            {
                dsData.Tables["PRIORITYLIST"].Clear();
            }

            // With right 0, the assignee list holds every user with right 0 or 1 on the job's
            // project. Any other right limits it to the current user.
            if (ARightID == "0")
                daData.SelectCommand.CommandText = "SELECT up.userid FROM bb_userproject up, bb_job j WHERE jobid = " + ViewState["JOBID"].ToString() + " AND j.projectid = up.projectid AND up.rightid IN ('0', '1') ";
            else
                daData.SelectCommand.CommandText = "SELECT userid FROM bb_user WHERE userid = '" + stUser.UserID.Replace("'", "''") + "'";
            daData.Fill(dsData, "USERSLIST");
            try
            {
                cbUserID.DataBind();
            }
            finally
            {
                dsData.Tables["USERSLIST"].Clear();
            }

            // Right 0 sees every status. Other rights may only choose status 2 or 4.
            if (ARightID == "0")
                daData.SelectCommand.CommandText = "SELECT * FROM bb_status";
            else
                daData.SelectCommand.CommandText = "SELECT * FROM bb_status WHERE statusid IN('2', '4')";
            daData.Fill(dsData, "STATUSLIST");
            try
            {
                cbStatus.DataBind();
            }
            finally
            {
                dsData.Tables["STATUSLIST"].Clear();
            }
        }

        /// <summary>
        /// Needs an open connection and a selected project. If cbProject has no selected item,
        /// SelectedItem is null and this throws.
        /// </summary>
        private void loadComboAreas()
        {
            daData.SelectCommand.CommandText = "SELECT areaid, name FROM bb_area WHERE projectid = " + cbProject.SelectedItem.Value;
            daData.Fill(dsData, "AREASLIST");
            try
            {
                cbArea.DataBind();
            }
            finally
            {
                dsData.Tables["AREASLIST"].Clear();
            }
        }

        /// <summary>
        /// Runs only on the first load, before any job id is taken from the calling page.
        /// </summary>
        private void checkInput()
        {
            // Controlla che gli argomenti passati alla pagina siano corretti             
            if ((TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "JOBSLIST.ASPX") && (TGeneral.getPageName(Request.Url.AbsolutePath).ToUpper() != "JOBVIEW.ASPX"))
                throw new TGeneral.ESecurityError();
        }

        // Rende readonly i campi non modificabili
        private void setButton(String ARightID)
        {
            // Any right other than 0 hides the delete button and locks the owner note. Right 0
            // leaves both controls as they are.
            if (ARightID != "0")
            {
                btDelete.Visible = false;
                edOwnerNote.Enabled = false;
            }
        }
    }
}
