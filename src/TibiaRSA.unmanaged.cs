/*
 * Keeps a native RSA object on the native heap and runs it over 128-byte blocks of managed arrays.
 * The constructor allocates and constructs that object and passes it ANSI copies of the four key
 * strings. Encrypt and Decrypt copy a block into unmanaged memory, let the native object change it
 * there, and copy it back over the same range. Dispose destroys and frees the object.
 */
using System;
using System.Runtime.InteropServices;
namespace UnmanagedTibiaExtensions
{
    public class TibiaRSA : IDisposable
    {
        /// <summary>
        /// Owned by this instance; Dispose(true) frees it and sets it back to null, so a second
        /// Dispose does nothing.
        /// </summary>
        unsafe private UnmanagedTibiaRSA* RSAInstance;

        unsafe public TibiaRSA(string P, string Q, string D, string Modulus)
        {
            // Raw 108-byte block; it is constructed in a separate step so the block can be freed
            // if construction throws.
            UnmanagedTibiaRSA* Allocated = (UnmanagedTibiaRSA*)NativeHeap.New(108);
            UnmanagedTibiaRSA* Constructed = null;
            var Completed = false;
            try
            {
                if (Allocated != null)
                    Constructed = Allocated->Construct();
                Completed = true;
            }
            finally
            {
                // Completed stays false only if Construct threw, so the raw block is released
                // before that exception goes on.
                if (!Completed)
                    NativeHeap.Delete(Allocated);
            }

            RSAInstance = Constructed;

            // A failed allocation leaves Constructed null and ends in OutOfMemoryException.
            if (RSAInstance != null)
            {
                var PPointer = IntPtr.Zero;
                var QPointer = IntPtr.Zero;
                var DPointer = IntPtr.Zero;
                var ModulusPointer = IntPtr.Zero;

                // A null key part is passed as an empty ANSI string rather than a null pointer.
                ModulusPointer = Marshal.StringToHGlobalAnsi(Modulus != null ? Modulus : string.Empty);
                PPointer = Marshal.StringToHGlobalAnsi(P != null ? P : string.Empty);
                QPointer = Marshal.StringToHGlobalAnsi(Q != null ? Q : string.Empty);
                DPointer = Marshal.StringToHGlobalAnsi(D != null ? D : string.Empty);

                RSAInstance->Create((sbyte*)PPointer.ToPointer(), (sbyte*)QPointer.ToPointer(), (sbyte*)DPointer.ToPointer(), (sbyte*)ModulusPointer.ToPointer());

                Marshal.FreeHGlobal(ModulusPointer);
                Marshal.FreeHGlobal(PPointer);
                Marshal.FreeHGlobal(QPointer);
                Marshal.FreeHGlobal(DPointer);
            }
            else
            {
                throw new OutOfMemoryException();
            }
        }

        unsafe private void DestroyRSA()
        {
            var Instance = RSAInstance;
            if (Instance != null)
            {
                Instance->Destroy();
                NativeHeap.Delete(Instance);
            }
        }

        unsafe public void Decrypt(byte[] Array, uint Offset)
        {
            var AllocatedSpace = Marshal.AllocHGlobal(128);
            var Pointer = AllocatedSpace;
            // Array must hold 128 bytes from Offset, otherwise Marshal.Copy throws. For example,
            // Offset 10 rewrites Array[10] through Array[137] with the decrypted block.
            Marshal.Copy(Array, (int)Offset, AllocatedSpace, 128);
            RSAInstance->Decrypt((sbyte*)Pointer.ToPointer());
            Marshal.Copy(Pointer, Array, (int)Offset, 128);
            Marshal.FreeHGlobal(Pointer);
        }

        unsafe public void Encrypt(byte[] Array, uint Offset)
        {
            var AllocatedSpace = Marshal.AllocHGlobal(128);
            var Pointer = AllocatedSpace;
            // Same copy-in, copy-back path as Decrypt, so the encrypted block replaces the
            // plaintext at the same offset.
            Marshal.Copy(Array, (int)Offset, AllocatedSpace, 128);
            RSAInstance->Encrypt((sbyte*)Pointer.ToPointer());
            Marshal.Copy(Pointer, Array, (int)Offset, 128);
            Marshal.FreeHGlobal(Pointer);
        }


        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                var Instance = RSAInstance;
                if (Instance != null)
                {
                    Instance->Destroy();
                    NativeHeap.Delete(Instance);
                    RSAInstance = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
