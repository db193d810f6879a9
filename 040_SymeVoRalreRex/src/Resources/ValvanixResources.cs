namespace SymeVo.RalreRex.Resources
{
    /// <summary>The plugin's strings (ValvanixResources.resx), in the plain generated style.</summary>
    internal class ValvanixResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Built on first use; the field is not locked, so two threads may each build a manager.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("SymeVo.RalreRex.Resources.ValvanixResources", typeof(ValvanixResources).Assembly));

        /// <summary>
        /// Null means lookups use the current UI culture.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Null when the resource has no such key.
        /// </summary>
        internal static string WaitMessageText => ResourceManager.GetString("WaitMessageText", Culture);
    }
}
