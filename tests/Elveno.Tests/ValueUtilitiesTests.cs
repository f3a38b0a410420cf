using Elveno;
using Mcd;
using Mpl.Run;
using Xunit;

public class ValueUtilitiesTests
{
    private static MatVal Matrix(double[] re, double[] im = null)
    {
        return new MatVal(re, im, re.Length, 1, re.Length);
    }

    [Fact]
    public unsafe void Checks_tell_each_kind_of_value()
    {
        NumVal three = new NumVal(3.0, 0.0);
        Assert.True(ValueUtilities.is_scalar(three));
        Assert.True(ValueUtilities.is_real(three));
        Assert.False(ValueUtilities.is_real(new NumVal(1.0, 2.0)));
        Assert.True(ValueUtilities.IsInt(three));
        Assert.False(ValueUtilities.IsInt(new NumVal(2.5, 0.0)));
        Assert.True(ValueUtilities.is_string(new StrVal("abc")));
        Assert.True(ValueUtilities.is_vector(Matrix(new[] { 1.0, 2.0 })));
        Assert.False(ValueUtilities.is_vector(new MatVal(new double[4], null, 2, 2, 2)));
        Assert.True(ValueUtilities.is_smatrix(Matrix(new[] { 1.0 })));
        Assert.True(ValueUtilities.is_preal(three));
        Assert.Equal(3.0, ValueUtilities.as_real(three, 1));
        uint n = 0;
        Assert.True(ValueUtilities.is_pint(three, &n));
        Assert.Equal(3u, n);
    }

    [Fact]
    public unsafe void Integer_families_hold_at_their_boundaries()
    {
        NumVal zero = new NumVal(0.0, 0.0), one = new NumVal(1.0, 0.0), minus = new NumVal(-1.0, 0.0);
        Assert.False(ValueUtilities.is_pint(zero, null));
        Assert.True(ValueUtilities.is_pint(one, null));
        Assert.False(ValueUtilities.is_nint(zero, null));
        Assert.True(ValueUtilities.is_nint(minus, null));
        Assert.True(ValueUtilities.is_npint(zero, null));
        Assert.False(ValueUtilities.is_npint(one, null));
        Assert.True(ValueUtilities.is_nnint(zero, null));
        Assert.False(ValueUtilities.is_nnint(minus, null));
        Assert.False(ValueUtilities.is_nnint(new NumVal(0.5, 0.0), null));
        uint n = 0;
        Assert.True(ValueUtilities.is_nint(minus, &n));
        Assert.Equal(-1, (int)n);
        Assert.False(ValueUtilities.is_ivector(Matrix(new[] { 1.0, 2.5 })));
        Assert.False(ValueUtilities.is_imatrix(Matrix(new[] { 1.0 }, new[] { 1.0 })));
        Assert.True(ValueUtilities.is_imatrix(Matrix(new[] { -4.0, 2.0 })));
        Assert.True(ValueUtilities.is_ivector(Matrix(new[] { -4.0, 2.0 })));
    }

    [Fact]
    public unsafe void Char_families_take_strings_of_length_one()
    {
        sbyte c = 0;
        char w = '\0';
        Assert.True(ValueUtilities.is_char(new StrVal("x"), &c));
        Assert.Equal((sbyte)'x', c);
        Assert.True(ValueUtilities.is_wchar("\u03a9", &w));
        Assert.Equal('\u03a9', w);
        Assert.False(ValueUtilities.is_char(new StrVal("xy"), &c));
        Assert.False(ValueUtilities.is_wchar(new NumVal(1.0, 0.0), &w));
        Assert.False(ValueUtilities.is_char(null, &c));
    }

    [Fact]
    public void As_forms_raise_the_message_and_argument_number()
    {
        AppException e = Assert.Throws<AppException>(() => ValueUtilities.as_string(new NumVal(), 2));
        Assert.Equal("must be string", e.Message);
        Assert.Equal(2u, e.Param);
        e = Assert.Throws<AppException>(() => ValueUtilities.as_imatrix(Matrix(new[] { 0.5 }), 4, "whole numbers"));
        Assert.Equal("whole numbers", e.Message);
        Assert.Equal(4u, e.Param);
        Assert.Equal("ok", ValueUtilities.as_string(new StrVal("ok"), 1));
    }
}
