/*
 * Prints the Adler-32 checksum of the first argument, then encrypts and decrypts that text in a
 * 128-byte block with a fresh 1024-bit key through TibiaRSA.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using UnmanagedTibiaExtensions;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- \"some text\"");
    return;
}
var Text = Encoding.ASCII.GetBytes(args[0]);
Console.WriteLine($"Adler-32: {Adler.CalculateChecksum(Text, 0, (uint)Text.Length):X8}");

var Parts = RSA.Create(1024).ExportParameters(true);
// Reads the bytes as unsigned big-endian, the way RSAParameters stores them, so a set top bit
// never makes a number negative.
string Decimal(byte[] Bytes) => new BigInteger(Bytes, isUnsigned: true, isBigEndian: true).ToString();

var Block = new byte[128]; // A first byte of 0 keeps the block below the modulus
// Text longer than 127 bytes makes CopyTo throw.
Text.CopyTo(Block, 1);
using (var Key = new TibiaRSA(Decimal(Parts.P), Decimal(Parts.Q), Decimal(Parts.D), Decimal(Parts.Modulus)))
{
    Key.Encrypt(Block, 0);
    Console.WriteLine($"Encrypted: {Convert.ToHexString(Block)}");
    Key.Decrypt(Block, 0);
    Console.WriteLine($"Decrypted: {Encoding.ASCII.GetString(Block, 1, Text.Length)}");
}
