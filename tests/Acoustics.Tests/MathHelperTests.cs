/*
 * Tests for the numeric and path helpers: straight-line fitting with and without per-point errors,
 * in-place matrix inversion, sorted merging interval sets, and angle wrapping and clamping. Range
 * mapping, path splitting, path resolving and relative-path building are covered too. Expected
 * values are worked out by hand or from closed-form sums computed in the test. Paths are written
 * with forward slashes and converted to the platform separator before use.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Acoustics.Tests;

public class MathHelperTests
{
    [Fact]
    public void FitLineUnweightedScalesErrorsByTheResiduals()
    {
        double[] x = { 0, 1, 2, 3 }, y = { 1, 3, 4, 8 };
        double a, b, aErr, bErr, chi2, q;
        // With no sigma every point counts alike. chi2 is the sum of squared residuals, 0.09 +
        // 0.01 + 1.21 + 0.49 = 1.8, and both errors are scaled by sqrt(chi2 / (4 - 2)) =
        // sqrt(0.9). q comes back as 1.0.
        LinearRegression.FitLine(x, y, 4, null, 0, out a, out b, out aErr, out bErr, out chi2, out q);
        // mean x 1.5, Sxx 5, Sxy 11: slope 2.2, intercept 0.7, residuals .3 .1 -1.1 .7.
        Assert.Equal(2.2, b, 12);
        Assert.Equal(0.7, a, 12);
        Assert.Equal(1.8, chi2, 12);
        double s = Math.Sqrt(1.8 / 2);
        Assert.Equal(s / Math.Sqrt(5), bErr, 12);
        Assert.Equal(s * Math.Sqrt(0.25 + 1.5 * 1.5 / 5), aErr, 12);
        Assert.Equal(1.0, q);
    }

    [Fact]
    public void FitLineWeightedMatchesTheNormalEquations()
    {
        double[] x = { 0, 1, 2, 3 }, y = { 1, 3, 4, 8 }, sigma = { 1, 0.5, 1, 2 };
        double S = 0, Sx = 0, Sy = 0, Sxx = 0, Sxy = 0;
        for (int i = 0; i < 4; i++)
        {
            // Each weight is 1 / sigma^2. The weighted sums feed the usual closed forms, with
            // delta = S * Sxx - Sx^2.
            double w = 1 / (sigma[i] * sigma[i]);
            S += w; Sx += w * x[i]; Sy += w * y[i]; Sxx += w * x[i] * x[i]; Sxy += w * x[i] * y[i];
        }
        double delta = S * Sxx - Sx * Sx;
        double a, b, aErr, bErr, chi2, q;
        LinearRegression.FitLine(x, y, 4, sigma, 1, out a, out b, out aErr, out bErr, out chi2, out q);
        Assert.Equal((S * Sxy - Sx * Sy) / delta, b, 12);
        Assert.Equal((Sxx * Sy - Sx * Sxy) / delta, a, 12);
        Assert.Equal(Math.Sqrt(Sxx / delta), aErr, 12);
        Assert.Equal(Math.Sqrt(S / delta), bErr, 12);
        double expectedChi = 0;
        for (int i = 0; i < 4; i++) expectedChi += Math.Pow((y[i] - a - b * x[i]) / sigma[i], 2);
        Assert.Equal(expectedChi, chi2, 12);
        Assert.Equal(0.0, q);
    }

    [Fact]
    public void InvertGivesTheInverseMatrix()
    {
        double[,] m = { { 4, 7, 2 }, { 3, 6, 1 }, { 2, 5, 3 } };
        double[,] inv = (double[,])m.Clone();
        // Invert overwrites its argument with the inverse and returns true. Multiplying m by the
        // result must then give the identity.
        Assert.True(MatrixInverter.Invert(ref inv));
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                double sum = 0;
                for (int k = 0; k < 3; k++) sum += m[i, k] * inv[k, j];
                Assert.Equal(i == j ? 1.0 : 0.0, sum, 12);
            }
        double[,] two = { { 1, 2 }, { 3, 4 } };
        Assert.True(MatrixInverter.Invert(ref two));
        // The 2 by 2 result is exact: the determinant is 4 - 6 = -2, so the inverse is {{4, -2},
        // {-3, 1}} divided by -2.
        Assert.Equal(new double[,] { { -2, 1 }, { 1.5, -0.5 } }, two);
    }

    [Fact]
    public void InvertReturnsFalseOnAZeroPivot()
    {
        double[,] m = { { 0, 1 }, { 1, 0 } };
        // The first matrix has 0 as its first pivot. The second is singular, and its pivot turns
        // zero only after the first column is eliminated, 4 - 2 * 2 = 0. Both return false.
        Assert.False(MatrixInverter.Invert(ref m));
        double[,] late = { { 1, 2 }, { 2, 4 } };
        Assert.False(MatrixInverter.Invert(ref late));
    }

    [Fact]
    public void IntervalSetMergesSortsAndReportsBounds()
    {
        var set = new IntervalSet(1, 5);
        set.InsertRange(16, 17);
        set.InsertRange(10, 15);
        set.InsertRange(20, 22);
        // Intervals stay sorted by start whatever the insertion order, and Contains includes the
        // end point, 5.
        Assert.Equal(new[] { 1.0, 10, 16, 20 }, set.Intervals.ConvertAll(i => i.Start));
        Assert.True(set.Contains(12));
        Assert.True(set.Contains(5));
        Assert.False(set.Contains(7));
        set.InsertRange(3, 8);      // extends the interval holding the start
        set.InsertRange(9, 11);     // extends the interval holding the end
        // Ranges that leave a gap, as 8 to 9 does, stay separate intervals.
        Assert.Equal(new[] { 1.0, 9, 16, 20 }, set.Intervals.ConvertAll(i => i.Start));
        Assert.Equal(new[] { 8.0, 15, 17, 22 }, set.Intervals.ConvertAll(i => i.End));
        set.InsertRange(2, 21);     // joins the first and last, drops those inside
        // Inserting 2 to 21 reaches from inside the first interval into the last, so a single [1,
        // 22] replaces all four.
        Assert.Single(set.Intervals);
        double min, max;
        Assert.True(set.TryGetBounds(out min, out max));
        Assert.Equal(1.0, min);
        Assert.Equal(22.0, max);
    }

    [Fact]
    public void UnionAddsEveryIntervalOfTheOther()
    {
        var set = new IntervalSet();
        double min, max;
        // An empty set has no bounds, so TryGetBounds returns false.
        Assert.False(set.TryGetBounds(out min, out max));
        var other = new IntervalSet(30, 40);
        other.Add(new Interval(-5, -1));
        set.Add(new Interval(0, 10));
        // Union adds every interval of the other set into this one and keeps them sorted by start.
        set.Union(other);
        Assert.Equal(new[] { -5.0, 0, 30 }, set.Intervals.ConvertAll(i => i.Start));
        Assert.True(set.TryGetBounds(out min, out max));
        Assert.Equal(-5.0, min);
        Assert.Equal(40.0, max);
    }

    [Theory]
    [InlineData(1.0, Math.PI, 1.0)]
    [InlineData(4.0, Math.PI, 4.0 - 2 * Math.PI)]
    [InlineData(-7.0, Math.PI, -7.0 + 2 * Math.PI)]
    [InlineData(Math.PI, Math.PI, -Math.PI)]
    [InlineData(200.0, 90.0, 20.0)]
    public void WrapAngleBringsValuesIntoRange(double x, double y, double expected)
    {
        // WrapAngle shifts x by whole periods of 2y into the range from -y up to, but not
        // including, y. Pi wraps to -pi, and 200 with y = 90 becomes 200 - 180 = 20.
        Assert.Equal(expected, MathUtil.WrapAngle(x, y), 12);
    }

    [Fact]
    public void MathUtilClampsAndCounts()
    {
        // The safe inverse functions clamp an argument outside -1..1 to the nearest end.
        // ClampToFloat saturates at the float limits, where a plain cast of 1e300 would give
        // infinity.
        Assert.Equal(Math.PI / 2, MathUtil.SafeAsin(1.5), 12);
        Assert.Equal(-Math.PI / 2, MathUtil.SafeAsin(-2), 12);
        Assert.Equal(Math.PI, MathUtil.SafeAcos(-1.1), 12);
        Assert.Equal(float.MaxValue, MathUtil.ClampToFloat(1e300));
        Assert.Equal(float.MinValue, MathUtil.ClampToFloat(-1e300));
        Assert.Equal(2.0, MathUtil.Clamp(5, -1, 2));
        Assert.Equal(-1.0, MathUtil.Clamp(-5, -1, 2));
        Assert.Equal(3, MathUtil.ClampInt(9, 0, 3));
        double lo = 1, hi = 1;
        // Starting from 1 and 1, each call widens lo or hi just enough to take in the new value.
        MathUtil.UpdateMinMax(-2, ref lo, ref hi);
        MathUtil.UpdateMinMax(5, ref lo, ref hi);
        Assert.Equal(-2.0, lo);
        Assert.Equal(5.0, hi);
        Assert.Equal(120.0, MathUtil.Factorial(5));
        Assert.Equal(1.0, MathUtil.Factorial(0));
    }

    [Fact]
    public void RangeMapperMapsBothWays()
    {
        // Input starts at 0 and spans 10, output starts at 100 and spans 50.
        var mapper = new RangeMapper(0, 10, 100, 50);
        // Map shifts and scales, 100 + 4 / 10 * 50 = 120. ScaleForward only scales, 2 * 5 = 10,
        // with no offset.
        Assert.Equal(120.0, mapper.Map(4), 12);
        Assert.Equal(4.0, mapper.MapBack(120), 12);
        Assert.Equal(10.0, mapper.ScaleForward(2), 12);
        Assert.Equal(2.0, mapper.ScaleBack(10), 12);
    }

    private static string P(string path)
    {
        // Swapping in the platform separator lets the same expected strings work on Windows and on
        // Unix.
        return path.Replace('/', Path.DirectorySeparatorChar);
    }

    [Fact]
    public void PathHelperSplitsExtensionsNamesAndDirectories()
    {
        // Only the last segment is searched, so the dot in dir.v2 is no extension. The flag
        // decides whether the dot is kept, and a null path gives an empty string.
        Assert.Equal(".TXT", PathHelper.GetExtension(P("/data/dir.v2/file.TXT"), true));
        Assert.Equal("TXT", PathHelper.GetExtension(P("/data/dir.v2/file.TXT"), false));
        Assert.Equal("", PathHelper.GetExtension(P("/data/dir.v2/file"), false));
        Assert.Equal("", PathHelper.GetExtension(null, true));
        Assert.Equal("c.txt", PathHelper.GetFileName(P("/a/b/c.txt")));
        // Only the last extension is removed.
        Assert.Equal("b.tar", PathHelper.GetFileNameWithoutExtension(P("/a/b.tar.gz")));
        // The containing directory keeps its trailing separator, and a path that already ends in
        // one comes back unchanged. GetDirectoryName of such a path gives its parent.
        Assert.Equal(P("/a/b/"), PathHelper.GetContainingDirectory(P("/a/b/f.txt")));
        Assert.Equal(P("/a/b/"), PathHelper.GetContainingDirectory(P("/a/b/")));
        Assert.Equal(P("/a/"), PathHelper.GetDirectoryName(P("/a/b/")));
        Assert.Equal(P("/b"), PathHelper.GetLastSegmentWithSeparator(P("/a/b/")));
        Assert.Equal(P("/a/f.csv"), PathHelper.ChangeExtension(P("/a/f.txt"), "csv"));
        Assert.Equal(P("/a/f.txt"), PathHelper.ChangeExtension(P("/a/f.txt"), "txt"));
        Assert.Equal(P("/a/f"), PathHelper.RemoveExtension(P("/a/f.txt")));
        Assert.True(PathHelper.IsValidPath(P("/a/b/f.txt")));
        // A NUL character makes the path invalid.
        Assert.False(PathHelper.IsValidPath(P("/a/b/f\0.txt")));
    }

    [Fact]
    public void PathHelperResolvesAndBuildsRelativePaths()
    {
        // A leading .. steps up from the base directory, and the base works with or without a
        // trailing separator. An empty path stays empty, and C:x comes back unchanged.
        Assert.Equal(P("/a/x.txt"), PathHelper.ResolveRelativePath(P("../x.txt"), P("/a/b")));
        Assert.Equal(P("/a/b/x"), PathHelper.ResolveRelativePath(P("./x"), P("/a/b")));
        Assert.Equal(P("/a/b/x"), PathHelper.ResolveRelativePath("x", P("/a/b/")));
        Assert.Equal("", PathHelper.ResolveRelativePath("", P("/a/b/")));
        Assert.Equal("C:x", PathHelper.ResolveRelativePath("C:x", P("/a/b/")));
        string rel;
        // A file directly in the base gives its bare name, one level down gives ./b/f.txt, and a
        // sibling directory gives ../b/f.txt. For /z/y/ the call returns false and hands back the
        // original path. An empty base also returns false.
        Assert.True(PathHelper.TryGetRelativePath(P("/a/b/f.txt"), P("/a/b"), out rel));
        Assert.Equal("f.txt", rel);
        Assert.True(PathHelper.TryGetRelativePath(P("/a/b/f.txt"), P("/a/"), out rel));
        Assert.Equal(P("./b/f.txt"), rel);
        Assert.True(PathHelper.TryGetRelativePath(P("/a/b/f.txt"), P("/a/c"), out rel));
        Assert.Equal(P("../b/f.txt"), rel);
        Assert.False(PathHelper.TryGetRelativePath(P("/a/b/f.txt"), P("/z/y/"), out rel));
        Assert.Equal(P("/a/b/f.txt"), rel);
        Assert.False(PathHelper.TryGetRelativePath(P("/a/b/f.txt"), "", out rel));
    }

    [Fact]
    public void DemosRunToTheirEnd()
    {
        IntervalSet.RunExample();
        // RunInversionDemo is private, so it is found by reflection. If it were renamed, GetMethod
        // would return null and the test would fail with a NullReferenceException at run time
        // rather than at compile time.
        typeof(MatrixInverter).GetMethod("RunInversionDemo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }
}
