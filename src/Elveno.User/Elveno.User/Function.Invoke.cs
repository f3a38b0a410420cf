/*
 * Calls a registered native function with worksheet values and converts its result back. Call lays
 * out a result slot and one slot per argument on the stack, filled by the type codes in m_args.
 * Scalars become mcComplex, matrices become column-major double arrays pinned in a
 * PinnedArrayMemory, and strings and file paths become UTF-8 copies in co-task memory. CallNative
 * passes the slot pointers through a cdecl pointer of matching arity, CheckError tests the return
 * code, and Result builds the value from m_ret. Handles and strings are freed only after Result,
 * so Numbers can still map a returned pointer back to a pinned argument array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Mcd;
using Elveno.Managed;

namespace Elveno.User
{
	public partial class Function
	{
		// Each argument, and the result before them, gets a slot that holds its native layout by type code:
		// 1 complex scalar (mcComplex), 2 array (NativeArray), 8 string, 13 input file and 14 output file (char* str).
		private const int SlotSize = 32;

		/// <summary>
		/// The slot layout of type code 2 arrays; a null im means every element is real.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private unsafe struct NativeArray
		{
			public uint rows;
			public uint cols;
			public double* re;
			public double* im;
		}

		/// <summary>
		/// Each InvokeN only packs its arguments for Call, and ten is the most CallNative can pass.
		/// </summary>
		public object Invoke1(object arg1)
		{
			return this.Call(new object[] { arg1 });
		}

		public object Invoke2(object arg1, object arg2)
		{
			return this.Call(new object[] { arg1, arg2 });
		}

		public object Invoke3(object arg1, object arg2, object arg3)
		{
			return this.Call(new object[] { arg1, arg2, arg3 });
		}

		public object Invoke4(object arg1, object arg2, object arg3, object arg4)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4 });
		}

		public object Invoke5(object arg1, object arg2, object arg3, object arg4, object arg5)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4, arg5 });
		}

		public object Invoke6(object arg1, object arg2, object arg3, object arg4, object arg5, object arg6)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4, arg5, arg6 });
		}

		public object Invoke7(object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7 });
		}

		public object Invoke8(object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8 });
		}

		public object Invoke9(object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9 });
		}

		public object Invoke10(object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7, object arg8, object arg9, object arg10)
		{
			return this.Call(new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10 });
		}

		private unsafe object Call(object[] args)
		{
			int num = args.Length;
			// Slot 0 holds the result and slot i holds argument i, so two arguments take 3 × 32 =
			// 96 bytes.
			byte* slots = stackalloc byte[SlotSize * (num + 1)];
			// Entries of arguments that are not strings stay IntPtr.Zero, which FreeCoTaskMem
			// ignores in the finally block.
			IntPtr[] strings = new IntPtr[num];
			PinnedArrayMemory pinned = new PinnedArrayMemory();
			// A matrix argument can pin up to two arrays, its real and its imaginary parts.
			pinned.alloc_handles(2 * num);
			try
			{
				for (int i = 0; i < num; i++)
				{
					byte* slot = slots + SlotSize * (i + 1);
					// The 1-based argument number lets conversion errors name the argument.
					uint param = (uint) (i + 1);
					// An unknown type code leaves its slot untouched.
					switch (this.m_args[i])
					{
					case 1:
					{
						NumVal s = ValueUtilities.as_scalar(args[i], param);
						((mcComplex*) slot)->re = s.Data.rp;
						((mcComplex*) slot)->im = s.Data.ip;
						break;
					}
					case 2:
					{
						MatVal m = ValueUtilities.as_matrix(args[i], param);
						// Column-major layout puts element (k, j) at j * Rows + k. In a 2×2
						// matrix, (0, 1) lands at index 2.
						double[] re = new double[m.Rows * m.Cols];
						double[] im = null;
						for (int j = 0; j < m.Cols; j++)
						{
							for (int k = 0; k < m.Rows; k++)
							{
								NumVal e = ValueUtilities.as_scalar(m.get_ptrs_2(k, j), param);
								re[j * m.Rows + k] = e.Data.rp;
								if (e.Data.ip != 0.0)
								{
									// The imaginary array is created only at the first nonzero
									// imaginary part, so an all-real matrix passes a null im.
									im = im ?? new double[re.Length];
									im[j * m.Rows + k] = e.Data.ip;
								}
							}
						}
						NativeArray* a = (NativeArray*) slot;
						a->rows = (uint) m.Rows;
						a->cols = (uint) m.Cols;
						// Pinning keeps the array from moving while native code reads it; the
						// pointer stays valid until free_handles.
						a->re = Function.Pin(pinned, re);
						a->im = (im == null) ? null : Function.Pin(pinned, im);
						break;
					}
					case 8:
					case 13:
					case 14:
					{
						string text = ValueUtilities.as_string(args[i], param);
						// Types 13 and 14 are paths, so a relative "data.txt" is resolved against
						// m_cwd; an absolute path stays as it is.
						if (this.m_args[i] != 8)
						{
							text = Path.GetFullPath(text, ValueUtilities.as_string(this.m_cwd));
						}
						// The slot holds the pointer itself, so native code receives a char**.
						strings[i] = Marshal.StringToCoTaskMemUTF8(text);
						*(IntPtr*) slot = strings[i];
						break;
					}
					}
				}
				// CheckError runs before Result, so a failed call never has its result slot read.
				this.CheckError(this.CallNative(slots, num));
				return this.Result(slots, pinned);
			}
			finally
			{
				// Runs on success and also when a conversion throws partway through the loop.
				pinned.free_handles();
				for (int i = 0; i < num; i++)
				{
					Marshal.FreeCoTaskMem(strings[i]);
				}
			}
		}

		/// <summary>
		/// Takes the next handle by pre-incrementing m_index and stores the pinned address there,
		/// so lookup can map a pointer back to this array.
		/// </summary>
		private static unsafe double* Pin(PinnedArrayMemory pinned, double[] array)
		{
			int num = ++pinned.m_index;
			pinned.m_handles[num].m_handle.Target = array;
			pinned.m_handles[num].m_pinnedPtr = (void*) pinned.m_handles[num].m_handle.AddrOfPinnedObject();
			return (double*) pinned.m_handles[num].m_pinnedPtr;
		}

		// The native function is cdecl: a pointer to the result slot, then one pointer per argument.
		private unsafe uint CallNative(byte* s, int num)
		{
			void* f = (void*) this.m_fptr;
			const int z = SlotSize;
			// Each arity needs its own pointer type. The default case passes ten argument
			// pointers.
			switch (num)
			{
			case 1:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, uint>) f)(s, s + z);
			case 2:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z);
			case 3:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z);
			case 4:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z);
			case 5:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z, s + 5 * z);
			case 6:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z, s + 5 * z, s + 6 * z);
			case 7:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z, s + 5 * z, s + 6 * z, s + 7 * z);
			case 8:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z, s + 5 * z, s + 6 * z, s + 7 * z, s + 8 * z);
			case 9:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z, s + 5 * z, s + 6 * z, s + 7 * z, s + 8 * z, s + 9 * z);
			default:
				return ((delegate* unmanaged[Cdecl]<byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, byte*, uint>) f)(s, s + z, s + 2 * z, s + 3 * z, s + 4 * z, s + 5 * z, s + 6 * z, s + 7 * z, s + 8 * z, s + 9 * z, s + 10 * z);
			}
		}

		private unsafe object Result(byte* slot, PinnedArrayMemory pinned)
		{
			// Code 1 gives a scalar and 2 an array. Any other code is read as a UTF-8 char* that
			// native code allocated and that NativeMemory.Free releases here.
			switch (this.m_ret)
			{
			case 1:
				return new NumVal(((mcComplex*) slot)->re, ((mcComplex*) slot)->im);
			case 2:
			{
				NativeArray* a = (NativeArray*) slot;
				// The element count is rows × cols; a 2×2 result holds 4 doubles per part.
				int count = (int) (a->rows * a->cols);
				return new MatVal(Function.Numbers(a->re, count, pinned), Function.Numbers(a->im, count, pinned), (int) a->rows, (int) a->cols, (int) a->rows);
			}
			default:
			{
				sbyte* str = *(sbyte**) slot;
				string text = Marshal.PtrToStringUTF8((IntPtr) str);
				NativeMemory.Free(str);
				return new StrVal(text);
			}
			}
		}

		// An array of the result: a pinned argument's as it is, else copied from the native code's malloc and freed.
		private static unsafe double[] Numbers(double* p, int count, PinnedArrayMemory pinned)
		{
			// A null part, such as the im of a real result, stays null.
			if (p == null)
			{
				return null;
			}
			// A result pointing into a pinned argument gets that managed array back, without a
			// copy or a free.
			double[] array = pinned.lookup(p);
			if (array == null)
			{
				array = new double[count];
				Marshal.Copy((IntPtr) p, array, 0, count);
				NativeMemory.Free(p);
			}
			return array;
		}
	}
}
