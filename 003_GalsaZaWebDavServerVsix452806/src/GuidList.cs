using System;

namespace GalsaZa.WebDav.Server.Vsix4_5_2806
{
    static class GuidList
    {
        public const string guidVSPackage2012PkgString = "6afccba3-b0d1-4866-ba50-ab53ea72a001";
        public const string guidVSPackage2012CmdSetString = "b69e5c52-8361-4cbe-8d5d-36ed6e625448";
        /// <summary>
        /// The command set GUID above, so both menu commands resolve to the group declared in the
        /// menu resource.
        /// </summary>
        public static readonly Guid guidWizardPackage2010Project = new Guid(guidVSPackage2012CmdSetString);
    };
}
