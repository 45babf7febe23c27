<%@ Page Language="C#" AutoEventWireup="true" CodeFile="login.aspx.cs" Inherits="User_login" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>会员登录</title>
    <script>function a(id, text) { document.getElementById(id).placeholder = text; }</script>
</head>
<body>
    <form id="form1" runat="server">
        用户名：<asp:TextBox ID="TxtUserName" runat="server" /><br />
        密码：<asp:TextBox ID="TxtPassword" runat="server" TextMode="Password" /><br />
        <div id="trVcodeRegister" runat="server" visible="false">
            验证码：<asp:TextBox ID="TxtValidateCode" runat="server" /><img src="/Common/ValidateCode.ashx" />
        </div>
        <asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" />
        <asp:HyperLink ID="hlReg" runat="server" NavigateUrl="Login.aspx?RegID=1" Text="Email登录" />
        <asp:HyperLink ID="uidReg" runat="server" NavigateUrl="Login.aspx?RegID=2" Text="用户ID登录" /><br />
        <asp:Label ID="AppTitle" runat="server" Text="合作网站帐号登录：" />
        <asp:LinkButton ID="appSina" runat="server" Text="新浪微博" OnClick="appSina_Click" />
        <asp:LinkButton ID="appQQ" runat="server" Text="QQ" OnClick="appQQ_Click" />
        <asp:LinkButton ID="appBaidu" runat="server" Text="百度" OnClick="appBaidu_Click" />
        <asp:LinkButton ID="appKaiXin" runat="server" Text="开心网" OnClick="appKaiXin_Click1" />
        <asp:LinkButton ID="appRenRen" runat="server" Text="人人网" OnClick="appRenRen_Click1" />
        <asp:LinkButton ID="appNetease" runat="server" Text="网易微博" OnClick="appNetease_Click1" />
        <span id="qqLoginBtn" runat="server">
            <script src="http://qzonestyle.gtimg.cn/qzone/openapi/qc_loader.js" data-appid="<%=QQAPPID%>" data-redirecturi="<%=QQCALLBACKURL%>"></script>
            <script>QC.Login({ btnId: "qqLoginBtn" });</script>
        </span>
    </form>
</body>
</html>
