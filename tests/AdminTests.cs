/*
 * End-to-end tests of the user administration, error log and backup/restore pages: each test
 * drives the running site through Browser and then checks the tables directly through Db. Every
 * test seeds its own users, projects and jobs with generated IDs, so reruns against the same
 * database don't collide. Each page is fetched and then posted back with its whole form, so a
 * later post carries the view state of the page it was built from. Tests run one at a time, as set
 * by the assembly attribute in Browser.cs.
 */
using System.Xml.Linq;
using Xunit;

public class AdminTests
{
	/// <summary>
	/// Posts the user list's search with the user ID filled in, so the row for that user is on the
	/// returned page and Link can find its View or Edit link.
	/// </summary>
	private static WebPage Users(Browser ABrowser, string AUserID)
	{
		return ABrowser.Post(ABrowser.Get("UsersList.aspx"), new() { ["edUserID"] = AUserID }, "btSearch");
	}

	[Fact]
	public void CreateUserRefusesDuplicateAndLogsInWithThePassword()
	{
		Browser vBrowser = Browser.LogIn();
		// Ticks modulo 1000000 gives an ID such as "NEW123456" that differs between runs, so the
		// first save doesn't hit the duplicate check left by an earlier run.
		string vUserID = "NEW" + DateTime.Now.Ticks % 1000000;
		WebPage vList = vBrowser.Get("UsersList.aspx");
		Assert.Contains("<option value=\"\">&lt;All&gt;</option>", vList.Html);
		// btCreate opens an empty edit form; vEdit is reused for all three saves below, so each
		// save starts from that same empty form state.
		WebPage vEdit = vBrowser.Post(vList, new(), "btCreate");
		// Passwords "a" and "b" must be refused with an alert and nothing stored, which is why the
		// next save of the same ID succeeds.
		Assert.Contains("alert('The two passwords differ", vBrowser.Post(vEdit, new() { ["edUserID"] = vUserID, ["edName"] = "New", ["edPassword"] = "a", ["edConfirmPassword"] = "b" }, "btSave").Html);
		// The ID goes in lower case while later queries look it up by the upper-case ID. Posting
		// clNotify$4 ticks one box of the notification list, and the two asserts expect only
		// notifyassjob to become Y.
		vBrowser.Post(vEdit, new() { ["edUserID"] = vUserID.ToLower(), ["edName"] = "New user", ["edPassword"] = "secret", ["edConfirmPassword"] = "secret", ["edEmail"] = "new@example.com", ["clNotify$4"] = "Job assigned" }, "btSave");
		Assert.Equal("Y", Db.Scalar("SELECT notifyassjob FROM bb_user WHERE userid = ?", vUserID));
		Assert.Equal("N", Db.Scalar("SELECT notifyremjob FROM bb_user WHERE userid = ?", vUserID));

		// Re-posting the create form with the existing ID must report a duplicate and leave the
		// stored name unchanged.
		WebPage vAgain = vBrowser.Post(vEdit, new() { ["edUserID"] = vUserID, ["edName"] = "Impostor", ["edPassword"] = "x", ["edConfirmPassword"] = "x" }, "btSave");
		Assert.Contains("The user ID already exists", vAgain.Html);
		Assert.Equal("New user", Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vUserID));
		// LogIn asserts that it lands on frame.htm, so this line fails the test unless "secret"
		// was stored as the password.
		Browser.LogIn(vUserID, "secret");

		vList = Users(vBrowser, vUserID);
		// Link returns "target|argument" from the row holding the user ID, and Post sends these as
		// __EVENTTARGET and __EVENTARGUMENT.
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vUserID, "View"));
		Assert.Contains("new@example.com", vView.Html);
	}

	[Fact]
	public void DeleteUnassignsOpenJobsAndSparesAdminAndOneself()
	{
		string vGone = Db.User("GONE");
		// Project takes user and right in pairs: ADMIN gets "0" and the user to be deleted gets
		// "1". The job has status "2" and is assigned to that user.
		int vProject = Db.Project("Deletion project", "ADMIN", "0", vGone, "1");
		int vJob = Db.Job(vProject, "Orphan job", "2", "ADMIN", "ADMIN", vGone);
		Browser vBrowser = Browser.LogIn();
		WebPage vList = Users(vBrowser, "ADMIN");
		// The admin's own edit page must not offer a delete button.
		Assert.DoesNotContain("id=\"btDelete\"", vBrowser.Post(vList, new(), Browser.Link(vList, "ADMIN", "Edit")).Html);

		vList = Users(vBrowser, vGone);
		WebPage vEdit = vBrowser.Post(vList, new(), Browser.Link(vList, vGone, "Edit"));
		vBrowser.Post(vEdit, new(), "btDelete");
		Assert.Null(Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vGone));
		Assert.Null(Db.Scalar("SELECT rightid FROM bb_userproject WHERE userid = ?", vGone));
		// After the delete, the job is expected back at status "1" with a NULL assignee. Scalar
		// gives DBNull for a NULL column but null for no row, hence Assert.Equal here and
		// Assert.Null above.
		Assert.Equal("1", Db.Scalar("SELECT statusid FROM bb_job WHERE jobid = ?", vJob));
		Assert.Equal(DBNull.Value, Db.Scalar("SELECT assigneduserid FROM bb_job WHERE jobid = ?", vJob));
	}

	[Fact]
	public void PlainUserEditsOwnDataButNotOthers()
	{
		string vUser = Db.User("SELF");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		// With no user ID given, the edit page is expected to open on the logged-in user's own
		// record.
		WebPage vEdit = vBrowser.Get("UserEdit.aspx");
		Assert.Contains(vUser, vEdit.Html);
		Assert.DoesNotMatch("(?i)value=\"pw\"", vEdit.Html);
		// Only edPassword changes; the confirm field keeps its rendered value, so the two differ
		// and the save must be refused.
		Assert.Contains("alert('The two passwords differ", vBrowser.Post(vEdit, new() { ["edPassword"] = "pw3" }, "btSave").Html);
		Assert.DoesNotContain("id=\"btBack\"", vEdit.Html);
		Assert.DoesNotContain("id=\"btDelete\"", vEdit.Html);
		Assert.DoesNotContain("id=\"chAdministrator\"", vEdit.Html);
		// The password save must not echo the new password back into any value attribute, which is
		// checked case-insensitively.
		vEdit = vBrowser.Post(vEdit, new() { ["edPassword"] = "pw2", ["edConfirmPassword"] = "pw2" }, "btSave");
		Assert.DoesNotMatch("(?i)value=\"pw2\"", vEdit.Html);
		// This post is built from the page the password save returned, so its password fields are
		// blank; the login with "pw2" below checks that the rename kept the password.
		vBrowser.Post(vEdit, new() { ["edName"] = "Renamed self" }, "btSave");
		Assert.Equal("Renamed self", Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vUser));
		Browser.LogIn(vUser, "pw2");
		// A plain user asking for admin lists is expected to get a server error status rather than
		// a page.
		Assert.Equal(500, vBrowser.Get("UsersList.aspx").Status);
		Assert.Equal(500, vBrowser.Get("ErrorsList.aspx").Status);
	}

	[Fact]
	public void ErrorIsRecordedListedAndViewed()
	{
		Browser vBrowser = Browser.LogIn();
		string vMark = Db.User("ERR");
		WebPage vUsers = Users(vBrowser, vMark);
		// The row is deleted after the list was rendered, so clicking Edit fails. The site must
		// answer 500 and record the error with the posted form values, the user, the page and the
		// stack trace.
		Db.Run("DELETE FROM bb_user WHERE userid = ?", vMark);
		Assert.Equal(500, vBrowser.Post(vUsers, new(), Browser.Link(vUsers, vMark, "Edit")).Status);
		// The error is located through its logged form value, which is unique because the user ID
		// is generated.
		object vErrorID = Db.Scalar("SELECT errorid FROM bb_errorvalues WHERE name = 'FORM edUserID' AND value = ?", vMark);
		Assert.StartsWith("InvalidOperationException", (string)Db.Scalar("SELECT message FROM bb_error WHERE errorid = ?", vErrorID));
		Assert.Equal("/UsersList.aspx", Db.Scalar("SELECT page FROM bb_error WHERE errorid = ?", vErrorID));
		Assert.Equal("ADMIN", Db.Scalar("SELECT userid FROM bb_error WHERE errorid = ?", vErrorID));
		Assert.Contains("TUserEdit.getUserData", (string)Db.Scalar("SELECT value FROM bb_errorvalues WHERE errorid = ? AND name = 'STACKTRACE'", vErrorID));

		// Today's date in the dd/MM/yyyy form the filter expects; cbDate "W" together with both
		// dates limits the search to today.
		string vToday = DateTime.Now.ToString("dd/MM/yyyy");
		WebPage vList = vBrowser.Post(vBrowser.Get("ErrorsList.aspx"), new() { ["cbDate"] = "W", ["edDateFrom"] = vToday, ["edDateTo"] = vToday }, "btSearch");
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vErrorID.ToString(), "View"));
		Assert.Contains("InvalidOperationException", vView.Html);
		Assert.Contains(vMark, vView.Html);
		Assert.Contains("STACKTRACE", vView.Html);
		// Back must restore the search: today's date stays in the field and the error is still
		// listed.
		vList = vBrowser.Post(vView, new(), "btBack");
		Assert.Contains("value=\"" + vToday + "\"", vList.Html);
		Assert.NotNull(Browser.Link(vList, vErrorID.ToString(), "View"));
		// cbDate "A" with an empty from date must be refused with an alert.
		Assert.Contains("alert('A date range needs its dates as dd/mm/yyyy", vBrowser.Post(vList, new() { ["cbDate"] = "A", ["edDateFrom"] = "" }, "btSearch").Html);
	}

	[Fact]
	public void RestoreBringsBackADeletedRow()
	{
		string vUser = Db.User("BAK");
		int vJob = Db.Job(Db.Project("Backup project", vUser, "0"), "Backed up job", "1", vUser);
		// Comments are emptied before the backup, so the comment inserted after it exists only in
		// the database and the restore must remove it.
		Db.Run("DELETE FROM bb_jobcomment");
		Browser vBrowser = Browser.LogIn();
		WebPage vPage = vBrowser.Post(vBrowser.Get("BackupRestore.aspx"), new(), "btBackup");
		Assert.Contains("Backup Completed", vPage.Html);
		// Four levels up from the test output directory is the site's src folder; BACKUPDIR from
		// its web.config appSettings is taken relative to that folder.
		string vSrc = Path.Combine(AppContext.BaseDirectory, "../../../../src");
		string vDir = Path.Combine(vSrc, XDocument.Load(Path.Combine(vSrc, "web.config")).Descendants("add").First(a => (string)a.Attribute("key") == "BACKUPDIR").Attribute("value").Value);
		// The newest Backup*.xml by write time is taken to be the backup just made.
		string vFile = Path.GetFileName(Directory.GetFiles(vDir, "Backup*.xml").OrderBy(File.GetLastWriteTime).Last());
		Assert.Contains("SelRow(this, '" + vFile + "')", vPage.Html);
		Assert.Contains("BB_TODO", File.ReadAllText(Path.Combine(vDir, vFile)));

		Db.Run("DELETE FROM bb_user WHERE userid = ?", vUser);
		Db.Run("INSERT INTO bb_todo VALUES (?, 'After the backup', 'x', 'ADMIN', 1, 1, '1', '20260101', '')", 900000 + new Random().Next(99999));
		Db.Run("INSERT INTO bb_jobcomment VALUES (?, 99, 'ADMIN', '20260101000000', 'After the backup')", vJob);
		vPage = vBrowser.Post(vBrowser.Get("BackupRestore.aspx"), new() { ["hdFileName"] = vFile }, "btRestore");
		Assert.Contains("Restore Completed", vPage.Html);
		Assert.Equal("Name " + vUser, Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vUser));
		Assert.Null(Db.Scalar("SELECT title FROM bb_todo WHERE title = 'After the backup'"));
		Assert.Null(Db.Scalar("SELECT note FROM bb_jobcomment WHERE note = 'After the backup'"));
		Assert.Equal("Backed up job", Db.Scalar("SELECT title FROM bb_job WHERE jobid = ?", vJob));
		// The restore must leave exactly one bb_app row, not add another copy of it.
		Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_app")));
	}
}
