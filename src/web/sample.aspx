<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sample.aspx.cs" Inherits="SampleWebApp.web.sample" %>

<!DOCTYPE html>
<html>
<head>
    <title>Indicators</title>
</head>
<body>
    <form runat="server">
        <asp:Label ID="lblSelectedYear" runat="server" Text="Year" />
        <asp:DropDownList ID="IndicatorYearDDL" runat="server" AutoPostBack="true">
            <asp:ListItem Value="2006">2006</asp:ListItem>
            <asp:ListItem Value="2007">2007</asp:ListItem>
        </asp:DropDownList>
        <asp:Label ID="lblMainIndic" runat="server" Text="Main indicator" />
        <asp:DropDownList ID="MainIndicDDL" runat="server" AutoPostBack="true">
            <asp:ListItem Value="1">Indicator 1</asp:ListItem>
        </asp:DropDownList>
        <asp:Label ID="lblSubIndic" runat="server" Text="Sub indicator" />
        <asp:ListBox ID="SubIndicLbx" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SubIndicLbx_SelectedIndexChanged">
            <asp:ListItem Value="3">Sub indicator 3</asp:ListItem>
            <asp:ListItem Value="4">Sub indicator 4</asp:ListItem>
            <asp:ListItem Value="5">Sub indicator 5</asp:ListItem>
        </asp:ListBox>

        <asp:Label ID="lblMandC" runat="server" Text="Map and table" />
        <asp:Image ID="ImgFile" runat="server" />

        <asp:Label ID="lblLegend" runat="server" Text="Legend" />
        <table>
            <tr><td><asp:Label ID="lblHighPV" runat="server" Text="High" /></td>
                <td><asp:Label ID="lblRg11" runat="server" /> <asp:Label ID="lblRg1To" runat="server" Text="to" /> <asp:Label ID="lblRg12" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblMediumPV" runat="server" Text="Medium" /></td>
                <td><asp:Label ID="lblRg21" runat="server" /> <asp:Label ID="lblRg2To" runat="server" Text="to" /> <asp:Label ID="lblRg22" runat="server" /></td></tr>
            <tr><td><asp:Label ID="lblLowPV" runat="server" Text="Low" /></td>
                <td><asp:Label ID="lblRg31" runat="server" /> <asp:Label ID="lblRg3To" runat="server" Text="to" /> <asp:Label ID="lblRg32" runat="server" /></td></tr>
            <tr><td colspan="2"><asp:Label ID="lblUnPopulatedAreas" runat="server" Text="Unpopulated areas" /></td></tr>
            <tr><td colspan="2"><asp:Label ID="lblUnAvailableData" runat="server" Text="Data not available" /></td></tr>
        </table>

        <asp:DataGrid ID="MapDataDG" runat="server" AutoGenerateColumns="true" />
    </form>
</body>
</html>
