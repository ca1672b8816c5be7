/*
 * Menu command IDs, registered in Initialize and mapped to names in RunMethod.
 */
namespace GalsaZa.WebDav.Server.Vsix4_5_2806
{
    static class PkgCmdIDList
    {
        public const uint AddGalsaZaWebDAVServerImpl = 0x100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x101;        
    };
}
