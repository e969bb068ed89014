/*
 * Drives the jobs pages end to end: searching, paging and sorting the list, creating, editing,
 * viewing, commenting, deleting, exporting and printing, plus the project, user and calendar
 * popups. Each test seeds its own user, project and jobs through Db, logs that user in and reaches
 * a job only through a list row's link, so every post carries the state of the page before it.
 * Results are checked both in the returned HTML and directly in bb_job, bb_jobhistory,
 * bb_jobcomment and the mail returned by Mail.To.
 */
using System.Text.RegularExpressions;
using Xunit;

public class JobsTests
{
	/// <summary>
	/// Loads JobsList.aspx fresh and posts the given filters with the search button, so each search
	/// starts from the page's own defaults apart from the fields passed.
	/// </summary>
	private static WebPage Search(Browser ABrowser, Dictionary<string, string> AFilters)
	{
		return ABrowser.Post(ABrowser.Get("JobsList.aspx"), AFilters, "btSearch");
	}

	/// <summary>
	/// An empty title filter lists every job the user may see; Browser.Link finds the postback
	/// target of the named link on that job's row, and posting it opens the job.
	/// </summary>
	private static WebPage OpenJob(Browser ABrowser, int AJobID, string ALink)
	{
		WebPage vList = Search(ABrowser, new() { ["edTitle"] = "" });
		return ABrowser.Post(vList, new(), Browser.Link(vList, AJobID.ToString(), ALink));
	}

	[Fact]
	public void SearchFiltersPagesAndFlipsTheSort()
	{
		string vUser = Db.User("JL");
		int vProject = Db.Project("List project", vUser, "0");
		// Eleven jobs are opened (status 1) and the twelfth closed (status 4), so a status 1
		// filter finds eleven and the last of them spills onto a second page.
		for (int i = 1; i <= 12; i++) Db.Job(vProject, "Paged job " + i.ToString("00"), i <= 11 ? "1" : "4", vUser);
		// Moving job 12's insert date into the past is what lets the A and B insert-date filters
		// below split it from the jobs inserted today.
		Db.Run("UPDATE bb_job SET insertdate = '20250101120000' WHERE title = 'Paged job 12' AND projectid = ?", vProject);
		// Inserted out of order so that neither insertion order nor id order matches the title
		// sort checked at the end.
		foreach (string vTitle in new[] { "Sorted B", "Sorted C", "Sorted A" }) Db.Job(vProject, vTitle, "1", vUser);
		Browser vBrowser = Browser.LogIn(vUser, "pw");

		WebPage vPage = Search(vBrowser, new() { ["edTitle"] = "Paged job", ["cbStatus"] = "1" });
		Assert.Contains("Paged job 01", vPage.Html);
		// Job 11 is missing because it lies past the first page, job 12 because its status is not
		// 1.
		Assert.DoesNotContain("Paged job 11", vPage.Html);
		Assert.DoesNotContain("Paged job 12", vPage.Html);
		// Posting back to the grid's pager with an empty argument moves to the page where job 11
		// shows and job 01 no longer does.
		vPage = vBrowser.Post(vPage, new(), "grJob$ctl13$ctl01|");
		Assert.Contains("Paged job 11", vPage.Html);
		Assert.DoesNotContain("Paged job 01", vPage.Html);

		// With filter A and today's date, today's jobs match (job 10) but job 12, moved into the
		// past, does not; filter B with the same date finds job 12 and none of today's jobs.
		vPage = Search(vBrowser, new() { ["edTitle"] = "Paged job 1", ["cbInsertDate"] = "A", ["edInsertDateFrom"] = DateTime.Now.ToString("dd/MM/yyyy") });
		Assert.Contains("Paged job 10", vPage.Html);
		Assert.DoesNotContain("Paged job 12", vPage.Html);
		vPage = Search(vBrowser, new() { ["edTitle"] = "Paged job", ["cbInsertDate"] = "B", ["edInsertDateFrom"] = DateTime.Now.ToString("dd/MM/yyyy") });
		Assert.Contains("Paged job 12", vPage.Html);
		Assert.DoesNotContain("Paged job 01", vPage.Html);
		// A day and month without leading zeros fail the dd/mm/yyyy check, which comes back as a
		// script alert instead of a result list.
		vPage = Search(vBrowser, new() { ["edTitle"] = "Paged job", ["cbInsertDate"] = "A", ["edInsertDateFrom"] = "1/1/2026" });
		Assert.Contains("alert('A date range needs its dates as dd/mm/yyyy", vPage.Html);

		vPage = Search(vBrowser, new() { ["edTitle"] = "Sorted" });
		// The Title header's target is read from its HTML-escaped __doPostBack call with an empty
		// argument; posting it once sorts ascending, and posting it again from the new page
		// reverses the order.
		string vTitleSort = Regex.Match(vPage.Html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">Title<").Groups[1].Value;
		vPage = vBrowser.Post(vPage, new(), vTitleSort + "|");
		Assert.Matches("(?s)Sorted A.*Sorted B.*Sorted C", vPage.Html);
		vPage = vBrowser.Post(vPage, new(), vTitleSort + "|");
		Assert.Matches("(?s)Sorted C.*Sorted B.*Sorted A", vPage.Html);
	}

	[Fact]
	public void EditLinkOnlyOnRowsTheUserMayEdit()
	{
		string vViewer = Db.User("VIEW"), vOther = Db.User("OTHER");
		int vProject = Db.Project("Viewer project", vViewer, "2", vOther, "0");
		// The last Db.Job argument is the assignee, so Mine is assigned to the viewer, who holds
		// right 2; the viewer gets Edit only on that job and View on both.
		int vMine = Db.Job(vProject, "Mine", "2", vOther, vOther, vViewer);
		int vTheirs = Db.Job(vProject, "Theirs", "1", vOther);
		WebPage vPage = Search(Browser.LogIn(vViewer, "pw"), new() { ["edTitle"] = "" });
		Assert.NotNull(Browser.Link(vPage, vMine.ToString(), "Edit"));
		Assert.Null(Browser.Link(vPage, vTheirs.ToString(), "Edit"));
		Assert.NotNull(Browser.Link(vPage, vTheirs.ToString(), "View"));
	}

	[Fact]
	public void CreateAssignsWithMailOnlyWhenTheFlagIsSet()
	{
		// DEVN is made with extra Db.User arguments, and the test expects them to stop its
		// assignment mail while DEVY still gets one.
		string vManager = Db.User("MGR"), vWanted = Db.User("DEVY"), vQuiet = Db.User("DEVN", "N", "YYYYNY");
		int vProject = Db.Project("Create project", vManager, "0", vWanted, "1", vQuiet, "1");
		Browser vBrowser = Browser.LogIn(vManager, "pw");
		// The create form is reached from the list's Create button; cbUserID appearing shows the
		// manager may assign on create.
		WebPage vCreate = vBrowser.Post(Search(vBrowser, new()), new(), "btCreate");
		Assert.Contains("cbUserID", vCreate.Html);

		// btSaveNew saves and returns a blank Create job form, while btSaveList saves and returns
		// to the grid.
		WebPage vPage = vBrowser.Post(vCreate, new() { ["edTitle"] = "Assigned job", ["edDescription"] = "Do it", ["cbUserID"] = vWanted }, "btSaveNew");
		Assert.Contains("Create job", vPage.Html);
		// Choosing a user on create gives the job status 2 with that user assigned, one history
		// row and a mail to that user.
		Assert.Equal("2", Db.Scalar("SELECT statusid FROM bb_job WHERE title = 'Assigned job' AND assigneduserid = ?", vWanted));
		Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_jobhistory h, bb_job j WHERE h.jobid = j.jobid AND j.title = 'Assigned job' AND j.projectid = ?", vProject)));
		Assert.Contains(Mail.To(vWanted.ToLower() + "@example.com"), m => m.Contains("Assigned job"));

		vPage = vBrowser.Post(vPage, new() { ["edTitle"] = "Quiet job", ["edDescription"] = "Do it", ["cbUserID"] = vQuiet }, "btSaveList");
		Assert.Contains("grJob", vPage.Html);
		Assert.Empty(Mail.To(vQuiet.ToLower() + "@example.com"));

		// Posting the earlier form page again, with no user chosen, saves a job that stays at
		// status 1.
		vPage = vBrowser.Post(vCreate, new() { ["edTitle"] = "Open job", ["edDescription"] = "Later", ["cbUserID"] = "" }, "btSaveList");
		Assert.Equal("1", Db.Scalar("SELECT statusid FROM bb_job WHERE title = 'Open job' AND projectid = ?", vProject));

		// A user chosen in a managed project is not assigned once the job moves to a project the user only develops.
		int vDeveloped = Db.Project("Developed project", vManager, "1");
		// Changing cbProject is a postback that rebuilds the form, so the managed project is set
		// first to make cbUserID appear before a user is picked.
		vCreate = vBrowser.Post(vBrowser.Post(Search(vBrowser, new()), new(), "btCreate"), new() { ["cbProject"] = vProject.ToString() }, "cbProject|");
		// The chosen user still travels with this post, but the rebuilt form has no cbUserID field
		// and the job saved from it stays unassigned.
		vPage = vBrowser.Post(vCreate, new() { ["cbUserID"] = vWanted, ["cbProject"] = vDeveloped.ToString() }, "cbProject|");
		Assert.DoesNotContain("name=\"cbUserID\"", vPage.Html);
		vBrowser.Post(vPage, new() { ["edTitle"] = "Moved job", ["edDescription"] = "Later" }, "btSaveList");
		Assert.Equal("1", Db.Scalar("SELECT statusid FROM bb_job WHERE title = 'Moved job' AND projectid = ?", vDeveloped));
	}

	[Fact]
	public void SimultaneousCreatesEachGetTheirJob()
	{
		string vManager = Db.User("CMGR");
		int vProject = Db.Project("Simultaneous project", vManager, "0");
		// All eight sessions log in and open the create form one after another, so only the saves
		// run in parallel.
		var vForms = Enumerable.Range(0, 8).Select(i => { Browser vBrowser = Browser.LogIn(vManager, "pw"); return (vBrowser, vBrowser.Post(Search(vBrowser, new()), new(), "btCreate")); }).ToList();
		var vPages = new WebPage[vForms.Count];
		// Each thread writes only its own slot of vPages, and every save uses a distinct title
		// while assigning the manager.
		var vThreads = vForms.Select((f, i) => new Thread(() => vPages[i] = f.Item1.Post(f.Item2, new() { ["edTitle"] = "Simultaneous " + i, ["edDescription"] = "x", ["cbUserID"] = vManager }, "btSaveList"))).ToList();
		vThreads.ForEach(t => t.Start());
		vThreads.ForEach(t => t.Join());
		Assert.All(vPages, p => Assert.Contains("grJob", p.Html));
		// Eight rows in the project mean no save was lost or refused while the others ran at the
		// same time.
		Assert.Equal(8L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_job WHERE projectid = ?", vProject)));
	}

	[Fact]
	public void CreateRefusesMissingTitleAndLimitsRightOne()
	{
		string vDeveloper = Db.User("DEV");
		int vProject = Db.Project("Right one project", vDeveloper, "1");
		Browser vBrowser = Browser.LogIn(vDeveloper, "pw");
		WebPage vCreate = vBrowser.Post(Search(vBrowser, new()), new(), "btCreate");
		// A user holding only right 1 gets no assignee field on create.
		Assert.DoesNotContain("name=\"cbUserID\"", vCreate.Html);
		WebPage vPage = vBrowser.Post(vCreate, new() { ["edTitle"] = "", ["edDescription"] = "No title" }, "btSaveList");
		Assert.Contains("alert('The title is required", vPage.Html);
		// vCreate is reused for both posts, so each is checked against the same unsaved form; a
		// single-digit day and month fail the dd/mm/yyyy check.
		vPage = vBrowser.Post(vCreate, new() { ["edTitle"] = "Short date", ["edDescription"] = "x", ["edExpiryDate"] = "1/1/2027" }, "btSaveList");
		Assert.Contains("alert('The expiry date must be dd/mm/yyyy", vPage.Html);
		// Neither refused save wrote a job.
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_job WHERE projectid = ?", vProject)));
	}

	[Fact]
	public void EditFollowsTheStatusRulesAndRecordsHistory()
	{
		string vManager = Db.User("EMGR"), vFirst = Db.User("EONE"), vSecond = Db.User("ETWO");
		int vProject = Db.Project("Edit project", vManager, "0", vFirst, "1", vSecond, "1");
		// The job starts at status 2 assigned to EONE, so the first edit is a reassignment.
		int vJob = Db.Job(vProject, "Edited job", "2", vManager, vManager, vFirst);
		Browser vBrowser = Browser.LogIn(vManager, "pw");

		WebPage vEdit = OpenJob(vBrowser, vJob, "Edit");
		// Reassigning mails both the new assignee and the one who lost the job, and btSave returns
		// to the grid.
		Assert.Contains("grJob", vBrowser.Post(vEdit, new() { ["cbStatus"] = "2", ["cbUserID"] = vSecond }, "btSave").Html);
		Assert.Equal(vSecond, Db.Scalar("SELECT assigneduserid FROM bb_job WHERE jobid = ?", vJob));
		Assert.Contains(Mail.To(vSecond.ToLower() + "@example.com"), m => m.Contains("Job assigned"));
		Assert.Contains(Mail.To(vFirst.ToLower() + "@example.com"), m => m.Contains("no longer assigned"));

		// Moving to status 3 keeps the assignee.
		vBrowser.Post(OpenJob(vBrowser, vJob, "Edit"), new() { ["cbStatus"] = "3" }, "btSave");
		Assert.Equal("3", Db.Scalar("SELECT statusid FROM bb_job WHERE jobid = ?", vJob));
		Assert.Equal(vSecond, Db.Scalar("SELECT assigneduserid FROM bb_job WHERE jobid = ?", vJob));

		// Going back to status 1 clears the assignee to an empty string rather than null.
		vBrowser.Post(OpenJob(vBrowser, vJob, "Edit"), new() { ["cbStatus"] = "1" }, "btSave");
		Assert.Equal("", Db.Scalar("SELECT assigneduserid FROM bb_job WHERE jobid = ?", vJob));

		// Closing with a note stamps closedate and mails the manager.
		vBrowser.Post(OpenJob(vBrowser, vJob, "Edit"), new() { ["cbStatus"] = "4", ["edCloseNote"] = "Done" }, "btSave");
		Assert.Equal("4", Db.Scalar("SELECT statusid FROM bb_job WHERE jobid = ?", vJob));
		Assert.NotEqual("", Db.Scalar("SELECT closedate FROM bb_job WHERE jobid = ?", vJob));
		Assert.Contains(Mail.To(vManager.ToLower() + "@example.com"), m => m.Contains("Job closed"));
		// Five history rows in all, of which the four saves above account for four.
		Assert.Equal(5L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_jobhistory WHERE jobid = ?", vJob)));
	}

	[Fact]
	public void RightOneEditsWithReducedListsAndManagerDeletes()
	{
		string vManager = Db.User("DMGR"), vDeveloper = Db.User("DDEV");
		int vProject = Db.Project("Delete project", vManager, "0", vDeveloper, "1");
		int vJob = Db.Job(vProject, "Reduced job", "2", vManager, vManager, vDeveloper);
		// The developer holds right 1 and is the assignee, which is what gives them an Edit link.
		WebPage vEdit = OpenJob(Browser.LogIn(vDeveloper, "pw"), vJob, "Edit");
		// For this user the status list lacks Opened but keeps Closed, and there is no delete
		// control.
		Assert.DoesNotContain("value=\"1\">Opened", vEdit.Html);
		Assert.Contains("value=\"4\">Closed", vEdit.Html);
		Assert.DoesNotContain("id=\"btDelete\"", vEdit.Html);

		// A comment is inserted straight into bb_jobcomment so the delete has a comment row to
		// remove.
		Db.Run("INSERT INTO bb_jobcomment VALUES (?, 1, ?, '20260101000000', 'Gone with the job')", vJob, vManager);
		Browser vBrowser = Browser.LogIn(vManager, "pw");
		vEdit = OpenJob(vBrowser, vJob, "Edit");
		// For the manager, delete is rendered as a postback link, so it is posted as the event
		// target btDelete with an empty argument, not as a button.
		Assert.Contains("__doPostBack('btDelete','')", vEdit.Html);
		vBrowser.Post(vEdit, new(), "btDelete|");
		// Deleting the job removes its history and comments as well.
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_job WHERE jobid = ?", vJob)));
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_jobhistory WHERE jobid = ?", vJob)));
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_jobcomment WHERE jobid = ?", vJob)));
	}

	[Fact]
	public void ViewShowsTheJobAddsACommentAndPrints()
	{
		string vUser = Db.User("JV");
		int vProject = Db.Project("View project", vUser, "0");
		int vJob = Db.Job(vProject, "Viewed job", "1", vUser);
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vView = OpenJob(vBrowser, vJob, "View");
		Assert.Contains("Job Properties - ID # " + vJob + " - Viewed job", vView.Html);
		// A job made without a request shows no button to view one.
		Assert.DoesNotContain("btViewRequest", vView.Html);

		WebPage vAdd = vBrowser.Post(vView, new(), "btCommentAdd");
		Assert.Contains("edComment", vAdd.Html);
		// An empty comment is refused with an alert and the form stays open.
		Assert.Contains("alert('The comment is required", vBrowser.Post(vAdd, new() { ["edComment"] = "" }, "btSave").Html);
		vView = vBrowser.Post(vAdd, new() { ["edComment"] = "A first comment" }, "btSave");
		Assert.Contains("A first comment", vView.Html);
		// The new comment's date, with day, full month name and year, must sit inside the comments
		// table, not merely elsewhere on the page.
		Assert.Contains(DateTime.Now.ToString("dd MMMM yyyy"), Regex.Match(vView.Html, "(?s)tbComments.*?</table>").Value);
		Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_jobcomment WHERE jobid = ? AND userid = ?", vJob, vUser)));

		// Print from the view answers with a PDF content type and a body starting with the PDF
		// header.
		WebPage vPdf = vBrowser.Post(vView, new(), "btPrint");
		Assert.Equal("application/pdf", vPdf.ContentType);
		Assert.StartsWith("%PDF", vPdf.Html);

		// A user who lost the project meanwhile still sees the job, without Edit.
		WebPage vList = Search(vBrowser, new() { ["edTitle"] = "" });
		// The list is taken before the membership row is deleted, so its View link still exists
		// when posted.
		Db.Run("DELETE FROM bb_userproject WHERE userid = ?", vUser);
		vView = vBrowser.Post(vList, new(), Browser.Link(vList, vJob.ToString(), "View"));
		Assert.Contains("Job Properties - ID # " + vJob, vView.Html);
		Assert.DoesNotContain("id=\"btEdit\"", vView.Html);
	}

	[Fact]
	public void BackFromAJobRestoresTheSearch()
	{
		string vUser = Db.User("JB");
		int vProject = Db.Project("Back project", vUser, "0");
		// Only this job is closed (status 4) and given today's closedate, in the same
		// yyyyMMddHHmmss form used for insertdate.
		int vJob = Db.Job(vProject, "Kept search job", "4", vUser);
		Db.Job(vProject, "Kept search open job", "1", vUser);
		Db.Job(vProject, "Other job", "1", vUser);
		Db.Run("UPDATE bb_job SET closedate = ? WHERE jobid = ?", DateTime.Now.ToString("yyyyMMddHHmmss"), vJob);
		string vToday = DateTime.Now.ToString("dd/MM/yyyy");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		// Filter W with both bounds today keeps only jobs closed today; the title filter alone
		// would also match the open job.
		WebPage vList = Search(vBrowser, new() { ["edTitle"] = "Kept search", ["cbCloseDate"] = "W", ["edCloseDateFrom"] = vToday, ["edCloseDateTo"] = vToday });
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vJob.ToString(), "View"));
		// btBack from the view must rebuild the list with the search fields as they were.
		vList = vBrowser.Post(vView, new(), "btBack");
		Assert.Contains("value=\"Kept search\"", vList.Html);
		// Browser.Fields reads the page's form values, which shows the select and both date boxes
		// restored, not only the title text.
		var vFields = Browser.Fields(vList.Html);
		Assert.Contains(new KeyValuePair<string, string>("cbCloseDate", "W"), vFields);
		Assert.Contains(new KeyValuePair<string, string>("edCloseDateFrom", vToday), vFields);
		Assert.Contains(new KeyValuePair<string, string>("edCloseDateTo", vToday), vFields);
		// Searching again with the restored values must give the same single match.
		vList = vBrowser.Post(vList, new(), "btSearch");
		Assert.Contains("Kept search job", vList.Html);
		Assert.DoesNotContain("Kept search open job", vList.Html);
		Assert.DoesNotContain("Other job", vList.Html);
	}

	[Fact]
	public void ExportAndPrintTheMatchingRows()
	{
		string vUser = Db.User("JX");
		int vProject = Db.Project("Export project", vUser, "0");
		Db.Job(vProject, "Exported job", "1", vUser);
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vList = Search(vBrowser, new() { ["edTitle"] = "Exported" });
		// Export and Print are both posted from the same list page; export answers with XML
		// holding the matching job's title element.
		WebPage vXml = vBrowser.Post(vList, new(), "btExport");
		Assert.Contains("<title>Exported job</title>", vXml.Html);
		WebPage vPdf = vBrowser.Post(vList, new(), "btPrint");
		Assert.StartsWith("%PDF", vPdf.Html);
	}

	[Fact]
	public void PopupsRefuseBadArgumentsAndStrangers()
	{
		string vUser = Db.User("POP");
		int vMine = Db.Project("Popup project", vUser, "0");
		int vOther = Db.Project("Stranger project", "ADMIN", "0");
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		Assert.Contains("Popup project", vBrowser.Get("ProjectPopup.aspx?FROM=JL&PROJECTID=" + vMine).Html);
		// FROM must be a known value and PROJECTID numeric, or the popup shows EInputError.
		Assert.Contains("EInputError", vBrowser.Get("ProjectPopup.aspx?FROM=XX&PROJECTID=" + vMine).Html);
		Assert.Contains("EInputError", vBrowser.Get("ProjectPopup.aspx?FROM=JL&PROJECTID=abc").Html);
		// A project where the user has no membership answers with status 500 and ESecurityError.
		WebPage vStranger = vBrowser.Get("ProjectPopup.aspx?FROM=JL&PROJECTID=" + vOther);
		Assert.Equal(500, vStranger.Status);
		Assert.Contains("ESecurityError", vStranger.Html);
		// The user popup shows the user's mail address; an unknown id shows a message and no data
		// table.
		Assert.Contains(vUser.ToLower() + "@example.com", vBrowser.Get("UserPopup.aspx?USERID=" + vUser).Html);
		WebPage vUnknown = vBrowser.Get("UserPopup.aspx?USERID=NOSUCHUSER");
		Assert.Contains("does not exist", vUnknown.Html);
		Assert.DoesNotContain("id=\"tbData\"", vUnknown.Html);
	}

	[Fact]
	public void CalendarWritesTheChosenDayIntoTheField()
	{
		Browser vBrowser = Browser.LogIn();
		// CONTROLNAME names the opener field that the chosen day is written into.
		WebPage vCalendar = vBrowser.Get("Calendar.aspx?CONTROLNAME=forms[0].edExpiryDate");
		// Takes the postback argument of the first calendar link whose text is 15, so the test
		// works whatever month is shown.
		string vDay = Regex.Match(vCalendar.Html, "__doPostBack\\('clDate','(\\d+)'\\)\"[^>]*>15<").Groups[1].Value;
		WebPage vPage = vBrowser.Post(vCalendar, new(), "clDate|" + vDay);
		// The answer is a script that sets the opener's field to day 15 of the shown month as
		// dd/MM/yyyy and closes the window.
		Assert.Matches("window.opener.document.forms\\[0\\].edExpiryDate.value = '15/\\d\\d/\\d{4}';window.close\\(\\);", vPage.Html);
	}
}
