// Stand-in for the JumpList library's automatic-destinations jump list (a *.automaticDestinations-ms
// file, a compound file whose DestList stream names the recent files). Here the file is plain text:
// one entry a line, the time the file was last used (ISO 8601), a tab, the file's path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            DestListEntries = File.ReadAllLines(sourceFile)
                .Select(line => line.Split('\t'))
                .Where(columns => columns.Length >= 2)
                .Select(columns => new DestListEntry(DateTimeOffset.Parse(columns[0], CultureInfo.InvariantCulture), columns[1].Trim()))
                .ToList();
        }

        public List<DestListEntry> DestListEntries { get; }
    }

    public class DestListEntry
    {
        public DestListEntry(DateTimeOffset lastModified, string path)
        {
            LastModified = lastModified;
            Path = path;
        }

        public DateTimeOffset LastModified { get; }
        public string Path { get; }
    }
}
