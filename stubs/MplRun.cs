// Stand-in for the math program's runtime (namespace Mpl.Run): functions, their delegates and its error.
// Only the members that Elveno calls, each doing its work.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Mpl.Run
{
    public delegate TResult F<T1, TResult>(T1 a1);
    public delegate TResult F<T1, T2, TResult>(T1 a1, T2 a2);
    public delegate TResult F<T1, T2, T3, TResult>(T1 a1, T2 a2, T3 a3);
    public delegate TResult F<T1, T2, T3, T4, TResult>(T1 a1, T2 a2, T3 a3, T4 a4);
    public delegate TResult F<T1, T2, T3, T4, T5, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5);
    public delegate TResult F<T1, T2, T3, T4, T5, T6, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6);
    public delegate TResult F<T1, T2, T3, T4, T5, T6, T7, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7);
    public delegate TResult F<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7, T8 a8);
    public delegate TResult F<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7, T8 a8, T9 a9);
    public delegate TResult F<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7, T8 a8, T9 a9, T10 a10);
    public delegate TResult F<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7, T8 a8, T9 a9, T10 a10, T11 a11);

    // A worksheet function.
    public abstract class Function
    {
        public string Name { get; set; }

        // How the host calls the function with its arguments.
        public abstract object Invoke(params object[] args);

        public F<object, object> AsDelegate_1()
        {
            return new F<object, object>(arg => this.Invoke(arg));
        }
    }

    public class DelegateFunction : Function
    {
        private readonly Delegate m_d;

        private DelegateFunction(Delegate d)
        {
            this.m_d = d;
        }

        // nargs is the count of d's parameters; DynamicInvoke checks it on each call.
        public static Function make(Delegate d, int nargs)
        {
            return new DelegateFunction(d);
        }

        public override object Invoke(params object[] args)
        {
            try
            {
                return this.m_d.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    // The error a worksheet shows: a message and the number of the argument at fault (uint.MaxValue for none).
    public class AppException : Exception
    {
        public uint Param { get; }

        public AppException(string msg, uint param) : base(msg)
        {
            this.Param = param;
        }

        public static void Raise(string msg, uint param)
        {
            throw new AppException(msg, param);
        }
    }
}
