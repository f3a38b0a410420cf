using System;
using Elveno;
using Mcd;
using Xunit;

public unsafe class MarshalTests
{
    [Fact]
    public void UnMarshal_reads_a_scalar_or_a_tagged_matrix()
    {
        ImcAllocator a = default;
        a.Memory = NativeCode.Alloc(64);
        byte[] memory = NativeCode.GetMemory(a.Memory);
        // a 2 x 2 matrix with a column stride of 3 at byte offset 8, its imaginary parts after it
        Buffer.BlockCopy(new[] { 1.0, 2.0, 99.0, 3.0, 4.0, 99.0 }, 0, memory, 8, 48);
        int* value = stackalloc int[6] { 3, 0x7FF40000, 2, 2, 8, 0 };
        MatVal m = (MatVal)ElvenoMarshal.UnMarshal(&a, value);
        Assert.Equal(2, m.Rows);
        Assert.Equal(2, m.Cols);
        Assert.Equal(3.0, ((NumVal)m.get_ptrs_2(0, 1)).Data.rp);
        Assert.Equal(4.0, ((NumVal)m.get_ptrs_2(1, 1)).Data.rp);
        Assert.True(m.IsRealMatrix);

        value[5] = 8;
        Assert.Equal(2.0, ((NumVal)((MatVal)ElvenoMarshal.UnMarshal(&a, value)).get_ptrs_2(1, 0)).Data.ip);

        double* scalar = stackalloc double[2] { 1.5, -2.0 };
        NumVal n = (NumVal)ElvenoMarshal.UnMarshal(&a, scalar);
        Assert.Equal(1.5, n.Data.rp);
        Assert.Equal(-2.0, n.Data.ip);
        NativeCode.Delete(a.Memory);
    }
}
