using System.IO;

// The stream filter that the hidden resource tables of ResourceLoader and ResourceStrings pass their resources through.
// It decodes nothing: it hands back the stream it is given.
internal static class aa
{
    internal static Stream ec(Stream stream) => stream;
}
