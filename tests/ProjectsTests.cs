/*
 * Drives the project pages: creating and editing a project with its users placed under rights in a
 * tree and its areas in a list, then listing, viewing, paging and deleting. Include moves a user
 * from the available list into the tree node given by an index such as 0 or 1.0, whose first part
 * becomes the user's rightid, and NodeIndex reads back where a user's node ended up. Each test
 * checks bb_project, bb_userproject and bb_area directly and the mails sent to the users affected.
 */
using System.Text.RegularExpressions;
using Xunit;

public class ProjectsTests
{
	private static WebPage Search(Browser ABrowser, string AName)
	{
		return ABrowser.Post(ABrowser.Get("ProjectsList.aspx"), new() { ["edName"] = AName }, "btSearch");
	}

	private static WebPage Include(Browser ABrowser, WebPage APage, string AUserID, string ARightIndex)
	{
		return ABrowser.Post(APage, new() { ["lxAvailableUsers"] = AUserID, ["tvSelectedUsers"] = ARightIndex }, "btInclude");
	}

	private static string NodeIndex(WebPage APage, string AText)
	{
		// The index is the data-index of the tree node whose text is exactly the user id; an empty
		// string comes back when no node has that text.
		return Regex.Match(APage.Html, "data-index=\"([\\d.]+)\"[^>]*>" + AText + "<").Groups[1].Value;
	}

	[Fact]
	public void CreateSavesRightsAreasAndSendsAddedMail()
	{
		string vManager = Db.User("PMGR"), vDeveloper = Db.User("PDEV"), vExcluded = Db.User("PEXC"), vStranger = Db.User("PSTR"), vName = "Created " + vManager;
		// Only the bb_project row is deleted, so its id is free while the stranger's
		// bb_userproject row stays; the new project is expected to reuse that id without keeping
		// that row or mailing the stranger.
		int vFreed = Db.Project("Freed project", vStranger, "1");
		Db.Run("DELETE FROM bb_project WHERE projectid = ?", vFreed);
		Browser vBrowser = Browser.LogIn();
		// The admin opens an empty project form, which already shows the Manager label.
		WebPage vEdit = vBrowser.Post(vBrowser.Get("ProjectsList.aspx"), new(), "btCreate");
		Assert.Contains(">Manager<", vEdit.Html);

		// Saving with no users and no areas reports both problems on the same page.
		WebPage vPage = vBrowser.Post(vEdit, new() { ["edName"] = vName, ["edDescription"] = "New" }, "btSave");
		Assert.Contains("The first right needs a user", vPage.Html);
		Assert.Contains("The project needs an area", vPage.Html);

		vPage = Include(vBrowser, vPage, vManager, "0");
		// Including at 1.0 puts the developer under right 1, and reading the index back later
		// shows that position survives the other moves.
		vPage = Include(vBrowser, vPage, vDeveloper, "1.0");
		vPage = Include(vBrowser, vPage, vExcluded, "1");
		// The excluded user is found by node index; the second Exclude, with nothing selected,
		// must still answer with status 200.
		vPage = vBrowser.Post(vPage, new() { ["tvSelectedUsers"] = NodeIndex(vPage, vExcluded) }, "btExclude");
		vPage = vBrowser.Post(vPage, new(), "btExclude");
		Assert.Equal(200, vPage.Status);
		Assert.Equal("1.0", NodeIndex(vPage, vDeveloper));
		Assert.Equal("", NodeIndex(vPage, vExcluded));
		// Empty and duplicate area names are refused with a message and not added.
		vPage = vBrowser.Post(vPage, new() { ["edAreaName"] = "" }, "btAdd");
		Assert.Contains("Area name is empty", vPage.Html);
		vPage = vBrowser.Post(vPage, new() { ["edAreaName"] = "Core" }, "btAdd");
		vPage = vBrowser.Post(vPage, new() { ["edAreaName"] = "Core" }, "btAdd");
		Assert.Contains("Area name already exists", vPage.Html);
		vPage = vBrowser.Post(vPage, new() { ["edName"] = vName, ["edDescription"] = "New" }, "btSave");
		Assert.Contains("<title>Projects</title>", vPage.Html);

		object vProject = Db.Scalar("SELECT projectid FROM bb_project WHERE name = ?", vName);
		Assert.Equal(vFreed, vProject);
		Assert.Null(Db.Scalar("SELECT rightid FROM bb_userproject WHERE projectid = ? AND userid = ?", vProject, vStranger));
		Assert.Empty(Mail.To(vStranger.ToLower() + "@example.com"));
		Assert.Equal("0", Db.Scalar("SELECT rightid FROM bb_userproject WHERE projectid = ? AND userid = ?", vProject, vManager));
		Assert.Equal("1", Db.Scalar("SELECT rightid FROM bb_userproject WHERE projectid = ? AND userid = ?", vProject, vDeveloper));
		Assert.Equal("Core", Db.Scalar("SELECT name FROM bb_area WHERE projectid = ?", vProject));
		Assert.Null(Db.Scalar("SELECT rightid FROM bb_userproject WHERE projectid = ? AND userid = ?", vProject, vExcluded));
		// Only the developer's added mail is checked; the manager's right and the area are checked
		// in the tables above.
		Assert.Contains(Mail.To(vDeveloper.ToLower() + "@example.com"), m => m.Contains("Added to project: " + vName));
	}

	[Fact]
	public void EditRenamesRemovesAndMailsChanges()
	{
		string vManager = Db.User("EPM"), vMoved = Db.User("EPMV"), vRemoved = Db.User("EPRM");
		int vProject = Db.Project("Edited project", vManager, "0", vMoved, "1", vRemoved, "1");
		// A second area is inserted directly with areaid 2, beside the area 1 that the rename
		// below is checked on.
		Db.Run("INSERT INTO bb_area VALUES (?, 2, 'Second area')", vProject);
		Browser vBrowser = Browser.LogIn(vManager, "pw");
		WebPage vList = Search(vBrowser, "Edited project");
		WebPage vEdit = vBrowser.Post(vList, new(), Browser.Link(vList, vProject.ToString(), "Edit"));
		Assert.Contains("Second area", vEdit.Html);

		// Selecting an area is a postback, and btAdd with an area selected renames it instead of
		// adding one.
		vEdit = vBrowser.Post(vEdit, new() { ["lxArea"] = "1" }, "lxArea|");
		vEdit = vBrowser.Post(vEdit, new() { ["edAreaName"] = "Renamed area" }, "btAdd");
		vEdit = vBrowser.Post(vEdit, new() { ["lxArea"] = "2" }, "lxArea|");
		// Removal acts on the area selected last.
		vEdit = vBrowser.Post(vEdit, new(), "btRemove|");
		Assert.DoesNotContain("Second area", vEdit.Html);

		// Moving a user is exclude then include under right 2, which is mailed as a right change
		// rather than a removal and an addition.
		vEdit = vBrowser.Post(vEdit, new() { ["tvSelectedUsers"] = NodeIndex(vEdit, vMoved) }, "btExclude");
		vEdit = Include(vBrowser, vEdit, vMoved, "2");
		vEdit = vBrowser.Post(vEdit, new() { ["tvSelectedUsers"] = NodeIndex(vEdit, vRemoved) }, "btExclude");
		// Nothing reaches the tables until btSave.
		vBrowser.Post(vEdit, new(), "btSave");

		Assert.Equal("Renamed area", Db.Scalar("SELECT name FROM bb_area WHERE projectid = ? AND areaid = 1", vProject));
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_area WHERE projectid = ? AND areaid = 2", vProject)));
		Assert.Equal("2", Db.Scalar("SELECT rightid FROM bb_userproject WHERE projectid = ? AND userid = ?", vProject, vMoved));
		Assert.Null(Db.Scalar("SELECT rightid FROM bb_userproject WHERE projectid = ? AND userid = ?", vProject, vRemoved));
		Assert.Contains(Mail.To(vMoved.ToLower() + "@example.com"), m => m.Contains("Right changed in project: Edited project"));
		Assert.Contains(Mail.To(vRemoved.ToLower() + "@example.com"), m => m.Contains("Removed from project: Edited project"));
	}

	[Fact]
	public void ListShowsEditAndCreateOnlyToThoseAllowedAndPrints()
	{
		string vUser = Db.User("PLU");
		int vViewed = Db.Project("Viewed listed", vUser, "2");
		// Eleven projects match listed, so the list runs to a second page, where the asserts look
		// for the managed one.
		for (int i = 0; i < 9; i++) Db.Project("Filler listed", vUser, "2");
		int vManaged = Db.Project("Managed listed", vUser, "0");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vList = Search(vBrowser, "listed");
		// Holding right 0 in one project does not give this user a Create button, and the project
		// held with right 2 has no Edit link.
		Assert.DoesNotContain("id=\"btCreate\"", vList.Html);
		Assert.Null(Browser.Link(vList, vViewed.ToString(), "Edit"));
		Assert.StartsWith("%PDF", vBrowser.Post(vList, new(), "btPrint").Html);

		// The page 2 target is read from the grid's HTML-escaped link whose text is 2.
		vList = vBrowser.Post(vList, new(), Regex.Match(vList.Html, "__doPostBack\\(&#39;(grProject[^&]*)&#39;,&#39;&#39;\\)\">2<").Groups[1].Value + "|");
		Assert.NotNull(Browser.Link(vList, vManaged.ToString(), "Edit"));
		// Going to a view and back keeps the list on the same page.
		vList = vBrowser.Post(vBrowser.Post(vList, new(), Browser.Link(vList, vManaged.ToString(), "View")), new(), "btBack");
		Assert.NotNull(Browser.Link(vList, vManaged.ToString(), "Edit"));
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vManaged.ToString(), "View"));
		// Delete is reached through the view's Edit button and posted as a postback event; it
		// removes the project with its memberships and areas.
		vList = vBrowser.Post(vBrowser.Post(vView, new(), "btEdit"), new(), "btDelete|");
		Assert.Null(Db.Scalar("SELECT name FROM bb_project WHERE projectid = ?", vManaged));
		Assert.Null(Db.Scalar("SELECT userid FROM bb_userproject WHERE projectid = ?", vManaged));
		Assert.Null(Db.Scalar("SELECT name FROM bb_area WHERE projectid = ?", vManaged));
		Assert.NotNull(Browser.Link(vList, vViewed.ToString(), "View"));

		vView = vBrowser.Post(vList, new(), Browser.Link(vList, vViewed.ToString(), "View"));
		Assert.Contains("Viewed listed", vView.Html);
		// The user must appear in the section following the Viewer label.
		Assert.Contains(vUser, Regex.Match(vView.Html, "(?s)Viewer<.*?</ul>").Value);
		Assert.DoesNotContain("id=\"btEdit\"", vView.Html);
		vList = vBrowser.Post(vView, new(), "btBack");
		// Back restores the name filter and the list rows.
		Assert.Contains("value=\"listed\"", vList.Html);
		Assert.Contains("Filler listed", vList.Html);
	}
}
