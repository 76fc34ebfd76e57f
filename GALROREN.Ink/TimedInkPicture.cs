/*
 * A pen-input picture control that records timing and stroke-type data on every stroke and lets
 * the inverted end of the pen erase ink. OnCursorDown stores a start time on the new stroke and
 * sets a flag that OnStroke requires and then clears, so the two calls must come in pairs. While
 * erasing, the NewPackets handler hit-tests each packet point and moves hit strokes out of the
 * live Ink into a separate erased-ink collection. WriteInk saves the live ink together with the
 * erased strokes made transparent, and LoadInk splits them apart again by their stroke-type
 * property.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Ink;

namespace GALROREN.Ink
{
  public class TimedInkPicture : InkPicture
  {
    /// <summary>
    /// Only stored as metadata on each finished stroke; nothing here uses it to control sampling.
    /// </summary>
    private const float SAMPLE_RATE = 120;

    /// <summary>
    /// These offsets assume X and Y come first in each packet, which holds because SetTablet lists
    /// them first in the packet description it builds.
    /// </summary>
    private const int XPacketIndex = 0;
    private const int YPacketIndex = 1;
    /// <summary>
    /// Radius for Ink.HitTest, in ink-space units, around each eraser point.
    /// </summary>
    private const float HitTestRadius = 30.0f;

    public static readonly Guid oldStartTimeGuid = new Guid("{7D80A025-5F48-48be-9067-476801AA9B84}");
    public static readonly Guid oldTimeStampsGuid = new Guid("{B53F9D43-E106-428c-B31A-15A880CF8C12}");

    /// <summary>
    /// Keys for stroke extended properties: the start time set on cursor down, the sample rate and
    /// the StrokeTypes value set when the stroke finishes.
    /// </summary>
    public static readonly Guid startTimeGuid = new Guid("{65DA9A8E-5088-486c-95AD-899E6BAC6E36}");
    public static readonly Guid sampleRateGuid = new Guid("{4111B5C5-CD95-47bf-861E-0D88FCF7D2C3}");
    public static readonly Guid strokeTypeGuid = new Guid("{3DF90000-598C-4af6-B422-F7CB73959DFA}");

    private int m_strokeCounter = 0;

    /// <summary>
    /// Holds strokes removed by the eraser and the eraser's own strokes, so they stay out of the
    /// drawn Ink but can still be saved.
    /// </summary>
    private Microsoft.Ink.Ink m_erasedInk;
    private Tablet m_tablet;

    /// <summary>
    /// Set by OnCursorDown and cleared by OnStroke, so each stroke must have its own start time.
    /// </summary>
    private bool m_isStartValid = false;
    private bool m_allowErase = false;

    public TimedInkPicture()
    {
      this.InitializeComponent();

      // Binds collection to the default tablet and limits the packet description to what that
      // tablet supports.
      this.SetTablet((new Tablets()).DefaultTablet);

      this.DefaultInkProperties();

      this.m_erasedInk = new Microsoft.Ink.Ink();

      this.Stroke += new InkCollectorStrokeEventHandler(TimedInkPicture_Stroke);
      this.CursorDown += new InkCollectorCursorDownEventHandler(TimedInkPicture_CursorDown);
    }

    public bool IsInkEmpty()
    {
      return (this.Ink.Strokes.Count <= 0);
    }

    /// <summary>
    /// Returns false and writes nothing when the live ink is empty, even if erased strokes exist.
    /// </summary>
    public bool WriteInk(Stream theStream, PersistenceFormat format)
    {
      // Exit if there are no strokes
      if (this.Ink.Strokes.Count <= 0)
      {
        return false;
      }

      // Erased strokes are made fully transparent and merged into a copy of the ink that is
      // saved, so they persist without being drawn and the live Ink stays as it is.
      Microsoft.Ink.Ink inkToSave = this.Ink.Clone();
      if (this.m_erasedInk.Strokes.Count > 0)
      {
        // The transparency is applied to the strokes in m_erasedInk themselves, not just to the
        // saved copies.
        DrawingAttributes attrs = new DrawingAttributes();

        attrs.Transparency = 255;
        this.m_erasedInk.Strokes.ModifyDrawingAttributes(attrs);
        // Passing the strokes' own bounding box as the target rectangle keeps their size and
        // position unchanged.
        inkToSave.AddStrokesAtRectangle(this.m_erasedInk.Strokes, this.m_erasedInk.Strokes.GetBoundingBox());
      }

      // Save and write to the stream
      byte[] savedInk = inkToSave.Save(format, CompressionMode.Maximum);
      theStream.Write(savedInk, 0, savedInk.Length);

      return true;
    }

    public void LoadInk(Stream theStream)
    {
      // Load from the stream
      byte[] oldInk = new byte[theStream.Length];
      // Reads Length bytes starting from the stream's current position.
      theStream.Read(oldInk, 0, (int)theStream.Length);

      Microsoft.Ink.Ink newInk = new Microsoft.Ink.Ink();
      newInk.Load(oldInk);

      // Disable ink before setting the ink to avoid 
      // runtime problems with partial point packets.
      this.InkEnabled = false;

      this.Ink = newInk;

      // Strokes tagged Deletion or DeletedInk are gathered here; strokes without a type property
      // stay as live ink.
      Strokes deletedStrokes = this.Ink.CreateStrokes();

      // Find the strokes that have been erased
      foreach (Stroke stroke in this.Ink.Strokes)
      {
        if (stroke.ExtendedProperties.DoesPropertyExist(strokeTypeGuid))
        {
          object obj = stroke.ExtendedProperties[strokeTypeGuid].Data;

          if ((StrokeTypes)obj != StrokeTypes.Ink)
          {
            deletedStrokes.Add(stroke);
          }
        }
      }

      // Add the erased strokes to erasedInk and remove them from the ink
      this.m_erasedInk = this.Ink.ExtractStrokes(deletedStrokes, ExtractFlags.RemoveFromOriginal);

      // Enable ink
      this.InkEnabled = true;

      this.Invalidate();
    }

    /// <summary>
    /// Collection is disabled while both the live and erased ink are cleared, then enabled again.
    /// </summary>
    public void ResetInk()
    {
      this.InkEnabled = false;

      this.m_erasedInk.DeleteStrokes();
      this.Ink.DeleteStrokes();
      this.Invalidate();

      this.InkEnabled = true;
    }

    /// <summary>
    /// Erasing also needs an inverted cursor; see IsErasing.
    /// </summary>
    public bool AllowErase
    {
      get { return this.m_allowErase; }
      set { this.m_allowErase = value; }
    }

    /// <summary>
    /// Returns false, leaving the ink as it is, when the clipboard holds nothing the Ink can paste.
    /// </summary>
    public bool PasteInk()
    {
      if (this.Ink.CanPaste())
      {
        this.Ink.ClipboardPaste();
        this.Invalidate();

        return true;
      }

      return false;
    }

    /// <summary>
    /// Throws if no cursor-down came before this stroke. Eraser strokes are tagged Deletion, copied
    /// into the erased ink and cancelled so they never join the live Ink; other strokes are tagged
    /// Ink.
    /// </summary>
    protected override void OnStroke(InkCollectorStrokeEventArgs e)
    {
      if (!this.m_isStartValid)
      {
        throw new ApplicationException("Invalid State: Stroke fired but there is no start time");
      }

      // Add sample rate to stroke
      e.Stroke.ExtendedProperties.Add(sampleRateGuid, SAMPLE_RATE);

      // Clearing the flag here makes a second Stroke event without a new cursor-down throw.
      this.m_isStartValid = false;

      if (this.IsErasing(e.Cursor))
      {
        e.Stroke.ExtendedProperties.Add(strokeTypeGuid, StrokeTypes.Deletion);

        // Cancel the stroke so that it is not added to the ink collection
        Strokes tempStroke = e.Stroke.Ink.CreateStrokes();
        tempStroke.Add(e.Stroke);
        this.m_erasedInk.AddStrokesAtRectangle(tempStroke, e.Stroke.GetBoundingBox());

        e.Cancel = true;
      }
      else
      {
        e.Stroke.ExtendedProperties.Add(strokeTypeGuid, StrokeTypes.Ink);
      }

      base.OnStroke(e);
    }
    
    private void TimedInkPicture_Stroke(object sender, InkCollectorStrokeEventArgs e)
    {
      
    }

    private void TimedInkPicture_CursorDown(object sender, InkCollectorCursorDownEventArgs e)
    {
      
    }

    private void DefaultInkProperties()
    {
      this.DefaultDrawingAttributes.FitToCurve = false;
      this.DefaultDrawingAttributes.AntiAliased = true;
      this.DefaultDrawingAttributes.Color = Color.Blue;
      // Pressure is kept so pen pressure can vary the drawn line.
      this.DefaultDrawingAttributes.IgnorePressure = false;
      this.DefaultDrawingAttributes.PenTip = PenTip.Ball;
      this.DefaultDrawingAttributes.RasterOperation = RasterOperation.CopyPen;
      this.DefaultDrawingAttributes.Transparency = 0;
      this.DefaultDrawingAttributes.Width = 53;
      this.DefaultDrawingAttributes.Height = 1;
    }
    
    /// <summary>
    /// Ink must be disabled while the tablet mode and packet description change. Properties the
    /// tablet does not report as supported are dropped, so only available packet data is requested.
    /// </summary>
    private void SetTablet(Tablet tablet)
    {
      this.m_tablet = tablet;

      // Need to disable ink to change the tablet
      this.InkEnabled = false;
      this.SetSingleTabletIntegratedMode(this.m_tablet);
    
      Guid[] desiredPacketDescription = new Guid[]
      {
        PacketProperty.X,                 // PACKET_X
        PacketProperty.Y,                 // PACKET_Y
        PacketProperty.PacketStatus,      // PACKET_STATUS
        PacketProperty.AltitudeOrientation, // TABLET_ALTITUDE
        PacketProperty.AzimuthOrientation,  // TABLET_AZIMUTH
        PacketProperty.ButtonPressure,      // PACKET_BUTTON_PRESSURE
        PacketProperty.NormalPressure,      // PACKET_PRESSURE
        PacketProperty.PitchRotation,       // PACKET_ROTATION_PITCH
        PacketProperty.RollRotation,        // PACKET_ROTATION_ROLL
        PacketProperty.SerialNumber,        // PACKET_SERIAL_NUMBER
        PacketProperty.TangentPressure,     // PACKET_TANGENT_PRESSURE
        PacketProperty.TimerTick,           // PACKET_TIMER_TICK
        PacketProperty.TwistOrientation,    // TABLET_TWIST
        PacketProperty.XTiltOrientation,    // TABLET_XTILT
        PacketProperty.YawRotation,         // PACKET_ROTATION_YAW
        PacketProperty.YTiltOrientation,    // TABLET_YTILT
        PacketProperty.Z                    // PACKET_Z
      };

      ArrayList acceptedPackets = new ArrayList();

      for (int i = 0; i < desiredPacketDescription.Length; i++)
      {
        if (this.m_tablet.IsPacketPropertySupported(desiredPacketDescription[i]))
        {
          acceptedPackets.Add(desiredPacketDescription[i]);
        }
      }

      // Converts the list back to the Guid array the collector expects.
      this.DesiredPacketDescription = (Guid[])acceptedPackets.ToArray(typeof(Guid));

      this.InkEnabled = true;
    }

    private void InitializeComponent()
    {
      this.NewPackets += new InkCollectorNewPacketsEventHandler(TimedInkPicture_NewPackets);
    }
    
    /// <summary>
    /// An eraser stroke is made fully transparent so it is not seen while being drawn. The start
    /// time and flag are set before the base call raises the event.
    /// </summary>
    protected override void OnCursorDown(InkCollectorCursorDownEventArgs e)
    {
      if (IsErasing(e.Cursor))
      {
        e.Stroke.DrawingAttributes.Transparency = 255;
      }

      // Calculate starting timestamp
      e.Stroke.ExtendedProperties.Add(startTimeGuid, StrokeTimer.startStroke());
      this.m_isStartValid = true;
      this.m_strokeCounter++;

      base.OnCursorDown(e);
    }
    
    /// <summary>
    /// PacketData is one flat array holding PacketCount packets of PacketSize values each. With a
    /// PacketSize of 5, packet 2 has X at index 10 and Y at index 11. Every packet point runs its
    /// own erase pass.
    /// </summary>
    private void TimedInkPicture_NewPackets(object sender, InkCollectorNewPacketsEventArgs e)
    {
      if (IsErasing(e.Cursor))
      {
        int stylusDataSize = e.Stroke.PacketSize;
        Point erasePt = Point.Empty;

        for (int i = 0; i < e.PacketCount; i++)
        {
          erasePt.X = e.PacketData[i * stylusDataSize + XPacketIndex];
          erasePt.Y = e.PacketData[i * stylusDataSize + YPacketIndex];

          this.EraseStrokes(erasePt, e.Stroke);
        }
      }
    }

    /// <summary>
    /// Strokes within HitTestRadius of the point are tagged DeletedInk, copied into the erased ink,
    /// deleted from the live Ink, and then the control repaints.
    /// </summary>
    private void EraseStrokes(Point pt, Stroke currentStroke)
    {
      Strokes hitStrokes = this.Ink.HitTest(pt, HitTestRadius);

      // Remove the current working stroke from the array
      if ((currentStroke != null) && (hitStrokes.Contains(currentStroke)))
      {
        hitStrokes.Remove(currentStroke);
      }

      // Mark erased strokes
      if (hitStrokes.Count > 0)
      {
        // Mark strokes as erased
        foreach (Stroke stroke in hitStrokes)
        {
          stroke.ExtendedProperties.Add(strokeTypeGuid, StrokeTypes.DeletedInk);
        }

        // Add them to erased ink
        this.m_erasedInk.AddStrokesAtRectangle(hitStrokes, hitStrokes.GetBoundingBox());

        // Remove erased ink from real ink
        this.Ink.DeleteStrokes(hitStrokes);

        this.Refresh();
      }
    }

    /// <summary>
    /// True only when erasing is allowed and the pen is inverted, that is, its eraser end is in
    /// use.
    /// </summary>
    protected bool IsErasing(Microsoft.Ink.Cursor cursor)
    {
      return ((this.AllowErase) && (cursor.Inverted == true));
    }
  }

  /// <summary>
  /// Values stored under strokeTypeGuid; LoadInk treats any value other than Ink as erased.
  /// </summary>
  public enum StrokeTypes
  {
    Ink = 0,
    Deletion = 1,
    DeletedInk = 2
  }
}
