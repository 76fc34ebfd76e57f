// Stand-in for the Tablet PC ink library (Microsoft.Ink): a stroke, a collection of strokes and
// a stroke's extended properties, with only the members SketchML calls.
using System;
using System.Collections;
using System.Drawing;

namespace Microsoft.Ink
{
    /// <summary>
    /// A stroke of an Ink: its packets are one flat array, PacketSize values per packet, laid out
    /// by its packet description. Points are in ink space.
    /// </summary>
    public class Stroke
    {
        private Ink m_ink;
        private int m_id;
        private Guid[] m_packetDescription;
        private int[] m_packetData;
        private DrawingAttributes m_drawingAttributes;
        private ExtendedProperties m_extendedProperties = new ExtendedProperties();
        private bool m_deleted = false;

        internal Stroke(Ink ink, int id, Guid[] packetDescription, int[] packetData, DrawingAttributes drawingAttributes)
        {
            m_ink = ink;
            m_id = id;
            m_packetDescription = packetDescription;
            m_packetData = packetData;
            m_drawingAttributes = drawingAttributes;
        }

        public int Id
        {
            get { return m_id; }
        }

        public Ink Ink
        {
            get { return m_ink; }
        }

        public bool Deleted
        {
            get { return m_deleted; }
        }

        public DrawingAttributes DrawingAttributes
        {
            get { return m_drawingAttributes; }
            set { m_drawingAttributes = value; }
        }

        public ExtendedProperties ExtendedProperties
        {
            get { return m_extendedProperties; }
        }

        public int PacketSize
        {
            get { return m_packetDescription.Length; }
        }

        public int PacketCount
        {
            get { return m_packetData.Length / PacketSize; }
        }

        public Point GetPoint(int index)
        {
            int[] data = m_packetData;
            return new Point(data[index * PacketSize + IndexOf(PacketProperty.X)], data[index * PacketSize + IndexOf(PacketProperty.Y)]);
        }

        public Point[] GetPoints()
        {
            int[] xs = GetPacketValuesByProperty(PacketProperty.X);
            int[] ys = GetPacketValuesByProperty(PacketProperty.Y);
            Point[] points = new Point[xs.Length];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Point(xs[i], ys[i]);
            }
            return points;
        }

        public int[] GetPacketValuesByProperty(Guid id)
        {
            return GetPacketValuesByProperty(id, 0);
        }

        /// <summary>
        /// The values of one property from packet startIndex to the last packet. A property the
        /// packets don't hold throws.
        /// </summary>
        public int[] GetPacketValuesByProperty(Guid id, int startIndex)
        {
            int[] data = m_packetData;
            int offset = IndexOf(id);
            int count = data.Length / PacketSize;
            int[] values = new int[Math.Max(0, count - startIndex)];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = data[(startIndex + i) * PacketSize + offset];
            }
            return values;
        }

        /// <summary>
        /// Only the stroke's points count here, which matches the real BoundingBoxMode.PointsOnly.
        /// The real default mode also takes in the pen width.
        /// </summary>
        public Rectangle GetBoundingBox()
        {
            Point[] points = GetPoints();
            if (points.Length == 0)
            {
                return Rectangle.Empty;
            }
            int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
            foreach (Point point in points)
            {
                left = Math.Min(left, point.X);
                top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X);
                bottom = Math.Max(bottom, point.Y);
            }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        internal Guid[] PacketDescription
        {
            get { return m_packetDescription; }
        }

        /// <summary>
        /// Replaced whole, never changed in place, so a reader always sees whole packets.
        /// </summary>
        internal int[] PacketData
        {
            get { return m_packetData; }
            set { m_packetData = value; }
        }

        internal void MarkDeleted()
        {
            m_deleted = true;
        }

        internal void AddPacket(int[] packet)
        {
            int[] data = new int[m_packetData.Length + packet.Length];
            m_packetData.CopyTo(data, 0);
            packet.CopyTo(data, m_packetData.Length);
            m_packetData = data;
        }

        private int IndexOf(Guid id)
        {
            int index = Array.IndexOf(m_packetDescription, id);
            if (index < 0)
            {
                throw new ArgumentException("The stroke's packets don't hold the property " + id);
            }
            return index;
        }
    }

    /// <summary>
    /// A set of strokes of one Ink. Ink.Strokes gives a new one each time, holding the strokes
    /// live at that moment.
    /// </summary>
    public class Strokes : IEnumerable
    {
        private Ink m_ink;
        private ArrayList m_strokes;

        internal Strokes(Ink ink, ICollection strokes)
        {
            m_ink = ink;
            m_strokes = new ArrayList(strokes);
        }

        public int Count
        {
            get { return m_strokes.Count; }
        }

        public Stroke this[int index]
        {
            get { return (Stroke)m_strokes[index]; }
        }

        public object SyncRoot
        {
            get { return m_strokes.SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_strokes.GetEnumerator();
        }

        public int Add(Stroke stroke)
        {
            return m_strokes.Add(stroke);
        }

        public void Remove(Stroke stroke)
        {
            m_strokes.Remove(stroke);
        }

        public bool Contains(Stroke stroke)
        {
            return m_strokes.Contains(stroke);
        }

        public Rectangle GetBoundingBox()
        {
            Rectangle box = Rectangle.Empty;
            foreach (Stroke stroke in m_strokes)
            {
                Rectangle strokeBox = stroke.GetBoundingBox();
                if (!strokeBox.IsEmpty)
                {
                    box = box.IsEmpty ? strokeBox : Rectangle.Union(box, strokeBox);
                }
            }
            return box;
        }

        public void ModifyDrawingAttributes(DrawingAttributes da)
        {
            foreach (Stroke stroke in m_strokes)
            {
                stroke.DrawingAttributes = da.Clone();
            }
        }
    }

    public class ExtendedProperty
    {
        private Guid m_id;
        private object m_data;

        internal ExtendedProperty(Guid id, object data)
        {
            m_id = id;
            m_data = data;
        }

        /// <summary>
        /// Id is internal in this stub. The real ExtendedProperty makes its Id public.
        /// </summary>
        internal Guid Id
        {
            get { return m_id; }
        }

        public object Data
        {
            get { return m_data; }
        }
    }

    /// <summary>
    /// Values kept on a stroke under a GUID; adding a GUID again replaces its value.
    /// </summary>
    public class ExtendedProperties
    {
        private ArrayList m_properties = ArrayList.Synchronized(new ArrayList());

        public ExtendedProperty Add(Guid id, object data)
        {
            lock (m_properties.SyncRoot)
            {
                Remove(id);
                ExtendedProperty property = new ExtendedProperty(id, data);
                m_properties.Add(property);
                return property;
            }
        }

        public bool DoesPropertyExist(Guid id)
        {
            return Find(id) != null;
        }

        /// <summary>
        /// A GUID that is not there throws.
        /// </summary>
        public ExtendedProperty this[Guid id]
        {
            get
            {
                ExtendedProperty property = Find(id);
                if (property == null)
                {
                    throw new ArgumentException("No extended property " + id);
                }
                return property;
            }
        }

        internal ExtendedProperty[] ToArray()
        {
            return (ExtendedProperty[])m_properties.ToArray(typeof(ExtendedProperty));
        }

        private ExtendedProperty Find(Guid id)
        {
            foreach (ExtendedProperty property in ToArray())
            {
                if (property.Id == id)
                {
                    return property;
                }
            }
            return null;
        }

        private void Remove(Guid id)
        {
            ExtendedProperty property = Find(id);
            if (property != null)
            {
                m_properties.Remove(property);
            }
        }
    }
}
