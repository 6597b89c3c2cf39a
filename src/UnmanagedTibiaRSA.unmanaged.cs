/*
 * The RSA object that TibiaRSA keeps in a raw block on the native heap. The 1024-bit numbers do not
 * fit in that block, so it holds them managed, through a GCHandle stored as an IntPtr. Encrypt and
 * Decrypt read 128 bytes as an unsigned big-endian number and write the result back over them.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
namespace UnmanagedTibiaExtensions
{
    [StructLayout(LayoutKind.Sequential)]
    public struct UnmanagedTibiaRSA
    {
        private IntPtr Key; // GCHandle of { D, Modulus }, zero until Create runs

        unsafe public UnmanagedTibiaRSA* Construct()
        {
            Key = IntPtr.Zero;
            fixed (UnmanagedTibiaRSA* Self = &this)
                return Self;
        }

        // P and Q are taken as the caller hands them; c^D mod Modulus needs neither
        unsafe public void Create(sbyte* P, sbyte* Q, sbyte* D, sbyte* Modulus)
        {
            Key = GCHandle.ToIntPtr(GCHandle.Alloc(new BigInteger[] { Parse(D), Parse(Modulus) }));
        }

        unsafe public void Encrypt(sbyte* Block)
        {
            Transform(Block, 65537);
        }

        unsafe public void Decrypt(sbyte* Block)
        {
            Transform(Block, Parts()[0]);
        }

        public void Destroy()
        {
            if (Key != IntPtr.Zero)
                GCHandle.FromIntPtr(Key).Free();
            Key = IntPtr.Zero;
        }

        private BigInteger[] Parts()
        {
            return (BigInteger[])GCHandle.FromIntPtr(Key).Target;
        }

        unsafe private void Transform(sbyte* Block, BigInteger Exponent)
        {
            var Bytes = new Span<byte>(Block, 128);
            var Result = BigInteger.ModPow(new BigInteger(Bytes, true, true), Exponent, Parts()[1]);
            Bytes.Clear(); // Leading zeros pad a shorter result to 128 bytes
            Result.TryWriteBytes(Bytes.Slice(128 - Result.GetByteCount(true)), out _, true, true);
        }

        // An empty string, passed for a null key part, counts as zero
        unsafe private static BigInteger Parse(sbyte* Text)
        {
            var Digits = Marshal.PtrToStringAnsi((IntPtr)Text);
            return Digits.Length == 0 ? BigInteger.Zero : BigInteger.Parse(Digits);
        }
    }
}
