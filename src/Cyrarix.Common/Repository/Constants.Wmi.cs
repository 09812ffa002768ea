/*
 * Gathers WMI names in nested constant classes: Global holds the namespace path, and each other
 * class holds one WMI class name along with the method or property names used on it.
 */
namespace Cyrarix.Common.Repository
{
    internal static partial class Constants
    {
        public static class Wmi
        {
            public static class Global
            {
                /// <summary>
                /// The verbatim string keeps the backslash literal, so the value is root\dalroto
                /// with a single backslash.
                /// </summary>
                public const string Path = @"root\dalroto";
            }
            public static class TpLicenses
            {
                public const string Name = "TPLicenses";
                public const string MethodGetLics = "GetLics";
                public const string MethodGetDemoLics = "GetDemoLics";
                public const string MethodGetProductStatus = "GetProductStatus";
            }
            public static class Cclucs
            {
                public const string Name = "CCLUCS";
                public const string MethodGetLLics = "GetLLics";
                public const string MethodSync = "Sync";
                /// <summary>
                /// The only property name here; the other Cclucs members are a class name and
                /// method names.
                /// </summary>
                public const string PropTpUserExtEnable = "TPUserExtEnable";
            }
            /// <summary>
            /// Holds only a class name, with no method or property names.
            /// </summary>
            public static class CCLUCSHostCache
            {
                public const string Name = "CCLUCSHostCache";
            }
        }
    }
}
