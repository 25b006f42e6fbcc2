using System.Reflection;

// The title names the settings file (SSBSettingProvider) and the application (GrobalInfo.AppTitle).
[assembly: AssemblyTitle("SecureBrowserII")]
