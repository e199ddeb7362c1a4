using System.IO;

// The stream filter that the hidden resource table of helper.cs passes its resources through.
// It decodes nothing: it hands back the stream it is given.
internal static class ResourceStreams
{
    internal static Stream hb(Stream stream) => stream;
}
