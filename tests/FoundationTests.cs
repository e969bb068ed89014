/*
 * End-to-end checks of sign-in, menus, logout and the main page, driven through Browser against
 * the pages while Db seeds and counts rows directly. Each test makes its own users and projects,
 * so only the ADMIN account is shared.
 */
using Xunit;

public class FoundationTests
{
	[Fact]
	public void LogInLandsOnFrameAndWritesLog()
	{
		// Counting before and after, rather than expecting a fixed number, keeps this valid
		// however many other tests also log in as ADMIN.
		long vBefore = Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_log WHERE userid = 'ADMIN'"));
		Browser.LogIn();
		Assert.Equal(vBefore + 1, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_log WHERE userid = 'ADMIN'")));
	}

	[Fact]
	public void UnknownUserAndWrongPasswordAreRefused()
	{
		Browser vBrowser = new Browser();
		WebPage vPage = vBrowser.Post(vBrowser.Get("default.aspx"), new() { ["edUserID"] = "NOBODY", ["edPassword"] = "x" }, "btLogin");
		Assert.True(vPage.Has("Unexisting UserID"));
		vPage = vBrowser.Post(vPage, new() { ["edUserID"] = "ADMIN", ["edPassword"] = "wrong" }, "btLogin");
		Assert.True(vPage.Has("Wrong Password"));
		// Neither refused login leaves a session, so asking for Main.aspx ends back on
		// default.aspx.
		Assert.EndsWith("default.aspx", vBrowser.Get("Main.aspx").Url);
	}

	[Fact]
	public void MenuOfPlainUserLacksAdministration()
	{
		Assert.True(Browser.LogIn().Get("Menu.aspx").Has("UsersList.aspx"));
		WebPage vMenu = Browser.LogIn(Db.User("MENU"), "pw").Get("Menu.aspx");
		Assert.False(vMenu.Has("UsersList.aspx") || vMenu.Has("ErrorsList.aspx") || vMenu.Has("BackupRestore.aspx"));
		Assert.True(vMenu.Has("UserEdit.aspx"));
	}

	[Fact]
	public void LogoutEndsTheSession()
	{
		Browser vBrowser = Browser.LogIn();
		WebPage vPage = vBrowser.Post(vBrowser.Get("Menu.aspx"), new(), "btLogout");
		Assert.True(vPage.Has("default.aspx"));
		Assert.EndsWith("default.aspx", vBrowser.Get("Main.aspx").Url);
	}

	[Fact]
	public void MainShowsCountsByStatusAndOpensTheList()
	{
		string vUser = Db.User("HOME");
		int vProject = Db.Project("Home project", vUser, "0");
		Db.Job(vProject, "First", "1", vUser);
		Db.Job(vProject, "Second", "1", vUser);
		Db.Job(vProject, "Third", "2", vUser, vUser, vUser);
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vMain = vBrowser.Get("Main.aspx");
		// Two jobs are seeded at status 1 and one at status 2 assigned to the same user, so Opened
		// reads 2 and the Assigned table reads 1.
		Assert.Matches("Opened</td><td><a[^>]*>2</a>", vMain.Html);
		Assert.Matches("(?s)tbAssigned.*Assigned</td><td><a[^>]*>1</a>", vMain.Html);
		// The target is read from the HTML-escaped __doPostBack call; the first rpCreatedJob match
		// is the link that lists only the two opened jobs.
		string vLink = System.Text.RegularExpressions.Regex.Match(vMain.Html, "__doPostBack\\(&#39;(rpCreatedJob[^&]*)&#39;").Groups[1].Value;
		WebPage vList = vBrowser.Post(vMain, new(), vLink + "|");
		Assert.True(vList.Has("First") && vList.Has("Second") && !vList.Has("Third"));
	}
}
