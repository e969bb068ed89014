/*
 * Exercises the statistics pages through a logged-in browser session against data seeded with Db,
 * checking the rendered table cells and the chart image. Select builds a page's selection by
 * chaining one postback per chosen value. JpegSize reads the pixel size of the chart image so its
 * layout can be checked without decoding it. Each test creates its own users and projects, so
 * counts depend only on rows it seeds itself.
 */
using System.Text.RegularExpressions;
using Xunit;

public class StatsTests
{
	/// <summary>
	/// Walks the JPEG segment chain from offset 2, just past the start marker, and returns the size
	/// stored in the baseline frame header (marker 0xC0). For example, a segment at i = 2 with
	/// length 16 moves i to 20. Returns (0, 0) if the loop ends without finding that marker.
	/// </summary>
	private static (int Width, int Height) JpegSize(byte[] AJpeg)
	{
		for (int i = 2; i < AJpeg.Length; )
		{
			// The big-endian segment length counts its own two bytes but not the two marker bytes,
			// hence the extra 2 below.
			int vLength = AJpeg[i + 2] * 256 + AJpeg[i + 3];
			if (AJpeg[i + 1] == 0xC0) return (AJpeg[i + 7] * 256 + AJpeg[i + 8], AJpeg[i + 5] * 256 + AJpeg[i + 6]);
			i += 2 + vLength;
		}
		return (0, 0);
	}

	private static WebPage Select(Browser ABrowser, string APage, params string[] AValues)
	{
		WebPage vPage = ABrowser.Get(APage);
		// Each post starts from the page the previous one returned, so earlier additions carry
		// forward and values are added in the order given.
		foreach (string vValue in AValues) vPage = ABrowser.Post(vPage, new() { ["lxAvailable"] = vValue }, "btAdd");
		return vPage;
	}

	[Fact]
	public void QuickFiguresCountAndFold()
	{
		string vUser = Db.User("SQ");
		int vProject = Db.Project("Quick " + vUser, vUser, "0");
		Db.Job(vProject, "q1", "1", vUser);
		Db.Job(vProject, "q2", "2", vUser, vUser, vUser);
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vPage = vBrowser.Get("StatsQuick.aspx");
		// The (?s) flag lets .* cross line breaks, tying the row to anything after the pnAP panel;
		// the project has two jobs, hence 2.
		Assert.Matches("(?s)id=\"pnAP\".*Quick " + vUser + "</td><td>2</td>", vPage.Html);
		Assert.Matches("(?s)id=\"pnAP\".*Assigned</td><td>1</td>", vPage.Html);
		// Posting image coordinates acts as a click on the imAP image button, which should hide
		// the panel and switch its icon.
		vPage = vBrowser.Post(vPage, new() { ["imAP.x"] = "1", ["imAP.y"] = "1" });
		Assert.DoesNotContain("id=\"pnAP\"", vPage.Html);
		Assert.Contains("Fill Down.gif", vPage.Html);
	}

	[Fact]
	public void ProjectStatusCountsEachStatusAndDrawsThePies()
	{
		string vUser = Db.User("SP");
		int[] vProjects = { Db.Project("Pie A " + vUser, vUser, "0"), Db.Project("Pie B " + vUser, vUser, "0"), Db.Project("Pie C " + vUser, vUser, "0") };
		foreach (string vStatus in new[] { "1", "2", "2", "3", "4" }) Db.Job(vProjects[0], "s" + vStatus, vStatus, vUser);
		Db.Job(vProjects[1], "b", "1", vUser);
		Db.Job(vProjects[2], "c", "4", vUser);
		Browser vBrowser = Browser.LogIn(vUser, "pw");

		WebPage vPage = vBrowser.Post(Select(vBrowser, "StatsProjectStatus.aspx", vProjects[0].ToString()), new(), "btShow");
		// Statuses 1, 2, 2, 3, 4 give one, two, one and one jobs per column, then a total of 5.
		Assert.Matches("Pie A " + vUser + "</td><td>1</td><td>2</td><td>1</td><td>1</td><td>5</td>", vPage.Html);

		vPage = vBrowser.Post(vPage, new() { ["rlShow"] = "C" }, "btShow");
		Assert.Contains("StatsProjectStatusChart.aspx", vPage.Html);
		WebPage vChart = vBrowser.Get("StatsProjectStatusChart.aspx");
		Assert.Equal("image/jpeg", vChart.ContentType);
		Assert.Equal(400, JpegSize(vChart.Bytes).Width);

		// Starts from a fresh page and selects three projects out of creation order, so the chart
		// is drawn for more than one project.
		vPage = Select(vBrowser, "StatsProjectStatus.aspx", vProjects[1].ToString(), vProjects[2].ToString(), vProjects[0].ToString());
		vBrowser.Post(vPage, new() { ["rlShow"] = "C" }, "btShow");
		var vSize = JpegSize(vBrowser.Get("StatsProjectStatusChart.aspx").Bytes);
		Assert.Equal(800, vSize.Width);
		Assert.True(vSize.Height > 2 * 300);
	}

	[Fact]
	public void UserActivityCountsPerProjectAndUser()
	{
		string vUser = Db.User("SA"), vOther = Db.User("SAO");
		int vProject = Db.Project("Activity " + vUser, vUser, "0", vOther, "1");
		Db.Job(vProject, "a1", "2", vUser, vUser, vOther);
		Db.Job(vProject, "a2", "2", vUser, vUser, vOther);
		Browser vBrowser = Browser.LogIn(vUser, "pw");
		WebPage vPage = vBrowser.Post(Select(vBrowser, "StatsUserActivity.aspx", vProject.ToString()), new(), "btShow");
		Assert.Contains(vUser + "</td><td>2</td><td>2</td><td>0</td>", vPage.Html);
		Assert.Contains(vOther + "</td><td>0</td><td>0</td><td>2</td>", vPage.Html);
	}

	[Fact]
	public void UserLogCountsLogInsWithinTheDates()
	{
		string vUser = Db.User("SL");
		Browser.LogIn(vUser, "pw");
		Browser.LogIn(vUser, "pw");
		// Adds a third log entry dated in 2020 beside today's two log-ins, giving the date filters
		// something to separate.
		Db.Run("INSERT INTO bb_log VALUES (?, ?, '20200101120000')", Convert.ToInt32(Db.Scalar("SELECT MAX(logid) + 1 FROM bb_log")), vUser);
		Browser vBrowser = Browser.LogIn();
		WebPage vPage = Select(vBrowser, "StatsUserLog.aspx", vUser);
		// Every post reuses vPage, so each date filter is applied alone: no dates gives 3, from
		// 2021 gives the 2 recent ones, up to 2020 gives 1.
		Assert.Contains(vUser.ToLower() + "@example.com</td><td>3</td>", vBrowser.Post(vPage, new(), "btShow").Html);
		Assert.Contains(vUser.ToLower() + "@example.com</td><td>2</td>", vBrowser.Post(vPage, new() { ["edDateFrom"] = "01/01/2021" }, "btShow").Html);
		Assert.Contains(vUser.ToLower() + "@example.com</td><td>1</td>", vBrowser.Post(vPage, new() { ["edDateTo"] = "31/12/2020" }, "btShow").Html);
		// A date without leading zeros is refused, not parsed.
		Assert.Contains("alert('The dates must be dd/mm/yyyy", vBrowser.Post(vPage, new() { ["edDateTo"] = "1/1/2021" }, "btShow").Html);
	}
}
