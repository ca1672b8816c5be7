using System;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2672
{
    /// <summary>
    /// EnvDTE project types for C# project of different type.
    /// </summary>
    static class EnvDTEProjectType
    {
        /// <summary>
        /// The GUID string for a C# project kind.
        /// </summary>
        internal static Guid CSharp = new Guid("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}");

        /// <summary>
        /// The GUID string for a web site (C#).
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");

        /// <summary>
        /// The GUID string for a web application (C#).
        /// </summary>
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");

        /// <summary>
        /// The GUID string for a ASP.NET MVC 2 C# project kind.
        /// </summary>
        internal static Guid Mvc2 = new Guid("{F85E285D-A4E0-4152-9332-AB1D724D3325}");


        /// <summary>
        /// The GUID string for a GalsaZa.WebDAV.Server.NativeStandAlone project.
        /// </summary>
        internal static Guid WebDAVStandAloneWebApplication = Guid.Empty;

        /// <summary>
        /// The GUID string for a GalsaZa.WebDAV.Server.NativeStandAlone project.
        /// </summary>
        internal static Guid WebDAVStandAloneListener = Guid.Empty;

    }
}
