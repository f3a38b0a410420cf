using Elveno;
using Elveno.Managed;
using Mcd;
using Mpl.Run;
using Xunit;

public class FdelegateTests
{
    private static Function Worksheet(F<object, object> body)
    {
        return DelegateFunction.make(body, 1);
    }

    [Fact]
    public unsafe void Worksheet_functions_become_numeric_delegates()
    {
        Function square = Worksheet(x => new NumVal(((NumVal)x).Data.rp * ((NumVal)x).Data.rp, ((NumVal)x).Data.ip));
        Assert.Equal(9.0, Fdelegate.dbl_to_dbl(square)(3.0));
        Assert.Equal(4.0, ((NumVal)Fdelegate.dbl_to_obj(square, new Dim())(2.0)).Data.rp);
        mcComplex arg = new mcComplex { re = 2.0, im = 5.0 }, res = default;
        Fdelegate.cplx_to_cplx(square)(&res, &arg);
        Assert.Equal(4.0, res.re);
        Assert.Equal(5.0, res.im);
        Fdelegate.dbl_to_cplx(square)(&res, -3.0);
        Assert.Equal(9.0, res.re);
        Assert.Equal(0.0, res.im);
    }

    [Fact]
    public unsafe void A_result_that_is_not_a_number_raises()
    {
        Function text = Worksheet(x => new StrVal("no"));
        mcComplex* p = stackalloc mcComplex[2];
        Assert.Equal("argument function error", Assert.Throws<AppException>(() => Fdelegate.dbl_to_dbl(text)(1.0)).Message);
        Assert.Equal(1u, Assert.Throws<AppException>(() => Fdelegate.cplx_to_cplx(text)(p, p + 1)).Param);
        Assert.Throws<AppException>(() => Fdelegate.dbl_to_cplx(text)(p, 1.0));
    }
}
