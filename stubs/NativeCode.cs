// Stand-in for the native memory that the math program shares with Elveno: a 32-bit address space of
// blocks, each named by an int handle, addresses being byte offsets in a block.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// The host's allocator; the handle of its memory block lies at offset 108.
[StructLayout(LayoutKind.Explicit, Size = 112)]
public struct ImcAllocator
{
    [FieldOffset(108)]
    public int Memory;
}

// A native matrix, only pointed to.
public struct aMatrix
{
}

public static class NativeCode
{
    private static readonly Dictionary<int, byte[]> s_blocks = new Dictionary<int, byte[]>();
    private static int s_next;

    // Allocates a zeroed block and returns its handle.
    public static int Alloc(int size)
    {
        lock (s_blocks)
        {
            s_blocks[++s_next] = new byte[size];
            return s_next;
        }
    }

    public static byte[] GetMemory(int handle)
    {
        lock (s_blocks)
            return s_blocks[handle];
    }

    public static void Delete(int handle)
    {
        lock (s_blocks)
            s_blocks.Remove(handle);
    }

    // count doubles at byte offset addr.
    public static double[] ReadDoubles(byte[] memory, long addr, uint count)
    {
        double[] d = new double[count];
        Buffer.BlockCopy(memory, (int)addr, d, 0, (int)count * sizeof(double));
        return d;
    }

    // std::string's assign(src, pos, count) for its 28-byte layout: chars inline while shorter than 16,
    // else in a block whose handle is at offset 0; size at 16; capacity at 20.
    public static unsafe void AssignString(void* dst, void* src, uint pos, uint count)
    {
        byte* s = (byte*)src;
        byte* d = (byte*)dst;
        uint size = *(uint*)(s + 16);
        if (pos > size)
            throw new ArgumentOutOfRangeException(nameof(pos));
        int len = (int)Math.Min(count, size - pos);
        byte[] text = new byte[len + 1];
        if (*(int*)(s + 20) >= 16)
            Array.Copy(GetMemory(*(int*)s), pos, text, 0, len);
        else
            Marshal.Copy((IntPtr)(s + pos), text, 0, len);

        int cap = *(int*)(d + 20);
        if (len > cap)
        {
            if (cap >= 16)
                Delete(*(int*)d);
            *(int*)d = Alloc(len + 1);
            *(int*)(d + 20) = cap = len;
        }
        if (cap >= 16)
            Array.Copy(text, GetMemory(*(int*)d), len + 1);
        else
            Marshal.Copy(text, 0, (IntPtr)d, len + 1);
        *(int*)(d + 16) = len;
    }
}
