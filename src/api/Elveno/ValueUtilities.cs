/*
 * Tests whether a worksheet value has a given form, returning false instead of throwing on a
 * mismatch. The char tests build on IsStringValue, and the four signed-range tests share
 * IsIntValue with different bounds. RequireString turns a failed string test into an AppException
 * carrying the argument number.
 */
using System.Runtime.InteropServices;

namespace Elveno;

public partial struct ValueUtilities
{
    // a real matrix whose elements are all whole numbers

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsIntegerMatrixValue(object v, ref Mcd.MatVal ret)
    {
        Mcd.MatVal m = v as Mcd.MatVal;
        // A non-matrix or a matrix with complex elements fails before any element is checked.
        if ((object)m == null || !m.IsRealMatrix)
            return false;
        // Scans column by column and stops at the first element that is not whole; ret is set only
        // after all pass.
        for (int j = 0; j < m.Cols; j++)
        {
            for (int i = 0; i < m.Rows; i++)
            {
                if (!((Mcd.DimVal)m.get_ptrs_2(i, j)).isInt(null))
                    return false;
            }
        }

        ret = m;
        return true;
    }

    // whole numbers in [lo, hi], stored through ret when it isn't null

    [return: MarshalAs(UnmanagedType.U1)]
    private unsafe static bool IsIntValue(object v, uint* ret, int lo, int hi)
    {
        int num;
        bool flag = false;
        // A null value is false. ret gets the whole number even when it is out of range.
        if (v != null && ((Mcd.DimVal)v).isInt(&num))
        {
            if (ret != null)
            {
                *ret = (uint)num;
            }

            // For IsPositiveIntValue, 0 stores 0 through ret and returns false, since 0 < lo = 1.
            flag = num >= lo && num <= hi;
        }

        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsPositiveIntValue(object v, uint* ret)
    {
        return IsIntValue(v, ret, 1, int.MaxValue);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsNegativeIntValue(object v, uint* ret)
    {
        return IsIntValue(v, ret, int.MinValue, -1);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsNonPositiveIntValue(object v, uint* ret)
    {
        return IsIntValue(v, ret, int.MinValue, 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsNonNegativeIntValue(object v, uint* ret)
    {
        return IsIntValue(v, ret, 0, int.MaxValue);
    }

    // a string of length 1

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsCharValue(object v, sbyte* ret)
    {
        char c;
        // Narrows the single character to one byte.
        if (!IsWideCharValue(v, &c))
            return false;
        if (ret != null)
        {
            *ret = (sbyte)c;
        }

        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsWideCharValue(object v, char* ret)
    {
        string text = null;
        // "" and "ab" both fail, since only length 1 counts.
        if (!IsStringValue(v, ref text) || text.Length != 1)
            return false;
        if (ret != null)
        {
            *ret = text[0];
        }

        return true;
    }

    // a .NET string, or a value that holds one

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsStringValue(object v, ref string ret)
    {
        string text;
        // A plain string is tried first, then a DimVal's IsString; a null IsString fails.
        if (v == null || ((text = v as string) == null && (text = ((Mcd.DimVal)v).IsString) == null))
            return false;
        ret = text;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsStringValue(object v)
    {
        string text = null;
        return IsStringValue(v, ref text);
    }

    public static string RequireString(object v, uint param, string msg)
    {
        string text = null;
        if (!IsStringValue(v, ref text))
            Mpl.Run.AppException.Raise(msg, param);
        return text;
    }
}
