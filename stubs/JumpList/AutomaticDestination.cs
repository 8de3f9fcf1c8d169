// Stand-in for the JumpList package's AutomaticDestination (not served here): the DestList stream of an
// AutomaticDestinations-ms compound file, read with OpenMcdf, giving each entry's path and last-used time.
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic;

public class AutomaticDestination
{
    public AutomaticDestination(byte[] rawBytes, string sourceFile)
    {
        SourceFile = sourceFile;
        using var root = RootStorage.Open(new MemoryStream(rawBytes));
        using var reader = new BinaryReader(root.OpenStream("DestList"));
        var version = reader.ReadInt32();
        var count = reader.ReadInt32();
        reader.ReadBytes(24); // pinned count, counters and revision
        for (var i = 0; i < count; i++)
        {
            reader.ReadBytes(100); // checksum, volume and object ids, host name, entry number, access count
            var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64());
            reader.ReadBytes(version > 1 ? 20 : 4); // pin status; from version 2 on also the access count and two unknowns
            var path = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
            if (version > 1)
                reader.ReadInt32();
            DestListEntries.Add(new DestListEntry(path, lastModified));
        }
    }

    public string SourceFile { get; }

    public List<DestListEntry> DestListEntries { get; } = new();
}

public record DestListEntry(string Path, DateTimeOffset LastModified);
