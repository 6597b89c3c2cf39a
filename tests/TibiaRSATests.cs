/*
 * Checks TibiaRSA against the platform RSA: in-place PKCS#1 v1.5 decryption inside a larger array,
 * encryption with the modulus alone, a block past the array's end and repeated disposal.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using UnmanagedTibiaExtensions;
using Xunit;

public class TibiaRSATests
{
    static readonly RSA Key = RSA.Create(1024);
    static readonly RSAParameters Parts = Key.ExportParameters(true);
    static readonly byte[] Message = Encoding.ASCII.GetBytes("a block of text");

    static string Decimal(byte[] Bytes) => new BigInteger(Bytes, isUnsigned: true, isBigEndian: true).ToString();

    static TibiaRSA PrivateKey() => new TibiaRSA(Decimal(Parts.P), Decimal(Parts.Q), Decimal(Parts.D), Decimal(Parts.Modulus));

    [Fact]
    public void DecryptsABlockInPlace()
    {
        var Array = new byte[140];
        Array[0] = 0x55;
        Array[139] = 0x66;
        // The ciphertext fills indexes 10 to 137, and the sentinels at 0 and 139 show that nothing
        // outside it changes.
        Key.Encrypt(Message, RSAEncryptionPadding.Pkcs1).CopyTo(Array, 10);
        using (var RSA = PrivateKey())
            RSA.Decrypt(Array, 10);
        Assert.Equal(new byte[] { 0, 2 }, Array[10..12]);
        var Zero = System.Array.IndexOf(Array, (byte)0, 12);
        // The 15-byte message fills indexes 123 to 137, so the separator is at 122.
        Assert.Equal(137 - Message.Length, Zero); // The padding before it holds no zero
        Assert.Equal(Message, Array[(Zero + 1)..138]);
        Assert.Equal(0x55, Array[0]);
        Assert.Equal(0x66, Array[139]);
    }

    [Fact]
    public void EncryptsWithThePublicKeyAlone()
    {
        var Block = new byte[128];
        Block[1] = 2;
        // Bytes 2 to 111 get nonzero padding, which leaves byte 112 zero as the separator before
        // the message at 113.
        Array.Fill(Block, (byte)0xAB, 2, 128 - 3 - Message.Length);
        Message.CopyTo(Block, 128 - Message.Length);
        using (var RSA = new TibiaRSA(null, null, null, Decimal(Parts.Modulus)))
            RSA.Encrypt(Block, 0);
        Assert.Equal(Message, Key.Decrypt(Block, RSAEncryptionPadding.Pkcs1));
    }

    [Fact]
    public void RulesAndErrorPaths()
    {
        var RSA = PrivateKey();
        // Offset 3 plus 128 bytes needs 131 bytes, one more than the array holds.
        Assert.ThrowsAny<ArgumentException>(() => RSA.Decrypt(new byte[130], 3));
        RSA.Dispose();
        RSA.Dispose();
    }
}
