// Stand-in for the Tablet PC ink library (Microsoft.Ink): the InkPicture control, its events and
// the Renderer, with only the members SketchML calls. The mouse stands in for the pen: a drag
// with the left button is a stroke, a move with no button is the pen in the air, and Shift held
// is the pen turned over to its eraser end.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Microsoft.Ink
{
    public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);
    public delegate void InkCollectorCursorDownEventHandler(object sender, InkCollectorCursorDownEventArgs e);
    public delegate void InkCollectorNewPacketsEventHandler(object sender, InkCollectorNewPacketsEventArgs e);
    public delegate void InkCollectorNewInAirPacketsEventHandler(object sender, InkCollectorNewInAirPacketsEventArgs e);

    /// <summary>
    /// A stroke was finished; a handler that sets Cancel takes it out of the Ink.
    /// </summary>
    public class InkCollectorStrokeEventArgs : CancelEventArgs
    {
        private Cursor m_cursor;
        private Stroke m_stroke;

        internal InkCollectorStrokeEventArgs(Cursor cursor, Stroke stroke)
        {
            m_cursor = cursor;
            m_stroke = stroke;
        }

        public Cursor Cursor
        {
            get { return m_cursor; }
        }

        public Stroke Stroke
        {
            get { return m_stroke; }
        }
    }

    public class InkCollectorCursorDownEventArgs : EventArgs
    {
        private Cursor m_cursor;
        private Stroke m_stroke;

        internal InkCollectorCursorDownEventArgs(Cursor cursor, Stroke stroke)
        {
            m_cursor = cursor;
            m_stroke = stroke;
        }

        public Cursor Cursor
        {
            get { return m_cursor; }
        }

        public Stroke Stroke
        {
            get { return m_stroke; }
        }
    }

    /// <summary>
    /// Packets added to the stroke being collected, PacketCount of them in one flat array.
    /// </summary>
    public class InkCollectorNewPacketsEventArgs : EventArgs
    {
        private Cursor m_cursor;
        private Stroke m_stroke;
        private int m_packetCount;
        private int[] m_packetData;

        internal InkCollectorNewPacketsEventArgs(Cursor cursor, Stroke stroke, int packetCount, int[] packetData)
        {
            m_cursor = cursor;
            m_stroke = stroke;
            m_packetCount = packetCount;
            m_packetData = packetData;
        }

        public Cursor Cursor
        {
            get { return m_cursor; }
        }

        public Stroke Stroke
        {
            get { return m_stroke; }
        }

        public int PacketCount
        {
            get { return m_packetCount; }
        }

        public int[] PacketData
        {
            get { return m_packetData; }
        }
    }

    public class InkCollectorNewInAirPacketsEventArgs : EventArgs
    {
        private Cursor m_cursor;

        internal InkCollectorNewInAirPacketsEventArgs(Cursor cursor)
        {
            m_cursor = cursor;
        }

        public Cursor Cursor
        {
            get { return m_cursor; }
        }
    }

    /// <summary>
    /// Draws a stroke through its points in its colour, with its width turned from ink space
    /// into pixels.
    /// </summary>
    public class Renderer
    {
        /// <summary>
        /// Draw here joins the points with straight lines and leaves out FitToCurve, Height,
        /// IgnorePressure and RasterOperation. The real Renderer smooths the line into curves under
        /// FitToCurve, and it also applies the raster operation.
        /// </summary>
        public void Draw(Graphics g, Stroke stroke)
        {
            DrawingAttributes da = stroke.DrawingAttributes;
            Point[] points = stroke.GetPoints();
            if (points.Length == 0)
            {
                return;
            }
            PointF[] pixels = new PointF[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                pixels[i] = new PointF(ToPixels(points[i].X, g.DpiX), ToPixels(points[i].Y, g.DpiY));
            }
            float width = Math.Max(1, ToPixels(da.Width, g.DpiX));
            Color color = Color.FromArgb(255 - da.Transparency, da.Color.R, da.Color.G, da.Color.B);
            bool ball = (da.PenTip == PenTip.Ball);

            g.SmoothingMode = da.AntiAliased ? SmoothingMode.AntiAlias : SmoothingMode.None;
            if (pixels.Length == 1)
            {
                RectangleF dot = new RectangleF(pixels[0].X - width / 2, pixels[0].Y - width / 2, width, width);
                using (Brush brush = new SolidBrush(color))
                {
                    if (ball)
                    {
                        g.FillEllipse(brush, dot);
                    }
                    else
                    {
                        g.FillRectangle(brush, dot);
                    }
                }
                return;
            }
            using (Pen pen = new Pen(color, width))
            {
                pen.StartCap = pen.EndCap = ball ? LineCap.Round : LineCap.Square;
                pen.LineJoin = ball ? LineJoin.Round : LineJoin.Miter;
                g.DrawLines(pen, pixels);
            }
        }

        internal float ToPixels(float inkSpace, float dpi)
        {
            return inkSpace * dpi / 2540f;
        }
    }

    /// <summary>
    /// A picture box that collects ink from the mouse.
    /// </summary>
    public class InkPicture : PictureBox
    {
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONUP = 0x0202;
        private const int MK_SHIFT = 0x0004;

        private Ink m_ink = new Ink();
        private bool m_inkEnabled = false;
        private DrawingAttributes m_defaultDrawingAttributes = new DrawingAttributes();
        /// <summary>
        /// The real control's default packet description also holds NormalPressure. Here it starts
        /// with X and Y only.
        /// </summary>
        private Guid[] m_desiredPacketDescription = new Guid[] { PacketProperty.X, PacketProperty.Y };
        private bool m_autoRedraw = true;
        private InkOverlayEditingMode m_editingMode = InkOverlayEditingMode.Ink;
        private InkOverlayEraserMode m_eraserMode = InkOverlayEraserMode.PointErase;
        private int m_eraserWidth = 400;
        private int m_marginX = 0;
        private int m_marginY = 0;
        private Renderer m_renderer = new Renderer();

        private bool m_shiftHeld = false;
        private Stroke m_collectedStroke = null;
        private Cursor m_collectingCursor = null;
        private bool m_erasing = false;
        private int m_pressTime = 0;

        public event InkCollectorStrokeEventHandler Stroke;
        public event InkCollectorCursorDownEventHandler CursorDown;
        public event InkCollectorNewPacketsEventHandler NewPackets;
        public event InkCollectorNewInAirPacketsEventHandler NewInAirPackets;

        public Ink Ink
        {
            get { return m_ink; }
            set { m_ink = value; }
        }

        public bool InkEnabled
        {
            get { return m_inkEnabled; }
            set { m_inkEnabled = value; }
        }

        public bool CollectingInk
        {
            get { return m_collectedStroke != null; }
        }

        public DrawingAttributes DefaultDrawingAttributes
        {
            get { return m_defaultDrawingAttributes; }
        }

        public Guid[] DesiredPacketDescription
        {
            get { return m_desiredPacketDescription; }
            set { m_desiredPacketDescription = value; }
        }

        public bool AutoRedraw
        {
            get { return m_autoRedraw; }
            set { m_autoRedraw = value; }
        }

        public InkOverlayEditingMode EditingMode
        {
            get { return m_editingMode; }
            set { m_editingMode = value; }
        }

        /// <summary>
        /// Nothing in this control reads EraserMode: in Delete mode each packet goes to
        /// Ink.ErasePoints with no mode passed, whatever is set here. The real control deletes
        /// whole strokes under StrokeErase.
        /// </summary>
        public InkOverlayEraserMode EraserMode
        {
            get { return m_eraserMode; }
            set { m_eraserMode = value; }
        }

        /// <summary>
        /// The eraser's width in ink space.
        /// </summary>
        public int EraserWidth
        {
            get { return m_eraserWidth; }
            set { m_eraserWidth = value; }
        }

        /// <summary>
        /// MarginX and MarginY are only stored here, and the mouse position is mapped to ink space
        /// without them. The real control uses its margins when it maps tablet input to the window.
        /// </summary>
        public int MarginX
        {
            get { return m_marginX; }
            set { m_marginX = value; }
        }

        public int MarginY
        {
            get { return m_marginY; }
            set { m_marginY = value; }
        }

        public Renderer Renderer
        {
            get { return m_renderer; }
        }

        /// <summary>
        /// The mouse is the only tablet, so ink always comes from it.
        /// </summary>
        public void SetSingleTabletIntegratedMode(Tablet tablet)
        {
        }

        protected virtual void OnStroke(InkCollectorStrokeEventArgs e)
        {
            if (Stroke != null)
            {
                Stroke(this, e);
            }
        }

        protected virtual void OnCursorDown(InkCollectorCursorDownEventArgs e)
        {
            if (CursorDown != null)
            {
                CursorDown(this, e);
            }
        }

        protected virtual void OnNewPackets(InkCollectorNewPacketsEventArgs e)
        {
            if (NewPackets != null)
            {
                NewPackets(this, e);
            }
        }

        protected virtual void OnNewInAirPackets(InkCollectorNewInAirPacketsEventArgs e)
        {
            if (NewInAirPackets != null)
            {
                NewInAirPackets(this, e);
            }
        }

        /// <summary>
        /// Mouse messages carry the keys held with them: Shift is the pen turned over.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg >= WM_MOUSEMOVE && m.Msg <= WM_LBUTTONUP)
            {
                m_shiftHeld = ((m.WParam.ToInt64() & MK_SHIFT) != 0);
            }
            base.WndProc(ref m);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!m_inkEnabled || CollectingInk || e.Button != MouseButtons.Left)
            {
                return;
            }
            m_collectingCursor = new Cursor(m_shiftHeld);
            m_erasing = (m_editingMode == InkOverlayEditingMode.Delete);
            m_pressTime = Environment.TickCount;

            DrawingAttributes da = m_defaultDrawingAttributes.Clone();
            if (m_erasing)
            {
                // The eraser's own stroke is not seen.
                da.Transparency = 255;
            }
            m_collectedStroke = m_ink.AddStroke(m_desiredPacketDescription, new int[0], da);
            OnCursorDown(new InkCollectorCursorDownEventArgs(m_collectingCursor, m_collectedStroke));
            AddPacket(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (CollectingInk)
            {
                AddPacket(e.Location);
            }
            else if (m_inkEnabled && e.Button == MouseButtons.None)
            {
                OnNewInAirPackets(new InkCollectorNewInAirPacketsEventArgs(new Cursor(m_shiftHeld)));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!CollectingInk || e.Button != MouseButtons.Left)
            {
                return;
            }
            Microsoft.Ink.Stroke stroke = m_collectedStroke;
            m_collectedStroke = null;

            InkCollectorStrokeEventArgs args = new InkCollectorStrokeEventArgs(m_collectingCursor, stroke);
            OnStroke(args);
            if (args.Cancel || m_erasing)
            {
                m_ink.DeleteStroke(stroke);
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_autoRedraw)
            {
                foreach (Microsoft.Ink.Stroke stroke in m_ink.Strokes)
                {
                    m_renderer.Draw(e.Graphics, stroke);
                }
            }
        }

        /// <summary>
        /// Adds one packet at a mouse position in pixels to the stroke being collected; in delete
        /// mode the eraser then removes the ink around it.
        /// </summary>
        private void AddPacket(Point position)
        {
            Point inkPoint;
            using (Graphics graphics = CreateGraphics())
            {
                inkPoint = new Point((int)Math.Round(position.X * 2540f / graphics.DpiX), (int)Math.Round(position.Y * 2540f / graphics.DpiY));
            }
            // Here only X, Y and TimerTick get values, and every other property in the description
            // is left 0. The real collector fills each property in from what the device reports.
            int[] packet = new int[m_collectedStroke.PacketSize];
            for (int i = 0; i < packet.Length; i++)
            {
                Guid property = m_collectedStroke.PacketDescription[i];
                if (property == PacketProperty.X)
                {
                    packet[i] = inkPoint.X;
                }
                else if (property == PacketProperty.Y)
                {
                    packet[i] = inkPoint.Y;
                }
                else if (property == PacketProperty.TimerTick)
                {
                    packet[i] = Environment.TickCount - m_pressTime;
                }
            }
            m_collectedStroke.AddPacket(packet);
            OnNewPackets(new InkCollectorNewPacketsEventArgs(m_collectingCursor, m_collectedStroke, 1, packet));
            if (m_erasing)
            {
                m_ink.ErasePoints(inkPoint, m_eraserWidth / 2f, m_collectedStroke);
            }
            Invalidate();
        }
    }
}
