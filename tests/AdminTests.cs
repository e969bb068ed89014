using System.Text.RegularExpressions;
using Xunit;

public class AdminTests
{
	private static WebPage Users(Browser ABrowser, string AUserID)
	{
		return ABrowser.Post(ABrowser.Get("UsersList.aspx"), new() { ["edUserID"] = AUserID }, "btSearch");
	}

	[Fact]
	public void CreateUserRefusesDuplicateAndLogsInWithThePassword()
	{
		Browser vBrowser = Browser.LogIn();
		string vUserID = "NEW" + DateTime.Now.Ticks % 1000000;
		WebPage vEdit = vBrowser.Post(vBrowser.Get("UsersList.aspx"), new(), "btCreate");
		Assert.Contains("alert('The two passwords differ", vBrowser.Post(vEdit, new() { ["edUserID"] = vUserID, ["edName"] = "New", ["edPassword"] = "a", ["edConfirmPassword"] = "b" }, "btSave").Html);
		vBrowser.Post(vEdit, new() { ["edUserID"] = vUserID.ToLower(), ["edName"] = "New user", ["edPassword"] = "secret", ["edConfirmPassword"] = "secret", ["edEmail"] = "new@example.com", ["clNotify$4"] = "Job assigned" }, "btSave");
		Assert.Equal("Y", Db.Scalar("SELECT notifyassjob FROM bb_user WHERE userid = ?", vUserID));
		Assert.Equal("N", Db.Scalar("SELECT notifyremjob FROM bb_user WHERE userid = ?", vUserID));

		WebPage vAgain = vBrowser.Post(vEdit, new() { ["edUserID"] = vUserID, ["edName"] = "Impostor", ["edPassword"] = "x", ["edConfirmPassword"] = "x" }, "btSave");
		Assert.Contains("The user ID already exists", vAgain.Html);
		Assert.Equal("New user", Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vUserID));
		Browser.LogIn(vUserID, "secret");

		WebPage vList = Users(vBrowser, vUserID);
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vUserID, "View"));
		Assert.Contains("new@example.com", vView.Html);
	}

	[Fact]
	public void DeleteUnassignsOpenJobsAndSparesAdminAndOneself()
	{
		string vGone = Db.User("GONE");
		int vProject = Db.Project("Deletion project", "ADMIN", "0", vGone, "1");
		int vJob = Db.Job(vProject, "Orphan job", "2", "ADMIN", "ADMIN", vGone);
		Browser vBrowser = Browser.LogIn();
		WebPage vList = Users(vBrowser, "ADMIN");
		Assert.DoesNotContain("id=\"btDelete\"", vBrowser.Post(vList, new(), Browser.Link(vList, "ADMIN", "Edit")).Html);

		vList = Users(vBrowser, vGone);
		WebPage vEdit = vBrowser.Post(vList, new(), Browser.Link(vList, vGone, "Edit"));
		vBrowser.Post(vEdit, new(), "btDelete");
		Assert.Null(Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vGone));
		Assert.Equal("1", Db.Scalar("SELECT statusid FROM bb_job WHERE jobid = ?", vJob));
		Assert.Equal(DBNull.Value, Db.Scalar("SELECT assigneduserid FROM bb_job WHERE jobid = ?", vJob));
	}

	[Fact]
	public void PlainUserEditsOwnDataButNotOthers()
	{
		string vUser = Db.User("SELF");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vEdit = vBrowser.Get("UserEdit.aspx");
		Assert.Contains(vUser, vEdit.Html);
		Assert.DoesNotContain("id=\"btBack\"", vEdit.Html);
		Assert.DoesNotContain("id=\"btDelete\"", vEdit.Html);
		Assert.DoesNotContain("id=\"chAdministrator\"", vEdit.Html);
		vBrowser.Post(vEdit, new() { ["edName"] = "Renamed self", ["edPassword"] = "pw2", ["edConfirmPassword"] = "pw2" }, "btSave");
		Assert.Equal("Renamed self", Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vUser));
		Browser.LogIn(vUser, "pw2");
		Assert.Equal(500, vBrowser.Get("UsersList.aspx").Status);
		Assert.Equal(500, vBrowser.Get("ErrorsList.aspx").Status);
	}

	[Fact]
	public void ErrorIsRecordedListedAndViewed()
	{
		Browser vBrowser = Browser.LogIn();
		string vMark = "M" + DateTime.Now.Ticks;
		Assert.Equal(500, vBrowser.Get("JobView.aspx?MARK=" + vMark).Status);
		object vErrorID = Db.Scalar("SELECT errorid FROM bb_errorvalues WHERE name = 'QUERY MARK' AND value = ?", vMark);
		Assert.Contains("ESecurityError", (string)Db.Scalar("SELECT message FROM bb_error WHERE errorid = ?", vErrorID));
		Assert.Equal("/JobView.aspx", Db.Scalar("SELECT page FROM bb_error WHERE errorid = ?", vErrorID));

		string vToday = DateTime.Now.ToString("dd/MM/yyyy");
		WebPage vList = vBrowser.Post(vBrowser.Get("ErrorsList.aspx"), new() { ["cbDate"] = "W", ["edDateFrom"] = vToday, ["edDateTo"] = vToday }, "btSearch");
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vErrorID.ToString(), "View"));
		Assert.Contains("ESecurityError", vView.Html);
		Assert.Contains(vMark, vView.Html);
		Assert.Contains("STACKTRACE", vView.Html);
		vList = vBrowser.Post(vView, new(), "btBack");
		Assert.Contains("value=\"" + vToday + "\"", vList.Html);
		Assert.NotNull(Browser.Link(vList, vErrorID.ToString(), "View"));
	}

	[Fact]
	public void RestoreBringsBackADeletedRow()
	{
		string vUser = Db.User("BAK");
		Browser vBrowser = Browser.LogIn();
		WebPage vPage = vBrowser.Post(vBrowser.Get("BackupRestore.aspx"), new(), "btBackup");
		Assert.Contains("Backup Completed", vPage.Html);
		string vFile = Regex.Matches(vPage.Html, "SelRow\\(this, '([^']+)'\\)").Select(m => m.Groups[1].Value).Max();
		Assert.Contains("BB_USER", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../run/backup", vFile)));

		Db.Run("DELETE FROM bb_user WHERE userid = ?", vUser);
		vPage = vBrowser.Post(vBrowser.Get("BackupRestore.aspx"), new() { ["hdFileName"] = vFile }, "btRestore");
		Assert.Contains("Restore Completed", vPage.Html);
		Assert.Equal("Name " + vUser, Db.Scalar("SELECT name FROM bb_user WHERE userid = ?", vUser));
		Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_app")));
	}
}
