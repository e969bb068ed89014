/*
 * Drives the to-do pages end to end through a browser session, checking page output and the
 * bb_todo rows with direct queries. List reaches a filtered list by posting a title to the search.
 * One test follows a to-do from creation through closing, viewing and printing to deletion. Others
 * check the checks made before saving and that the list only shows the logged-in user's own
 * entries.
 */
using Xunit;

public class ToDosTests
{
	private static WebPage List(Browser ABrowser, string ATitle)
	{
		return ABrowser.Post(ABrowser.Get("ToDosList.aspx"), new() { ["edTitle"] = ATitle }, "btSearch");
	}

	[Fact]
	public void CreateCloseViewAndDelete()
	{
		string vUser = Db.User("TD");
		Db.Project("To-do project", vUser, "1");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vCreate = vBrowser.Post(vBrowser.Get("ToDosList.aspx"), new(), "btCreate");
		// The failed save leaves vCreate unchanged, so the next post resubmits the same create
		// form with valid values.
		Assert.Contains("alert('The title is required", vBrowser.Post(vCreate, new() { ["edTitle"] = "", ["edDescription"] = "x" }, "btSave").Html);
		vBrowser.Post(vCreate, new() { ["edTitle"] = "Call back " + vUser, ["edDescription"] = "Soon" }, "btSave");
		// The to-do is found by user, open status and today's date; the user is new, so only this
		// row matches.
		int vToDo = Convert.ToInt32(Db.Scalar("SELECT todoid FROM bb_todo WHERE userid = ? AND todostatusid = '1' AND creationdate = ?", vUser, DateTime.Now.ToString("yyyyMMdd")));

		WebPage vList = List(vBrowser, "Call back");
		WebPage vEdit = vBrowser.Post(vList, new(), Browser.Link(vList, vToDo.ToString(), "Edit"));
		// Status 2 closes the to-do and sets its close date. The titles contain '<' so the list
		// and view can be checked for HTML encoding.
		vList = vBrowser.Post(vEdit, new() { ["cbStatus"] = "2", ["edTitle"] = "Called back < soon", ["edDescription"] = "Soon < later" }, "btSave");
		Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Db.Scalar("SELECT closedate FROM bb_todo WHERE todoid = ?", vToDo));
		vList = List(vBrowser, "Called back");
		// A closed to-do keeps its View link but loses its Edit link.
		Assert.Null(Browser.Link(vList, vToDo.ToString(), "Edit"));
		Assert.Contains(">Called back &lt; soon<", vList.Html);

		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vToDo.ToString(), "View"));
		Assert.Contains(DateTime.Now.ToString("dd MMMM yyyy"), vView.Html);
		Assert.Contains("Called back &lt; soon", vView.Html);
		Assert.Contains("Soon &lt; later", vView.Html);
		Assert.DoesNotContain("id=\"btEdit\"", vView.Html);
		// Going back restores the list with the earlier title filter still filled in.
		Assert.Contains("value=\"Called back\"", vBrowser.Post(vView, new(), "btBack").Html);
		Assert.StartsWith("%PDF", vBrowser.Post(vList, new(), "btPrint").Html);
		// A search with no matches still prints a PDF with the column header.
		Assert.Contains("(TITLE) Tj", vBrowser.Post(List(vBrowser, "no such thing"), new(), "btPrint").PdfText());

		// Reopens the row directly in the database so the view offers the edit button again.
		Db.Run("UPDATE bb_todo SET todostatusid = '1' WHERE todoid = ?", vToDo);
		vList = List(vBrowser, "Called back");
		vView = vBrowser.Post(vList, new(), Browser.Link(vList, vToDo.ToString(), "View"));
		vEdit = vBrowser.Post(vView, new(), "btEdit");
		Assert.Contains("__doPostBack('btDelete','')", vEdit.Html);
		// Deletes through the script postback the edit page renders, asserted just above.
		vBrowser.Post(vEdit, new(), "btDelete|");
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_todo WHERE todoid = ?", vToDo)));
	}

	[Fact]
	public void CreateAsksForAProjectAndAnArea()
	{
		string vUser = Db.User("TDN");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vCreate = vBrowser.Post(vBrowser.Get("ToDosList.aspx"), new(), "btCreate");
		Assert.Contains("alert('The project is required", vBrowser.Post(vCreate, new() { ["edTitle"] = "Nowhere", ["edDescription"] = "x" }, "btSave").Html);

		int vProject = Db.Project("Arealess project", vUser, "1");
		// Removing the project's areas leaves a project but no area to choose, isolating the area
		// check.
		Db.Run("DELETE FROM bb_area WHERE projectid = ?", vProject);
		vCreate = vBrowser.Post(vBrowser.Get("ToDosList.aspx"), new(), "btCreate");
		Assert.Contains("alert('The area is required", vBrowser.Post(vCreate, new() { ["edTitle"] = "Nowhere", ["edDescription"] = "x" }, "btSave").Html);
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_todo WHERE userid = ?", vUser)));
	}

	[Fact]
	public void ListShowsOnlyTheUsersOwnToDos()
	{
		string vUser = Db.User("TDO"), vOther = Db.User("TDX");
		int vProject = Db.Project("Shared to-do project", vUser, "1", vOther, "1");
		// Rows are inserted directly with ids from 900000 to 999998, one owned by each user in the
		// shared project.
		Db.Run("INSERT INTO bb_todo VALUES (?, ?, 'x', ?, ?, 1, '1', '20260101', '')", 900000 + new Random().Next(99999), "Foreign " + vOther, vOther, vProject);
		Db.Run("INSERT INTO bb_todo VALUES (?, ?, 'x', ?, ?, 1, '1', '20260101', '')", 900000 + new Random().Next(99999), "Own " + vUser, vUser, vProject);
		// An empty title filter lists everything the search allows, so only ownership decides
		// which title appears.
		WebPage vList = List(Browser.LogIn(vUser, "pw"), "");
		Assert.Contains("Own " + vUser, vList.Html);
		Assert.DoesNotContain("Foreign " + vOther, vList.Html);
	}
}
