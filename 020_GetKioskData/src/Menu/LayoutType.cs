/*
 * Layout choices whose lower-case wire names come from EnumMember attributes for serializers that
 * honor them; no member has value 2.
 */
using System.Runtime.Serialization;

namespace Get.KioskData.Menu
{
    public enum LayoutType
    {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "basic")]
        Basic = 1,
        [EnumMember(Value = "salmon")]
        Salmon = 3,
        [EnumMember(Value = "franklin")]
        Franklin = 4, //Франклин
        [EnumMember(Value = "gloss")]
        Gloss = 5
    }
}
