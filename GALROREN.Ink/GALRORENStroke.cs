/*
 * Wraps an ink Stroke so that it is compared and hashed by the stroke's Id, and so that its
 * points, packets, drawing attributes and extended properties can be read through one object. Two
 * wrappers around strokes with the same Id are equal, so either can serve as the same key in a
 * hash collection. Most members pass straight through to the wrapped stroke.
 */
using System;
using Microsoft.Ink;
using System.Drawing;

/// <summary>
/// A stroke with a global Id for distributed collaboration, used in StrokeCatalog
/// </summary>
namespace GALROREN.Ink
{
    public class GALRORENStroke
    {
        private Stroke m_stroke;
        public GALRORENStroke(Stroke stroke)
        {
            m_stroke = stroke;
        }

        /// <summary>
        /// Equality rests only on the wrapped stroke's Id, matching GetHashCode; any argument that
        /// is not a GALRORENStroke, null included, gives false.
        /// </summary>
        public override bool Equals(object stroke)
        {
            if (!(stroke is GALRORENStroke))
            {
                return false;
            }

            GALRORENStroke inkstroke = (GALRORENStroke)stroke;
            return (inkstroke.getId() == m_stroke.Id);
        }

        public override int GetHashCode()
        {
            return m_stroke.Id;
        }

        public Stroke getStroke()
        {
            return m_stroke;
        }

        public bool isDeleted() 
        {
            return m_stroke.Deleted;
        }

        public DrawingAttributes getDrawingAttributes() 
        {
            return m_stroke.DrawingAttributes;
        }

        public int getId()
        {
            return m_stroke.Id;
        }

        public void addExtendedProperty(Guid guid, Object data)
        {
            m_stroke.ExtendedProperties.Add(guid, data);
        }

        public bool hasExtendedProperty(Guid guid)
        {
            return m_stroke.ExtendedProperties.DoesPropertyExist(guid);
        }

        /// <summary>
        /// Returns the Data of the stored property; callers in this code check hasExtendedProperty
        /// first.
        /// </summary>
        public Object getExtendedProperty(Guid guid)
        {
            return m_stroke.ExtendedProperties[guid].Data;
        }

        public DrawingAttributes getDrawingAttributesCopy()
        {
            // Returns a clone, so changes to the result leave the stroke's own attributes as they
            // are.
            return m_stroke.DrawingAttributes.Clone();
        }

        public Point getPoint(int index)
        {
            return m_stroke.GetPoint(index);
        }

        /// <summary>
        /// Gives 0 when the stroke has no packets, without calling GetPoints, or when GetPoints
        /// returns null.
        /// </summary>
        public int getPointCount()
        {
            if (m_stroke.PacketCount > 0)
            {
                Point[] points = m_stroke.GetPoints();
                if (points != null)
                    return points.Length;
                else
                    return 0;
            }
            else
                return 0;
        }

        public bool hasPoints()
        {
            return (m_stroke.GetPoints() != null);
        }

        public int getPacketCount()
        {
            return m_stroke.PacketCount;
        }

        public int[] getPacketValuesByProperty(Guid guid)
        {
            return m_stroke.GetPacketValuesByProperty(guid);
        }

        public int[] getPacketValuesByProperty(Guid guid, int index)
        {
            return m_stroke.GetPacketValuesByProperty(guid, index);
        }
    }
}
