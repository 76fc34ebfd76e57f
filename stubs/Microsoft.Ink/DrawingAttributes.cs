// Stand-in for the Tablet PC ink library (Microsoft.Ink): drawing attributes, packet
// properties, the tablet (the mouse) and the cursor, with only the members SketchML calls.
using System;
using System.Collections;
using System.Drawing;

namespace Microsoft.Ink
{
    public enum PenTip { Ball, Rectangle }

    public enum RasterOperation { CopyPen, MaskPen }

    public enum PersistenceFormat { Gif }

    public enum CompressionMode { Maximum }

    public enum ExtractFlags { RemoveFromOriginal }

    public enum InkOverlayEditingMode { Ink, Delete }

    public enum InkOverlayEraserMode { PointErase }

    /// <summary>
    /// How a stroke is drawn; Width and Height are in ink space (HIMETRIC, 0.01 mm).
    /// </summary>
    public class DrawingAttributes
    {
        public Color Color = Color.Black;
        public float Width = 53;
        public float Height = 1;
        public PenTip PenTip = PenTip.Ball;
        public RasterOperation RasterOperation = RasterOperation.CopyPen;
        /// <summary>
        /// 0 is opaque, 255 fully transparent.
        /// </summary>
        public int Transparency = 0;
        public bool AntiAliased = true;
        public bool FitToCurve = false;
        public bool IgnorePressure = false;

        public DrawingAttributes Clone()
        {
            return (DrawingAttributes)MemberwiseClone();
        }
    }

    /// <summary>
    /// The kinds of value a packet can hold.
    /// </summary>
    public sealed class PacketProperty
    {
        public static readonly Guid X = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0001");
        public static readonly Guid Y = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0002");
        public static readonly Guid Z = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0003");
        public static readonly Guid PacketStatus = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0004");
        public static readonly Guid TimerTick = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0005");
        public static readonly Guid SerialNumber = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0006");
        public static readonly Guid NormalPressure = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0007");
        public static readonly Guid TangentPressure = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0008");
        public static readonly Guid ButtonPressure = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0009");
        public static readonly Guid XTiltOrientation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a000a");
        public static readonly Guid YTiltOrientation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a000b");
        public static readonly Guid AzimuthOrientation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a000c");
        public static readonly Guid AltitudeOrientation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a000d");
        public static readonly Guid TwistOrientation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a000e");
        public static readonly Guid PitchRotation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a000f");
        public static readonly Guid RollRotation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0010");
        public static readonly Guid YawRotation = new Guid("5a1c0001-7e3b-4c2a-9d41-0b6f2e8a0011");

        private PacketProperty()
        {
        }
    }

    public class TabletPropertyMetrics
    {
        public int Maximum;
    }

    public class TabletPropertyDescription
    {
        private Guid m_packetPropertyId;

        public TabletPropertyDescription(Guid packetPropertyId, TabletPropertyMetrics tabletPropertyMetrics)
        {
            m_packetPropertyId = packetPropertyId;
        }

        internal Guid PacketPropertyId
        {
            get { return m_packetPropertyId; }
        }
    }

    /// <summary>
    /// The layout of a packet: one value for each description, in this order.
    /// </summary>
    public class TabletPropertyDescriptionCollection : CollectionBase
    {
        public int Add(TabletPropertyDescription value)
        {
            return List.Add(value);
        }

        internal Guid[] GetPacketPropertyIds()
        {
            Guid[] ids = new Guid[Count];
            for (int i = 0; i < Count; i++)
            {
                ids[i] = ((TabletPropertyDescription)List[i]).PacketPropertyId;
            }
            return ids;
        }
    }

    /// <summary>
    /// The one tablet here is the mouse: it reports X, Y and the time since the press.
    /// </summary>
    public class Tablet
    {
        public bool IsPacketPropertySupported(Guid id)
        {
            return id == PacketProperty.X || id == PacketProperty.Y || id == PacketProperty.TimerTick;
        }
    }

    public class Tablets
    {
        private Tablet m_defaultTablet = new Tablet();

        public Tablet DefaultTablet
        {
            get { return m_defaultTablet; }
        }
    }

    /// <summary>
    /// The pen over the surface; Inverted is the pen turned over to its eraser end (Shift held).
    /// </summary>
    public class Cursor
    {
        private bool m_inverted;

        internal Cursor(bool inverted)
        {
            m_inverted = inverted;
        }

        public bool Inverted
        {
            get { return m_inverted; }
        }
    }
}
