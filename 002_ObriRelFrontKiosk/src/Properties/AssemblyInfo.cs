using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ObriRel.Front.Kiosk")]
[assembly: AssemblyProduct("FenvoDex")]
[assembly: ComVisible(false)]
// The plugin's id: scope of its plugin settings records (SKRegistration, SSTConfigs).
[assembly: Guid("3f6b2a1e-8c4d-4e5f-9a7b-2d1c0e9f8a61")]
// Major.minor is compared with the version stored in the plugin settings (SettingsData).
[assembly: AssemblyVersion("0.24.0.0")]
[assembly: AssemblyFileVersion("0.24.0.0")]
