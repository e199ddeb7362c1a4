using System.IO;

// The stream filter that the hidden resource tables (EmbeddedResources, ResourceLoader and
// ResourceStrings) pass their resources through. It decodes nothing: it hands back the stream it is given.
internal static class ResourceStreams
{
    internal static Stream Filter(Stream stream) => stream;
}
