using System.Reflection;
using System.Runtime.InteropServices;

// The client reads its version from its assembly name at start-up: it shows on the splash and in
// the settings, and goes to the amp and the helper's version check.
[assembly: AssemblyTitle("IxvaBex")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
