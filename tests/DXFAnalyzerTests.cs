/*
 * Checks the XML report that DXFAnalyzer.Analyse returns for small DXF drawings built in memory.
 * The helpers turn readable pair lists into newline-separated group codes and values and parse the
 * report. They also read one attribute from each child of a given name in document order, which is
 * the order the arrays below assert.
 */
using System;
using System.Linq;
using System.Xml;
using Xunit;

public class DXFAnalyzerTests
{
    // Entities are written as "code value code value …" and analysed inside an ENTITIES section.
    // POLYLINE vertices carry their own flags (70 0), as in drawings.
    static XmlElement Analyse(params string[] entities)
    {
        // Each code and value becomes its own line, so no value here may contain a space.
        string pairs = "0 SECTION 2 ENTITIES " + string.Join(" ", entities) + " 0 ENDSEC 0 EOF";
        return Report(pairs.Replace(' ', '\n'));
    }

    static XmlElement Report(string dxf)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(new DXFAnalyzer.DXFAnalyzer().Analyse(dxf));
        return doc.DocumentElement;
    }

    static string Outline(string type, string id, params double[] xy)
    {
        string vertices = "";
        // xy must hold whole x,y pairs; POLYLINE vertices become VERTEX entities closed by SEQEND.
        for (int i = 0; i < xy.Length; i += 2)
            vertices += (type == "POLYLINE" ? " 0 VERTEX 70 0" : "") + " 10 " + xy[i] + " 20 " + xy[i + 1];
        return type == "POLYLINE"
            ? "0 POLYLINE 5 " + id + " 66 1 10 0 20 0 70 1" + vertices + " 0 SEQEND"
            : "0 LWPOLYLINE 5 " + id + " 90 " + xy.Length / 2 + " 70 1" + vertices;
    }

    static string[] Attributes(XmlElement report, string element, string attribute)
    {
        return report.SelectNodes(element).Cast<XmlElement>().Select(e => e.GetAttribute(attribute)).ToArray();
    }

    [Fact]
    public void SizeAndLinearLengthCoverEveryEntityKind()
    {
        XmlElement report = Analyse(
            "0 LINE 10 0 20 0 11 100 21 0",
            "0 ARC 10 50 20 0 40 10 50 0 51 180",
            "0 CIRCLE 10 0 20 0 40 5",
            Outline("POLYLINE", "A1", 0, 20, 10, 20, 10, 30, 0, 30),
            Outline("LWPOLYLINE", "A2", 80, 20, 110, 20, 80, 60));

        Assert.Equal("115", report.GetAttribute("Width"));
        Assert.Equal("65", report.GetAttribute("Height"));
        Assert.Equal(260 + 20 * Math.PI, double.Parse(report.GetAttribute("LinearLength")), 9);
    }

    [Fact]
    public void HolesAreGroupedByRadiusWithinTolerance()
    {
        XmlElement report = Analyse("0 CIRCLE 10 0 20 0 40 5", "0 CIRCLE 10 20 20 0 40 5.05", "0 CIRCLE 10 40 20 0 40 8");

        // 5.05 is close enough to 5 to join its group, which is reported with radius 5; 8 stays
        // apart.
        Assert.Equal(new[] { "5", "8" }, Attributes(report, "Hole", "Radius"));
        Assert.Equal(new[] { "2", "1" }, Attributes(report, "Hole", "Quantity"));
    }

    [Fact]
    public void RegularHexagonIsANutAndAnIrregularOneIsAShape()
    {
        double h = 10 * Math.Sqrt(3) / 2;
        XmlElement report = Analyse(
            Outline("LWPOLYLINE", "N1", 10, 0, 5, h, -5, h, -10, 0, -5, -h, 5, -h),
            Outline("LWPOLYLINE", "S1", 10, 0, 5, 3, -5, h, -10, 0, -5, -h, 5, -h));

        // Every N1 vertex lies 10 from the centre and the expected Radius is twice that; S1's
        // vertex at (5, 3) breaks the regularity.
        Assert.Equal(new[] { "20" }, Attributes(report, "Nut", "Radius"));
        Assert.Equal(new[] { "S1" }, Attributes(report, "Shape", "Id"));
    }

    [Fact]
    public void RectanglesAreCountedByWidthAndHeight()
    {
        XmlElement report = Analyse(
            Outline("POLYLINE", "R1", 0, 0, 20, 0, 20, 10, 0, 10, 0, 0),
            Outline("LWPOLYLINE", "R2", 50, 0, 70, 0, 70, 10, 50, 10),
            Outline("LWPOLYLINE", "R3", 0, 50, 10, 50, 10, 70, 0, 70),
            Outline("LWPOLYLINE", "P1", 0, 90, 20, 90, 25, 100, 5, 100));

        // R1 ends on a repeated first point yet matches R2 at 20 by 10; R3, at 10 by 20, counts
        // apart; P1 is slanted, so it is a Shape.
        Assert.Equal(new[] { "20", "10" }, Attributes(report, "Rectangle", "Width"));
        Assert.Equal(new[] { "2", "1" }, Attributes(report, "Rectangle", "Quantity"));
        Assert.Equal(new[] { "P1" }, Attributes(report, "Shape", "Id"));
    }

    [Fact]
    public void TheSameOutlineTwiceIsOneShapeOfQuantityTwo()
    {
        XmlElement report = Analyse(
            Outline("LWPOLYLINE", "T1", 0, 0, 30, 0, 0, 40),
            Outline("POLYLINE", "T2", 0, 0, 30, 0, 0, 40),
            Outline("LWPOLYLINE", "T3", 50, 0, 80, 0, 50, 40));

        // T2 repeats T1 as a POLYLINE and joins it under T1's Id; T3 has the same sides in another
        // place and stays its own Shape.
        Assert.Equal(new[] { "T1", "T3" }, Attributes(report, "Shape", "Id"));
        Assert.Equal(new[] { "2", "1" }, Attributes(report, "Shape", "Quantity"));
    }

    [Fact]
    public void EntitiesOfABlockAreLeftOut()
    {
        XmlElement report = Analyse("0 BLOCK 2 B", "0 LINE 10 0 20 0 11 500 21 0", "0 CIRCLE 10 0 20 0 40 9", "0 ENDBLK", "0 CIRCLE 10 0 20 0 40 5");

        // Only the circle after ENDBLK counts, giving its width of 10 rather than the 500 of the
        // line inside the block.
        Assert.Equal("10", report.GetAttribute("Width"));
        Assert.Equal(new[] { "5" }, Attributes(report, "Hole", "Radius"));
    }

    [Fact]
    public void TheScanEndsWithTheText()
    {
        // Empty text and a drawing with no entities give Unknown; text cut off without ENDSEC or
        // EOF still yields its line.
        Assert.Equal("Unknown", Report("").GetAttribute("Width"));
        Assert.Equal("Unknown", Analyse().GetAttribute("Height"));
        Assert.Equal("100", Report("0\nSECTION\n0\nLINE\n10\n0\n20\n0\n11\n100\n21\n0").GetAttribute("Width"));
    }
}
