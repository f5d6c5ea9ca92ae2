/*
 * Drives the running example site over HTTP and in headless Chromium. xUnit builds one ExampleSite
 * for the class and passes it to the constructor, so every test uses the same server. Tests pull
 * values out of the returned HTML with regular expressions and follow the links they find.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class SiteTests : IClassFixture<ExampleSite>
{
    readonly ExampleSite site;

    public SiteTests(ExampleSite site)
    {
        this.site = site;
    }

    /// <summary>
    /// Returns the first capture group. A missing match fails the test and names the pattern.
    /// </summary>
    static string Find(string html, string pattern)
    {
        Match match = Regex.Match(html, pattern);
        Assert.True(match.Success, "no match for " + pattern);
        return match.Groups[1].Value;
    }

    string Get(string path)
    {
        // Paths copied from HTML can carry entities such as &amp;. The leading slash is dropped
        // because Url already ends with one.
        return new WebClient().DownloadString(site.Url + WebUtility.HtmlDecode(path).TrimStart('/'));
    }

    [Fact]
    public void PageHasTheControlItsScriptsStylesheetAndSettings()
    {
        string html = Get("Default.aspx");

        string css = Find(html, "(?s)<head>.*<link href=\"([^\"]+)\" type=\"text/css\" rel=\"stylesheet\" />.*</head>");
        Assert.Contains(".w-progress-wrap", Get(css));
        Assert.Matches("<span id=\"Bar1\"><input type=\"hidden\" id=\"Bar1Hidden\" name=\"Bar1Hidden\" /><input type=\"submit\" name=\"Bar1CompleteBtn\" value=\"Complete Button\" id=\"Bar1CompleteBtn\" style=\"display:none;\" />", html);
        // Every ScriptResource.axd script is fetched and joined, so each marker below may come
        // from any of them.
        string scripts = string.Join("\n", Regex.Matches(html, "<script src=\"(/ScriptResource.axd[^\"]+)\"").Cast<Match>().Select(m => Get(m.Groups[1].Value)));
        Assert.Contains("/*! jQuery v1.9.1", scripts);
        Assert.Contains("jQuery Migrate - v1.2.1", scripts);
        Assert.Contains("@version: 1.0 Alpha-1", scripts);
        Assert.Contains("CoolServerControl.CoolProgressBar.registerClass", scripts);

        // Captures the JSON settings passed to $create for Bar1, whose id must parse as a Guid.
        string create = Find(html, "\\$create\\(CoolServerControl.CoolProgressBar, (\\{.*\\}), null, null, \\$get\\(\"Bar1\"\\)\\);");
        Guid.Parse(Find(create, "\"ProgressBarGuid\":\"([^\"]+)\""));
        foreach (string setting in new[] { "\"Interval\":50", "\"Width\":300", "\"LabelLayout\":\"Below\"", "\"HiddenFieldId\":\"Bar1Hidden\"",
            "\"RequestUrl\":\"/ProgressBar.UploadHandler.ashx\"", "\"CompleteBtnUrl\":\"__doPostBack(\\u0027Bar1CompleteBtn\\u0027,\\u0027\\u0027)\"" })
        {
            Assert.Contains(setting, create);
        }
    }

    [Fact]
    public void PostbackThroughTheCompleteButtonRaisesOnCompleted()
    {
        string html = Get("Default.aspx");
        string guid = Find(html, "\"ProgressBarGuid\":\"([^\"]+)\"");
        // Posts the form as if Bar1CompleteBtn were clicked, returning the page's view state and
        // event validation with the given hidden value.
        Func<string, string> postBack = hidden => Encoding.UTF8.GetString(new WebClient().UploadValues(site.Url + "Default.aspx", new NameValueCollection
        {
            { "__EVENTTARGET", "Bar1CompleteBtn" },
            { "__EVENTARGUMENT", "" },
            { "__VIEWSTATE", Find(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"") },
            { "__EVENTVALIDATION", Find(html, "id=\"__EVENTVALIDATION\" value=\"([^\"]*)\"") },
            { "Bar1Hidden", hidden },
        }));

        // The hidden value holds the guid, the start and end as yyyyMMddHHmmss, the total, then
        // the processed count, so "|7|3" reads as 3 of 7. With the guid field empty, the page
        // still reports the bar's own guid.
        Assert.Contains("Completed " + guid + ": 100 of 100, started 2026-12-13 10:00:00, ended 2026-12-13 10:01:05",
            postBack(guid + "|20261213100000|20261213100105|100|100"));
        Assert.Contains("Completed " + guid + ": 3 of 7, started 2026-12-13 10:00:00, ended 2026-12-13 10:01:05",
            postBack("|20261213100000|20261213100105|7|3"));
    }

    [Fact]
    public void EachBarOfAPageStartsWithItsOwnImageAndInterval()
    {
        string html = Get("TwoBars.aspx");

        Assert.Contains("$get(\"A\").control.OnProgressBarStart();", html);
        Assert.Contains("$get(\"B\").control.OnProgressBarStart();", html);
        Assert.Contains("\"BgImageUrl\":\"/images/own-bar.png\"", Find(html, "(\\$create\\(.*\\$get\\(\"A\"\\)\\))"));
        Assert.Contains("\"Interval\":1000", Find(html, "(\\$create\\(.*\\$get\\(\"B\"\\)\\))"));
    }

    [Fact]
    public void BarPollsToCompletionInTheBrowserAndPostsBack()
    {
        string profile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Virtual time lets page timers run through 60 s before the DOM is dumped. A fresh profile
        // folder is deleted afterwards.
        var start = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking " +
            "--disable-component-update --disable-sync --user-data-dir=" + profile + " --virtual-time-budget=60000 --dump-dom " + site.Url + "Default.aspx")
        { UseShellExecute = false, RedirectStandardOutput = true };
        string dom;
        using (Process chromium = Process.Start(start))
        {
            // Output is read to the end before waiting, so a full pipe cannot stall the browser.
            dom = chromium.StandardOutput.ReadToEnd();
            chromium.WaitForExit();
        }
        Directory.Delete(profile, true);

        string guid = Find(dom, "\"ProgressBarGuid\":\"([^\"]+)\"");
        // A finished run leaves two 14-digit timestamps and 100 of 100 in the hidden field, the
        // fill at the full 300 px width, and the completion message from the postback.
        Assert.Matches("id=\"Bar1Hidden\" name=\"Bar1Hidden\" value=\"" + guid + "\\|\\d{14}\\|\\d{14}\\|100\\|100\"", dom);
        Assert.Matches("<div class=\"w-progress-fill\" style=\"[^\"]*width: 300px;\"></div></div><div class=\"w-progress-label\">100%</div>", dom);
        Assert.Contains("Completed " + guid + ": 100 of 100, started ", dom);
    }
}
