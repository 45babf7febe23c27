/*
 * Compares a submitted captcha with the one held in Session, ignoring case; when no code is
 * stored, the check fails.
 */
using System.Web;

namespace EvreTix.Components
{
    public static class EvretixSecurityCenter
    {
        //验证码由 Common/ValidateCode.ashx 存入 Session
        public static bool VCodeCheck(string code)
        {
            object sCheckCode = HttpContext.Current.Session["ValidateCode"];
            return sCheckCode != null && string.Compare(code, sCheckCode.ToString(), true) == 0;
        }
    }
}
