namespace KioskLicense {
    /// <summary>
    /// 获取License
    /// </summary>
    public class License {
        /// <summary>
        /// FenvoDex
        /// </summary>
        public const int FenvoDex = 36031418;

        /// <summary>
        /// ConnectorForFenvoDex
        /// </summary>
        public const int ConnectorForFenvoDex = 36073118;

        /// <summary>
        /// FenvoDexMini
        /// </summary>
        public const int FenvoDexMini = 36082618;

        /// <summary>
        /// 连接器License
        /// </summary>
        public const int LicenseModuleId = ConnectorForFenvoDex;
    }
}
