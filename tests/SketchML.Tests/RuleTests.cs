/*
 * Tests of the rules the larger jobs depend on. They cover how SketchPointIndex binds a point to
 * an id within a stroke, and how StrokeInfo collects points and builds a Microsoft.Ink stroke with
 * relative times and pressure. They also cover which lines StrokeCatalog emits through
 * InkTests.StreamedPicture for whole erases, late catalogs, stale copies and bad remote strokes.
 * The DataSaver tests save to a temporary file and read the XML back, checking escaping, optional
 * attributes and the modified flag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using GALROREN.Ink;
using GALROREN.SketchXML;
using Microsoft.Ink;
using Xunit;

/// <summary>
/// The rules the jobs rest on: the point index, StrokeInfo, the catalog and the DataSaver.
/// </summary>
public class RuleTests
{
    [Fact]
    public void SketchPointIndex_RefusesTheSamePointUnderAnotherId()
    {
        SketchPointIndex index = new SketchPointIndex();
        SketchPoint point = new SketchPoint(1, 2, 30);
        Assert.True(index.addPoint("s", "a", point));
        // The same id with an equal point in the same stroke is accepted again.
        Assert.True(index.addPoint("s", "a", new SketchPoint(1, 2, 30)));
        // The same coordinates and time under a different id in the same stroke are refused.
        Assert.False(index.addPoint("s", "b", new SketchPoint(1, 2, 30)));
        // The same point is allowed under another id when it belongs to another stroke.
        Assert.True(index.addPoint("t", "b", new SketchPoint(1, 2, 30)));

        Assert.Equal("a", index.getPointId("s", 1, 2, 30));
        // A lookup matches stroke, x, y and time together; any mismatch returns an empty string
        // rather than null.
        Assert.Equal("", index.getPointId("s", 1, 2, 31));
        Assert.Equal("", index.getPointId("s", 1, 3, 30));
        Assert.Equal("", index.getPointId("u", 1, 2, 30));
        Assert.Same(point, index.getPoint("a"));
        Assert.Null(index.getPoint("c"));
    }

    [Fact]
    public void StrokeInfo_BuildsAStrokeWithRelativeTimesAndAPressurePlaceholder()
    {
        StrokeInfo info = new StrokeInfo(StrokeInfo.StrokeInkType.Ink, "g", new DrawingAttributes());
        Assert.False(info.isDirty());
        // Three-argument points carry no pressure.
        info.updateStrokeData(new SketchPoint(10, 20, 1000));
        info.updateStrokeData(new SketchPoint(30, 40, 1500));
        Assert.False(info.hasPressureData());
        // The four-argument form adds a pressure of 77.
        info.updateStrokeData(new SketchPoint(50, 60, 77, 1750));
        Assert.True(info.hasPressureData());
        Assert.True(info.isDirty());
        // The start time is the first point's time.
        Assert.Equal(1000, info.getStartTimeInMillis());

        NetworkTimedInkPicture picture = new NetworkTimedInkPicture();
        info.createNewStroke(picture);
        Stroke stroke = info.getStroke().getStroke();
        // Times are relative to the start: 1000, 1500 and 1750 become 0, 500 and 750.
        Assert.Equal(new[] { 0, 500, 750 }, stroke.GetPacketValuesByProperty(PacketProperty.TimerTick));
        // The two points without pressure get 18 as a placeholder; the third keeps its 77.
        Assert.Equal(new[] { 18, 18, 77 }, stroke.GetPacketValuesByProperty(PacketProperty.NormalPressure));
        Assert.Equal("g", stroke.ExtendedProperties[StrokeInfo.stroke_id].Data);
        // Building the stroke marks the info clean.
        Assert.False(info.isDirty());
        Assert.True(info.isFirstPointSame(new Point(10, 20)));
        Assert.True(info.isLastPointSame(new Point(50, 60)));
        Assert.False(info.isLastPointSame(new Point(30, 40)));

        // Points the built stroke lacks keep the info dirty
        info.updateStrokeData(new SketchPoint(70, 80, 1800));
        info.setStrokeInfoClean();
        // The built stroke has three packets but the info now has four points, so marking it clean
        // does not hold.
        Assert.True(info.isDirty());
    }

    [Fact]
    public void StrokeInfo_ConvertTypeMakesOnlyEraseAnEraseStroke()
    {
        // Only "Erase" maps to EraseInk; every other string shown, including "deleted", maps to
        // Ink.
        Assert.Equal(StrokeInfo.StrokeInkType.EraseInk, StrokeInfo.convertType("Erase"));
        Assert.Equal(StrokeInfo.StrokeInkType.Ink, StrokeInfo.convertType("STROKE"));
        Assert.Equal(StrokeInfo.StrokeInkType.Ink, StrokeInfo.convertType("deleted"));
        Assert.Equal(StrokeInfo.StrokeInkType.Ink, StrokeInfo.convertType("Pen"));
    }

    [Fact]
    public void StrokeInfo_KeepsItsOwnAttributesAndDrawsAnEraseStrokeWhite()
    {
        DrawingAttributes shared = new DrawingAttributes();
        // Both infos start from one shared DrawingAttributes object, but the later blue, 400-wide
        // info must not change the red one.
        StrokeInfo red = new StrokeInfo(StrokeInfo.StrokeInkType.Ink, "r", shared, Color.Red, 53, 1, "Ball", "CopyPen");
        new StrokeInfo(StrokeInfo.StrokeInkType.Ink, "b", shared, Color.Blue, 400, 1, "Rectangle", "MaskPen");
        Assert.Equal(Color.Red.ToArgb(), red.getDrawingAttributes().Color.ToArgb());
        Assert.Equal(53, red.getDrawingAttributes().Width);

        StrokeInfo info = new StrokeInfo(StrokeInfo.StrokeInkType.EraseInk, "e", new DrawingAttributes(), Color.Red, 40, 1, "Rectangle", "MaskPen");
        info.updateStrokeData(new SketchPoint(10, 20, 1000));
        info.createNewStroke(new NetworkTimedInkPicture());
        DrawingAttributes da = info.getStroke().getDrawingAttributes();
        // An erase stroke is drawn white whatever colour it was given, and it keeps the given
        // MaskPen raster operation.
        Assert.Equal(Color.White.ToArgb(), da.Color.ToArgb());
        Assert.Equal(RasterOperation.MaskPen, da.RasterOperation);
        // The ink type is also stored on the stroke as an extended property.
        Assert.Equal(StrokeInfo.StrokeInkType.EraseInk, info.getStroke().getExtendedProperty(StrokeInfo.inkTypeGuid));
    }

    [Fact]
    public void StrokeCatalog_AStrokeErasedWholeIsReportedErasedWithNoSubStrokes()
    {
        InkTests.StreamedPicture streamed = new InkTests.StreamedPicture();
        Surface.Drag(streamed.Picture, false, Surface.Line(10, 10, 30, 10));
        string id = streamed.Picture.Ink.Strokes[0].ExtendedProperties[StrokeInfo.stroke_id].Data.ToString();
        // This update reports the drawn stroke, so the erase lines can be isolated by skipping
        // what came before.
        streamed.Catalog.update(streamed.Picture);
        int before = streamed.Lines().Length;

        streamed.Picture.setManualEraseActivation(true);
        streamed.Picture.EditingMode = InkOverlayEditingMode.Delete;
        // The eraser drag runs from 0 to 40 along y 10 and so covers the whole stroke from 10 to
        // 30.
        Surface.Drag(streamed.Picture, false, Surface.Line(0, 10, 40, 10));
        Assert.True(streamed.Catalog.update(streamed.Picture));

        string[] lines = streamed.Lines().Skip(before).ToArray();
        Assert.StartsWith("<shape type=\"Erase\"", lines[0]);
        // Nothing of the stroke remains, so no sub-stroke is reported.
        Assert.DoesNotContain(lines, line => line.Contains("subStrokeOf"));
        Assert.Contains(lines, line => line.StartsWith("<edit type=\"Erase\"") && line.Contains("<arg type=\"Stroke\">" + id + "</arg>"));
    }

    [Fact]
    public void StrokeCatalog_AStrokeDrawnBeforeTheCatalogWasSetIsSentWithItsPoints()
    {
        InkTests.StreamedPicture streamed = new InkTests.StreamedPicture();
        // With no catalog set, the drag produces no stroke events.
        streamed.Picture.setStrokeCatalog(null);
        Surface.Drag(streamed.Picture, false, Surface.Line(10, 10, 50, 10));
        streamed.Picture.setStrokeCatalog(streamed.Catalog);

        // The first update after the catalog is set finds the unknown stroke and sends all of it.
        Assert.True(streamed.Catalog.update(streamed.Picture));
        string[] lines = streamed.Lines();
        Assert.Equal(5, lines.Count(line => line.StartsWith("<point ")));
        // Splitting on the Point argument tag gives one more piece than the number of tags, so
        // five pieces minus one means five point arguments.
        Assert.Equal(5, lines.Single(line => line.StartsWith("<shape ")).Split(new[] { "<arg type=\"Point\">" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void StrokeCatalog_TheStaleCopyLeftByARedrawSendsNoErase()
    {
        InkTests.StreamedPicture streamed = new InkTests.StreamedPicture();
        Surface.Drag(streamed.Picture, false, Surface.Line(10, 10, 30, 10));
        // The drawn stroke was replaced by the catalog's copy; the old one goes at the next paint
        Assert.Equal(2, streamed.Picture.Ink.Strokes.Count);
        streamed.Picture.deleteOldInk();
        int before = streamed.Lines().Length;

        // Removing the stale original is not an erase, so the update reports no change and writes
        // nothing.
        Assert.False(streamed.Catalog.update(streamed.Picture));
        Assert.Equal(before, streamed.Lines().Length);
        Stroke copy = streamed.Picture.Ink.Strokes[0];
        Assert.True(streamed.Catalog.isStrokeCurrent(copy.Id));
    }

    [Fact]
    public void StrokeCatalog_RefusesARemoteStrokeNamingAnUnknownPoint()
    {
        InkTests.StreamedPicture streamed = new InkTests.StreamedPicture();
        streamed.Picture.newStrokePointReceived("s", "p1", new SketchPoint(100, 100, 5));
        // p2 was never received, so the stroke is refused.
        Assert.False(streamed.Catalog.addRemoteStroke(StrokeInfo.StrokeInkType.Ink, "s", new DrawingAttributes(), Color.Blue, 53, 1, "Ball", "CopyPen", new ArrayList { "p1", "p2" }, streamed.Picture));
        Assert.Equal(0, streamed.Picture.Ink.Strokes.Count);
        // Refusing the stroke leaves no trace in either the picture or the catalog.
        Assert.Null(streamed.Catalog.getStroke("s"));
    }

    /// <summary>
    /// Saves to a temporary file, reads it back and deletes it, returning the root element.
    /// </summary>
    static XmlElement Root(DataSaver saver)
    {
        string path = Path.GetTempFileName();
        saver.saveXmlDoc(path);
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        File.Delete(path);
        return doc.DocumentElement;
    }

    [Fact]
    public void DataSaver_EscapesValuesAndWritesPressureOnlyWhenGiven()
    {
        // The author, the sketch id and the trigger below all contain XML special characters that
        // must come back unchanged.
        DataSaver saver = new DataSaver("a\"<&b", "s<1>", "himetric", 96, 96);
        saver.processNewPoint("s", "p1", 1, 2, 3);
        saver.processNewPoint("s", "p2", 4, 5, 6, 70);
        saver.processStrokeErase("m", "s", "t<", 9);

        XmlElement root = Root(saver);
        Assert.Equal("s<1>", root.GetAttribute("id"));
        XmlElement first = (XmlElement)root.SelectSingleNode("point[@pointId='p1']");
        Assert.Equal("a\"<&b", first.GetAttribute("author"));
        // The five-argument point has no pressure attribute; the six-argument one writes it.
        Assert.False(first.HasAttribute("pressure"));
        Assert.Equal("70", ((XmlElement)root.SelectSingleNode("point[@pointId='p2']")).GetAttribute("pressure"));
        Assert.Equal("t<", root.SelectSingleNode("edit/trigger").InnerText);
    }

    [Fact]
    public void DataSaver_WritesSubStrokeOfOnlyForAParentAndFallsBackToTheStartTime()
    {
        DataSaver saver = new DataSaver("ann", "s1", "himetric", 96, 96);
        // An in-progress stroke has no parent and no point list.
        saver.processNewInProgressStroke(new DrawingAttributes(), "Stroke", "a", 100);
        saver.processNewFinishedStroke(new DrawingAttributes(), "Stroke", "b", new ArrayList { "p1", "p2" }, "a", 100, 200);

        XmlNodeList shapes = Root(saver).SelectNodes("shape");
        Assert.False(((XmlElement)shapes[0]).HasAttribute("subStrokeOf"));
        // The in-progress shape takes its time from its one time value, 100.
        Assert.Equal("100", ((XmlElement)shapes[0]).GetAttribute("time"));
        Assert.Equal(0, shapes[0].ChildNodes.Count);
        Assert.Equal("a", ((XmlElement)shapes[1]).GetAttribute("subStrokeOf"));
        // Given 100 and 200, the finished shape's time attribute is 200.
        Assert.Equal("200", ((XmlElement)shapes[1]).GetAttribute("time"));
        // The point ids become child elements in their given order, so the second child holds p2.
        Assert.Equal("p2", shapes[1].ChildNodes[1].InnerText);
    }

    [Fact]
    public void DataSaver_IsModifiedFromAChangeUntilSaved()
    {
        DataSaver saver = new DataSaver("ann", "s1", "himetric", 96, 96);
        Assert.False(saver.isModified());
        saver.setStudyName("study");
        Assert.True(saver.isModified());
        saver.saved();
        Assert.False(saver.isModified());
        saver.removeStudyName();
        Assert.True(saver.isModified());
        // Saving through Root writes the document without a study attribute and clears the
        // modified flag, as the next assertion shows.
        Assert.False(Root(saver).HasAttribute("study"));
        Assert.False(saver.isModified());
        saver.stopSketch();
        // Stopping the sketch counts as a change.
        Assert.True(saver.isModified());
    }
}
