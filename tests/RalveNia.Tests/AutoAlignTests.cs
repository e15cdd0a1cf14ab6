/*
 * Checks automatic alignment against the two default fixtures that ship as embedded JSON
 * resources. Default loads a fixture, and Surface samples points along its line and circle
 * features, optionally pushed outward by an offset. The theory moves those points by a known shift
 * and roll, and mirrors them when the cable is downstream, to stand in for the head's view, then
 * expects AlignPosition to recover the shift within 0.01 and the roll within 0.1 degree. The other
 * tests check the NaN result when alignment cannot run, and that converting units scales both
 * features and error scores by 25.4.
 */
using JoeScan.Pinchot;
using RalveNia.AutoAlign;
using Xunit;

namespace RalveNia.Tests;

public class AutoAlignTests
{
    // A default fixture as the program ships it (embedded resource) and reads it (JSON).
    private static AlignmentFixture Default(string file)
    {
        // A file name with no matching resource gives a null stream, which StreamReader rejects
        // with an ArgumentNullException.
        using var s = typeof(AlignmentFixture).Assembly.GetManifestResourceStream("RalveNia.Assets.default_fixtures." + file)!;
        return AlignmentFixture.DeserializeFromJsonString(new StreamReader(s).ReadToEnd());
    }

    // Points on the fixture's upper surface, `off` away from it.
    private static List<Point2D> Surface(AlignmentFixture f, double off = 0) => f.Features.SelectMany(q => q switch
    {
        LineFeature l => Enumerable.Range(1, 39).Select(i => new Point2D(l.X1 + (l.X2 - l.X1) * i / 40, l.Y1 + (l.Y2 - l.Y1) * i / 40 + off)),
        CircleFeature c => Enumerable.Range(1, 35).Select(i => new Point2D(c.CenterX + (c.Radius + off) * Math.Cos(i * Math.PI / 36),
            c.CenterY + (c.Radius + off) * Math.Sin(i * Math.PI / 36))),
        _ => throw new NotSupportedException()
    }).ToList();

    [Theory]
    [InlineData("chevron_20in.json", false)]
    [InlineData("chevron_20in.json", true)]
    [InlineData("two_cylinders_4in.json", false)]
    [InlineData("two_cylinders_4in.json", true)]
    public void AlignPosition_finds_shift_and_roll_of_a_profile(string file, bool cableDownstream)
    {
        // Surface yields 39 interior points per line (its ends left out) and 35 points in 5° steps
        // over the upper half of each circle.
        var fixture = Default(file);
        // Roll is given in degrees for the assertion, and r is the same roll in radians (about
        // 0.017453) for the trigonometry.
        double x = 0.2, y = -0.1, roll = 1, r = roll * Math.PI / 180;
        // The head's view of the fixture: the inverse of the alignment (shift, roll, then mirror).
        var profile = Surface(fixture).Select(p =>
        {
            double dx = p.X - x, dy = p.Y - y;
            // This rotates by minus the roll, for example: the point (1, 0) gives dx 0.8, dy 0.1
            // and becomes about (0.80162, 0.08602).
            double px = dx * Math.Cos(r) + dy * Math.Sin(r), py = -dx * Math.Sin(r) + dy * Math.Cos(r);
            // With the cable downstream the head sees X mirrored, so AlignPosition must undo the
            // mirror as well.
            return new Point2D(cableDownstream ? -px : px, py);
        }).ToArray();
        var align = new AutoAlign.AutoAlign { Fixture = fixture, CableIsDownstream = cableDownstream };

        var error = align.AlignPosition(profile);

        // The points lie exactly on the fixture, so only the fit's own residual is left, and it
        // must stay under 0.005.
        Assert.InRange(error, 0, 0.005);
        Assert.Equal(error, align.Error);
        Assert.Equal(x, align.X, 0.01);
        Assert.Equal(y, align.Y, 0.01);
        Assert.Equal(roll, align.Roll, 0.1);
    }

    [Fact]
    public void AlignPosition_gives_NaN_without_fixture_or_without_points_near_it()
    {
        var fixture = Default("chevron_20in.json");
        // Raising every point by 3 leaves none near the fixture surface.
        var far = Surface(fixture).Select(p => new Point2D(p.X, p.Y + 3)).ToArray();

        // Without a fixture there is nothing to fit against, so the result is NaN.
        Assert.True(double.IsNaN(new AutoAlign.AutoAlign().AlignPosition(far)));
        var align = new AutoAlign.AutoAlign { Fixture = fixture };
        // A failed fit also leaves NaN in Error, not a stale value.
        Assert.True(double.IsNaN(align.AlignPosition(far)));
        Assert.True(double.IsNaN(align.Error));
    }

    [Fact]
    public void Fixture_converts_between_inches_and_millimetres()
    {
        var inches = Default("two_cylinders_4in.json");
        var mm = new AlignmentFixture(inches, ScanSystemUnits.MILLIMETERS);
        var back = new AlignmentFixture(mm, ScanSystemUnits.Inches);

        Assert.Equal((ScanSystemUnits.MILLIMETERS, inches.Name), (mm.Units, mm.Name));
        var c = (CircleFeature)mm.Features[1];
        // Feature 1 is a circle whose inch values 6, 2 and 2 times 25.4 give 152.4, 50.8 and 50.8;
        // CenterX is rounded before the comparison.
        Assert.Equal((152.4, 50.8, 50.8), (Math.Round(c.CenterX, 9), c.CenterY, c.Radius));
        Assert.Equal(inches.Features.Select(f => ((CircleFeature)f).CenterX), back.Features.Select(f => Math.Round(((CircleFeature)f).CenterX, 9)));
        // Scores follow the units: 0.1 in off the cylinders is 2.54 mm off the converted ones.
        var profile = Surface(inches, 0.1);
        Assert.Equal(0.1, inches.GetError(profile), 6);
        Assert.Equal(2.54, mm.GetError(profile.Select(p => new Point2D(p.X * 25.4, p.Y * 25.4))), 6);
    }
}
