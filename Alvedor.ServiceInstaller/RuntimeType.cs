using System.ComponentModel;

namespace Alvedor.ServiceInstaller
{
    /// <summary>
    /// Kinds of .NET runtime; each description is the framework name that `dotnet --list-runtimes`
    /// and a runtimeconfig.json carry.
    /// </summary>
    public enum RuntimeType
    {
        [Description("Microsoft.NETCore.App")]
        NetCore,

        [Description("Microsoft.AspNetCore.App")]
        AspNetCore,

        [Description("Microsoft.WindowsDesktop.App")]
        WindowsDesktop
    }
}
