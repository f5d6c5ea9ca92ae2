/*
 * Tests the status object, the handler and the control directly, with no running site. The status
 * tests check the computed percentage, the elapsed time and the attributes that Serialize writes.
 * The handler test feeds a query string through a bare HttpContext and reads back the XML it
 * writes.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using CoolServerControl;
using CoolServerControl.CoolHandler;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void StatusGivesItsPercentageAndSerializesEveryAttribute()
    {
        var status = new CoolProgressBarStatus(DateTime.Now.AddMinutes(-5), 37, 120);

        // 37 of 120 is 30.833…, which the status gives to two decimals as 30.83, both as a number
        // and in the percent and text attributes.
        Assert.Equal(30.83, status.ProcessedPercentage);
        XmlElement element = status.Serialize().DocumentElement;
        Assert.Equal("status", element.Name);
        Assert.Equal("30.83", element.GetAttribute("percent"));
        Assert.Equal("120", element.GetAttribute("totalCount"));
        Assert.Equal("37", element.GetAttribute("processedCount"));
        Assert.Equal("30.83%", element.GetAttribute("text"));
        Assert.Equal(status.StartTime.ToShortTimeString(), element.GetAttribute("starttime"));
        Assert.StartsWith("00:0", element.GetAttribute("elapsedtime"));
        Assert.True(element.HasAttribute("msgInJson"));
    }

    [Fact]
    public void ElapsedTimeOfMoreThanADayShowsTheWholeHours()
    {
        var status = new CoolProgressBarStatus(DateTime.Now - new TimeSpan(1, 2, 3, 4), 1, 2);

        // 1 day 2 h 3 min 4 s shows as 26:03:04, with the hours not wrapped at 24. The seconds may
        // read 05 if a second passes before the property is read.
        Assert.Matches("^26:03:0[45]$", status.ElapsedTimeStr);
    }

    [Fact]
    public void StatusMadeWithSettersSerializes()
    {
        var status = new CoolProgressBarStatus { StartTime = DateTime.Now, TotalCount = 4, ProcessedCount = 1, MsgText = "one of four" };

        XmlElement element = status.Serialize().DocumentElement;
        // 1 of 4 gives 25, written without decimals.
        Assert.Equal("25", element.GetAttribute("percent"));
        Assert.Equal("", element.GetAttribute("msgInJson"));
    }

    [Fact]
    public void HandlerAnswersOnePercentMoreAsXml()
    {
        var output = new StringWriter();
        // The third argument is the query string, so the handler sees Percentage=41 and answers 42
        // of 100.
        var context = new HttpContext(new HttpRequest("", "http://localhost/ProgressBar.UploadHandler.ashx", "Percentage=41"), new HttpResponse(output));

        new CoolProgressBarHandler().ProcessRequest(context);

        Assert.Equal("text/xml", context.Response.ContentType);
        var xml = new XmlDocument();
        xml.LoadXml(output.ToString());
        Assert.Equal("42", xml.DocumentElement.GetAttribute("percent"));
        Assert.Equal("100", xml.DocumentElement.GetAttribute("totalCount"));
        Assert.Equal("42%", xml.DocumentElement.GetAttribute("text"));
    }

    [Fact]
    public void CountsReadBeforeTheControlHasChildrenAreZero()
    {
        Assert.Equal(0, new CoolProgressBar().TotalCount);
    }
}
