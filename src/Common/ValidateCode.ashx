<%@ WebHandler Language="C#" Class="ValidateCode" %>

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

//登录验证码，存入 Session["ValidateCode"]
public class ValidateCode : IHttpHandler, IRequiresSessionState
{
    public void ProcessRequest(HttpContext context)
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        Random random = new Random();
        string code = "";
        for (int i = 0; i < 4; i++)
            code += chars[random.Next(chars.Length)];
        context.Session["ValidateCode"] = code;

        using (Bitmap image = new Bitmap(64, 24))
        using (Graphics g = Graphics.FromImage(image))
        using (MemoryStream ms = new MemoryStream())
        {
            g.Clear(Color.White);
            g.DrawString(code, new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold), Brushes.DarkBlue, 3, 2);
            image.Save(ms, ImageFormat.Png);
            context.Response.ContentType = "image/png";
            context.Response.BinaryWrite(ms.ToArray());
        }
    }

    public bool IsReusable { get { return false; } }
}
