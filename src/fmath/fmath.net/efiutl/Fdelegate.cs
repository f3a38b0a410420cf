/*
 * Wraps a one-argument Function as typed delegates that take a double or a complex number and
 * return an object, a double or a complex value. Each static factory builds its own instance, so
 * the stored function delegate and argument NumVal live as long as the returned delegate. Every
 * call writes the input into that same argument, calls the function and converts the result. A
 * result that is not a NumVal raises an AppException.
 */
using System;
using Mpl.Run;
using Mcd;
using Elveno.Managed;

namespace Elveno
{
    // One can execute code with all information that is needed stored.
    public class Fdelegate
    {
        private F<Object, Object> m_f;
        /// <summary>
        /// Every call reuses this argument and overwrites only its parts, so no new argument object
        /// is created per call.
        /// </summary>
        NumVal m_arg;

        private Fdelegate(Function f, Dim d)
        {
            m_f = f.AsDelegate_1();
            // Both parts start at zero. Real-input calls set only the real part, so the function
            // always sees an imaginary part of 0.0.
            m_arg = new NumVal(0.0, 0.0, d);
        }
        private Fdelegate(Function f )
        {
            m_f = f.AsDelegate_1();
            m_arg = new NumVal();
        }

        /// <summary>
        /// Passes the function's result back unchecked, whatever its type.
        /// </summary>
        private Object invoke_dbl_to_obj(double v) //F<Double, t_object>
        {
            m_arg.Data.rp = v;
            return m_f(m_arg);
        }
        private double invoke_dbl_to_dbl(double v)
        {
            m_arg.Data.rp = v;
            NumVal res = m_f(m_arg) as Mcd.NumVal;
            if (res != null)
                return res.Data.rp;
            else
            {
                AppException.Raise("argument function error", 1);
            }
            return 0;
        }
        unsafe private void invoke_cplx_to_cplx(mcComplex* res, mcComplex* v)
        {
            // The mcComplex is read as two consecutive doubles: the real part, then the imaginary
            // part.
            m_arg.Data.rp = ((double*)v)[0];
            m_arg.Data.ip = ((double*)v)[1];
            NumVal a = m_f(m_arg) as Mcd.NumVal;
            if (a != null)
            {
                ((double*)res)[0] = a.Data.rp; ((double*)res)[1] = a.Data.ip;
            }
            else
            {
                AppException.Raise("argument function error", 1);
            }
        }
        /// <summary>
        /// Copies both parts of the result into res. For example, input 2.0 with a function that
        /// returns 2+3i writes 2.0 and 3.0.
        /// </summary>
        unsafe private void invoke_dbl_to_cplx(mcComplex* res, double v)
        {
            m_arg.Data.rp = v;
            NumVal a = m_f(m_arg) as Mcd.NumVal;
            if (a != null)
            {
                ((double*)res)[0] = a.Data.rp; ((double*)res)[1] = a.Data.ip;
            }
            else
            {
                AppException.Raise("argument function error", 1);
            }
        }

        public unsafe static delegate_dbl_to_obj dbl_to_obj(Function f, Dim d)
        {
            return new delegate_dbl_to_obj(new Fdelegate(f, d).invoke_dbl_to_obj);
        }
        public unsafe static delegate_dbl_to_obj dbl_to_obj(Function f)
        {
            // Casting null to Dim picks the two-argument constructor, so the argument gets zeroed
            // parts and a null Dim.
            return new delegate_dbl_to_obj(new Fdelegate(f, (Dim)null).invoke_dbl_to_obj);
        }

        public static delegate_dbl_to_dbl dbl_to_dbl(Function f, Dim d)
        {
            return new delegate_dbl_to_dbl(new Fdelegate(f, d).invoke_dbl_to_dbl);
        }
        public static delegate_dbl_to_dbl dbl_to_dbl(Function f)
        {
            return new delegate_dbl_to_dbl(new Fdelegate(f, (Dim)null).invoke_dbl_to_dbl);
        }

        public unsafe static delegate_cplx_to_cplx cplx_to_cplx(Function f, Dim d)
        {
            return new delegate_cplx_to_cplx(new Fdelegate(f, d).invoke_cplx_to_cplx);
        }
        public unsafe static delegate_cplx_to_cplx cplx_to_cplx(Function f)
        {
            return new delegate_cplx_to_cplx(new Fdelegate(f, (Dim)null).invoke_cplx_to_cplx);
        }

        public unsafe static delegate_dbl_to_cplx dbl_to_cplx(Function f, Dim d)
        {
            return new delegate_dbl_to_cplx(new Fdelegate(f, d).invoke_dbl_to_cplx);
        }
        public unsafe static delegate_dbl_to_cplx dbl_to_cplx(Function f)
        {
            return new delegate_dbl_to_cplx(new Fdelegate(f, (Dim)null).invoke_dbl_to_cplx);
        }

    }
}
