// Stand-in for the WebDAV server implementation that the engine's install ships as a sample.
namespace WebDAVServer
{
    /// <summary>
    /// Serves WebDAV requests through the engine.
    /// </summary>
    public class DavHandler
    {
    }
}
