// Stand-ins for the Baidu (Baidu.OAuth), Renren (RenrenDotSDK) and Kaixin (SDK.KxOAuth2) OAuth 2.0 SDKs:
// they build the provider's authorize address, with no network.
using System.Web;

namespace Baidu.OAuth
{
    public class OAuthClient
    {
        public static void GetAuthorizationCode(string clientId, string redirectUri)
        {
            HttpContext.Current.Response.Redirect(new SDK.KxOAuth2().AuthorizeCodeAuthorizeUrl("https://openapi.baidu.com/oauth/2.0/authorize", clientId, redirectUri, null));
        }
    }
}

namespace RenrenDotSDK
{
    public class RenrenApiClient
    {
        public void GetAuthorizationCode(string clientId, string redirectUri)
        {
            HttpContext.Current.Response.Redirect(new SDK.KxOAuth2().AuthorizeCodeAuthorizeUrl("https://graph.renren.com/oauth/authorize", clientId, redirectUri, null));
        }
    }
}

namespace SDK
{
    public class KxOAuth2
    {
        public string AuthorizeCodeAuthorizeUrl(string authorizeUrl, string clientId, string redirectUri, string scope)
        {
            return authorizeUrl + "?response_type=code&client_id=" + HttpUtility.UrlEncode(clientId) + "&redirect_uri="
                + HttpUtility.UrlEncode(redirectUri) + (scope == null ? "" : "&scope=" + HttpUtility.UrlEncode(scope));
        }
    }
}
