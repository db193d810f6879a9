using System.Runtime.InteropServices;

// The plugin's id: the key of its settings record (SKRegistration, SSTConfigs), the same id as the front kiosk plugin 002.
[assembly: Guid("3f6b2a1e-8c4d-4e5f-9a7b-2d1c0e9f8a61")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("023_ObriRelBackKiosk.Tests")]
