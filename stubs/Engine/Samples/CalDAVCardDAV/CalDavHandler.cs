// Stand-in for the CalDAV/CardDAV server implementation that the engine's install ships as a sample.
namespace CalDAVCardDAVServer
{
    /// <summary>
    /// Serves CalDAV and CardDAV requests through the engine.
    /// </summary>
    public class CalDavHandler
    {
    }
}
