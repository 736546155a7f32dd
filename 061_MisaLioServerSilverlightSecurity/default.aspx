<%@ Page Language="C#" Inherits="MisaLio.Server.SilverlightSecurityDemoWebApplication._Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MisaLio LiveData security demo</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><asp:Literal ID="SessionDescription" runat="server" /></p>
        <asp:Button ID="EndSession" runat="server" Text="End session" OnClick="EndSession_Click" />
    </form>
</body>
</html>
