<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetOpenSearchDef.aspx.cs" Inherits="FederatedSearchSL.Web.GetOpenSearchDef" %>
<!DOCTYPE html>
<html>
<head><title>GetOpenSearchDef</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
