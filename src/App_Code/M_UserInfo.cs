/*
 * Describes one <User> element of Users.xml, with each settable property stored as an attribute.
 * IsNull has no setter, so the serializer skips it.
 */
using System.Xml.Serialization;

namespace EvreTix.Model
{
    [XmlType("User")]
    public class M_UserInfo
    {
        [XmlAttribute]
        public int UserID { get; set; }
        [XmlAttribute]
        public string UserName { get; set; }
        [XmlAttribute]
        public string Email { get; set; }
        [XmlAttribute]
        public string UserPwd { get; set; }
        [XmlAttribute]
        public int Status { get; set; }
        //用户ID 从 1 开始
        public bool IsNull { get { return UserID == 0; } }
    }
}
