 /*
  * Two client search keys, each with a camelCase name in Description.
  */
 using System.ComponentModel;

namespace Get.Plugins.BravaTec.DTOs
{
  public enum SearchClientTypes
  {
    [Description("mobileNumber")]
    MobileNumber = 0,

    [Description("emailId")]
    EmailId = 1
  }
}
