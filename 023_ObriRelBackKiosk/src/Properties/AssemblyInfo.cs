using System.Runtime.InteropServices;

// The plugin's id: the key of its settings record, the same id the front kiosk plugin reads.
[assembly: Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("023_ObriRelBackKiosk.Tests")]
