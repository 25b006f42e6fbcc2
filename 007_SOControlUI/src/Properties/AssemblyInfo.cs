using System.Runtime.CompilerServices;

// The ribbon tables (Ribbons, TabBars) are internal; the test project checks their hide rules.
[assembly: InternalsVisibleTo("SecureBrowser.Tests")]
