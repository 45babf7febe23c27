/*
 * Runs the user login page. On a first request it sends already signed-in users to Default.aspx
 * and hides each third-party login link whose provider node in Suppliers.xml has bool="0". When a
 * form posts postlogin=True along with a RegID query value, it checks the captcha, authenticates
 * and sets the login state itself. btnLogin_Click does the same for the server-side form, can sync
 * credentials with the bridge switched on in pdo.config, and redirects to a local returnUrl or to
 * Default.aspx. The provider click handlers reload Suppliers.xml into the shared Xml field, and
 * then redirect to that provider's authorization page.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Text;
using EvreTix.BLL;
using EvreTix.Model;
using EvreTix.Components;
using EvreTix.Common;
using Baidu.OAuth;
using System.Net;
using OAuth;
using RenrenDotSDK;
using SDK;
using EvreTix.API;
using ucApi;

public partial class User_login : System.Web.UI.Page
{
    B_User bll = new B_User();
    protected ApiAction api = new ApiAction();
    /// <summary>
    /// Its Discuz flag decides whether btnLogin_Click also logs in through the ucApi bridge.
    /// </summary>
    readonly ApiConfig ApiCfg = new ApiConfig("~/Config/pdo.config");
    /// <summary>
    /// Page_Load loads this only on a first request, and each provider handler loads it again. The
    /// QQ properties and getQQAppid read whatever was last loaded into it.
    /// </summary>
    public XmlDocument Xml = new XmlDocument();
    protected bool EnableAlipayCheckReg;
    public XmlNode XAPP;
    public string QQAPPID
    {
        get
        {
            // Each read selects the QQ node again and overwrites XAPP. A missing node or ID
            // attribute ends in a NullReferenceException.
            XAPP = Xml.SelectSingleNode("SuppliersList/QQ");
            return XAPP.Attributes["ID"].Value;
        }
    }
    public string QQCALLBACKURL
    {
        get
        {
            XAPP = Xml.SelectSingleNode("SuppliersList/QQ");
            return XAPP.Attributes["CallBackUrl"].Value;
        }
    }
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            // Response.Redirect with one argument ends the request, so signed-in users never reach
            // the setup below.
            if (bll.CheckLogin())
			{
                //已经登录    
                Response.Redirect("Default.aspx");
            }
            // Only the exact value "0" in a provider's bool attribute hides its link. Any other
            // value leaves it shown, and a missing node or attribute throws.
            Xml.Load(Server.MapPath("/config/Suppliers.xml"));
            XAPP = Xml.SelectSingleNode("SuppliersList/Sina");
            if (XAPP.Attributes["bool"].Value == "0")
                appSina.Visible = false;
            XAPP = Xml.SelectSingleNode("SuppliersList/QQ");
            if (XAPP.Attributes["bool"].Value == "0")
            {
                // The QQ switch hides two controls, the link and the separate login button.
                appQQ.Visible = false;
                qqLoginBtn.Visible = false;
            }
            XAPP = Xml.SelectSingleNode("SuppliersList/Baidu");
            if (XAPP.Attributes["bool"].Value == "0")
                appBaidu.Visible = false;
            XAPP = Xml.SelectSingleNode("SuppliersList/Renren");
            if (XAPP.Attributes["bool"].Value == "0")
                appRenRen.Visible = false;
            XAPP = Xml.SelectSingleNode("SuppliersList/Kaixin");
            if (XAPP.Attributes["bool"].Value == "0")
                appKaiXin.Visible = false;
            XAPP = Xml.SelectSingleNode("SuppliersList/Netease");
            if (XAPP.Attributes["bool"].Value == "0")
                appNetease.Visible = false;
            // The heading is hidden only when all four of these links are hidden. The Sina and QQ
            // links do not count toward this.
            if (!appNetease.Visible && !appKaiXin.Visible && !appBaidu.Visible && !appRenRen.Visible)
            {
                AppTitle.Visible = false;
            }

            bool postlogin = false;
            
            if (Request.Form["postlogin"] != null && Request.Form["postlogin"].Trim() == "True")
                postlogin = true;

             

            // The posted-login path runs only when RegID is in the query string. Without it,
            // postlogin is ignored. RegID is kept in ViewState so btnLogin_Click knows the mode on
            // a later postback: 1 means e-mail, 2 means numeric user ID, and anything else means
            // user name.
            if (Request.QueryString["RegID"] != null)
            {
                int i_regid = DataConverter.CLng(Request.QueryString["RegID"]);
                ViewState["RegID"] = i_regid;
                
                if (i_regid == 1)
                {
                    if (SiteConfig.UserConfig.EmailRegis)//如果系统支持以邮箱登录
                    {

                        // The startup script passes the textbox id and a new label to the
                        // client-side function a. The link is switched to offer RegID=0, which is
                        // user-name mode.
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "", "a('TxtUserName', 'E-Mail');", true);
                        hlReg.Text = "用户名登录";
                        hlReg.NavigateUrl = "Login.aspx?RegID=0";
                    }
                    else
                    {
                        // If this mode is switched off, the error message points back to user-name
                        // mode.
                        function.WriteErrMsg("系统未启用Email注册登录功能!", "/User/Login.aspx?RegID=0");
                    }
                }
                else if (i_regid == 2)
                {
                    if (SiteConfig.UserConfig.UserIDlgn)
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "", "a('TxtUserName', '用户ID');", true);
                        uidReg.Text = "用户名登录";
                        uidReg.NavigateUrl = "Login.aspx?RegID=0";
                    }
                    else
                    {
                        function.WriteErrMsg("系统未启用ID注册登录功能!","/User/Login.aspx?RegID=0");
                    }
                }

                if (postlogin)
                {
                    string sCheckCode;
                    if (SiteConfig.UserConfig.EnableCheckCodeOfLogin)
                    {
                        // The code stored in the session is compared to the posted one ignoring
                        // case, so "aB3d" matches "AB3D". An empty session value shows the expiry
                        // message first.
                        sCheckCode = Convert.ToString(Session["ValidateCode"]);
                        if (string.IsNullOrEmpty(sCheckCode))
                        {
                            function.WriteErrMsg("<li>验证码无效，请刷新验证码重新登录</li>", "/User/Login.aspx?RegID="+i_regid);
                        }
                        if (string.Compare(Request.Form["TxtValidateCode"].Trim(), sCheckCode, true) != 0)
                        {
                            function.WriteErrMsg("<li>验证码不正确</li>", "/User/Login.aspx?RegID=" + i_regid);
                        }
                    }
                     // If any of the three fields is absent, the request ends with no output.
                     if (Request.Form["UserName"] == null) { Response.End(); }
		            if (Request.Form["Password"] == null) {Response.End();}
		            if (Request.Form["DropExpiration"] == null) {Response.End();}
                    string userName =Request.Form["UserName"].Trim();
                    string password =Request.Form["Password"].Trim();
                    // The posted expiration choice is passed straight to SetLoginState as the
                    // cookie lifetime.
                    string ExpirationTime =Request.Form["DropExpiration"].Trim();
                    M_UserInfo mu = new M_UserInfo();
                    if (i_regid == 1)
                    {
                        mu = bll.AuthenticateEmail(userName, password);
                    }
                    else if(i_regid == 2)
                    {
                        // In ID mode the typed name is converted to a number before lookup.
                        mu = bll.AuthenticateID(DataConverter.CLng(userName), password);
                    }
                    else
                    {
                        mu = bll.AuthenticateUser(userName, password);
                    }

                    // IsNull on the returned user marks a failed authentication.
                    if (mu.IsNull)
                    {
                        function.WriteErrMsg("<li>用户名或密码错误！</li>", "/User/Login.aspx");
                    }
                    else
                    {
                        // Any Status other than 0 counts as unverified or locked.
                        if (mu.Status != 0)
                        {
                            function.WriteErrMsg("<li>你的帐户未通过验证或被锁定，请与网站管理员联系</li>", "/User/Login.aspx");
                        }
                        bll.SetLoginState(mu, ExpirationTime);
                        // Ajax callers get a JavaScript statement to evaluate in place of a page,
                        // and the response ends there.
                        if (Request.Form["ajaxlogin"] != null)
                        {
                            Response.Write("location.href = 'user/Default.aspx';");
                            Response.End();
                        }
                    }
				}
            }

        }
        // This runs on every request, postbacks included, so the captcha row stays visible
        // whenever the captcha is enabled.
        if (SiteConfig.UserConfig.EnableCheckCodeOfLogin) 
        {
            trVcodeRegister.Visible = true;
        }
    }

    private string GetPath()
    {
        string url = "http://" + Request.ServerVariables["HTTP_HOST"] + Request.ServerVariables["PATH_INFO"] + "?" + Request.ServerVariables["QUERY_STRING"];
        if (url.EndsWith("?"))
        {
            url = url.Substring(0, url.Length - 1);
        }
        return url;
    }

    protected void btnLogin_Click(object sender, System.EventArgs e)
    {
        if (SiteConfig.UserConfig.EnableCheckCodeOfLogin)
        {
            // Checks the typed captcha through EvretixSecurityCenter, not against the Session
            // value that the posted path reads.
            if (!EvretixSecurityCenter.VCodeCheck(this.TxtValidateCode.Text.Trim()))
            {
                function.WriteErrMsg("<li>验证码不正确</li>", "~/User/Login.aspx");
            }
        }

        string username = TxtUserName.Text.Trim();
        string password = TxtPassword.Text.Trim();
        //同步登陆DZ
        if (ApiCfg.Discuz == "True")
        {
            // If the bridge accepts the credentials (Uid > 0), the local user record gets
            // StringHelper.MD5 of the typed password and is saved. The local authentication below
            // then checks against that same password.
            int uid = ucApi.Func.uc_user_login(username, password).Uid;
            if (uid > 0)
            {
                M_UserInfo mu = bll.GetUserByName(username);
                mu.UserPwd = StringHelper.MD5(password);
                bll.UpDateUser(mu);
            }
            // Registers a zero-size iframe that loads SynchroLogin.aspx with the typed user name
            // and password in its query. This lets the browser complete the bridged login as well.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "script", "<iframe src='/API/SynchroLogin.aspx?username=" + username + "&password=" + password + "' width='0' height='0'></iframe>");
        }
        //以下是本身验证
        M_UserInfo mu2 = new M_UserInfo();
        int i_regid = 0;
        // If the selected mode is switched off, no authentication call is made and mu2 stays the
        // freshly constructed object.
        if (DataConverter.CLng(ViewState["RegID"]) == 1)
        {
            if (SiteConfig.UserConfig.EmailRegis)//启用email登录
            {
                mu2 = bll.AuthenticateEmail(username, password);
            }
        }
        else if (DataConverter.CLng(ViewState["RegID"]) == 2)
        {
            if (SiteConfig.UserConfig.UserIDlgn)//启用id登录
            {
                mu2 = bll.AuthenticateID(DataConverter.CLng(username), password);
            }
        }
        else
        {
            mu2 = bll.AuthenticateUser(username, password);//默认登录
        }

        if (mu2.IsNull)
        {
            function.WriteErrMsg("<li>您的帐号或密码错误！</li>", "/User/Login.aspx?RegID=" + i_regid);
            return;
        }
        if (mu2.Status != 0)
            function.WriteErrMsg("<li>你的帐户未通过验证或被锁定，请与网站管理员联系</li>", "/User/Login.aspx");

        // Passes the stored user name rather than the typed one. The two differ in e-mail and ID
        // modes.
        api.Login(mu2.UserName, password, 1);
        //设置登陆COOKIE
        bll.SetLoginState(mu2, "Day");

        //Url传入为本站地址则跳转至Url中地址
        string returnUrl = Server.UrlDecode(Request["returnUrl"]) ?? "";
        // Accepts only site-relative paths. A leading "//" or "/\" would be read by browsers as
        // another host. For example, "/User/Order.aspx" is followed, while "//x.com/a" falls
        // through to Default.aspx.
        if (returnUrl.StartsWith("/") && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\"))
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "locat", "<script>sucse(1,'" + Request["returnUrl"] + "');</script>");
            Response.Redirect(returnUrl);
        }
        else
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "locat", "<script>sucse(1,'Default.aspx');</script>");
            Response.Redirect("Default.aspx");
        }
    }
    //Baidu OAuth2.0登录
    protected void appBaidu_Click(object sender, EventArgs e)
    {
        Xml.Load(Server.MapPath("/config/Suppliers.xml"));
        XAPP = Xml.SelectSingleNode("SuppliersList/Baidu");
        string AppKey = XAPP.Attributes["Key"].Value;
        // The second argument passed here is the node's CallBackUrl attribute.
        string AppSecret = XAPP.Attributes["CallBackUrl"].Value;
        OAuthClient.GetAuthorizationCode(AppKey, AppSecret);
    }
    //开心OAuth2.0登录
    protected void appKaiXin_Click1(object sender, EventArgs e)
    {
        // Builds the authorization-code URL with scope "basic" from the Kaixin node's key and
        // callback, then redirects to it.
        KxOAuth2 kaixinOAuth2 = new KxOAuth2();
        string authorizeUrl = "http://api.kaixin001.com/oauth2/authorize";
        Xml.Load(Server.MapPath("/config/Suppliers.xml"));
        XAPP = Xml.SelectSingleNode("SuppliersList/Kaixin");
        string app_key = XAPP.Attributes["Key"].Value;
        string callback = XAPP.Attributes["CallBackUrl"].Value;
        string scope = "basic";
        string kaixinAuthorizeUrl = kaixinOAuth2.AuthorizeCodeAuthorizeUrl(authorizeUrl, app_key, callback, scope);
        Response.Redirect(kaixinAuthorizeUrl);
    }
    //人人OAuth2.0登录
    protected void appRenRen_Click1(object sender, EventArgs e)
    {
        RenrenApiClient ren = new RenrenApiClient();

        Xml.Load(Server.MapPath("/config/Suppliers.xml"));
        XAPP = Xml.SelectSingleNode("SuppliersList/Renren");
        string APIKey = XAPP.Attributes["Key"].Value;
        string CallBackUrl = XAPP.Attributes["CallBackUrl"].Value;
        ren.GetAuthorizationCode(APIKey, CallBackUrl);
    }

    protected void appNetease_Click1(object sender, EventArgs e)
    {
        // Reuses the same URL builder with the Netease authorize endpoint and that node's key and
        // callback.
        KxOAuth2 neteaseOAuth2 = new KxOAuth2();
        string authorizeUrl = "https://api.t.163.com/oauth2/authorize";
        Xml.Load(Server.MapPath("/config/Suppliers.xml"));
        XAPP = Xml.SelectSingleNode("SuppliersList/Netease");
        string app_key = XAPP.Attributes["Key"].Value;
        string callback = XAPP.Attributes["CallBackUrl"].Value;
        string scope = "basic";
        string neteaseAuthorizeUrl = neteaseOAuth2.AuthorizeCodeAuthorizeUrl(authorizeUrl, app_key, callback, scope);
        Response.Redirect(neteaseAuthorizeUrl);
    }

    protected void appQQ_Click(object sender, EventArgs e)
    {
        Xml.Load(Server.MapPath("/config/Suppliers.xml"));
        // The load on the previous line is what the QQAPPID and QQCALLBACKURL getters read. Both
        // values are URL-encoded into the query.
        Response.Redirect("https://graph.qq.com/oauth2.0/authorize?response_type=code&client_id=" + HttpUtility.UrlEncode(QQAPPID) + "&redirect_uri=" + HttpUtility.UrlEncode(QQCALLBACKURL));
    }


    //新浪微博登录
    protected void appSina_Click(object sender, EventArgs e)
    {
        Xml.Load(Server.MapPath("/config/Suppliers.xml"));
        XAPP = Xml.SelectSingleNode("SuppliersList/Sina");
        string APIKey = XAPP.Attributes["Key"].Value;
        string APISecret = XAPP.Attributes["Secret"].Value;
        string CallBackUrl = XAPP.Attributes["CallBackUrl"].Value;
        // Only the key and the callback reach the URL. The secret read above is passed to
        // Authorize but not used there.
        Response.Redirect(Authorize(APIKey, APISecret, CallBackUrl));
    }
    /// <summary>
    /// Runs an OAuth 1.0 request-token step. It signs a GET to requestTokenUri with HMAC-SHA1 and
    /// an empty token and secret, reads the reply, and keeps the token pair in Session. It then
    /// redirects to AUTHORIZE with a callback to AppBack.aspx?type=Sina.
    /// </summary>
    public void getRequestToken(string requestTokenUri, string apiKey, string apiKeySecret, string AUTHORIZE)
    {
        OAuthBase op = new OAuthBase();
        Uri uri = new Uri(requestTokenUri);
        string nonce = op.GenerateNonce();
        string timeStamp = op.GenerateTimeStamp();
        string normalizedUrl, normalizedRequestParameters;

        //生成签名，签名中的点击参数如下。
        string requestSign = op.GenerateSignature(uri, apiKey, apiKeySecret, string.Empty, string.Empty,
            "GET", timeStamp, nonce, string.Empty, out normalizedUrl, out normalizedRequestParameters);
        // The signature is URL-encoded before it goes into the query string.
        requestSign = HttpUtility.UrlEncode(requestSign);
        //组织提交的URI
        StringBuilder tokenUri = new StringBuilder(uri.ToString());
        // The oauth_ parameters are appended in alphabetical order.
        tokenUri.AppendFormat("?oauth_consumer_key={0}&", apiKey);
        tokenUri.AppendFormat("oauth_nonce={0}&", nonce);
        tokenUri.AppendFormat("oauth_signature={0}&", requestSign);
        tokenUri.AppendFormat("oauth_signature_method={0}&", "HMAC-SHA1");
        tokenUri.AppendFormat("oauth_timestamp={0}&", timeStamp);
        tokenUri.AppendFormat("oauth_version={0}", "1.0");

        //根据URI创建HttpWebRequest对象
        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(tokenUri.ToString());

        //返回信息
        HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
        StreamReader responseStream = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
        string responseValues = responseStream.ReadToEnd();
        responseStream.Close();
        webResponse.Close();
        //切分
        int indexStart = responseValues.IndexOf("oauth_token=");
        int indexEnd = responseValues.IndexOf("&oauth_token_secret=");
        // "oauth_token=" is 12 characters long and "&oauth_token_secret=" is 20. For the reply
        // "oauth_token=abc&oauth_token_secret=xyz", indexEnd is 15, so the token is Substring(12,
        // 3) = "abc" and the secret is Substring(35, 3) = "xyz". The secret takes everything up to
        // the end of the reply.
        Session["oauth_token"] = responseValues.Substring(indexStart + 12, indexEnd - (indexStart + 12));
        Session["oauth_token_secret"] = responseValues.Substring(indexEnd + 20, responseValues.Length - (indexEnd + 20));
        Response.Redirect(AUTHORIZE + "?oauth_token=" + Session["oauth_token"] + "&oauth_callback=" + SiteConfig.SiteInfo.SiteUrl.TrimEnd('/') + "/user/AppBack.aspx?type=Sina");


    }

    /// <summary>
    /// Returns the same value as QQAPPID and also overwrites XAPP. Xml must already be loaded.
    /// </summary>
    public string getQQAppid()
    {
        XAPP = Xml.SelectSingleNode("SuppliersList/QQ");
        return XAPP.Attributes["ID"].Value;
    }
    private static string Authorize(string key, string secret, string CallBackUrl)
    {
        // Builds an authorization-code request URL, with the key and callback URL-encoded.
        return "https://api.weibo.com/oauth2/authorize?client_id=" + HttpUtility.UrlEncode(key) + "&redirect_uri=" + HttpUtility.UrlEncode(CallBackUrl) + "&response_type=code";
    }

}
