using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("Virtual_UART_Client.Tests")]

[assembly: Guid("9ee9e3f7-c86c-4da3-ad13-d78edba2de3c")]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
