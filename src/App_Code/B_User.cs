/*
 * Keeps user accounts in App_Data/Users.xml and handles sign-in with the forms-authentication
 * cookie. Every lookup deserializes the whole file again, and UpDateUser writes the whole list
 * back. Lookups return an empty M_UserInfo (IsNull true) rather than null. SetLoginState writes
 * the cookie that CheckLogin later decrypts and matches to a stored user by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Xml.Serialization;
using EvreTix.Common;
using EvreTix.Model;

namespace EvreTix.BLL
{
    public class B_User
    {
        /// <summary>
        /// This is resolved when the object is built, so B_User can only be created while an HTTP
        /// request is active.
        /// </summary>
        private readonly string path = HttpContext.Current.Server.MapPath("~/App_Data/Users.xml");
        /// <summary>
        /// The root name "Users" together with the XmlType on M_UserInfo gives the file the layout
        /// &lt;Users&gt;&lt;User .../&gt;&lt;/Users&gt;.
        /// </summary>
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(List<M_UserInfo>), new XmlRootAttribute("Users"));

        private List<M_UserInfo> Load()
        {
            using (FileStream fs = File.OpenRead(path))
                return (List<M_UserInfo>)serializer.Deserialize(fs);
        }

        private M_UserInfo Authenticate(Predicate<M_UserInfo> match, string password)
        {
            M_UserInfo mu = Load().Find(match);
            // UserPwd must hold the lowercase-hex MD5 of the password; an unknown user and a wrong
            // password give the same empty result.
            return mu != null && mu.UserPwd == StringHelper.MD5(password) ? mu : new M_UserInfo();
        }

        public M_UserInfo AuthenticateUser(string userName, string password)
        {
            return Authenticate(u => u.UserName == userName, password);
        }

        public M_UserInfo AuthenticateEmail(string email, string password)
        {
            return Authenticate(u => u.Email == email, password);
        }

        public M_UserInfo AuthenticateID(int userID, string password)
        {
            return Authenticate(u => u.UserID == userID, password);
        }

        public M_UserInfo GetUserByName(string userName)
        {
            return Load().Find(u => u.UserName == userName) ?? new M_UserInfo();
        }

        public void UpDateUser(M_UserInfo mu)
        {
            List<M_UserInfo> users = Load();
            // Matching is on UserID only, so an unknown ID returns before the file is opened for
            // writing.
            int i = users.FindIndex(u => u.UserID == mu.UserID);
            if (i < 0)
                return;
            users[i] = mu;
            using (FileStream fs = File.Create(path))
                serializer.Serialize(fs, users);
        }

        //expiration：Day、Month、Year，None 为关闭浏览器即失效
        public void SetLoginState(M_UserInfo mu, string expiration)
        {
            // Any value other than Month, Year or None, including Day, gives one day. None keeps
            // that one-day ticket but makes the cookie non-persistent, so it ends with the browser
            // session.
            DateTime expires = DateTime.Now.AddDays(1);
            if (expiration == "Month")
                expires = DateTime.Now.AddMonths(1);
            else if (expiration == "Year")
                expires = DateTime.Now.AddYears(1);
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, mu.UserName, DateTime.Now, expires, expiration != "None", "");
            HttpCookie cookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket));
            if (ticket.IsPersistent)
                cookie.Expires = expires;
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        public bool CheckLogin()
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];
            if (cookie == null)
                return false;
            // A cookie that fails to decrypt counts as logged out. The user named in the ticket
            // must also still exist in the file.
            try
            {
                FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(cookie.Value);
                return !ticket.Expired && !GetUserByName(ticket.Name).IsNull;
            }
            catch
            {
                return false;
            }
        }
    }
}
