namespace ObriRel.Front.Kiosk.Services
{
    public class PropertyCopier<TParent, TChild> where TParent : class where TChild : class
    {
        /// <summary>
        /// Copies each public property whose name and type match on both runtime types. A matching
        /// child property with no setter is skipped.
        /// </summary>
        public static void Copy(TParent parent, TChild child)
        {
            var parentProperties = parent.GetType().GetProperties();
            var childProperties = child.GetType().GetProperties();

            foreach (var parentProperty in parentProperties)
            {
                // Only the first child property with the same name and type is set.
                foreach (var childProperty in childProperties)
                    if (parentProperty.Name == childProperty.Name && parentProperty.PropertyType == childProperty.PropertyType && childProperty.CanWrite)
                    {
                        childProperty.SetValue(child, parentProperty.GetValue(parent));
                        break;
                    }
            }
        }
    }
}
