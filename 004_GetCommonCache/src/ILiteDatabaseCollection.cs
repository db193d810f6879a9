namespace Get.Common.Cache
{
    /// <summary>
    /// Common type of the collections a DataBase hands out and keeps in its list.
    /// </summary>
    public interface ILiteDatabaseCollection
    {
    }
}
