/*
 * Turns native entry points into callable script values and holds the raw helpers those calls use.
 * Thunk rebuilds a 64-bit address from two ints. It wraps that address, the return type, the
 * argument types and the error table in an Elveno.User.Function, and passes DelegateFunction.make
 * a delegate whose arity matches the argument count. When any argument type is 13 or 14, the
 * delegate takes one extra leading value, which a Hidden method stores in m_cwd before forwarding
 * to the Invoke method of the same count. function_register names a function and appends it to a
 * registry matrix; the other types pin arrays, convert native values into NumVal or MatVal, and
 * declare pointer-based delegate shapes.
 */
using System;
using System.Runtime.InteropServices;
using Mcd;
using Mpl.Run;

namespace std
{
	/// <summary>
	/// A 28-byte block handled only through raw offsets: the first byte or int, an int at offset 16
	/// and an int at offset 20.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct NativeString
	{
		/// <summary>
		/// Puts the target into the same empty state Release leaves (15 at offset 20, zero at
		/// offset 16 and in the first byte) before AssignString copies from _Right, so no leftover
		/// fields remain in the target.
		/// </summary>
		public static unsafe void CopyFrom(NativeString* ret, NativeString* _Right)
		{
			*(int*)((byte*) ret + 20) = 15;
			*(int*)((byte*) ret + 16) = 0;
			*(sbyte*) ret = 0;
			NativeCode.AssignString(ret, _Right, 0u, uint.MaxValue);
		}

		public static unsafe void Release(NativeString* @this)
		{
			// The first int goes to Delete only when the int at offset 20 is 16 or more, so a
			// second Release after the first one finds 15 there and frees nothing.
			if (16u <= *(uint*)((byte*) @this + 20))
			{
				NativeCode.Delete(*(int*) @this);
			}
			*(int*)((byte*) @this + 20) = 15;
			*(int*)((byte*) @this + 16) = 0;
			*(sbyte*) @this = 0;
		}
	}

	internal struct NativeSlot
	{
		public static unsafe void Assign(NativeSlot* ret, NativeSlot* _Right)
		{
		}
	}
}

namespace Elveno.User
{
	public partial class Function
	{
		public string m_fname;
		public IntPtr m_fptr;
		public int m_ret;
		public int[] m_args;
		/// <summary>
		/// Indexed from 1 by the low 16 bits of an error code in CheckError.
		/// </summary>
		public string[] m_errmsg;
		/// <summary>
		/// Null after construction; each Hidden call overwrites it, so it holds the value from the
		/// latest such call on this instance.
		/// </summary>
		public object m_cwd;

		/// <summary>
		/// Linear scan that returns true at the first element equal to 13 or 14; an empty array
		/// gives false. Thunk uses the result to choose the Hidden delegates.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool InOrOutArgs(int[] argType)
		{
			int num = 0;
			int num2 = argType.Length;
			while (num < num2)
			{
				int num3 = argType[num];
				if (num3 >= 13 && num3 <= 14)
				{
					return true;
				}
				num++;
			}
			return false;
		}

		public static object function_registry(int n)
		{
			return MatVal.reserve(n);
		}

		public static object function_register(string fname, string dllname, Mpl.Run.Function f, MatVal reg)
		{
			// For example, fname "solve" and dllname "mathlib" give the name "[mathlib]solve".
			f.Name = string.Format("[{0}]{1}", dllname, fname);
			// rows is read before extend_2, so the new entry goes at the old row count. An empty
			// registry gets its first entry at row 0, with the dll name in column 0, the function
			// name in column 1 and the function object in column 2.
			int rows = reg.Rows;
			reg.extend_2(rows, 2);
			reg.set_ptrs_2(rows, 0, new StrVal(dllname));
			reg.set_ptrs_2(rows, 1, new StrVal(fname));
			reg.set_ptrs_2(rows, 2, f);
			return f;
		}

		public static object Thunk(string fname, int fptr_high, int fptr_low, int retType, int[] argType, string[] errTbl)
		{
			int num = argType.Length;
			// Casting fptr_low to uint stops sign extension: high 1 and low -1 give 0x1FFFFFFFF
			// rather than -1.
			long num2 = ((long) fptr_high << 32) | (uint) fptr_low;
			bool flag = Function.InOrOutArgs(argType);

			// num - 1 maps 1 to 10 arguments onto cases 0 to 9. The number passed to make is the
			// delegate's parameter count, which is one more than the argument count when the extra
			// leading value is taken.
			switch (num - 1)
			{
			case 0:
			{
				Elveno.User.Function function = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object>(function.Hidden1), 2);
				}
				return DelegateFunction.make(new F<object, object>(function.Invoke1), 1);
			}
			case 1:
			{
				Elveno.User.Function function2 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object>(function2.Hidden2), 3);
				}
				return DelegateFunction.make(new F<object, object, object>(function2.Invoke2), 2);
			}
			case 2:
			{
				Elveno.User.Function function3 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object>(function3.Hidden3), 4);
				}
				return DelegateFunction.make(new F<object, object, object, object>(function3.Invoke3), 3);
			}
			case 3:
			{
				Elveno.User.Function function4 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object>(function4.Hidden4), 5);
				}
				return DelegateFunction.make(new F<object, object, object, object, object>(function4.Invoke4), 4);
			}
			case 4:
			{
				Elveno.User.Function function5 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object, object>(function5.Hidden5), 6);
				}
				return DelegateFunction.make(new F<object, object, object, object, object, object>(function5.Invoke5), 5);
			}
			case 5:
			{
				Elveno.User.Function function6 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object, object, object>(function6.Hidden6), 7);
				}
				return DelegateFunction.make(new F<object, object, object, object, object, object, object>(function6.Invoke6), 6);
			}
			case 6:
			{
				Elveno.User.Function function7 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object>(function7.Hidden7), 8);
				}
				return DelegateFunction.make(new F<object, object, object, object, object, object, object, object>(function7.Invoke7), 7);
			}
			case 7:
			{
				Elveno.User.Function function8 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object, object>(function8.Hidden8), 9);
				}
				return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object>(function8.Invoke8), 8);
			}
			case 8:
			{
				Elveno.User.Function function9 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object, object, object>(function9.Hidden9), 10);
				}
				return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object, object>(function9.Invoke9), 9);
			}
			case 9:
			{
				Elveno.User.Function function10 = new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl);
				if (flag)
				{
					return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object, object, object, object>(function10.Hidden10), 11);
				}
				return DelegateFunction.make(new F<object, object, object, object, object, object, object, object, object, object, object>(function10.Invoke10), 10);
			}
			// An empty argType makes num - 1 equal to -1, so it lands here along with counts above
			// 10. The one-parameter delegate raises "maximum 10 arguments" when it is called, not
			// when Thunk runs.
			default:
				return DelegateFunction.make(new F<object, object>(new Elveno.User.Function(fname, new IntPtr(num2), retType, argType, errTbl).TooManyArgs), 1);
			}
		}

		public Function(string fname, IntPtr f, int retType, int[] argType, string[] errTbl)
		{
			this.m_fname = fname;
			this.m_fptr = f;
			this.m_ret = retType;
			this.m_args = argType;
			this.m_errmsg = errTbl;
			this.m_cwd = null;
		}

		public object TooManyArgs(object arg1)
		{
			AppException.Raise("maximum 10 arguments", uint.MaxValue);
			return null;
		}

		/// <summary>
		/// A zero errcode does nothing. Otherwise the high 16 bits become the Raise parameter and
		/// the low 16 bits are a 1-based index into m_errmsg, so 0x00030002 raises errmsg[1] with
		/// parameter 3. The unsigned num - 1u turns a low word of 0 into 4294967295, which fails
		/// the bounds check just like an oversized index; either case, or a null table, leads to
		/// "unknown error".
		/// </summary>
		public void CheckError(uint errcode)
		{
			if (errcode != 0u)
			{
				uint param = errcode >> 16;
				uint num = errcode & 65535u;
				string[] errmsg = this.m_errmsg;
				if (errmsg != null && (num - 1u < (uint) errmsg.Length))
				{
					AppException.Raise(errmsg[(int) num - 1], param);
				}
				AppException.Raise("unknown error", param);
			}
		}

		/// <summary>
		/// Each Hidden method stores cwd and then forwards its remaining arguments unchanged to the
		/// Invoke method with the same count. Thunk binds them only when InOrOutArgs returns true.
		/// </summary>
		public object Hidden1(object cwd, object arg1)
		{
			this.m_cwd = cwd;
			return this.Invoke1(arg1);
		}

		public object Hidden2(object cwd, object arg1, object arg2)
		{
			this.m_cwd = cwd;
			return this.Invoke2(arg1, arg2);
		}

		public object Hidden3(object cwd, object arg1, object arg2, object arg3)
		{
			this.m_cwd = cwd;
			return this.Invoke3(arg1, arg2, arg3);
		}

		public object Hidden4(object cwd, object arg1, object arg2, object arg3, object arg4)
		{
			this.m_cwd = cwd;
			return this.Invoke4(arg1, arg2, arg3, arg4);
		}

		public object Hidden5(object cwd, object arg1, object arg2, object arg3, object arg4, object arg5)
		{
			this.m_cwd = cwd;
			return this.Invoke5(arg1, arg2, arg3, arg4, arg5);
		}

		public object Hidden6(object cwd, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6)
		{
			this.m_cwd = cwd;
			return this.Invoke6(arg1, arg2, arg3, arg4, arg5, arg6);
		}

		public object Hidden7(object cwd, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7)
		{
			this.m_cwd = cwd;
			return this.Invoke7(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
		}

		public object Hidden8(object cwd, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8)
		{
			this.m_cwd = cwd;
			return this.Invoke8(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
		}

		public object Hidden9(object cwd, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9)
		{
			this.m_cwd = cwd;
			return this.Invoke9(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
		}

		public object Hidden10(object cwd, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9, object arg10)
		{
			this.m_cwd = cwd;
			return this.Invoke10(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10);
		}
	}
}

/// <summary>
/// Keeps a growable array of pinned GCHandles so that a raw address can be mapped back to the
/// double[] its handle holds.
/// </summary>
internal class PinnedArrayMemory
{
	public handle[] m_handles;
	public int m_index = -1;

	/// <summary>
	/// The new length is min_handles + 8. Existing handles are copied over and only the added slots
	/// get fresh pinned handles with a null target, so earlier handles stay valid; for example, 3
	/// existing handles with min_handles 5 give 13 slots, 10 of them new.
	/// </summary>
	public void alloc_handles(int min_handles)
	{
		int num = min_handles + 8;
		handle[] array2 = new handle[num];
		handle[] array = this.m_handles;
		int num2 = (array != null) ? array.Length : 0;
		for (int i = 0; i < num2; i++)
		{
			array2[i] = this.m_handles[i];
		}
		this.m_handles = array2;
		for (int j = num2; j < num; j++)
		{
			this.m_handles[j].m_handle = GCHandle.Alloc(null, GCHandleType.Pinned);
		}
	}

	/// <summary>
	/// Clears each target before freeing its handle, then drops the array so that a later
	/// alloc_handles starts from length zero.
	/// </summary>
	public void free_handles()
	{
		handle[] array = this.m_handles;
		int num = (array != null) ? array.Length : 0;
		for (int i = 0; i < num; i++)
		{
			this.m_handles[i].m_handle.Target = null;
			this.m_handles[i].m_handle.Free();
		}
		this.m_handles = null;
	}

	/// <summary>
	/// Scans from the last slot down and returns the target of the first handle whose recorded
	/// pointer equals addr, so later slots win when pointers repeat; a null array or no match gives
	/// null.
	/// </summary>
	public unsafe double[] lookup(double* addr)
	{
		handle[] array = this.m_handles;
		if (array == null)
		{
			return null;
		}
		for (int num = array.Length - 1; num >= 0; num--)
		{
			if (array[num].m_pinnedPtr == (void*) addr)
			{
				return (double[])array[num].m_handle.Target;
			}
		}
		return null;
	}

	public struct handle
	{
		/// <summary>
		/// The address lookup compares against; the constructor and alloc_handles leave it null.
		/// </summary>
		unsafe public void* m_pinnedPtr;
		public GCHandle m_handle;

		unsafe public handle(GCHandle handle)
		{
			this.m_pinnedPtr = null;
			this.m_handle = handle;
		}
	}
}

namespace Elveno
{
	public struct ElvenoMarshal
	{
		public static unsafe object UnMarshal(ImcAllocator* a, void* value)
		{
			// The int at offset 4, masked, decides the form: any result other than the constant
			// makes a scalar from the two doubles at offsets 0 and 8.
			if ((*(int*)((byte*) value + 4) & 2147221504) != 2146697216)
			{
				return new NumVal(*(double*) value, *(double*)((byte*) value + 8));
			}
			int num = *(int*)((byte*) value + 8);
			int num2 = *(int*)((byte*) value + 12);
			int num3 = *(int*) value;
			// The element count is the int at offset 0 times the int at offset 12, so 3 and 4 mean
			// 12 doubles are read for each part.
			uint count = (uint)(num3 * num2);
			// Both reads use memory obtained from the int at offset 108 of the allocator; the real
			// part's address is the int at offset 16.
			double[] re = NativeCode.ReadDoubles(NativeCode.GetMemory(*(int*)((byte*) a + 108)), *(int*)((byte*) value + 16), count);
			uint addr = *(uint*)((byte*) value + 20);
			double[] im;
			// A zero address at offset 20 means there is no imaginary part, so im stays null.
			if (addr != 0u)
			{
				im = NativeCode.ReadDoubles(NativeCode.GetMemory(*(int*)((byte*) a + 108)), addr, count);
			}
			else
			{
				im = null;
			}
			// MatVal receives the ints from offsets 8, 12 and 0, in that order.
			return new MatVal(re, im, num, num2, num3);
		}
	}

	/// <summary>
	/// Only stores a matrix pointer together with its allocator; nothing here frees either one.
	/// </summary>
	internal class MatrixPtrMarshaller
	{
		unsafe public aMatrix* m_mat;
		unsafe public ImcAllocator* m_allocator;

		unsafe public MatrixPtrMarshaller(aMatrix* m, ImcAllocator* a)
		{
			this.m_mat = m;
			this.m_allocator = a;
		}
	}
}

namespace Elveno
{
	/// <summary>
	/// The complex forms return their result through the result pointer, not as a return value.
	/// </summary>
	public unsafe delegate void delegate_cplx_to_cplx(Managed.mcComplex* result, Managed.mcComplex* arg);

	public unsafe delegate void delegate_dbl_to_cplx(Managed.mcComplex* result, double arg);

	public delegate double delegate_dbl_to_dbl(double x);

	public delegate object delegate_dbl_to_obj(double x);

	public unsafe delegate sbyte* genfit_delegate(double x, double* a, double* y, double* dyda);
}
