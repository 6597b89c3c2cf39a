/*
 * Allocates and frees raw blocks of unmanaged memory for objects that live outside the managed
 * heap, such as the RSA object that TibiaRSA keeps.
 */
using System;
using System.Runtime.InteropServices;
namespace UnmanagedTibiaExtensions
{
    public static class NativeHeap
    {
        unsafe static public void* New(int Size)
        {
            return Marshal.AllocHGlobal(Size).ToPointer(); // Throws OutOfMemoryException on failure
        }

        unsafe static public void Delete(void* Block)
        {
            Marshal.FreeHGlobal((IntPtr)Block);
        }
    }
}
