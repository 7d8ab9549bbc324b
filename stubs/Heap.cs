// Stand-in for the C runtime's heap (operator new, new[] and delete) and memmove. The module keeps
// every pointer in a 4-byte int, so all native memory comes from one region mapped below 2 GiB.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module
{
    private const long HeapHint = 0x10000000;
    private const long HeapSize = 0x10000000;

    private static readonly object heapLock = new object();
    private static long heapNext;
    private static long heapEnd;
    // Blocks given back by delete, reused first-fit; each block's size sits in the 8 bytes before it.
    private static readonly List<long> freeBlocks = new List<long>();

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

    public static unsafe void* AllocateMemory(uint size)
    {
        long needed = ((long)size + 7) & ~7L;
        lock (heapLock)
        {
            for (int i = 0; i < freeBlocks.Count; i++)
            {
                if (*(long*)(freeBlocks[i] - 8) >= needed)
                {
                    long block = freeBlocks[i];
                    freeBlocks.RemoveAt(i);
                    return (void*)block;
                }
            }

            if (heapEnd == 0)
            {
                // PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS: the same values on x86-64 and arm64.
                long region = (long)mmap(new IntPtr(HeapHint), new UIntPtr((ulong)HeapSize), 3, 0x22, -1, IntPtr.Zero);
                if (region == -1 || region + HeapSize > int.MaxValue)
                {
                    throw new OutOfMemoryException("no heap region below 2 GiB");
                }

                heapNext = region;
                heapEnd = region + HeapSize;
            }

            if (heapNext + 8 + needed > heapEnd)
            {
                throw new OutOfMemoryException();
            }

            *(long*)heapNext = needed;
            long result = heapNext + 8;
            heapNext = result + needed;
            return (void*)result;
        }
    }

    public static unsafe void* AllocateBuffer(uint size)
    {
        return AllocateMemory(size);
    }

    public static unsafe void delete(void* pointer)
    {
        if (pointer != null)
        {
            lock (heapLock)
            {
                freeBlocks.Add((long)pointer);
            }
        }
    }

    public static unsafe void* memmove(void* destination, void* source, uint count)
    {
        // Mono's Buffer.MemoryCopy copies forward even where the ranges overlap, so the direction is
        // chosen here: backward when the destination starts inside the source.
        byte* to = (byte*)destination;
        byte* from = (byte*)source;
        if (to > from && to < from + count)
        {
            for (uint i = count; i > 0u; i--)
            {
                to[i - 1] = from[i - 1];
            }
        }
        else
        {
            for (uint i = 0; i < count; i++)
            {
                to[i] = from[i];
            }
        }

        return destination;
    }
}
