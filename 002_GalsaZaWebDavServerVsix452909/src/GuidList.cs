using System;

namespace GalsaZa.WebDav.Server.Vsix4_5_2909
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "0c93c734-09b5-4944-af5e-5cccdbb9adf2";
        public const string guidVSPackage2012CmdSetString = "9306bc8b-738b-4ee1-93d2-111a38870e4c";

        /// <summary>
        /// The command set GUID, so menu commands built from it match the command set declared for
        /// the package.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
