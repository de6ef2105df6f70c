<%@ Page Language="C#" Inherits="Sydenor.SharePoint.WarmUp.Page.WarmUpJobConfigurationPage" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>WarmUp job configuration</title></head>
<body>
<form runat="server">
<p>Additional addresses to keep awake, one a line:</p>
<SharePoint:InputFormTextBox ID="AdditionalUrl" runat="server" TextMode="MultiLine" Rows="8" Columns="80" />
<p><asp:Button ID="BtnSetAdditionalUrl" runat="server" Text="Save" OnClick="BtnSetAdditionalUrl_Click" /></p>
</form>
</body>
</html>
