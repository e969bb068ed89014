/*
 * Drives the requests workflow: a requester submits, a manager accepts or rejects with a reason, a
 * rejected request can be resubmitted or deleted, and accepting creates a job linked to the
 * request. The helpers List, Submit and Status are shared; Status reads the current state from the
 * history row whose progrid equals the request's own. Request states checked are 1 after submit, 2
 * after accept and 3 after reject.
 */
using Xunit;

public class RequestsTests
{
	/// <summary>
	/// Only level 0 changes the level list, posted as a postback before searching; any other value
	/// leaves the page's default level, and cbProject is sent only when a project id is given.
	/// </summary>
	private static WebPage List(Browser ABrowser, string ALevel, string AProjectID = null)
	{
		WebPage vPage = ABrowser.Get("RequestsList.aspx");
		if (ALevel == "0") vPage = ABrowser.Post(vPage, new() { ["cbLevel"] = "0" }, "cbLevel|");
		return ABrowser.Post(vPage, AProjectID == null ? new() : new() { ["cbProject"] = AProjectID }, "btSearch");
	}

	/// <summary>
	/// Optionally picks the project through its postback, then submits with a description holding a
	/// less-than sign so pages can be checked for escaping; the id is found by title, so each title
	/// must be unique.
	/// </summary>
	private static int Submit(Browser ABrowser, string ATitle, int AProjectID = 0)
	{
		WebPage vCreate = ABrowser.Post(ABrowser.Get("RequestsList.aspx"), new(), "btCreate");
		if (AProjectID != 0) vCreate = ABrowser.Post(vCreate, new() { ["cbProject"] = AProjectID.ToString() }, "cbProject|");
		WebPage vPage = ABrowser.Post(vCreate, new() { ["edTitle"] = ATitle, ["edDescription"] = "Please < now", ["cbPriority"] = "1" }, "btSubmit");
		Assert.Contains("<title>Requests</title>", vPage.Html);
		return Convert.ToInt32(Db.Scalar("SELECT requestid FROM bb_request WHERE title = ?", ATitle));
	}

	private static string Status(int ARequestID)
	{
		return (string)Db.Scalar("SELECT h.requeststatusid FROM bb_request r, bb_requesthistory h WHERE r.requestid = ? AND h.requestid = r.requestid AND h.progrid = r.progrid", ARequestID);
	}

	[Fact]
	public void SubmitAcceptMakesAJob()
	{
		string vManager = Db.User("RMGR"), vRequester = Db.User("RREQ");
		// The requester holds right 3 and the manager right 0; the manager's second project, held
		// with right 1, is why the list is filtered to this one.
		int vProject = Db.Project("Request project", vManager, "0", vRequester, "3");
		Db.Project("Managers own project", vManager, "1");
		string vTitle = "Accepted " + vRequester;
		int vRequest = Submit(Browser.LogIn(vRequester, "pw"), vTitle);
		Assert.Equal("1", Status(vRequest));

		Browser vBrowser = Browser.LogIn(vManager, "pw");
		WebPage vList = List(vBrowser, "0", vProject.ToString());
		WebPage vEdit = vBrowser.Post(vList, new(), Browser.Link(vList, vRequest.ToString(), "Edit"));
		// The manager's edit offers Accept but neither Submit nor Delete, and shows the
		// description HTML-escaped.
		Assert.Contains("id=\"btAccept\"", vEdit.Html);
		Assert.DoesNotContain("id=\"btSubmit\"", vEdit.Html);
		Assert.DoesNotContain("id=\"btDelete\"", vEdit.Html);
		Assert.Contains("Please &lt; now", vEdit.Html);
		// An empty reason is refused with an alert.
		Assert.Contains("alert('The reason is required", vBrowser.Post(vEdit, new() { ["edReason"] = "" }, "btAccept").Html);

		vList = vBrowser.Post(vEdit, new() { ["edReason"] = "Good idea" }, "btAccept");
		Assert.Equal("2", Status(vRequest));
		// After accepting, the list comes back still filtered to the project and without a Create
		// button.
		Assert.Contains(new KeyValuePair<string, string>("cbProject", vProject.ToString()), Browser.Fields(vList.Html));
		Assert.DoesNotContain("id=\"btCreate\"", vList.Html);
		// The new job carries the request id, priority 1 and one history row.
		Assert.Equal(vRequest, Convert.ToInt32(Db.Scalar("SELECT requestid FROM bb_job WHERE title = ?", vTitle)));
		Assert.Equal("1", Db.Scalar("SELECT priorityid FROM bb_job WHERE title = ?", vTitle));
		Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_jobhistory h, bb_job j WHERE h.jobid = j.jobid AND j.requestid = ?", vRequest)));

		int vJob = Convert.ToInt32(Db.Scalar("SELECT jobid FROM bb_job WHERE requestid = ?", vRequest));
		WebPage vJobs = vBrowser.Post(vBrowser.Get("JobsList.aspx"), new() { ["edTitle"] = vTitle }, "btSearch");
		WebPage vJobView = vBrowser.Post(vJobs, new(), Browser.Link(vJobs, vJob.ToString(), "View"));
		// A job made from a request has a button to open it; the request view shows the accept
		// reason, and Back returns to the job.
		WebPage vRequestView = vBrowser.Post(vJobView, new(), "btViewRequest");
		Assert.Contains("Good idea", vRequestView.Html);
		Assert.Contains("Job Properties - ID # " + vJob, vBrowser.Post(vRequestView, new(), "btBack").Html);
	}

	[Fact]
	public void RejectResubmitAndDelete()
	{
		string vManager = Db.User("RJM"), vRequester = Db.User("RJR");
		Db.Project("Reject project", vManager, "0", vRequester, "3");
		Browser vRequesterBrowser = Browser.LogIn(vRequester, "pw");
		int vRequest = Submit(vRequesterBrowser, "Rejected " + vRequester);
		// The requester gets no Edit on a request that is still submitted.
		Assert.Null(Browser.Link(List(vRequesterBrowser, "1, 3"), vRequest.ToString(), "Edit"));

		Browser vBrowser = Browser.LogIn(vManager, "pw");
		WebPage vList = List(vBrowser, "0");
		Assert.Contains("<title>Requests</title>", vBrowser.Post(vBrowser.Post(vList, new(), Browser.Link(vList, vRequest.ToString(), "Edit")), new() { ["edReason"] = "No" }, "btReject").Html);
		// Rejecting returns to the requests list and sets status 3.
		Assert.Equal("3", Status(vRequest));

		vList = List(vRequesterBrowser, "1, 3");
		WebPage vView = vRequesterBrowser.Post(vList, new(), Browser.Link(vList, vRequest.ToString(), "View"));
		// After rejection the requester sees Edit; that form offers Submit but not Accept, and
		// submitting again returns the status to 1.
		Assert.Contains("id=\"btEdit\"", vView.Html);
		WebPage vEdit = vRequesterBrowser.Post(vView, new(), "btEdit");
		Assert.Contains("id=\"btSubmit\"", vEdit.Html);
		Assert.DoesNotContain("id=\"btAccept\"", vEdit.Html);
		Assert.Contains("<title>Requests</title>", vRequesterBrowser.Post(vEdit, new() { ["edReason"] = "Please reconsider" }, "btSubmit").Html);
		Assert.Equal("1", Status(vRequest));

		vList = List(vBrowser, "0");
		vBrowser.Post(vBrowser.Post(vList, new(), Browser.Link(vList, vRequest.ToString(), "Edit")), new() { ["edReason"] = "Still no" }, "btReject");
		vList = List(vRequesterBrowser, "1, 3");
		// After a second rejection the requester opens Edit straight from the list and deletes;
		// the request and all its history rows go.
		vEdit = vRequesterBrowser.Post(vList, new(), Browser.Link(vList, vRequest.ToString(), "Edit"));
		Assert.Contains("<title>Requests</title>", vRequesterBrowser.Post(vEdit, new(), "btDelete").Html);
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_request WHERE requestid = ?", vRequest)));
		Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM bb_requesthistory WHERE requestid = ?", vRequest)));
	}

	[Fact]
	public void SubmitAsksForAProjectTheUserLostMeanwhile()
	{
		string vRequester = Db.User("RLOST");
		Db.Project("Lost request project", vRequester, "3");
		Browser vBrowser = Browser.LogIn(vRequester, "pw");
		// The list is loaded while the user still belongs to the project, so Create is still
		// reachable; after the membership goes, submitting asks for a project.
		WebPage vList = vBrowser.Get("RequestsList.aspx");
		Db.Run("DELETE FROM bb_userproject WHERE userid = ?", vRequester);
		WebPage vCreate = vBrowser.Post(vList, new(), "btCreate");
		Assert.Contains("alert('The project is required", vBrowser.Post(vCreate, new() { ["edTitle"] = "Lost", ["edDescription"] = "x" }, "btSubmit").Html);
	}

	[Fact]
	public void ViewShowsHistoryPrintsAndGoesBack()
	{
		string vRequester = Db.User("RV");
		Db.Project("First request project", vRequester, "3");
		// The second project, held with right 1, is the one chosen on submit.
		int vProject = Db.Project("View request project", vRequester, "1");
		// Renumbering that project's area to 7 shows the stored area comes from the chosen
		// project.
		Db.Run("UPDATE bb_area SET areaid = 7 WHERE projectid = ?", vProject);
		Browser vBrowser = Browser.LogIn(vRequester, "pw");
		string vTitle = "Viewed " + vRequester;
		int vRequest = Submit(vBrowser, vTitle, vProject);
		Assert.Equal(7, Convert.ToInt32(Db.Scalar("SELECT areaid FROM bb_request WHERE requestid = ?", vRequest)));
		WebPage vList = vBrowser.Post(vBrowser.Get("RequestsList.aspx"), new() { ["edTitle"] = vTitle }, "btSearch");
		Assert.StartsWith("%PDF", vBrowser.Post(vList, new(), "btPrint").Html);
		WebPage vView = vBrowser.Post(vList, new(), Browser.Link(vList, vRequest.ToString(), "View"));
		Assert.Contains(vTitle, vView.Html);
		// The submit date appears as day, upper-case month abbreviation and year.
		Assert.Contains(DateTime.Now.ToString("dd MMM yyyy").ToUpper(), vView.Html);
		Assert.Contains("Submitted", vView.Html);
		// A requester's own submitted request has no Edit button.
		Assert.DoesNotContain("id=\"btEdit\"", vView.Html);
		Assert.Contains("Please &lt; now", vView.Html);
		// The page escapes the description, while the PDF text keeps the raw less-than sign inside
		// its text-showing operator.
		Assert.Contains("(Description: Please < now) Tj", vBrowser.Post(vView, new(), "btPrint").PdfText());
		vList = vBrowser.Post(vView, new(), "btBack");
		// Back restores the title filter and the request's row.
		Assert.Contains("value=\"" + vTitle + "\"", vList.Html);
		Assert.NotNull(Browser.Link(vList, vRequest.ToString(), "View"));
	}
}
