/*
 * Order-type scope, numbered from 1; a zero default matches no member.
 */
namespace Get.KioskData.Menu
{
    public enum ForOrderTypeTypes
    {
        ForAll = 1,
        ForSelfService = 2,
        ForCommon = 3
    }
}
