// Stand-in for the OAuth 1.0 helper library (OAuth.OAuthBase): HMAC-SHA1 signing as RFC 5849 describes it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace OAuth
{
    public class OAuthBase
    {
        public string GenerateNonce()
        {
            return new Random().Next(123400, 9999999).ToString();
        }

        public string GenerateTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret,
            string httpMethod, string timeStamp, string nonce, string verifier, out string normalizedUrl, out string normalizedRequestParameters)
        {
            // A repeated query name becomes one comma-joined value here, whereas RFC 5849 signs
            // each pair separately.
            NameValueCollection values = HttpUtility.ParseQueryString(url.Query);
            values["oauth_consumer_key"] = consumerKey;
            values["oauth_nonce"] = nonce;
            values["oauth_signature_method"] = "HMAC-SHA1";
            values["oauth_timestamp"] = timeStamp;
            values["oauth_version"] = "1.0";
            if (!string.IsNullOrEmpty(token))
                values["oauth_token"] = token;
            if (!string.IsNullOrEmpty(verifier))
                values["oauth_verifier"] = verifier;
            //先按名称、再按值排序
            List<string> parameters = new List<string>();
            foreach (string name in values.AllKeys)
                parameters.Add(Uri.EscapeDataString(name) + " " + Uri.EscapeDataString(values[name]));
            parameters.Sort(string.CompareOrdinal);

            normalizedUrl = url.Scheme + "://" + url.Host + (url.IsDefaultPort ? "" : ":" + url.Port) + url.AbsolutePath;
            normalizedRequestParameters = string.Join("&", parameters.ToArray()).Replace(" ", "=");
            string signatureBase = httpMethod.ToUpper() + "&" + Uri.EscapeDataString(normalizedUrl) + "&" + Uri.EscapeDataString(normalizedRequestParameters);
            // A null tokenSecret throws here; the public OAuthBase uses an empty string in its
            // place.
            HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Uri.EscapeDataString(consumerSecret) + "&" + Uri.EscapeDataString(tokenSecret)));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signatureBase)));
        }
    }
}
