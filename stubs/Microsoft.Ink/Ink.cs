// Stand-in for the Tablet PC ink library (Microsoft.Ink): the Ink, which owns its strokes, with
// only the members SketchML calls. Coordinates are ink space, HIMETRIC (0.01 mm).
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Ink
{
    public class Ink
    {
        /// <summary>
        /// The clipboard format that holds ink, as the bytes Save gives.
        /// </summary>
        internal const string ClipboardFormat = "Ink Serialized Format";

        private ArrayList m_strokes = new ArrayList();
        private int m_nextId = 1;

        /// <summary>
        /// The strokes live now; a new collection each time.
        /// </summary>
        public Strokes Strokes
        {
            get
            {
                lock (m_strokes)
                {
                    return new Strokes(this, m_strokes);
                }
            }
        }

        public Strokes CreateStrokes()
        {
            return new Strokes(this, new Stroke[0]);
        }

        /// <summary>
        /// A stroke whose packets are the flat array, laid out by the description.
        /// </summary>
        public Stroke CreateStroke(int[] packetData, TabletPropertyDescriptionCollection description)
        {
            return AddStroke(description.GetPacketPropertyIds(), (int[])packetData.Clone(), new DrawingAttributes());
        }

        public void DeleteStrokes()
        {
            DeleteStrokes(Strokes);
        }

        public void DeleteStrokes(Strokes strokes)
        {
            foreach (Stroke stroke in strokes)
            {
                DeleteStroke(stroke);
            }
        }

        /// <summary>
        /// A new Ink holding copies of the strokes, which leave this one.
        /// </summary>
        public Ink ExtractStrokes(Strokes strokes, ExtractFlags extractionFlags)
        {
            Ink extracted = new Ink();
            extracted.AddCopies(strokes);
            DeleteStrokes(strokes);
            return extracted;
        }

        /// <summary>
        /// A new Ink holding copies of all the strokes.
        /// </summary>
        public Ink Clone()
        {
            Ink copy = new Ink();
            copy.AddCopies(Strokes);
            return copy;
        }

        /// <summary>
        /// Adds copies of the strokes, moved and scaled so that together they fill the rectangle.
        /// </summary>
        public void AddStrokesAtRectangle(Strokes strokes, Rectangle destinationRectangle)
        {
            Rectangle source = strokes.GetBoundingBox();
            double scaleX = (source.Width > 0) ? (double)destinationRectangle.Width / source.Width : 1;
            double scaleY = (source.Height > 0) ? (double)destinationRectangle.Height / source.Height : 1;
            foreach (Stroke stroke in strokes)
            {
                int[] data = (int[])stroke.PacketData.Clone();
                int xIndex = Array.IndexOf(stroke.PacketDescription, PacketProperty.X);
                int yIndex = Array.IndexOf(stroke.PacketDescription, PacketProperty.Y);
                for (int i = 0; i < data.Length; i += stroke.PacketSize)
                {
                    data[i + xIndex] = destinationRectangle.X + (int)Math.Round((data[i + xIndex] - source.X) * scaleX);
                    data[i + yIndex] = destinationRectangle.Y + (int)Math.Round((data[i + yIndex] - source.Y) * scaleY);
                }
                AddCopy(stroke, data);
            }
        }

        /// <summary>
        /// The strokes whose line passes within the radius of the point.
        /// </summary>
        public Strokes HitTest(Point point, float radius)
        {
            Strokes hit = CreateStrokes();
            foreach (Stroke stroke in Strokes)
            {
                Point[] points = stroke.GetPoints();
                for (int i = 0; i < points.Length; i++)
                {
                    if (DistanceToSegment(point, points[i], points[Math.Min(i + 1, points.Length - 1)]) <= radius)
                    {
                        hit.Add(stroke);
                        break;
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// A GIF picture of the strokes that also carries the ink itself.
        /// </summary>
        public byte[] Save(PersistenceFormat format, CompressionMode compression)
        {
            return InkPersistence.Save(this);
        }

        /// <summary>
        /// Adds the strokes of ink that Save gave.
        /// </summary>
        public void Load(byte[] data)
        {
            InkPersistence.Load(this, data);
        }

        public bool CanPaste()
        {
            return Clipboard.ContainsData(ClipboardFormat);
        }

        public void ClipboardPaste()
        {
            object data = Clipboard.GetData(ClipboardFormat);
            Ink pasted = new Ink();
            pasted.Load((data is MemoryStream) ? ((MemoryStream)data).ToArray() : (byte[])data);
            AddCopies(pasted.Strokes);
        }

        internal Stroke AddStroke(Guid[] packetDescription, int[] packetData, DrawingAttributes drawingAttributes)
        {
            lock (m_strokes)
            {
                Stroke stroke = new Stroke(this, m_nextId++, packetDescription, packetData, drawingAttributes);
                m_strokes.Add(stroke);
                return stroke;
            }
        }

        /// <summary>
        /// A new stroke with the given packets and copies of the source's attributes and properties.
        /// </summary>
        internal Stroke AddCopy(Stroke source, int[] packetData)
        {
            Stroke copy = AddStroke(source.PacketDescription, packetData, source.DrawingAttributes.Clone());
            foreach (ExtendedProperty property in source.ExtendedProperties.ToArray())
            {
                copy.ExtendedProperties.Add(property.Id, property.Data);
            }
            return copy;
        }

        private void AddCopies(Strokes strokes)
        {
            foreach (Stroke stroke in strokes)
            {
                AddCopy(stroke, stroke.PacketData);
            }
        }

        internal void DeleteStroke(Stroke stroke)
        {
            lock (m_strokes)
            {
                if (m_strokes.Contains(stroke))
                {
                    m_strokes.Remove(stroke);
                    stroke.MarkDeleted();
                }
            }
        }

        /// <summary>
        /// Point erase: removes the points of every stroke but the eraser's own that lie within the
        /// radius. A stroke keeps its first remaining run of points, each further run becomes a new
        /// stroke, and a stroke with no points left is deleted.
        /// </summary>
        internal void ErasePoints(Point center, float radius, Stroke eraser)
        {
            foreach (Stroke stroke in Strokes)
            {
                if (stroke == eraser)
                {
                    continue;
                }
                int[] data = stroke.PacketData;
                Point[] points = stroke.GetPoints();
                ArrayList runs = new ArrayList();
                int runStart = -1;
                for (int i = 0; i <= points.Length; i++)
                {
                    bool kept = (i < points.Length) && (Distance(points[i], center) > radius);
                    if (kept && runStart < 0)
                    {
                        runStart = i;
                    }
                    else if (!kept && runStart >= 0)
                    {
                        runs.Add(Packets(data, stroke.PacketSize, runStart, i));
                        runStart = -1;
                    }
                }
                if (runs.Count == 0)
                {
                    DeleteStroke(stroke);
                }
                else if (((int[])runs[0]).Length < data.Length)
                {
                    for (int i = 1; i < runs.Count; i++)
                    {
                        AddCopy(stroke, (int[])runs[i]);
                    }
                    stroke.PacketData = (int[])runs[0];
                }
            }
        }

        private static int[] Packets(int[] data, int packetSize, int first, int end)
        {
            int[] packets = new int[(end - first) * packetSize];
            Array.Copy(data, first * packetSize, packets, 0, packets.Length);
            return packets;
        }

        private static double Distance(Point a, Point b)
        {
            return Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y));
        }

        private static double DistanceToSegment(Point p, Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;
            double t = (lengthSquared == 0) ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }
    }
}
