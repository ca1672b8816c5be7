/*
 * Holds the two project-type GUIDs that GetProjectStatus accepts as web projects.
 */
using System;

namespace GalsaZa.WebDav.Server.Vsix4_5_2806
{
    static class EnvDTEProjectType
    {
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");

    }
}
