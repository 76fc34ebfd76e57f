/*
 * Tests that drive the Sketch window through its own handlers, which Surface calls by name as a
 * click or menu choice would. Each test gets a new shown window and its own temporary folder. The
 * picture, the DataSaver and the sketch id are read from the window's private fields at each use.
 * Dialogs are answered by handlers queued with Surface.Answer before the call that opens them.
 * Saved results are checked by loading the written XML or GIF files, and the visible ink is
 * counted only after stale stroke copies are removed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GALROREN.Ink;
using GALROREN.SketchXML;
using Microsoft.Ink;
using Xunit;

/// <summary>
/// Jobs 1 to 12 through the Sketch window as Main makes it.
/// </summary>
public class SketchTests : IDisposable
{
    readonly Sketch sketch = new Sketch();
    /// <summary>
    /// A fresh random folder for each test, removed with everything in it when the test is
    /// disposed.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public SketchTests()
    {
        sketch.Show();
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        // Some tests close or disconnect the window themselves, so disposal happens only if the
        // window is still open.
        if (!sketch.IsDisposed)
        {
            // Marks the saver as saved before the window is disposed.
            Saver.saved();
            sketch.Dispose();
        }
        Directory.Delete(folder, true);
    }

    NetworkTimedInkPicture Picture
    {
        // Read on every access rather than cached.
        get { return Surface.Get<NetworkTimedInkPicture>(sketch, "timedInkPicture"); }
    }

    DataSaver Saver
    {
        get { return Surface.Get<DataSaver>(sketch, "m_dataSaver"); }
    }

    string SketchId
    {
        get { return Surface.Get<string>(sketch, "m_sketchId"); }
    }

    /// <summary>
    /// What the catalog's timer does every 500 ms.
    /// </summary>
    void Tick()
    {
        // Runs the timer's handler at once instead of waiting for the timer.
        Surface.Click(sketch, "updateTimer_Tick");
    }

    XmlElement SaveXml()
    {
        // Every call overwrites the same file in the test folder.
        string path = Path.Combine(folder, "sketch.xml");
        Surface.Call(sketch, "saveFile", path);
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        return doc.DocumentElement;
    }

    void Pick(string button)
    {
        // All colour buttons share one handler, which tells them apart by the button passed as the
        // sender.
        Surface.Click(sketch, "buttonColor_Click", Surface.Get<Button>(sketch, button));
    }

    int VisibleStrokes()
    {
        // A drawn stroke leaves a stale copy in the ink until it is removed, so that copy is
        // deleted before counting.
        Picture.deleteOldInk();
        return Picture.Ink.Strokes.Count;
    }

    [Fact]
    public void Start_OpensWindowWithMenusToolsAndBlackPen()
    {
        Menu.MenuItemCollection menus = sketch.Menu.MenuItems;
        Assert.Equal(new[] { "File", "Edit", "Help" }, new[] { menus[0].Text, menus[1].Text, menus[2].Text });
        Assert.Equal("Save As...", menus[0].MenuItems[1].Text);
        Assert.Equal("Clear Sketch", menus[1].MenuItems[1].Text);
        Assert.Equal("About SketchML...", menus[2].MenuItems[0].Text);
        Assert.Equal("Highlighter Colors", Surface.Get<GroupBox>(sketch, "highlighterColorBox").Text);
        Assert.NotNull(Surface.Get<Button>(sketch, "EraseButton").Image);
        Assert.Equal(5, Surface.Get<ImageList>(sketch, "penColorImages").Images.Count);
        Assert.Equal(5, Surface.Get<ImageList>(sketch, "highlighterColorImages").Images.Count);
        Assert.NotNull(sketch.Icon);
        Assert.Equal(Color.White, Picture.BackColor);
        Assert.Equal(Color.Black, Picture.DefaultDrawingAttributes.Color);
        Assert.Equal(InkOverlayEditingMode.Ink, Picture.EditingMode);
        Assert.True(Picture.InkEnabled);
    }

    [Fact]
    public void Draw_RedStrokeReachesTheSavedXmlWithItsPoints()
    {
        Pick("penColor2");
        // A horizontal drag 100 pixels long at y 40.
        Surface.Drag(Picture, false, Surface.Line(20, 40, 120, 40));
        Tick();

        Assert.True(Saver.isModified());
        XmlElement root = SaveXml();
        XmlElement shape = (XmlElement)root.SelectSingleNode("shape");
        string id = shape.GetAttribute("id");
        Assert.Equal(Color.Red.ToArgb().ToString(), shape.GetAttribute("color"));
        Assert.Equal("Ball", shape.GetAttribute("penTip"));
        // The drag yields 11 point elements, all tied to the shape's id.
        Assert.Equal(11, root.SelectNodes("point[@strokeId='" + id + "']").Count);
        Assert.Equal(id, root.SelectSingleNode("strokeEnd/arg").InnerText);
        Assert.Equal(1, VisibleStrokes());
        Assert.Equal(Color.Red, Picture.Ink.Strokes[0].DrawingAttributes.Color);
    }

    [Fact]
    public void Highlight_DrawsBroadTranslucentMaskPenStroke()
    {
        Pick("highlighterButton2");
        Surface.Drag(Picture, false, Surface.Line(20, 40, 120, 40));

        XmlElement shape = (XmlElement)SaveXml().SelectSingleNode("shape");
        // The highlighter colour is yellow with alpha 105.
        Assert.Equal(Color.FromArgb(105, Color.Yellow).ToArgb().ToString(), shape.GetAttribute("color"));
        Assert.Equal("Rectangle", shape.GetAttribute("penTip"));
        Assert.Equal("MaskPen", shape.GetAttribute("raster"));
        // Highlighter strokes are saved 500 high.
        Assert.Equal("500", shape.GetAttribute("height"));
        DrawingAttributes da = Picture.Ink.Strokes[0].DrawingAttributes;
        // Transparency is 255 minus alpha: 255 − 105 = 150.
        Assert.Equal(150, da.Transparency);
        Assert.Equal(PenTip.Rectangle, da.PenTip);
    }

    /// <summary>
    /// A stroke cut in the middle becomes two, each reported as a sub-stroke of the old one,
    /// and the old one as erased.
    /// </summary>
    void AssertCutInTwo(string oldId)
    {
        Tick();
        // Two pieces remain visible, one on each side of the cut.
        Assert.Equal(2, VisibleStrokes());
        XmlElement root = SaveXml();
        Assert.Equal(2, root.SelectNodes("shape[@subStrokeOf='" + oldId + "']").Count);
        // The old stroke's id appears as an argument of an Erase edit.
        Assert.NotNull(root.SelectSingleNode("edit[@type='Erase']/arg[.='" + oldId + "']"));
    }

    string DrawAcross()
    {
        // A 200-pixel line from x 20 to 220, so x 120 is its middle.
        Surface.Drag(Picture, false, Surface.Line(20, 40, 220, 40));
        Tick();
        return ((XmlElement)SaveXml().SelectSingleNode("shape")).GetAttribute("id");
    }

    [Fact]
    public void EraseButton_CutsTheStrokeAndDrawButtonGoesBack()
    {
        string oldId = DrawAcross();

        Surface.Click(sketch, "eraseButton_Click");
        Assert.Equal(InkOverlayEditingMode.Delete, Picture.EditingMode);
        // A vertical drag at x 120 crosses the stroke at its middle.
        Surface.Drag(Picture, false, Surface.Line(120, 10, 120, 70));
        AssertCutInTwo(oldId);

        Surface.Click(sketch, "DrawButton_Click");
        Assert.Equal(InkOverlayEditingMode.Ink, Picture.EditingMode);
        Surface.Drag(Picture, false, Surface.Line(20, 90, 60, 90));
        // The two cut pieces plus the new stroke.
        Assert.Equal(3, VisibleStrokes());
    }

    [Fact]
    public void PenTurnedOver_HoverSwitchesToDeleteAndTheDragErases()
    {
        string oldId = DrawAcross();

        // Hovering with the pen inverted switches to Delete before any stroke is drawn.
        Surface.Hover(Picture, true, new Point(120, 10));
        Assert.Equal(InkOverlayEditingMode.Delete, Picture.EditingMode);
        Surface.Drag(Picture, true, Surface.Line(120, 10, 120, 70));
        AssertCutInTwo(oldId);

        // Hovering upright switches back to Ink.
        Surface.Hover(Picture, false, new Point(120, 80));
        Assert.Equal(InkOverlayEditingMode.Ink, Picture.EditingMode);
    }

    [Fact]
    public void SaveAs_WritesTheSketchAsXmlAndSaveReusesTheFile()
    {
        string path = Path.Combine(folder, "mine.xml");
        Surface.Drag(Picture, false, Surface.Line(20, 40, 60, 40));
        Surface.Get<SaveFileDialog>(sketch, "saveFileDialog").FileName = path;
        // Accepting the dialog with this file name is what Save As does.
        Surface.Call(sketch, "saveFileDialog_FileOk", null, new CancelEventArgs());

        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        Assert.Equal("sketch", doc.DocumentElement.Name);
        Assert.Equal(SketchId, doc.DocumentElement.GetAttribute("id"));
        Assert.Equal("himetric", doc.DocumentElement.GetAttribute("units"));
        // The sketch element carries a dpi child with an x attribute.
        Assert.NotNull(doc.SelectSingleNode("sketch/dpi[@x]"));
        Assert.Equal("SketchML - mine.xml", sketch.Text);
        Assert.True(Surface.Get<MenuItem>(sketch, "saveMenuItem").Enabled);
        Assert.False(Saver.isModified());

        Surface.Drag(Picture, false, Surface.Line(20, 80, 60, 80));
        // Save writes to the file chosen by Save As, without asking again.
        Surface.Click(sketch, "saveMenuItem_Click");
        doc.Load(path);
        // Both strokes are saved, the second one added after the first save.
        Assert.Equal(2, doc.SelectNodes("sketch/shape").Count);
    }

    [Fact]
    public void SaveAsGif_WritesThePictureAndCountsAsSaved()
    {
        string empty = Path.Combine(folder, "empty.gif");
        Surface.Call(sketch, "saveFile", empty);
        // With no ink the GIF is not written, leaving an empty file.
        Assert.Equal(0, new FileInfo(empty).Length);

        string path = Path.Combine(folder, "ink.gif");
        Surface.Drag(Picture, false, Surface.Line(20, 40, 120, 40));
        Surface.Call(sketch, "saveFile", path);

        using (Image picture = Image.FromFile(path))
        {
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif.Guid, picture.RawFormat.Guid);
        }
        // A written GIF counts as a save even though it is not the XML.
        Assert.False(Saver.isModified());

        // A GIF that cannot be written keeps the file dialog open, and the prompt's Yes keeps the sketch
        Surface.Drag(Picture, false, Surface.Line(20, 80, 120, 80));
        // The folder named gone does not exist, so the write fails.
        Surface.Get<SaveFileDialog>(sketch, "saveFileDialog").FileName = Path.Combine(folder, "gone", "ink.gif");
        CancelEventArgs fileOk = new CancelEventArgs();
        Surface.Call(sketch, "saveFileDialog_FileOk", null, fileOk);
        // Setting Cancel keeps the dialog open, and the title still names the last good file.
        Assert.True(fileOk.Cancel);
        Assert.Equal("SketchML - ink.gif", sketch.Text);
        // The prompt opens modally during the next click, so its answer is queued first.
        Surface.Answer<SavePrompt>(prompt => Surface.Click(prompt, DialogResult.Yes));
        Surface.Click(sketch, "clearSketchMenuItem_Click");
        // After Yes the sketch is not cleared: both strokes remain and the saver stays modified.
        Assert.Equal(2, VisibleStrokes());
        Assert.True(Saver.isModified());
    }

    [Fact]
    public void SketchProperties_OkHandsChangesToTheSaverAndCancelKeepsThem()
    {
        Surface.Answer<SketchPropertiesDialogBox>(dialog =>
        {
            Assert.Equal("himetric", Surface.Get<Label>(dialog, "unitsValueLabel").Text);
            // Every field the properties dialog offers is filled in before OK.
            Surface.Get<TextBox>(dialog, "usernameTextBox").Text = "ann";
            Surface.Get<TextBox>(dialog, "sketchIdTextBox").Text = "sketch-7";
            Surface.Get<TextBox>(dialog, "domainTextBox").Text = "circuits";
            Surface.Get<CheckBox>(dialog, "userStudyCheckBox").Checked = true;
            Surface.Get<TextBox>(dialog, "userStudyNameTextBox").Text = "study A";
            Surface.Click(dialog, DialogResult.OK);
        });
        Surface.Click(sketch, "sketchPropertiesMenuItem_Click");

        Surface.Answer<SketchPropertiesDialogBox>(dialog =>
        {
            // A change made and then cancelled must not reach the saver.
            Surface.Get<TextBox>(dialog, "domainTextBox").Text = "music";
            Surface.Click(dialog, DialogResult.Cancel);
        });
        Surface.Click(sketch, "sketchPropertiesMenuItem_Click");
        Surface.Drag(Picture, false, Surface.Line(20, 40, 60, 40));

        XmlElement root = SaveXml();
        Assert.Equal("sketch-7", root.GetAttribute("id"));
        // The domain set before the Cancel survives.
        Assert.Equal("circuits", root.GetAttribute("domain"));
        Assert.Equal("study A", root.GetAttribute("study"));
        // The username set in the dialog becomes the author of later strokes.
        Assert.Equal("ann", ((XmlElement)root.SelectSingleNode("shape")).GetAttribute("author"));
    }

    [Fact]
    public void ClearSketch_AsksFirstThenStartsANewSketch()
    {
        string first = SketchId;
        // With nothing drawn the clear asks nothing and starts a new sketch at once.
        Surface.Click(sketch, "clearSketchMenuItem_Click");
        string second = SketchId;
        Assert.NotEqual(first, second);

        Surface.Drag(Picture, false, Surface.Line(20, 40, 60, 40));
        // With a stroke drawn the clear prompts; Cancel leaves the sketch, its id and its stroke
        // untouched.
        Surface.Answer<SavePrompt>(prompt => Surface.Click(prompt, DialogResult.Cancel));
        Surface.Click(sketch, "clearSketchMenuItem_Click");
        Assert.Equal(second, SketchId);
        Assert.Equal(1, VisibleStrokes());

        // A colour and the erase tool are picked so the clear can be seen to reset them.
        Pick("penColor3");
        Surface.Click(sketch, "eraseButton_Click");
        Surface.Answer<SavePrompt>(prompt => Surface.Click(prompt, DialogResult.No));
        // No discards the sketch: a new id, no ink, the black pen, Ink mode and no pending change.
        Surface.Click(sketch, "clearSketchMenuItem_Click");
        Assert.NotEqual(second, SketchId);
        Assert.Equal(0, VisibleStrokes());
        Assert.Equal(Color.Black, Picture.DefaultDrawingAttributes.Color);
        Assert.Equal(InkOverlayEditingMode.Ink, Picture.EditingMode);
        Assert.False(Saver.isModified());
    }

    [Fact]
    public void ClearSketch_YesSavesToTheKnownFileFirst()
    {
        string path = Path.Combine(folder, "kept.xml");
        // Save As first, so the sketch has a known file.
        Surface.Get<SaveFileDialog>(sketch, "saveFileDialog").FileName = path;
        Surface.Call(sketch, "saveFileDialog_FileOk", null, new CancelEventArgs());
        Surface.Drag(Picture, false, Surface.Line(20, 40, 60, 40));

        Surface.Answer<SavePrompt>(prompt => Surface.Click(prompt, DialogResult.Yes));
        // Yes writes the one stroke to that file before the sketch is cleared.
        Surface.Click(sketch, "clearSketchMenuItem_Click");

        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        Assert.Equal(1, doc.SelectNodes("sketch/shape").Count);
        Assert.Equal(0, VisibleStrokes());
    }

    [Fact]
    public void Exit_CancelAtThePromptKeepsTheWindowOpen()
    {
        Surface.Drag(Picture, false, Surface.Line(20, 40, 60, 40));
        Surface.Answer<SavePrompt>(prompt => Surface.Click(prompt, DialogResult.Cancel));
        // Cancel at the closing prompt stops the close, so the window stays open and shown.
        sketch.Close();
        Assert.False(sketch.IsDisposed);
        Assert.True(sketch.Visible);

        // File > Exit answered No asks once, then closes the window.
        int prompts = 0;
        Action<SavePrompt> no = prompt =>
        {
            prompts++;
            Surface.Click(prompt, DialogResult.No);
        };
        // Two answers are queued for No so that a second prompt, if one came, would also be
        // answered.
        Timer first = Surface.Answer(no), second = Surface.Answer(no);
        Surface.Click(sketch, "exitMenuItem_Click");
        // The unused answer is stopped so it cannot reach a later dialog.
        first.Dispose();
        second.Dispose();
        Assert.True(sketch.IsDisposed);
        // Only one prompt is shown before the window closes.
        Assert.Equal(1, prompts);
    }

    [Fact]
    public void About_ShowsTheAboutBoxClosedWithOk()
    {
        bool shown = false;
        Surface.Answer<AboutBox>(box =>
        {
            shown = box.Text.Contains("SketchML");
            Surface.Click(box, DialogResult.OK);
        });
        Surface.Click(sketch, "aboutMenuItem_Click");
        Assert.True(shown);
    }

    [Fact]
    public void RemoteStroke_IsDrawnThenErasedAndDisconnectCloses()
    {
        string[] pointIds = { "p1", "p2", "p3" };
        for (int i = 0; i < pointIds.Length; i++)
        {
            // Remote points are received before the stroke that names them: x 500, 1000 and 1500
            // at y 800, with times 1000, 1010 and 1020.
            sketch.newStrokePoint("s1", pointIds[i], new SketchPoint(500 + 500 * i, 800, 1000 + 10 * i));
        }
        sketch.newStroke("Stroke", "s1", Color.FromArgb(200, Color.Green), 90, 1, "Rectangle", "CopyPen", new System.Collections.ArrayList(pointIds));

        Assert.Equal(1, VisibleStrokes());
        Stroke stroke = Picture.Ink.Strokes[0];
        Assert.Equal(3, stroke.PacketCount);
        // The third packet is p3 at (1500, 800).
        Assert.Equal(new Point(1500, 800), stroke.GetPoint(2));
        Assert.Equal(Color.Green.ToArgb(), Color.FromArgb(255, stroke.DrawingAttributes.Color).ToArgb());
        // The colour's alpha of 200 becomes a transparency of 255 − 200 = 55.
        Assert.Equal(55, stroke.DrawingAttributes.Transparency);
        Assert.Equal(90, stroke.DrawingAttributes.Width);
        Assert.Equal(PenTip.Rectangle, stroke.DrawingAttributes.PenTip);

        sketch.eraseStroke("s1");
        // The repaint removes any stale copy, so the count needs no deleteOldInk.
        Picture.Refresh();
        Assert.Equal(0, Picture.Ink.Strokes.Count);

        // A disconnect closes and disposes the window.
        sketch.disconnect();
        Assert.True(sketch.IsDisposed);
        // The quit that ends the program here would end the next test's dialogs
        Application.DoEvents();
    }
}
