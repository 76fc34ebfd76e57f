/*
 * Tests that wire the ink classes by hand and check what they emit. StreamedPicture links a
 * NetworkTimedInkPicture to a StrokeCatalog, which reports each stroke event through a
 * NetSendStrokeData. That sender writes lines into an in-memory stream, and the tests read those
 * lines back. The remaining tests check that TimedInkPicture keeps erased strokes apart when
 * saving and loading, that it pastes ink from the clipboard, how the StrokeTimer estimate follows
 * sample times, and what the Logger writes to its file. Surface drags, calls and fetches members
 * by name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GALROREN.Ink;
using Microsoft.Ink;
using Xunit;

/// <summary>
/// Jobs 13 to 16: the GALROREN.Ink parts a caller wires itself.
/// </summary>
public class InkTests
{
    /// <summary>
    /// A picture whose strokes go through a catalog to NetSendStrokeData writing to a stream.
    /// </summary>
    internal class StreamedPicture
    {
        public readonly NetworkTimedInkPicture Picture = new NetworkTimedInkPicture();
        public readonly StrokeCatalog Catalog;
        public readonly NetSendStrokeData Sender;
        /// <summary>
        /// Collects everything the sender writes for the life of the picture.
        /// </summary>
        readonly MemoryStream stream = new MemoryStream();
        readonly StreamWriter writer;

        public StreamedPicture()
        {
            // The writer must exist before the sender, the sender before the catalog, and the
            // catalog before the picture is given it.
            writer = new StreamWriter(stream);
            Sender = new NetSendStrokeData(writer, "user-1", "ann");
            Catalog = new StrokeCatalog(Sender);
            Picture.setStrokeCatalog(Catalog);
            Picture.PixelErase = true;
        }

        /// <summary>
        /// Returns every line written since construction, not only new ones, so callers count
        /// earlier lines and skip them to see new output.
        /// </summary>
        public string[] Lines()
        {
            // Without the flush, text still buffered in the writer would be missing from the
            // stream's bytes.
            writer.Flush();
            return Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { writer.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [Fact]
    public void NetSendStrokeData_WritesEachStrokeEventAsALine()
    {
        StreamedPicture streamed = new StreamedPicture();
        // A name holding <, > and quotes is set before drawing, so each point line must escape it
        // to parse as XML.
        streamed.Sender.setUsername("<ann \"b\">");
        Surface.Drag(streamed.Picture, false, Surface.Line(10, 10, 50, 10));

        string[] lines = streamed.Lines();
        Assert.StartsWith("<shape type=\"Stroke\" id=", lines[0]);
        Assert.Equal(5, lines.Count(line => line.StartsWith("<point ") && Parse(line).GetAttribute("author") == "<ann \"b\">"));
        Assert.StartsWith("<strokeEnd ", lines.Last());
        // One shape line, five point lines and one strokeEnd line.
        Assert.Equal(7, lines.Length);

        // One packets event can carry several packets: each is a point
        int size = streamed.Picture.DesiredPacketDescription.Length;
        int x = Array.IndexOf(streamed.Picture.DesiredPacketDescription, PacketProperty.X);
        // Two packets laid end to end, each with one slot per packet property; only the X slots
        // are set, to 1000 and 2000.
        int[] packets = new int[2 * size];
        packets[x] = 1000;
        packets[size + x] = 2000;
        Surface.Call(streamed.Picture, "OnNewPackets", Activator.CreateInstance(typeof(InkCollectorNewPacketsEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { null, streamed.Picture.Ink.Strokes[0], 2, packets }, null));
        // The two extra packets add two point lines to the earlier five.
        Assert.Equal(7, streamed.Lines().Count(line => line.StartsWith("<point ")));

        streamed.Catalog.stopSketch();
        // Stopping the sketch writes a sketchToken as the final line.
        Assert.Equal("<sketchToken/>", streamed.Lines().Last());
    }

    /// <summary>
    /// LoadXml throws on a malformed line, so an unescaped author fails the test here.
    /// </summary>
    static XmlElement Parse(string line)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(line);
        return doc.DocumentElement;
    }

    static TimedInkPicture ErasingPicture()
    {
        TimedInkPicture picture = new TimedInkPicture();
        picture.AllowErase = true;
        return picture;
    }

    [Fact]
    public void TimedInkPicture_WriteAndLoadKeepErasedStrokesApart()
    {
        TimedInkPicture source = ErasingPicture();
        Assert.False(source.WriteInk(new MemoryStream(), PersistenceFormat.Gif));
        Surface.Drag(source, false, Surface.Line(10, 20, 110, 20));
        Surface.Drag(source, false, Surface.Line(10, 60, 110, 60));
        // The eraser end crosses the first stroke only
        Surface.Drag(source, true, Surface.Line(60, 0, 60, 40));
        // Only the stroke crossed by the eraser is gone from the live ink.
        Assert.Equal(1, source.Ink.Strokes.Count);

        // Saving again neither puts the erased strokes back into the live ink nor saves them twice
        Assert.True(source.WriteInk(new MemoryStream(), PersistenceFormat.Gif));
        MemoryStream saved = new MemoryStream();
        Assert.True(source.WriteInk(saved, PersistenceFormat.Gif));
        Assert.Equal(1, source.Ink.Strokes.Count);
        // A GIF stream begins with the ASCII bytes GIF8.
        Assert.Equal("GIF8", Encoding.ASCII.GetString(saved.ToArray(), 0, 4));

        TimedInkPicture loaded = ErasingPicture();
        saved.Position = 0;
        loaded.LoadInk(saved);
        Assert.Equal(1, loaded.Ink.Strokes.Count);
        Assert.Equal(source.Ink.Strokes[0].GetPoints(), loaded.Ink.Strokes[0].GetPoints());
        // The loaded erased ink holds two strokes, kept out of the live ink.
        Assert.Equal(2, Surface.Get<Microsoft.Ink.Ink>(loaded, "m_erasedInk").Strokes.Count);
        Assert.False(loaded.IsInkEmpty());

        loaded.ResetInk();
        // ResetInk empties both the live ink and the erased ink.
        Assert.True(loaded.IsInkEmpty());
        Assert.Equal(0, Surface.Get<Microsoft.Ink.Ink>(loaded, "m_erasedInk").Strokes.Count);
    }

    [Fact]
    public void TimedInkPicture_PastesInkFromTheClipboard()
    {
        TimedInkPicture source = new TimedInkPicture();
        Surface.Drag(source, false, Surface.Line(10, 20, 110, 20));
        MemoryStream saved = new MemoryStream();
        source.WriteInk(saved, PersistenceFormat.Gif);

        TimedInkPicture target = new TimedInkPicture();
        // Plain text is not ink, so the paste fails and returns false.
        Clipboard.SetText("no ink");
        Assert.False(target.PasteInk());
        // The bytes written as a GIF are placed under the ink clipboard format name.
        Clipboard.SetData("Ink Serialized Format", saved.ToArray());
        Assert.True(target.PasteInk());
        Assert.Equal(source.Ink.Strokes[0].GetPoints(), target.Ink.Strokes[0].GetPoints());
    }

    [Fact]
    public void StrokeTimer_FollowsTheSampleTimesFromTheStrokeStart()
    {
        long start = StrokeTimer.startStroke();
        // The estimate grows 7.5187 ms a sample; a counter behind it is ignored
        Assert.Equal(start + 7, StrokeTimer.convertSampleTime(0));
        // 19.96 ms ahead: the estimate moves a tenth of the way, 15.04 + 2.00
        Assert.Equal(start + 17, StrokeTimer.convertSampleTime(35));
        // More than 30 ms ahead: resync
        Assert.Equal(start + 100, StrokeTimer.convertSampleTime(100));
        // After the resync the estimate is 100 + 7.52 = 107.52 ms; the counter at 90 is behind it
        // and is ignored, giving start + 107.
        Assert.Equal(start + 107, StrokeTimer.convertSampleTime(90));
    }

    [Fact]
    public void Logger_AppendsATimedLineToItsFile()
    {
        Logger.AddMessage("In eraseStroke, test");
        Logger.AddMessage("second line");

        // The Logger keeps its file open, so the path comes from its private writer's FileStream.
        string path = ((FileStream)Surface.Get<StreamWriter>(typeof(Logger), "m_writer").BaseStream).Name;
        // ReadWrite sharing lets the file be read while the Logger still holds it open for
        // writing.
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            // Splitting on \n alone leaves \r at line ends, which the TrimEnd calls below remove.
            string[] lines = reader.ReadToEnd().TrimEnd().Split('\n');
            Assert.StartsWith("Log started: ", lines[0]);
            Assert.EndsWith("  -->  In eraseStroke, test", lines[lines.Length - 2].TrimEnd());
            Assert.EndsWith("  -->  second line", lines[lines.Length - 1].TrimEnd());
        }
    }
}
