<%@ Page Language="C#" Inherits="MisaLio.Server.SilverlightSecurityDemoWebApplication.WebApplication.SecurityDemo" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MisaLio security demo</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Literal ID="Literal1" runat="server" Text="MisaLio security demo: sign in as a demo user" /></h1>
        <h2><asp:Literal ID="Literal2" runat="server" Text="LiveData" /></h2>
        <asp:Button ID="AllowAllDataAccess" runat="server" Text="All data sources" OnClick="AllowLiveDataAll_Click" />
        <asp:Button ID="AllowOpcDemoDataAccess" runat="server" Text="OpcDemo only" OnClick="AllowLiveDataOpcDemo_Click" />
        <asp:Button ID="ProhibitDataAccess" runat="server" Text="No access" OnClick="ProhibitLiveData_Click" />
        <asp:Button ID="Button7" runat="server" Text="Not signed in" OnClick="NoAuthLiveData_Click" />
        <h2><asp:Literal ID="Literal3" runat="server" Text="Alarms" /></h2>
        <asp:Button ID="Button1" runat="server" Text="All alarm groups" OnClick="AllowAlarmAll_Click" />
        <asp:Button ID="Button2" runat="server" Text="Plumbing only" OnClick="AllowAlarmPipes_Click" />
        <asp:Button ID="Button3" runat="server" Text="No access" OnClick="ProhibitAlarm_Click" />
        <asp:Button ID="Button8" runat="server" Text="Not signed in" OnClick="NoAuthAlarm_Click" />
        <h2><asp:Literal ID="Literal4" runat="server" Text="History" /></h2>
        <asp:Button ID="Button4" runat="server" Text="All data points" OnClick="AllowHistoryAll_Click" />
        <asp:Button ID="Button5" runat="server" Text="Tank 1 only" OnClick="AllowHistoryTank1_Click" />
        <asp:Button ID="Button6" runat="server" Text="No access" OnClick="ProhibitHistory_Click" />
        <asp:Button ID="Button9" runat="server" Text="Not signed in" OnClick="NoAuthHistory_Click" />
    </form>
</body>
</html>
