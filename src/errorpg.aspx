<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="errorpg.aspx.cs" Inherits="SampleWebApp.errorpg" ValidateRequest="false" %>

<!DOCTYPE html>
<html>
<head>
    <title>Error</title>
</head>
<body>
    <asp:Label ID="lblError" runat="server" />
</body>
</html>
