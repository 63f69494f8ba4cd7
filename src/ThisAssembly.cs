/*
 * Exposes the assembly's name, versions, build configuration and source identifiers as constants,
 * so code can read them without reflection. IsPrerelease and IsPublicRelease are fixed flags, and
 * RootNamespace matches the namespace used across the plugin.
 */
#pragma warning disable 1591

namespace Resto.Front.Api.fidelioPlugin
{
    internal static class ThisAssembly
    {
        internal const string AssemblyConfiguration = "Release";
        internal const string AssemblyFileVersion = "1.1.2.40976";
        internal const string AssemblyInformationalVersion = "1.1.2+a0107574e2";
        internal const string AssemblyName = "Resto.Front.Api.fidelioPlugin";
        internal const string AssemblyVersion = "1.1.2.40976";
        internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638441176890000000, global::System.DateTimeKind.Utc);
        internal const string GitCommitId = "a0107574e274ebf4ac9b22d116d9a38816dc95e0";
        internal const bool IsPrerelease = false;
        internal const bool IsPublicRelease = true;
        internal const string RootNamespace = "Resto.Front.Api.fidelioPlugin";
    }
}
