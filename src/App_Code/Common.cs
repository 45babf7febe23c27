/*
 * Static helpers shared by the pages: an error-page writer, a lenient integer parser and an MD5
 * hex digest.
 */
using System;
using System.Text;
using System.Web;

namespace EvreTix.Common
{
    public static class function
    {
        //输出错误信息页并结束响应
        public static void WriteErrMsg(string message, string returnUrl)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            // A returnUrl starting with ~ becomes an application-absolute path; message is written
            // into the page as HTML, unencoded.
            response.Write("<html><head><meta charset=\"utf-8\" /></head><body><ul>" + message
                + "</ul><a href=\"" + (returnUrl.StartsWith("~") ? VirtualPathUtility.ToAbsolute(returnUrl) : returnUrl) + "\">返回</a></body></html>");
            response.End();
        }
    }

    public static class DataConverter
    {
        public static int CLng(object value)
        {
            int result;
            // Null, or anything that is not a whole number within int range, gives 0: "12.5" → 0,
            // "42" → 42.
            return value != null && int.TryParse(value.ToString(), out result) ? result : 0;
        }
    }

    public static class StringHelper
    {
        public static string MD5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
