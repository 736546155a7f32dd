<%@ Page Language="C#" Inherits="MisaLio.Server.SilverlightSecurityDemoWebApplication.WebApplication.AlarmSecurityDemo" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MisaLio alarm security demo</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><asp:Literal ID="SessionDescription" runat="server" /></p>
        <asp:Button ID="EndSession" runat="server" Text="End session" OnClick="EndSession_Click" />
        <!-- The alarm security demo (004); it acknowledges as the signed-in user. -->
        <object data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="100%" height="600">
            <param name="source" value="ClientBin/MisaLio.Client.AlarmSecurityDemo.xap" />
            <param name="initParams" value="UserName=<%= HttpUtility.HtmlAttributeEncode(User.Identity.Name) %>" />
        </object>
    </form>
</body>
</html>
