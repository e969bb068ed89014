/*
 * Holds the value types kept in Session and the helpers the pages share. These open the configured
 * database connection, read the requested page name for the flow checks, validate and format
 * dates, report validator failures in an alert, and send notification e-mails. The two notify
 * methods build a subject and body and pass them to sendNotify. sendNotify looks up the user's
 * address and the matching preference column, and sends mail only when that column holds Y.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Net.Mail;
using System.Web;
using System.Web.UI;

namespace BugBye
{
	/// <summary>
	/// Types and helpers shared by every page.
	/// </summary>
	public class TGeneral
	{
		public struct TUser
		{
			public string UserID;
			public string Administrator;
		}

		public struct TJobSearchField
		{
			public bool Search;
			public int PageNumber;
			public string ProjectID, JobTypeID, StatusID, PriorityID, Title;
			public string InsertDateRangeType, InsertDateFrom, InsertDateTo;
			public string AssignmentDateRangeType, AssignmentDateFrom, AssignmentDateTo;
			public string CloseDateRangeType, CloseDateFrom, CloseDateTo;
			public string ExpiryDateRangeType, ExpiryDateFrom, ExpiryDateTo;
			public string InsertUser, AssignedByUser, AssignedToUser;
			public string SortExpressions, SortOrder;
		}

		public struct TProjectSearchField
		{
			public bool Search;
			public int PageNumber;
			public string Name, LevelID, CreationDateRangeType, CreationDateFrom, CreationDateTo;
			public string SortExpressions, SortOrder;
		}

		public struct TRequestSearchField
		{
			public bool Search;
			public int PageNumber;
			public string LevelID, ProjectID, JobTypeID, StatusID, Title;
			public string SortExpressions, SortOrder;
		}

		public struct TToDoSearchField
		{
			public bool Search;
			public int PageNumber;
			public string ProjectID, StatusID, Title;
			public string SortExpressions, SortOrder;
		}

		public struct TUserSearchField
		{
			public bool Search;
			public int PageNumber;
			public string UserID, Name, Level;
			public string SortExpressions, SortOrder;
		}

		public struct TErrorSearchField
		{
			public bool Search;
			public int PageNumber;
			public string DateRangeType, DateFrom, DateTo;
			public string SortExpressions, SortOrder;
		}

		public struct TJobNotify
		{
			public string JobID, Title, Project, Area, Description, ExpiryDate, Priority, Type;
		}

		public struct TProjectNotify
		{
			public string Project, NewRightID, OldRightID;
		}

		/// <summary>
		/// Neither exception derives from HttpException, so Application_Error logs both.
		/// </summary>
		public class ESecurityError : Exception
		{
			public ESecurityError() : base("Security error: the page was not opened from its own flow") { }
		}

		public class EInputError : Exception
		{
			public EInputError() : base("Input error: the page was opened with invalid arguments") { }
		}

		public static void dbOpenConnection(ref OleDbConnection AConn)
		{
			// The caller owns the opened connection and must close it, as every page shown does in
			// a finally block.
			AConn.ConnectionString = ConfigurationManager.AppSettings["CONNECTIONSTRING"];
			AConn.Open();
		}

		public static OleDbDataReader getReader(string ASql, ref OleDbConnection AConn)
		{
			// The command is never disposed here; the caller closes the reader, and AConn must
			// already be open.
			OleDbCommand vCommand = new OleDbCommand(ASql, AConn);
			return vCommand.ExecuteReader();
		}

		/// <summary>
		/// The file name of the page the browser asked for. After Server.Transfer Mono moves the URL
		/// to the target page, so the requested page is read from FilePath.
		/// </summary>
		public static string getPageName(string APath)
		{
			// The argument is ignored whenever a request context exists. For example,
			// /app/ErrorsList.aspx gives ErrorsList.aspx, and a path without a '/' comes back
			// whole, since LastIndexOf gives -1.
			if (HttpContext.Current != null)
				APath = HttpContext.Current.Request.FilePath;
			return APath.Substring(APath.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// A chosen range (A after, B before, W within) reads its From date, and W its To date too, as
		/// dd/mm/yyyy.
		/// </summary>
		public static bool isDateRange(System.Web.UI.WebControls.DropDownList ARange, System.Web.UI.WebControls.TextBox AFrom, System.Web.UI.WebControls.TextBox ATo)
		{
			// An empty selection means no range and always passes. The pattern checks only the
			// shape of the text, so 99/99/9999 passes too.
			return ARange.SelectedItem.Value == "" || (System.Text.RegularExpressions.Regex.IsMatch(AFrom.Text, "^\\d{2}/\\d{2}/\\d{4}$")
				&& (ARange.SelectedItem.Value != "W" || System.Text.RegularExpressions.Regex.IsMatch(ATo.Text, "^\\d{2}/\\d{2}/\\d{4}$")));
		}

		public static string formatDate(string ADate, bool ALongFormat)
		{
			// Only the first 8 characters, read as yyyyMMdd, are used, and any other text throws
			// FormatException. The invariant culture gives English month names, written in full in
			// the long format.
			DateTime vDate = DateTime.ParseExact(ADate.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
			return vDate.ToString(ALongFormat ? "dd MMMM yyyy" : "dd MMM yyyy", CultureInfo.InvariantCulture);
		}

		public static string formatDate(string ADate, string ATime, bool ALongFormat)
		{
			// ATime is HHmmss, so 093005 becomes 09:30:05.
			return formatDate(ADate, ALongFormat) + " " + ATime.Substring(0, 2) + ":" + ATime.Substring(2, 2) + ":" + ATime.Substring(4, 2);
		}

		public static void registerErrorScript(Page APage)
		{
			string vMessages = "";
			foreach (IValidator vValidator in APage.Validators)
				if (!vValidator.IsValid)
					vMessages += vValidator.ErrorMessage.Replace("\\", "\\\\").Replace("'", "\\'") + "\\n";
			// All failures go into one alert under the key ERROR, which is registered only once
			// per page type.
			APage.ClientScript.RegisterStartupScript(APage.GetType(), "ERROR", "<script>alert('" + vMessages + "');</script>");
		}

		/// <summary>
		/// Sends the job e-mail of the type (JA assigned, JR assignment removed, JC own job closed)
		/// when the user asked for it.
		/// </summary>
		public static void insertJobNotify(string AType, string AUserID, TJobNotify ANotify, ref OleDbDataAdapter AAdapter)
		{
			// Any type other than JA or JR gets the closed subject.
			string vSubject = (AType == "JA" ? "Job assigned to you" : AType == "JR" ? "Job no longer assigned to you" : "Job closed")
				+ ": #" + ANotify.JobID + " " + ANotify.Title;
			string vBody = "Job: " + ANotify.JobID + " - " + ANotify.Title + "\nProject: " + ANotify.Project + "\nArea: " + ANotify.Area
				+ "\nType: " + ANotify.Type + "\nPriority: " + ANotify.Priority + "\nExpiry date: " + ANotify.ExpiryDate
				+ "\nDescription: " + ANotify.Description;
			// Only the adapter's SelectCommand is used, on its open connection; sendNotify
			// overwrites its text and clears its parameters.
			sendNotify(AType, AUserID, vSubject, vBody, AAdapter.SelectCommand);
		}

		/// <summary>
		/// Sends the project e-mail of the type (PA added, PC right changed, PR removed) when the user
		/// asked for it.
		/// </summary>
		public static void InsertProjectNotify(string AType, string AUserID, TProjectNotify ANotify, ref OleDbDataAdapter AAdapter)
		{
			string vSubject = (AType == "PA" ? "Added to project" : AType == "PC" ? "Right changed in project" : "Removed from project")
				+ ": " + ANotify.Project;
			string vBody = "Project: " + ANotify.Project + "\nOld right: " + ANotify.OldRightID + "\nNew right: " + ANotify.NewRightID;
			sendNotify(AType, AUserID, vSubject, vBody, AAdapter.SelectCommand);
		}

		private static void sendNotify(string AType, string AUserID, string ASubject, string ABody, OleDbCommand ACommand)
		{
			string vFlag, vEmail = "", vWanted = "";

			// The column name joined into the SQL comes only from these literals; PR and any
			// unknown type fall to the last one.
			switch (AType)
			{
				case "JA": vFlag = "notifyassjob"; break;
				case "JR": vFlag = "notifyremjob"; break;
				case "JC": vFlag = "notifyownjobclosed"; break;
				case "PA": vFlag = "notifyaddproject"; break;
				case "PC": vFlag = "notifychgproject"; break;
				default: vFlag = "notifyremproject"; break;
			}
			ACommand.CommandText = "SELECT email, " + vFlag + " FROM bb_user WHERE userid = ?";
			ACommand.Parameters.Clear();
			ACommand.Parameters.Add(new OleDbParameter("@userid", AUserID));
			OleDbDataReader vReader = ACommand.ExecuteReader();
			try
			{
				// An unknown user leaves both values empty, so no mail is sent.
				if (vReader.Read())
				{
					vEmail = vReader["EMAIL"].ToString();
					vWanted = vReader[vFlag].ToString();
				}
			}
			finally
			{
				vReader.Close();
				// Leaves the borrowed command without parameters for its next use.
				ACommand.Parameters.Clear();
			}

			if (vWanted == "Y" && vEmail != "")
			{
				// SMTPPORT must be a number in the configuration, or int.Parse throws.
				SmtpClient vClient = new SmtpClient(ConfigurationManager.AppSettings["SMTPSERVER"], int.Parse(ConfigurationManager.AppSettings["SMTPPORT"]));
				vClient.Send(ConfigurationManager.AppSettings["MAILFROM"], vEmail, ASubject, ABody);
			}
		}
	}
}
