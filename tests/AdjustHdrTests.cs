using System.Linq;
using SelsaRio.ScenaMax;
using Xunit;

/// <summary>
/// The cinema scene's dynamic HDR: each captured frame picks a tone table from its share of dark
/// pixels, easing toward it by at most 10 tables a frame.
/// </summary>
public class AdjustHdrTests
{
    const int Width = 64, Height = 64;

    static byte[] Frame(byte level)
    {
        return Enumerable.Repeat(level, Width * Height * 4).ToArray();
    }

    static byte[] CurveTable(int index)
    {
        var curve = new float[256];
        AdjustHdr.GetListCurveTable(curve, index);
        return curve.Select(v => (byte)v).ToArray();
    }

    [Fact]
    public void DarkFrameLiftsShadowsAtOnceAndBrightFramesEaseBackByTen()
    {
        AdjustHdr.InitHdr();
        AdjustHdr.ResetIndex();
        var table = new byte[256];

        var dark = Frame(0);
        AdjustHdr.HdrToTable(ref dark, Width, Height, ref table);
        Assert.Equal(CurveTable(0), table);
        Assert.True(table[32] > 32, "the dark-scene table lifts the shadows");

        var bright = Frame(255);
        AdjustHdr.HdrToTable(ref bright, Width, Height, ref table);
        Assert.Equal(CurveTable(10), table);
        AdjustHdr.HdrToTable(ref bright, Width, Height, ref table);
        Assert.Equal(CurveTable(20), table);
    }
}
