// Stand-in for GalsaZa.WebDAV.Server.dll, the WebDAV server engine, which comes with the engine's
// own install and can't be had here. The wizard only references or copies this file.
namespace GalsaZa.WebDAV.Server
{
    /// <summary>
    /// Marks the stand-in engine assembly.
    /// </summary>
    public static class Engine
    {
    }
}
