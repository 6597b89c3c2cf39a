/*
 * Checks Adler.CalculateChecksum on a known sample, on an empty range, against the checksum a zlib
 * stream stores, and on a range past the array's end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnmanagedTibiaExtensions;
using Xunit;

public class AdlerTests
{
    [Fact]
    public void ChecksumOfARangeInsideAnArray()
    {
        var Data = Encoding.ASCII.GetBytes("..Wikipedia..");
        Assert.Equal(0x11E60398u, Adler.CalculateChecksum(Data, 2, 9));
    }

    [Fact]
    public void RulesItRestsOn()
    {
        Assert.Equal(1u, Adler.CalculateChecksum(new byte[4], 2, 0));

        // Longer than one 5552-byte block, with bytes that make both sums need reducing
        var Data = new byte[20000];
        new Random(7).NextBytes(Data);
        var Compressed = new MemoryStream();
        using (var Zlib = new ZLibStream(Compressed, CompressionLevel.Fastest))
            Zlib.Write(Data);
        // A zlib stream ends with the Adler-32 of its uncompressed data, most significant byte
        // first.
        var Trailer = Compressed.ToArray()[^4..];
        Assert.Equal((uint)(Trailer[0] << 24 | Trailer[1] << 16 | Trailer[2] << 8 | Trailer[3]),
            Adler.CalculateChecksum(Data, 0, (uint)Data.Length));

        // Offset 4 plus length 5 reaches one byte past the 8-byte array.
        Assert.Throws<IndexOutOfRangeException>(() => Adler.CalculateChecksum(new byte[8], 4, 5));
    }
}
