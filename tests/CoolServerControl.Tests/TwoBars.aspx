<%@ Page Language="C#" %>
<%-- Test page: two bars on one page, one with a page's own image and one with the default Interval. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        A.StartProgressBar();
        B.StartProgressBar();
    }
</script>
<html>
<head runat="server"><title>Two bars</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <cool:CoolProgressBar ID="A" runat="server" Interval="50" BgImageUrl="/images/own-bar.png" />
        <cool:CoolProgressBar ID="B" runat="server" />
    </form>
</body>
</html>
