// Plays the math program's part: registers three functions of a user's DLL, calls them as a worksheet
// would, and hands a worksheet function to a numeric routine.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elveno;
using Elveno.Managed;
using Mcd;
using Mpl.Run;
using UserFunction = Elveno.User.Function;

public static unsafe class Program
{
    public static void Main()
    {
        // Fixes the culture so the double.ToString calls in Show print "1.5" and not "1,5" on any
        // machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The registry is a matrix read back below row by row: columns 0 and 1 hold strings and
        // column 2 the Function.
        MatVal registry = (MatVal)UserFunction.function_registry(3);
        // Taking the address of an UnmanagedCallersOnly method gives a cdecl pointer with the
        // shape CallNative calls: a pointer to the result slot, then one pointer per argument.
        delegate* unmanaged[Cdecl]<mcComplex*, mcComplex*, uint> sqrt = &UserDll.Sqrt;
        delegate* unmanaged[Cdecl]<UserDll.Array*, UserDll.Array*, mcComplex*, uint> scale = &UserDll.Scale;
        // The path arrives as byte** because an argument slot of type 13 holds a char*, and the
        // function gets a pointer to that slot.
        delegate* unmanaged[Cdecl]<mcComplex*, byte**, uint> sumFile = &UserDll.SumFile;
        // Type codes 1 in, 1 out. Sqrt's error code (1 << 16) | 1 names argument 1 and row 1 of
        // this table.
        Function fsqrt = Register(registry, "sqrt", (IntPtr)sqrt, 1, new[] { 1 }, new[] { "must be non-negative" });
        // Scale never returns an error code, so it gets no error table.
        Function fscale = Register(registry, "scale", (IntPtr)scale, 2, new[] { 2, 1 }, null);
        // Code 13 makes Call turn the file name into an absolute path against the function's m_cwd
        // before passing it.
        Function fsum = Register(registry, "sumfile", (IntPtr)sumFile, 1, new[] { 13 }, new[] { "cannot read file" });

        // The folder is deleted recursively at the end of Main.
        string folder = Directory.CreateTempSubdirectory("elveno-host").FullName;
        // File.ReadAllLines yields no empty line after the final newline, so SumFile parses three
        // numbers: 1.5 + 2.5 + 4 = 8.
        File.WriteAllText(Path.Combine(folder, "data.txt"), "1.5\n2.5\n4\n");

        Console.WriteLine("registry:");
        for (int i = 0; i < registry.Rows; i++)
            Console.WriteLine("  {0} | {1} | {2}", ((StrVal)registry.get_ptrs_2(i, 0)).IsString,
                ((StrVal)registry.get_ptrs_2(i, 1)).IsString, ((Function)registry.get_ptrs_2(i, 2)).Name);

        // Prints 1.4142135623730951.
        Console.WriteLine("{0}(2) = {1}", fsqrt.Name, Show(fsqrt.Invoke(new NumVal(2.0, 0.0))));
        // The data is column-major, so with 2 rows the matrix is [[1, 3], [2, 4]]. The last
        // argument is the row count again, as in Function.Result.
        MatVal m = new MatVal(new[] { 1.0, 2.0, 3.0, 4.0 }, null, 2, 2, 2);
        // Prints [[10, 30], [20, 40]]. The result buffer comes from NativeMemory.Alloc in Scale,
        // so Function.Numbers copies it and frees it.
        Console.WriteLine("{0}([[1, 3], [2, 4]], 10) = {1}", fscale.Name, Show(fscale.Invoke(m, new NumVal(10.0, 0.0))));
        Console.WriteLine("{0}(\"data.txt\") in {1} = {2}", fsum.Name, folder, Show(fsum.Invoke(new StrVal(folder), new StrVal("data.txt"))));
        // A negative real part makes Sqrt return (1 << 16) | 1, and the handler prints the message
        // and argument number it is given.
        try
        {
            fsqrt.Invoke(new NumVal(-1.0, 0.0));
        }
        catch (AppException e)
        {
            Console.WriteLine("{0}(-1): error \"{1}\" at argument {2}", fsqrt.Name, e.Message, e.Param);
        }

        // The lambda reads only the real part, so the imaginary part of the argument is dropped.
        Function cube = DelegateFunction.make(new F<object, object>(x => new NumVal(Math.Pow(((NumVal)x).Data.rp, 3), 0.0)), 1);
        // 1.5^3 prints 3.375.
        Console.WriteLine("worksheet x^3 as a double delegate: f(1.5) = {0}", Fdelegate.dbl_to_dbl(cube)(1.5));
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Splits the function's address into two 32-bit halves for Thunk. For example,
    /// 0x00007FF612345678 gives high 0x7FF6 and low 0x12345678; the (int) cast keeps the low half.
    /// </summary>
    private static Function Register(MatVal registry, string name, IntPtr f, int retType, int[] argType, string[] errTbl)
    {
        long addr = (long)f;
        Function function = (Function)UserFunction.Thunk(name, (int)(addr >> 32), (int)addr, retType, argType, errTbl);
        return (Function)UserFunction.function_register(name, "userdll.dll", function, registry);
    }

    /// <summary>
    /// Prints only real parts: a scalar as a number, and a matrix as rows of cells in brackets.
    /// </summary>
    private static string Show(object v)
    {
        MatVal m = v as MatVal;
        if (m == null)
            return ((NumVal)v).Data.rp.ToString();
        string[] rows = new string[m.Rows];
        for (int i = 0; i < m.Rows; i++)
        {
            string[] cells = new string[m.Cols];
            for (int j = 0; j < m.Cols; j++)
                cells[j] = ((NumVal)m.get_ptrs_2(i, j)).Data.rp.ToString();
            rows[i] = "[" + string.Join(", ", cells) + "]";
        }
        return "[" + string.Join(", ", rows) + "]";
    }
}

// Stand-in for a user's native DLL: the functions a worksheet calls through Elveno, written as C# with
// native entry points. Each returns 0, or (argument number << 16) | (1-based row of its error table).
public static unsafe class UserDll
{
    /// <summary>
    /// Must match Function.NativeArray field for field (two uints, then two double pointers), since
    /// both read the same slot.
    /// </summary>
    public struct Array
    {
        public uint rows;
        public uint cols;
        public double* re;
        public double* im;
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    public static uint Sqrt(mcComplex* res, mcComplex* x)
    {
        // Only the real part is tested, and this return code picks argument 1, error row 1.
        if (x->re < 0.0)
            return (1u << 16) | 1u;
        res->re = Math.Sqrt(x->re);
        res->im = 0.0;
        return 0;
    }

    // the array times a scalar, in a malloc'd array of the DLL's own
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    public static uint Scale(Array* res, Array* a, mcComplex* k)
    {
        // The result keeps the argument's shape, because *res = *a copies rows and cols before the
        // buffers are replaced.
        uint n = a->rows * a->cols;
        *res = *a;
        // The buffer must come from NativeMemory, because Function.Numbers releases a result it
        // does not recognise with NativeMemory.Free.
        res->re = (double*)NativeMemory.Alloc(n, sizeof(double));
        // A null imaginary part makes the result real; Numbers turns it into a null array. Only
        // the real part of k is used.
        res->im = null;
        for (uint i = 0; i < n; i++)
            res->re[i] = a->re[i] * k->re;
        return 0;
    }

    // the sum of the numbers in a file, one a line
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    public static uint SumFile(mcComplex* res, byte** path)
    {
        double sum = 0.0;
        try
        {
            // The path is UTF-8, as Call encodes it with StringToCoTaskMemUTF8.
            foreach (string line in File.ReadAllLines(Marshal.PtrToStringUTF8((IntPtr)(*path))))
                sum += double.Parse(line, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            // Any failure, whether an unreadable file or a line that is not a number, reports
            // argument 1 and error row 1.
            return (1u << 16) | 1u;
        }
        res->re = sum;
        res->im = 0.0;
        return 0;
    }
}
