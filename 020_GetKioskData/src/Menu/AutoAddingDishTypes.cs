/*
 * Auto-adding targets; values start at 1, so default zero matches no member.
 */
namespace Get.KioskData.Menu
{
    public enum AutoAddingDishTypes
    {
        ForOrder = 1,
        ForDish = 2,
        ForScale = 3
    }
}
