<%@ Page Language="C#" %>
<%@ Import Namespace="CoolServerControl" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        // Mono's page parser leaves Width and Height in markup as HTML attributes: set them here.
        Bar1.Width = 300;
        Bar1.Height = 22;
        Bar1.OnCompleted += Bar1_Completed;
        if (!IsPostBack)
        {
            Bar1.ProgressBarGuid = Guid.NewGuid().ToString();
            Bar1.StartProgressBar();
        }
    }

    void Bar1_Completed(CoolProgressBar bar, Guid progressBarGuid)
    {
        Result.Text = string.Format("Completed {0}: {1} of {2}, started {3:yyyy-MM-dd HH:mm:ss}, ended {4:yyyy-MM-dd HH:mm:ss}",
            progressBarGuid, bar.ProcessedCount, bar.TotalCount, bar.ProcessStartTime, bar.ProcessEndTime);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>CoolProgressBar example</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h1>CoolProgressBar</h1>
        <cool:CoolProgressBar ID="Bar1" runat="server" Interval="50" ProgressBarWidth="300"
            DefaultEmptyText="Waiting..." LabelLayout="Below">
            <CustomizableTemplate><p>Counting to 100 with ProgressBar.UploadHandler.ashx.</p></CustomizableTemplate>
        </cool:CoolProgressBar>
        <p><asp:Label ID="Result" runat="server" /></p>
    </form>
</body>
</html>
