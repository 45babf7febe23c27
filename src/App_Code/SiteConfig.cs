/*
 * Exposes Site.config through static properties that deserialize the whole file again on every
 * access. Edits therefore apply at once, and each property read opens the file.
 */
using System.IO;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace EvreTix.Components
{
    //网站配置，每次读取 Config/Site.config
    public static class SiteConfig
    {
        private static SiteConfigInfo Load()
        {
            using (FileStream fs = File.OpenRead(HostingEnvironment.MapPath("~/Config/Site.config")))
                return (SiteConfigInfo)new XmlSerializer(typeof(SiteConfigInfo)).Deserialize(fs);
        }

        public static UserConfigInfo UserConfig { get { return Load().UserConfig; } }
        public static SiteInfoConfig SiteInfo { get { return Load().SiteInfo; } }
    }

    [XmlRoot("SiteConfig")]
    public class SiteConfigInfo
    {
        /// <summary>
        /// A section absent from Site.config stays null, and a flag missing from the file stays
        /// false.
        /// </summary>
        public SiteInfoConfig SiteInfo;
        public UserConfigInfo UserConfig;
    }

    public class SiteInfoConfig
    {
        public string SiteUrl;
    }

    public class UserConfigInfo
    {
        public bool EmailRegis;
        public bool UserIDlgn;
        public bool EnableCheckCodeOfLogin;
    }
}
