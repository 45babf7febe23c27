// Stand-in for the Discuz! UCenter client (ucApi): it answers from the forum accounts in the XML file
// that the appSetting "UCenterUsers" names, laid out as App_Data/Users.xml.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Xml;

namespace ucApi
{
    public class LoginResult
    {
        public int Uid = -1;
    }

    public static class Func
    {
        public static LoginResult uc_user_login(string username, string password)
        {
            LoginResult result = new LoginResult();
            string path = WebConfigurationManager.AppSettings["UCenterUsers"];
            if (string.IsNullOrEmpty(path))
                return result;
            XmlDocument doc = new XmlDocument();
            doc.Load(HttpContext.Current.Server.MapPath(path));
            foreach (XmlElement node in doc.SelectNodes("Users/User"))
            {
                if (node.GetAttribute("UserName") == username)
                {
                    string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "").ToLower();
                    result.Uid = node.GetAttribute("UserPwd") == md5 ? int.Parse(node.GetAttribute("UserID")) : -2;
                }
            }
            return result;
        }
    }
}
