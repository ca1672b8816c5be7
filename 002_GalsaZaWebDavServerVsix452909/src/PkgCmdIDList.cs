/*
 * Numeric IDs of the two menu commands within the package's command set.
 */
namespace GalsaZa.WebDav.Server.Vsix4_5_2909
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;
    };
}
