/*
 * P/Invoke binding to BatchHash in CudaHasher.dll using cdecl; callers pass unmanaged input and
 * output pointers, a chunk size and a chunk count.
 */
using System;
using System.Runtime.InteropServices;

namespace DupeCat.Core
{
    public static class CudaHasherWrapper
    {
        [DllImport("CudaHasher.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void BatchHash(
            IntPtr in_data,
            UIntPtr chunk_size,
            int num_chunks,
            IntPtr out_hashes
        );
    }
}
