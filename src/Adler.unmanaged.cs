/*
 * Computes the Adler-32 checksum of Length bytes of Data starting at Offset, with a low sum S1 and
 * a running sum S2. It adds bytes in blocks of at most 5552 and reduces both sums after each
 * block. If Length is 0, the result is 1.
 */
using System;
namespace UnmanagedTibiaExtensions
{
    public static class Adler
    {
        static public UInt32 CalculateChecksum(byte[] Data, UInt32 Offset, UInt32 Length)
        {
            UInt32 Position = Offset; // Position of our array
            UInt32 S1 = 1; // Our starting checksum
            UInt32 S2 = 0; // Our starting running sum
            if (Length != 0)
            {
                do
                {
                    UInt32 BlockLength; // Size of the current block
                    if (Length > 5552)
                        BlockLength = 5552; // Largest block that cannot overflow the sums
                    else // Otherwise no need of that check
                        BlockLength = Length;

                    UInt32 BlockRemaining = BlockLength; // Bytes left in the current block
                    Length = Length - BlockLength; // Remove what we calculated from the length

                    do
                    {
                        // Reading past the end of Data throws IndexOutOfRangeException.
                        S1 = Data[Position] + S1; // Add the current byte
                        Position = Position + 1; // Increase position
                        S2 = S1 + S2; // Add the running sum

                        BlockRemaining = BlockRemaining - 1; // One byte less in this block
                    }
                    while (BlockRemaining != 0); // If its not 0, do the check again until it reaches 0
                    // Reduce both sums modulo 65521 using 32 bit wrap-around
                    S1 = (S1 / 65521) * 4294901775 + S1;
                    // 4294901775 is 2^32 minus 65521, so adding the quotient times it wraps to
                    // subtracting that many 65521s. For example, S2 = 70000 gives quotient 1 and
                    // leaves 4479.
                    S2 = (S2 / 65521) * 4294901775 + S2;
                }
                while (Length != 0); // If its not 0, do the checksum calculations all over again
            }

            // Combine both sums into a 32 bit unsigned integer
            return S2 << 16 | S1;
        }
    }
}
