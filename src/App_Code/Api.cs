/*
 * Posts each login to the integration addresses listed in Config/pdo.config. Login builds a fresh
 * ApiConfig on every call, which rereads the XML. It stops unless ApiEnable is exactly "True".
 * Otherwise it sends the same form to every address in the '|'-separated Urls list, one after
 * another.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Web.Hosting;
using System.Xml;
using EvreTix.Common;

namespace EvreTix.API
{
    //整合接口配置：Config/pdo.config
    public class ApiConfig
    {
        public readonly string Discuz;
        public readonly string ApiEnable;
        public readonly string SysKey;
        public readonly string Urls;

        public ApiConfig(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(HostingEnvironment.MapPath(path));
            XmlNode root = doc.DocumentElement;
            // Each of these child elements must exist under the root, or the indexer gives null
            // and reading InnerText throws.
            Discuz = root["Discuz"].InnerText;
            ApiEnable = root["ApiEnable"].InnerText;
            SysKey = root["SysKey"].InnerText;
            Urls = root["Urls"].InnerText;
        }
    }

    public class ApiAction
    {
        //把登录同步到整合接口的各个接收地址
        public void Login(string userName, string password, int saveCookie)
        {
            ApiConfig cfg = new ApiConfig("~/Config/pdo.config");
            if (cfg.ApiEnable != "True")
                return;
            NameValueCollection form = new NameValueCollection();
            form["action"] = "login";
            form["username"] = userName;
            form["password"] = password;
            form["savecookie"] = saveCookie.ToString();
            // The syskey field is the lowercase-hex MD5 of the user name followed by SysKey, so
            // its value differs for each user.
            form["syskey"] = StringHelper.MD5(userName + cfg.SysKey);
            // RemoveEmptyEntries drops blanks from doubled or trailing separators, so "a||b|"
            // posts to two addresses.
            foreach (string url in cfg.Urls.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    new WebClient().UploadValues(url, form);
                }
                catch (WebException)
                {
                    //接收地址无法访问时不影响登录
                }
            }
        }
    }
}
