/*
 * Sets up the application's folders and each session's state, sends requests that lack a logged
 * session to the log-in page, and records unhandled errors in the database. Application_Error
 * writes one bb_error row under an ID taken as MAX+1 while the application lock is held. It then
 * writes one bb_errorvalues row per captured value through insertErrorValue, all on one command
 * whose parameters are reset for each row.
 */
using System;
using System.Configuration;
using System.Data.OleDb;
using System.IO;
using System.Web;
using System.Web.UI;

namespace BugBye
{
	/// <summary>
	/// The application: folders at start, the session's structures, the log-in check and the error log.
	/// </summary>
	public class TGlobal : HttpApplication
	{
		protected void Application_Start(object sender, EventArgs e)
		{
			string vBackupDir = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["BACKUPDIR"]));
			string vExportDir = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["EXPORTDIR"]));
			Directory.CreateDirectory(vBackupDir);
			Directory.CreateDirectory(vExportDir);
			// Both paths are relative to the application root and are created if absent; the
			// backup folder is kept without a trailing separator and the export folder with one,
			// so callers join them differently.
			Application["BACKUPDIR"] = vBackupDir.TrimEnd(Path.DirectorySeparatorChar);
			Application["EXPORTDIR"] = vExportDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		protected void Session_Start(object sender, EventArgs e)
		{
			// The search fields are structs, so a page that reads one from Session gets a boxed
			// copy and must store it back for its changes to persist.
			Session["USER"] = new TGeneral.TUser();
			Session["JOBSEARCHFIELD"] = new TGeneral.TJobSearchField();
			Session["PROJECTSEARCHFIELD"] = new TGeneral.TProjectSearchField();
			Session["REQUESTSEARCHFIELD"] = new TGeneral.TRequestSearchField();
			Session["TODOSEARCHFIELD"] = new TGeneral.TToDoSearchField();
			Session["USERSEARCHFIELD"] = new TGeneral.TUserSearchField();
			Session["ERRORSEARCHFIELD"] = new TGeneral.TErrorSearchField();
		}

		// Every page but the log-in needs a logged session.
		protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
		{
			// Handlers that are not pages, and requests without session state, pass through
			// unchecked.
			if (Context.Handler is Page && !(Context.Handler is TDefault) && Context.Session != null && Session["LOGGED"] == null)
				Response.Redirect("default.aspx");
		}

		protected void Application_Error(object sender, EventArgs e)
		{
			Exception vError = Server.GetLastError();
			// Unwraps the HttpUnhandledException that ASP.NET puts around a page's exception;
			// HttpExceptions themselves are not logged.
			while (vError is HttpUnhandledException && vError.InnerException != null)
				vError = vError.InnerException;
			if (vError == null || vError is HttpException)
				return;

			OleDbConnection vConn = new OleDbConnection();
			TGeneral.dbOpenConnection(ref vConn);
			try
			{
				OleDbCommand vCommand = new OleDbCommand("", vConn);
				int vErrorID;
				// The lock keeps two errors in this application from reading the same MAX and
				// inserting the same ID; an empty table gives DBNull and so ID 1.
				Application.Lock();
				try
				{
					vCommand.CommandText = "SELECT MAX(errorid) FROM bb_error";
					object vMax = vCommand.ExecuteScalar();
					vErrorID = vMax == DBNull.Value ? 1 : Convert.ToInt32(vMax) + 1;

					string vUserID = "";
					if (Context.Session != null && Session["USER"] != null)
						vUserID = ((TGeneral.TUser)Session["USER"]).UserID;
					vCommand.CommandText = "INSERT INTO bb_error (errorid, errordate, userid, page, message) VALUES (?, ?, ?, ?, ?)";
					vCommand.Parameters.Add(new OleDbParameter("@errorid", vErrorID));
					vCommand.Parameters.Add(new OleDbParameter("@errordate", DateTime.Now.ToString("yyyyMMddHHmmss")));
					// A new session's TUser has a null UserID, which is stored as an empty string.
					vCommand.Parameters.Add(new OleDbParameter("@userid", vUserID ?? ""));
					vCommand.Parameters.Add(new OleDbParameter("@page", Request.FilePath));
					vCommand.Parameters.Add(new OleDbParameter("@message", vError.GetType().Name + ": " + vError.Message));
					vCommand.ExecuteNonQuery();
				}
				finally
				{
					Application.UnLock();
				}

				int vValueID = 0;
				vCommand.CommandText = "INSERT INTO bb_errorvalues (errorid, valueid, name, value) VALUES (?, ?, ?, ?)";
				// Value IDs run from 1 in this order: the stack trace, then each query key, then
				// each form key, hidden fields such as __VIEWSTATE included; one query key and two
				// form fields give IDs 1 to 4.
				insertErrorValue(vCommand, vErrorID, ++vValueID, "STACKTRACE", vError.StackTrace);
				foreach (string vKey in Request.QueryString.AllKeys)
					insertErrorValue(vCommand, vErrorID, ++vValueID, "QUERY " + vKey, Request.QueryString[vKey]);
				foreach (string vKey in Request.Form.AllKeys)
					insertErrorValue(vCommand, vErrorID, ++vValueID, "FORM " + vKey, Request.Form[vKey]);
			}
			finally
			{
				vConn.Close();
			}
		}

		private void insertErrorValue(OleDbCommand ACommand, int AErrorID, int AValueID, string AName, string AValue)
		{
			// Clearing is needed because the command still holds the previous row's parameters; on
			// the first call these are the five from the bb_error insert.
			ACommand.Parameters.Clear();
			ACommand.Parameters.Add(new OleDbParameter("@errorid", AErrorID));
			ACommand.Parameters.Add(new OleDbParameter("@valueid", AValueID));
			ACommand.Parameters.Add(new OleDbParameter("@name", AName));
			ACommand.Parameters.Add(new OleDbParameter("@value", AValue ?? ""));
			ACommand.ExecuteNonQuery();
		}
	}
}
