#region version: 1.2.0.5
using System.Reflection;

[assembly: AssemblyVersion("1.2.0.5")]
[assembly: AssemblyTitle("TELTERA Safeguards\nProtocol Reporter\nversion 1.2.0.5")]
#endregion
