/*
 * Holds installer GUID strings for two Windows updates. Each field is set once, when the class is
 * first used, to its 64-bit or 32-bit value according to Environment.Is64BitOperatingSystem.
 */
using System;

namespace ReadinessCheck.Constants
{
    public static class WindowsUpdateNumbers
    {
        internal static readonly string Kb2600088PatchCode =
            Environment.Is64BitOperatingSystem ? "{8C93B34F-A39C-3E6E-9D33-0DB1985680F4}" : "{CB7784CD-4539-3476-819D-2A7FB0D5D578}";

        internal static readonly string Kb2600088ProductCode =
            Environment.Is64BitOperatingSystem ? "{8E34682C-8118-31F1-BC4C-98CD9675E1C2}" : "{0A0CADCF-78DA-33C4-A350-CD51849B9702}";

        internal static readonly string Kb2600217PatchCode =
            Environment.Is64BitOperatingSystem ? "{4DFA8287-EA36-3469-99FE-F568FEC81653}" : "{5D9961AC-7C99-36A2-9EF0-34678AED5384}";
    }
}
