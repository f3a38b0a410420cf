/*
 * Tests and converts loosely typed runtime values (object) into Mcd.NumVal, double, int, sbyte,
 * char, string or Mcd.MatVal, in two families per kind. The is_ methods answer with a bool and,
 * when given a ref or pointer, also hand back the converted value. The as_ methods return the
 * converted value, or call Mpl.Run.AppException.Raise with a message and a param number. Overloads
 * stack: the fullest adds a predicate delegate that must also accept the value, and shorter ones
 * drop the predicate, then the message (a default such as "must be scalar" is used), then the
 * param (uint.MaxValue is passed). Every method here is static and no state is shared between
 * calls.
 */
using System.Runtime.InteropServices;

namespace Elveno;

public partial struct ValueUtilities
{
    // scalar val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_scalar(object v, predicate_scalar p, ref Mcd.NumVal ret)
    {
        // The as-cast turns null and any other type into a false result instead of an exception.
        // ret is written as soon as v is a NumVal and before the predicate runs, so a false result
        // can still leave ret holding a value the predicate rejected.
        Mcd.NumVal m;
        bool flag;
        m = v as Mcd.NumVal;
        flag = false;
        if ((object)m != null)
        {
            ret = m;
            if (p(m))
            {
                flag = true;
            }
        }

        return flag;
    }

    /// <summary>
    /// The U1 return attribute only affects how the bool is marshalled across a native boundary;
    /// managed callers see an ordinary bool. Without a predicate, success just means v is an
    /// Mcd.NumVal, and ret keeps the caller's prior value on false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_scalar(object v, ref Mcd.NumVal ret)
    {
        Mcd.NumVal m;
        bool b;
        m = v as Mcd.NumVal;
        if ((object)m == null)
        {
            b = false;
        }
        else
        {
            ret = m;
            b = true;
        }

        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_scalar(object v)
    {
        // Reports only the runtime type; null yields false because the as-cast gives null.
        bool b;
        b = ((v as Mcd.NumVal) != null);
        return b;
    }

    public static Mcd.NumVal as_scalar(object v, uint param, string msg, predicate_scalar p)
    {
        // The type test and the predicate must both pass, and short-circuit && means p is never
        // called with null. Every failure reaches the same Raise call with the caller's msg and
        // param; the trailing null is what the caller receives only if Raise returns.
        Mcd.NumVal m;
        m = v as Mcd.NumVal;
        if ((object)m != null && p(m))
        {
            return m;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.NumVal as_scalar(object v, uint param, string msg)
    {
        // Because m is returned after the Raise call, a non-NumVal input comes back as null if
        // control returns from Raise.
        Mcd.NumVal m;
        m = v as Mcd.NumVal;
        if ((object)m == null)
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.NumVal as_scalar(object v, uint param)
    {
        Mcd.NumVal m;
        string msg;
        msg = "must be scalar";
        m = v as Mcd.NumVal;
        if ((object)m == null)
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.NumVal as_scalar(object v)
    {
        // With no param given, uint.MaxValue goes to Raise in its place; the one-argument as_
        // forms further down do the same.
        Mcd.NumVal m;
        string msg;
        msg = "must be scalar";
        m = v as Mcd.NumVal;
        if ((object)m == null)
            Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // real val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_real(object v, predicate_real p, double* ret)
    {
        // The null test guards the hard cast. A non-null v of any type other than Mcd.DimVal makes
        // the cast throw InvalidCastException rather than return false. IsReal is compared with
        // zero, so any nonzero value counts as real.
        bool flag;
        double d;
        flag = false;
        if (v != null && ((Mcd.DimVal)v).IsReal != 0)
        {
            d = ((Mcd.DimVal)v).asReal();
            // ret may be null when the caller only wants the test. The value is still passed to p,
            // so the predicate runs whether or not ret was given.
            if (ret != null)
            {
                *ret = d;
            }

            if (p(d))
            {
                flag = true;
            }
        }

        return flag;
    }

    /// <summary>
    /// *ret is written only when v is real and ret is non-null. The realness test is then evaluated
    /// a second time for the return value, so asReal runs at most once but IsReal can be read
    /// twice.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_real(object v, double* ret)
    {
        bool b;
        if (v != null && ((Mcd.DimVal)v).IsReal != 0 && ret != null)
        {
            *ret = ((Mcd.DimVal)v).asReal();
        }

        b = (v != null && ((Mcd.DimVal)v).IsReal != 0);
        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_real(object v)
    {
        bool b;
        b = (v != null && ((Mcd.DimVal)v).IsReal != 0);
        return b;
    }

    public static double as_real(object v, uint param, string msg, predicate_real p)
    {
        // Example: with p testing d > 0 and v a real DimVal holding -2.5, asReal gives -2.5, p
        // rejects it, and control falls through to Raise; 0.0 is returned only if Raise comes
        // back.
        double d;
        if (v != null && ((Mcd.DimVal)v).IsReal != 0)
        {
            d = ((Mcd.DimVal)v).asReal();
            if (p(d))
            {
                return d;
            }
        }

        Mpl.Run.AppException.Raise(msg, param);
        return 0.0;
    }

    public static double as_real(object v, uint param, string msg)
    {
        // d starts at default (0.0), so if Raise returns, the method returns 0.0.
        double d = default;
        if (v != null && ((Mcd.DimVal)v).IsReal != 0)
        {
            d = (((Mcd.DimVal)v).asReal());
        }
        else Mpl.Run.AppException.Raise(msg, param);
        return d;
    }

    public static double as_real(object v, uint param)
    {
        // d stays 0.0 and is only returned on the Raise path; a real value is returned directly
        // from inside the if.
        double d = default;
        string msg = "must be real";
        if (v != null && ((Mcd.DimVal)v).IsReal != 0)
        {
            return (((Mcd.DimVal)v).asReal());
        }
        else Mpl.Run.AppException.Raise(msg, param);
        return d;
    }

    public static double as_real(object v)
    {
        double d = default;
        string msg = "must be real";
        if (v != null && ((Mcd.DimVal)v).IsReal != 0)
        {
            return (((Mcd.DimVal)v).asReal());
        }
        else Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return d;
    }

    // integer val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsInt(object v, predicate_int p, int* ret)
    {
        // p reads *ret right after isInt returns true, so this overload needs a valid, non-null
        // pointer even though the other IsInt forms tolerate a null v.
        bool flag;
        flag = false;
        if (v != null)
        {
            if (((Mcd.DimVal)v).isInt(ret) && p(*ret))
            {
                flag = true;
            }
        }

        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsInt(object v, int* ret)
    {
        bool flag;
        // A null v gives false without touching *ret; otherwise both the answer and any value
        // stored through ret come from Mcd.DimVal.isInt.
        flag = v != null && ((Mcd.DimVal)v).isInt(ret);
        return flag;
    }


    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsInt(object v)
    {
        bool flag;
        // Passes a null pointer to isInt, asking only whether v holds an integer.
        flag = v != null && ((Mcd.DimVal)v).isInt(null);
        return flag;
    }

    // char val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_char(object v, predicate_char p, sbyte* ret)
    {
        // p sees *ret only after IsCharValue has succeeded, so ret must point at writable storage
        // in this overload.
        bool flag;
        if (IsCharValue(v, ret) && p(*ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_char(object v, sbyte* ret)
    {
        return IsCharValue(v, ret);
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_char(object v)
    {
        // A plain string is tried first, and short-circuit || skips the DimVal cast in that case;
        // otherwise the text comes from IsString. Exactly one character passes: "a" gives true,
        // while "" or "ab" give false, as does a null IsString. A non-null v that is neither a
        // string nor an Mcd.DimVal makes the cast throw.
        bool b;
        string text;
        if (v != null && (((text = v as string) != null) || (text = ((Mcd.DimVal)v).IsString) != null))
        {
            b = text.Length == 1;
        }
        else b = false;
        return b;
    }


    // wchar val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_wchar(object v, predicate_wchar p, char* ret)
    {
        // Same shape as the predicate form of is_char, but the result is a UTF-16 char filled in
        // by IsWideCharValue. Here too, p dereferences ret, so ret must be valid.
        bool flag;
        if (IsWideCharValue(v, ret) && p(*ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_wchar(object v, char* ret)
    {
        return IsWideCharValue(v, ret);
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_wchar(object v)
    {
        // The test is identical to is_char(object): a length of one, for either the string itself
        // or its IsString text.
        bool b;
        string text;
        if (v != null && (((text = v as string) != null) || (text = ((Mcd.DimVal)v).IsString) != null))
        {
            b = text.Length == 1;
        }
        else b = false;
        return b;
    }

    // string val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_string(object v, predicate_string p, ref string ret)
    {
        // p is consulted only after IsStringValue succeeds, and it runs on the text that call left
        // in ret.
        bool flag;
        if (IsStringValue(v, ref ret) && p(ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_string(object v, ref string ret)
    {
        return IsStringValue(v, ref ret);
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_string(object v)
    {
        return IsStringValue(v);
    }

    public static string as_string(object v, uint param, string msg, predicate_string p)
    {
        // The text comes from v itself when v is a string, otherwise from Mcd.DimVal.IsString. A
        // null from either source, or a rejecting p, falls through to Raise. Example: v = "abc"
        // with p testing Length < 3 reaches Raise.
        string @string;
        if (v != null)
        {
            @string = v as string;
            if (@string == null)
                @string = ((Mcd.DimVal)v).IsString;
            if (@string != null && p(@string))
            {
                return @string;
            }
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static string as_string(object v, uint param, string msg)
    {
        // The three shorter forms all delegate to RequireString and differ only in the message and
        // param they pass.
        return RequireString(v, param, msg);
    }

    public static string as_string(object v, uint param)
    {
        return RequireString(v, param, "must be string");
    }

    public static string as_string(object v)
    {
        return RequireString(v, uint.MaxValue, "must be string");
    }

    // vector val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_vector(object v)
    {
        // A vector here is any Mcd.MatVal with Cols equal to 1. Cols 1 gives true, Cols 3 gives
        // false, and null or a non-matrix gives false.
        bool b;
        Mcd.MatVal v2 = v as Mcd.MatVal;

        if ((object)v2 == null)
            b = false;
        else b = v2.Cols == 1;

        return b;
    }

    public static Mcd.MatVal as_vector(object v, uint param, string msg, predicate_vector p)
    {
        Mcd.MatVal v2 = v as Mcd.MatVal;
        // Order matters: the null test runs before Cols is read, and p runs only on a one-column
        // matrix.
        if ((object)v2 != null && (v2.Cols == 1) && p(v2))
        {
            return v2;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.MatVal as_vector(object v, uint param, string msg)
    {
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        // || short-circuits, so Cols is not read when m is null. If Raise returns, m goes back to
        // the caller either as null or as the matrix with the wrong column count.
        if (((object)m == null) || (m.Cols != 1))
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_vector(object v, uint param)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be vector";
        m = v as Mcd.MatVal;
        if (((object)m == null) || (m.Cols != 1))
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_vector(object v)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be vector";
        m = v as Mcd.MatVal;
        if (((object)m == null) || (m.Cols != 1))
            Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // integer vector val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_ivector(object v)
    {
        // Combines the integer-matrix test from IsIntegerMatrixValue with the one-column rule;
        // Cols is read only after that test has passed.
        bool b;
        Mcd.MatVal m = null;
        if (!IsIntegerMatrixValue(v, ref m))
            b = false;
        else b = m.Cols == 1;
        return b;
    }

    public static Mcd.MatVal as_ivector(object v, uint param, string msg, predicate_ivector p)
    {
        Mcd.MatVal m;
        m = null;
        // p runs last, and only on matrices that passed both the integer test and the one-column
        // test.
        if ((IsIntegerMatrixValue(v, ref m) && (m.Cols == 1) && p(m)))
        {
            return m;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.MatVal as_ivector(object v, uint param, string msg)
    {
        Mcd.MatVal m;
        m = null;
        // As with as_vector, if Raise returns, the caller gets back whatever m holds at that
        // point.
        if (!IsIntegerMatrixValue(v, ref m) || (m.Cols != 1))
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_ivector(object v, uint param)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be integer vector";
        m = null;
        if (!IsIntegerMatrixValue(v, ref m) || (m.Cols != 1))
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_ivector(object v)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be integer vector";
        m = null;
        if (!IsIntegerMatrixValue(v, ref m) || (m.Cols != 1))
            Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // matrix val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_matrix(object v, predicate_matrix p, ref Mcd.MatVal ret)
    {
        Mcd.MatVal m;
        bool flag;
        // ret is set as soon as v is an Mcd.MatVal, before p decides, so a false result can still
        // replace the caller's ret.
        m = v as Mcd.MatVal;
        flag = false;
        if ((object)m != null)
        {
            ret = m;
            if (p(m))
            {
                flag = true;
            }
        }

        return flag;

    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_matrix(object v, ref Mcd.MatVal ret)
    {
        // ret is left untouched when v is not an Mcd.MatVal.
        Mcd.MatVal m;
        bool b;
        m = v as Mcd.MatVal;
        if ((object)m == null)
        {
            b = false;
        }
        else
        {
            ret = m;
            b = true;
        }

        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_matrix(object v)
    {
        bool b;
        b = ((v as Mcd.MatVal) != null);
        return b;
    }

    public static Mcd.MatVal as_matrix(object v, uint param, string msg, predicate_matrix p)
    {
        // p never sees null, because the type test comes first.
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        if ((object)m != null && p(m))
        {
            return m;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.MatVal as_matrix(object v, uint param, string msg)
    {
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        if ((object)m == null) Mpl.Run.AppException.Raise(msg, param);
        return m;
    }
    public static Mcd.MatVal as_matrix(object v, uint param)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be matrix";
        m = v as Mcd.MatVal;
        if ((object)m == null) Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_matrix(object v)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be matrix";
        m = v as Mcd.MatVal;
        if ((object)m == null) Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // uniformly scalar matrix val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_smatrix(object v, predicate_smatrix p, ref Mcd.MatVal ret)
    {
        Mcd.MatVal m;
        bool flag;
        // IsUniformScalar is required in addition to the type. ret is set once both hold, even if
        // p then returns false.
        m = v as Mcd.MatVal;
        flag = false;
        if ((object)m != null && m.IsUniformScalar)
        {
            ret = m;
            if (p(m))
            {
                flag = true;
            }
        }

        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_smatrix(object v, ref Mcd.MatVal ret)
    {
        Mcd.MatVal m;
        bool b;
        // The two separate false branches leave ret untouched both for a non-matrix and for a
        // matrix that is not uniformly scalar.
        m = v as Mcd.MatVal;
        if ((object)m == null)
        {
            b = false;
        }
        else if (!m.IsUniformScalar)
        {
            b = false;
        }
        else
        {
            ret = m;
            b = true;
        }

        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_smatrix(object v)
    {
        bool b;
        Mcd.MatVal m = v as Mcd.MatVal;

        if ((object)m == null)
            b = false;
        else
            b = m.IsUniformScalar;

        return b;
    }

    public static Mcd.MatVal as_smatrix(object v, uint param, string msg, predicate_smatrix p)
    {
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        // Unlike the (object)m tests elsewhere, m != null here goes through any equality operator
        // Mcd.MatVal declares; either way null is rejected before IsUniformScalar is read.
        if ((m != null) && m.IsUniformScalar && p(m))
        {
            return m;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.MatVal as_smatrix(object v, uint param, string msg)
    {
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        // If Raise returns, a matrix that fails IsUniformScalar is still handed back, just as the
        // vector forms do.
        if ((m == null) || !m.IsUniformScalar)
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_smatrix(object v, uint param)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be scalar matrix";
        m = v as Mcd.MatVal;
        if ((m == null) || !m.IsUniformScalar)
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_smatrix(object v)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be scalar matrix";
        m = v as Mcd.MatVal;
        if ((m == null) || !m.IsUniformScalar)
            Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // real matrix val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_rmatrix(object v, predicate_rmatrix p, ref Mcd.MatVal ret)
    {
        Mcd.MatVal m;
        bool flag;
        // IsRealMatrix takes the role that IsUniformScalar plays in is_smatrix, and ret is again
        // set before p decides.
        m = v as Mcd.MatVal;
        flag = false;
        if ((object)m != null && m.IsRealMatrix)
        {
            ret = m;
            if (p(m))
            {
                flag = true;
            }
        }

        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_rmatrix(object v, ref Mcd.MatVal ret)
    {
        bool b;
        // ret changes only on the true branch.
        Mcd.MatVal m = v as Mcd.MatVal;

        if ((object)m == null)
            b = false;
        else if (!m.IsRealMatrix)
            b = false;
        else
        {
            ret = m;
            b = true;
        }
        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_rmatrix(object v)
    {
        bool b;
        Mcd.MatVal m = v as Mcd.MatVal;

        if ((object)m == null)
            b = false;
        else
            b = m.IsRealMatrix;
        return b;
    }

    public static Mcd.MatVal as_rmatrix(object v, uint param, string msg, predicate_rmatrix p)
    {
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        if ((m != null) && m.IsRealMatrix && p(m))
        {
            return m;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.MatVal as_rmatrix(object v, uint param, string msg)
    {
        Mcd.MatVal m;
        m = v as Mcd.MatVal;
        // Same pattern as as_smatrix, with IsRealMatrix as the shape test.
        if ((m == null) || !m.IsRealMatrix)
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_rmatrix(object v, uint param)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be real matrix";
        m = v as Mcd.MatVal;
        if ((m == null) || !m.IsRealMatrix)
            Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_rmatrix(object v)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be real matrix";
        m = v as Mcd.MatVal;
        if ((m == null) || !m.IsRealMatrix)
            Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // integer matrix val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_imatrix(object v, predicate_imatrix p, ref Mcd.MatVal ret)
    {
        bool flag;
        // ret is passed straight to IsIntegerMatrixValue, so whatever it stores there stays with
        // the caller whether or not p accepts it.
        if (IsIntegerMatrixValue(v, ref ret) && p(ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_imatrix(object v, ref Mcd.MatVal ret)
    {
        return IsIntegerMatrixValue(v, ref ret);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_imatrix(object v)
    {
        // A local receives the matrix the helper hands back and is then discarded, because this
        // form only answers yes or no.
        Mcd.MatVal m = default;
        return IsIntegerMatrixValue(v, ref m);
    }

    public static Mcd.MatVal as_imatrix(object v, uint param, string msg, predicate_imatrix p)
    {
        Mcd.MatVal m;
        // m starts as null so it is definitely assigned before being passed by ref, and p runs
        // only after the integer test has passed.
        m = null;
        if (IsIntegerMatrixValue(v, ref m) && p(m))
        {
            return m;
        }

        Mpl.Run.AppException.Raise(msg, param);
        return null;
    }

    public static Mcd.MatVal as_imatrix(object v, uint param, string msg)
    {
        Mcd.MatVal m;
        m = null;
        if (!IsIntegerMatrixValue(v, ref m)) Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_imatrix(object v, uint param)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be integer matrix";
        m = null;
        if (!IsIntegerMatrixValue(v, ref m)) Mpl.Run.AppException.Raise(msg, param);
        return m;
    }

    public static Mcd.MatVal as_imatrix(object v)
    {
        Mcd.MatVal m;
        string msg;
        msg = "must be integer matrix";
        m = null;
        if (!IsIntegerMatrixValue(v, ref m)) Mpl.Run.AppException.Raise(msg, uint.MaxValue);
        return m;
    }

    // positive real val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_preal(object v)
    {
        // Uses the same DimVal cast and IsReal test as is_real, then compares strictly with 0.0.
        // By IEEE rules a NaN fails all four sign tests in this group, while -0.0 equals 0.0, so
        // it fails is_preal and is_nreal but passes is_npreal and is_nnreal.
        bool b;
        double num;
        if ((v != null) && (((Mcd.DimVal)v).IsReal != 0))
        {
            num = ((Mcd.DimVal)v).asReal();
            b = num > 0.0;
        }
        else b = false;
        return b;
    }

    // negative real val

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_nreal(object v)
    {
        // Strict < 0.0: -1e-300 passes, while 0.0 and any positive value fail.
        bool b;
        double num;
        if ((v != null) && (((Mcd.DimVal)v).IsReal != 0))
        {
            num = ((Mcd.DimVal)v).asReal();
            b = num < 0.0;
        }
        else b = false;
        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_npreal(object v)
    {
        // <= 0.0 admits zero: 0.0 and -3 pass, 2 fails.
        bool b;
        double num;
        if ((v != null) && (((Mcd.DimVal)v).IsReal != 0))
        {
            num = ((Mcd.DimVal)v).asReal();
            b = num <= 0.0;
        }
        else b = false;
        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool is_nnreal(object v)
    {
        // >= 0.0: 0.0 and 5 pass, -0.5 fails.
        bool b;
        double num;
        if ((v != null) && (((Mcd.DimVal)v).IsReal != 0))
        {
            num = ((Mcd.DimVal)v).asReal();
            b = num >= 0.0;
        }
        else b = false;
        return b;
    }

    // positive integer val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_pint(object v, predicate_pint p, uint* ret)
    {
        // p reads *ret only after IsPositiveIntValue succeeds, so ret must point at writable
        // storage here. The value travels as an unsigned uint.
        bool flag;
        if (IsPositiveIntValue(v, ret) && p(*ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_pint(object v, uint* ret)
    {
        // Forwards unchanged to IsPositiveIntValue. The nint, npint and nnint pairs below follow
        // the same pattern, each with its own helper.
        return IsPositiveIntValue(v, ret);
    }

    // negative integer val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_nint(object v, predicate_nint p, uint* ret)
    {
        // The result goes through a uint pointer here too, holding whatever IsNegativeIntValue
        // writes; p receives that same uint.
        bool flag;
        if (IsNegativeIntValue(v, ret) && p(*ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_nint(object v, uint* ret)
    {
        return IsNegativeIntValue(v, ret);
    }

    // non-positive integer val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_npint(object v, predicate_npint p, uint* ret)
    {
        // Same predicate shape; a valid ret is needed because p dereferences it.
        bool flag;
        if (IsNonPositiveIntValue(v, ret) && p(*ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_npint(object v, uint* ret)
    {
        return IsNonPositiveIntValue(v, ret);
    }

    // non-negative integer val

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_nnint(object v, predicate_nnint p, uint* ret)
    {
        // Same predicate shape, built on IsNonNegativeIntValue.
        bool flag;
        if (IsNonNegativeIntValue(v, ret) && p(*ret))
        {
            flag = true;
        }
        else flag = false;
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool is_nnint(object v, uint* ret)
    {
        return IsNonNegativeIntValue(v, ret);
    }

    // types of predicates

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_bool([MarshalAs(UnmanagedType.U1)] bool p0);

    /// <summary>
    /// Each predicate delegate returns a bool marshalled as one byte when it crosses to native
    /// code. Several of them share the MatVal signature but remain distinct delegate types, so a
    /// predicate_vector cannot be passed where a predicate_matrix is expected.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_scalar(Mcd.NumVal p0);

    /// <summary>
    /// sbyte matches the one-byte value that is_char fills through its sbyte pointer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_char(sbyte p0);

    /// <summary>
    /// The char argument is marshalled as a two-byte unsigned value (U2).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_wchar([MarshalAs(UnmanagedType.U2)] char p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_string(string p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_rvector(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_svector(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_vector(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_ivector(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_matrix(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_smatrix(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_rmatrix(Mcd.MatVal p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_imatrix(Mcd.MatVal p0);

    /// <summary>
    /// All the real predicates take a double; predicate_real is the one the is_real and as_real
    /// overloads accept.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_real(double p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_preal(double p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_nreal(double p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_npreal(double p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_nnreal(double p0);

    /// <summary>
    /// predicate_int takes a signed int, matching the int pointer filled by IsInt.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_int(int p0);

    /// <summary>
    /// The sign-restricted integer predicates take uint, matching the uint pointer that is_pint,
    /// is_nint, is_npint and is_nnint fill.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_pint(uint p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_nint(uint p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_npint(uint p0);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool predicate_nnint(uint p0);
}
