// Drives the running site as a browser does: GET a page, POST its form back with every field.
using System.Net;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A single response: Html is the body decoded as UTF-8 whatever its type, while Bytes keeps the
/// raw body for binary replies such as PDF.
/// </summary>
public class WebPage
{
	public string Url, Html, ContentType;
	public byte[] Bytes;
	public int Status;
	public bool Has(string AText) { return Html.Contains(AText); }

	/// <summary>The drawing commands of a PDF page, its compressed content streams inflated.</summary>
	public string PdfText()
	{
		string vText = "";
		// Latin1 maps each byte to one char, so match positions equal byte offsets and can index
		// Bytes directly. Only streams with exactly this dictionary and "\n" line ends are found,
		// and the number after Length is taken as the compressed byte count.
		foreach (Match vStream in Regex.Matches(System.Text.Encoding.Latin1.GetString(Bytes), "<</Length (\\d+)/Filter/FlateDecode>>\nstream\n"))
		{
			// ZLibStream reads the zlib header that FlateDecode data carries. Each inflated stream
			// is appended in file order.
			var vInflate = new System.IO.Compression.ZLibStream(new MemoryStream(Bytes, vStream.Index + vStream.Length, int.Parse(vStream.Groups[1].Value)), System.IO.Compression.CompressionMode.Decompress);
			vText += new StreamReader(vInflate, System.Text.Encoding.Latin1).ReadToEnd();
		}
		return vText;
	}
}

public class Browser
{
	/// <summary>
	/// The SITE_URL environment variable overrides the local default.
	/// </summary>
	public static readonly string Site = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8480";
	private readonly HttpClient FClient;

	public Browser()
	{
		// Each Browser has its own cookie container, so the session cookie set at login is sent on
		// every later request. Redirects are followed, so WebPage.Url is the final address, which
		// LogIn checks.
		FClient = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true });
	}

	/// <summary>A browser logged in as the user.</summary>
	public static Browser LogIn(string AUserID = "ADMIN", string APassword = "admin")
	{
		Browser vBrowser = new Browser();
		// Posts the login form of default.aspx; success is judged only by the landing URL ending
		// in frame.htm.
		WebPage vPage = vBrowser.Post(vBrowser.Get("default.aspx"), new() { ["edUserID"] = AUserID, ["edPassword"] = APassword }, "btLogin");
		Assert.EndsWith("frame.htm", vPage.Url);
		return vBrowser;
	}

	/// <summary>
	/// APath is relative to the site root and has no leading slash.
	/// </summary>
	public WebPage Get(string APath) { return Send(new HttpRequestMessage(HttpMethod.Get, Site + "/" + APath)); }

	/// <summary>Posts the page's form with its current values, the changes given and the button pressed
	/// (a name, or "target|argument" for a postback link).</summary>
	public WebPage Post(WebPage APage, Dictionary<string, string> AChanges, string AButton = null)
	{
		// Starts from the fields the page would send, then drops the changed ones and any stale
		// event target or argument. A change with a null value is dropped and never re-added, so
		// it removes that field, for example to untick a box.
		List<KeyValuePair<string, string>> vFields = Fields(APage.Html);
		vFields.RemoveAll(f => AChanges.ContainsKey(f.Key) || f.Key == "__EVENTTARGET" || f.Key == "__EVENTARGUMENT");
		foreach (var vChange in AChanges) if (vChange.Value != null) vFields.Add(new(vChange.Key, vChange.Value));
		// "target|argument" mimics __doPostBack. Otherwise the pressed button's name and value are
		// sent, as a browser does for the clicked submit; the regex needs name before value in the
		// tag and yields "" if it doesn't match.
		if (AButton != null && AButton.Contains('|'))
		{
			vFields.Add(new("__EVENTTARGET", AButton.Split('|')[0]));
			vFields.Add(new("__EVENTARGUMENT", AButton.Split('|')[1]));
		}
		else if (AButton != null)
			vFields.Add(new(AButton, Regex.Match(APage.Html, "name=\"" + Regex.Escape(AButton) + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value));
		// The action is HTML-decoded so that &amp; becomes &, then resolved against the page URL,
		// so relative actions work.
		string vAction = WebUtility.HtmlDecode(Regex.Match(APage.Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
		Uri vUri = new Uri(new Uri(APage.Url), vAction);
		return Send(new HttpRequestMessage(HttpMethod.Post, vUri) { Content = new FormUrlEncodedContent(vFields) });
	}

	private WebPage Send(HttpRequestMessage ARequest)
	{
		// A synchronous send: error statuses don't throw and only end up in Status, which is how
		// the tests check for 500.
		HttpResponseMessage vResponse = FClient.Send(ARequest);
		byte[] vBytes = vResponse.Content.ReadAsByteArrayAsync().Result;
		return new WebPage
		{
			Url = vResponse.RequestMessage.RequestUri.ToString(), Status = (int)vResponse.StatusCode, Bytes = vBytes,
			ContentType = vResponse.Content.Headers.ContentType?.MediaType ?? "", Html = System.Text.Encoding.UTF8.GetString(vBytes)
		};
	}

	/// <summary>The fields a browser would send: inputs, checked boxes, selected options, text areas.</summary>
	public static List<KeyValuePair<string, string>> Fields(string AHtml)
	{
		var vFields = new List<KeyValuePair<string, string>>();
		// Only the first form on the page is read.
		string vForm = Regex.Match(AHtml, "<form.*?</form>", RegexOptions.Singleline).Value;
		foreach (Match vInput in Regex.Matches(vForm, "<input[^>]*>"))
		{
			string vTag = vInput.Value, vName = Attr(vTag, "name"), vType = (Attr(vTag, "type") ?? "text").ToLower();
			// Buttons are skipped because Post adds only the pressed one; disabled inputs are
			// skipped as a browser skips them.
			if (vName == null || vType == "submit" || vType == "button" || vType == "image" || Regex.IsMatch(vTag, "\\sdisabled")) continue;
			// A checkbox or radio counts as checked if "checked" appears anywhere in its tag.
			if ((vType == "checkbox" || vType == "radio") && !vTag.Contains("checked")) continue;
			// A checkbox without a value attribute sends "on", as browsers do.
			vFields.Add(new(vName, WebUtility.HtmlDecode(Attr(vTag, "value") ?? (vType == "checkbox" ? "on" : ""))));
		}
		foreach (Match vSelect in Regex.Matches(vForm, "<select[^>]*>.*?</select>", RegexOptions.Singleline))
		{
			string vName = Attr(vSelect.Value, "name");
			var vOptions = Regex.Matches(vSelect.Value, "<option[^>]*>").Select(m => m.Value).ToList();
			var vChosen = vOptions.Where(o => o.Contains("selected")).ToList();
			// With nothing selected, a dropdown sends its first option, as a browser does; a
			// multiple list or one with size 2 to 9 sends nothing.
			if (vChosen.Count == 0 && vOptions.Count > 0 && !vSelect.Value.Contains("multiple") && !Regex.IsMatch(vSelect.Value, "size=\"[2-9]")) vChosen.Add(vOptions[0]);
			foreach (string vOption in vChosen) vFields.Add(new(vName, WebUtility.HtmlDecode(Attr(vOption, "value"))));
		}
		foreach (Match vArea in Regex.Matches(vForm, "<textarea[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
			vFields.Add(new(Attr(vArea.Value, "name"), WebUtility.HtmlDecode(vArea.Groups[1].Value.TrimStart('\n', '\r'))));
		return vFields;
	}

	public static string Attr(string ATag, string AName)
	{
		// Matches only double-quoted values preceded by whitespace; the attribute name is matched
		// case-insensitively. Returns null when the attribute is absent.
		Match vMatch = Regex.Match(ATag, "\\s" + AName + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
		return vMatch.Success ? vMatch.Groups[1].Value : null;
	}

	/// <summary>The postback target of the link whose text is given, in the row holding the key.</summary>
	public static string Link(WebPage APage, string ARowKey, string AText)
	{
		// A row matches when the key is the whole text between a > and a <, with whitespace
		// allowed. The first matching row that has a link with the given text wins, and null means
		// none was found.
		foreach (Match vRow in Regex.Matches(APage.Html, "<tr.*?</tr>", RegexOptions.Singleline))
		{
			if (!Regex.IsMatch(vRow.Value, ">\\s*" + Regex.Escape(ARowKey) + "\\s*<")) continue;
			// Handles both the &#39;-encoded quotes and plain quotes that postback links may be
			// rendered with.
			Match vLink = Regex.Match(vRow.Value, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;([^&]*)&#39;\\)\"[^>]*>" + Regex.Escape(AText) + "<");
			if (!vLink.Success) vLink = Regex.Match(vRow.Value, "__doPostBack\\('([^']*)','([^']*)'\\)\"[^>]*>" + Regex.Escape(AText) + "<");
			if (vLink.Success) return vLink.Groups[1].Value + "|" + vLink.Groups[2].Value;
		}
		return null;
	}
}

public static class Db
{
	public static readonly string ConnectionString = "Server=127.0.0.1;Port=3407;Database=tracker;User ID=tracker;Password=tracker;SslMode=None";

	/// <summary>
	/// Returns the number of rows affected.
	/// </summary>
	public static int Run(string ASql, params object[] AValues) { return (int)Execute(c => c.ExecuteNonQuery(), ASql, AValues); }

	/// <summary>
	/// ExecuteScalar gives null when no row is found and DBNull.Value when the column is NULL; the
	/// tests rely on that difference.
	/// </summary>
	public static object Scalar(string ASql, params object[] AValues) { return Execute(c => c.ExecuteScalar(), ASql, AValues); }

	/// <summary>
	/// Each call opens and disposes its own connection. Values are bound to the ? placeholders by
	/// position, in the order given.
	/// </summary>
	private static object Execute(Func<MySqlCommand, object> AAction, string ASql, object[] AValues)
	{
		using var vConn = new MySqlConnection(ConnectionString);
		vConn.Open();
		using var vCommand = new MySqlCommand(ASql, vConn);
		foreach (object vValue in AValues) vCommand.Parameters.Add(new MySqlParameter { Value = vValue });
		return AAction(vCommand);
	}

	/// <summary>
	/// Seeded from the clock and times 10 so that IDs differ between runs: if ticks modulo 100000
	/// is 4321, FNext starts at 43210 and the first user is "GONE43211".
	/// </summary>
	private static int FNext = (int)(DateTime.Now.Ticks % 100000) * 10;

	/// <summary>A user with password "pw" and e-mail, and the given notification flags.</summary>
	public static string User(string APrefix, string AAdmin = "N", string AFlags = "YYYYYY")
	{
		string vUserID = (APrefix + (++FNext)).ToUpper();
		// AFlags needs at least six characters, one per notification column; a shorter string
		// throws.
		Run("INSERT INTO bb_user VALUES (?, '6BPhengRobM=', ?, ?, ?, ?, ?, ?, ?, ?, ?)", vUserID, "Name " + vUserID,
			vUserID.ToLower() + "@example.com", AAdmin, AFlags[0].ToString(), AFlags[1].ToString(), AFlags[2].ToString(), AFlags[3].ToString(), AFlags[4].ToString(), AFlags[5].ToString());
		return vUserID;
	}

	/// <summary>A project with one area and the users given with their rights ("USER", "0", ...).</summary>
	public static int Project(string AName, params string[] AUserRights)
	{
		// MAX+1 (1 on an empty table) is a unique ID only because tests run one at a time, as the
		// assembly attribute above sets.
		int vID = Convert.ToInt32(Scalar("SELECT COALESCE(MAX(projectid), 0) + 1 FROM bb_project"));
		Run("INSERT INTO bb_project VALUES (?, ?, 'Description', ?, 'ADMIN')", vID, AName, DateTime.Now.ToString("yyyyMMdd"));
		Run("INSERT INTO bb_area VALUES (?, 1, 'Main area')", vID);
		// AUserRights comes in user and right pairs; an odd count throws on the missing right.
		for (int i = 0; i < AUserRights.Length; i += 2)
			Run("INSERT INTO bb_userproject VALUES (?, ?, ?)", vID, AUserRights[i], AUserRights[i + 1]);
		return vID;
	}

	/// <summary>A job in the project with the given status and people.</summary>
	public static int Job(int AProjectID, string ATitle, string AStatusID, string AInserter, string AOwner = "", string AAssignee = "")
	{
		int vID = Convert.ToInt32(Scalar("SELECT COALESCE(MAX(jobid), 0) + 1 FROM bb_job"));
		Run("INSERT INTO bb_job (jobid, title, description, projectid, areaid, statusid, priorityid, jobtypeid, insertuserid, insertnote, insertdate, owneruserid, ownernote, assigneduserid, expirydate, assignmentdate, closedate, closenote) VALUES (?, ?, 'Text', ?, 1, ?, '2', '1', ?, '', ?, ?, '', ?, '', ?, '', '')",
			vID, ATitle, AProjectID, AStatusID, AInserter, DateTime.Now.ToString("yyyyMMddHHmmss"), AOwner, AAssignee, AAssignee == "" ? "" : DateTime.Now.ToString("yyyyMMddHHmmss"));
		// A first history row records the job's initial owner, assignee and status.
		Run("INSERT INTO bb_jobhistory VALUES (?, 1, ?, ?, ?, '2', '', ?)", vID, AOwner, AAssignee, AStatusID, DateTime.Now.ToString("yyyyMMddHHmmss"));
		return vID;
	}
}

public static class Mail
{
	/// <summary>
	/// MAIL_DIR overrides the run/mail folder, taken relative to the test output directory.
	/// </summary>
	public static readonly string Dir = Environment.GetEnvironmentVariable("MAIL_DIR") ?? Path.Combine(AppContext.BaseDirectory, "../../../../run/mail");

	/// <summary>The messages the SMTP sink received for the address.</summary>
	public static List<string> To(string AAddress)
	{
		var vMessages = new List<string>();
		// Both the new and cur subfolders of the mail directory are scanned.
		foreach (string vSub in new[] { "new", "cur" })
			if (Directory.Exists(Path.Combine(Dir, vSub)))
				foreach (string vFile in Directory.GetFiles(Path.Combine(Dir, vSub)))
				{
					string vText = File.ReadAllText(vFile);
					// A message matches when a To: header line contains the address anywhere,
					// compared case-insensitively, so a longer address containing it also matches.
					if (Regex.IsMatch(vText, "^To: .*" + Regex.Escape(AAddress), RegexOptions.Multiline | RegexOptions.IgnoreCase)) vMessages.Add(vText);
				}
		return vMessages;
	}
}
