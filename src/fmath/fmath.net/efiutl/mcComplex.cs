using System.Runtime.InteropServices;

namespace Elveno.Managed
{
    // A complex number as native code lays it out: real part, then imaginary part.
    [StructLayout(LayoutKind.Sequential)]
    public struct mcComplex
    {
        public double re;
        public double im;
    }
}
