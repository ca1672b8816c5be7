/*
 * Holds project type GUIDs as static fields, parsed from braced string literals when the class is
 * first used.
 */
using System;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2657
{
    internal static class EnvDTEProjectType
    {
        /// <summary>
        /// The Guid constructor accepts this braced, hyphenated form.
        /// </summary>
        internal static Guid CSharp = new Guid("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}");
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
        internal static Guid Mvc2 = new Guid("{F85E285D-A4E0-4152-9332-AB1D724D3325}");
        /// <summary>
        /// Holds Guid.Empty, not a parsed value.
        /// </summary>
        internal static Guid WebDAVStandAloneWebApplication = Guid.Empty;
        internal static Guid WebDAVStandAloneListener = Guid.Empty;
    }
}
