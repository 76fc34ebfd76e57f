using System;
using System.Collections;
using System.Drawing;
using System.Media;
using Microsoft.Ink;


namespace GALROREN.Ink
{
    /// <summary>
    /// This is an ordered set of points from pen-down to pen-up.
    /// It contains methods that allow setting/getting:
    /// - strokeGid
    /// - drawingAttributes
    /// - pressure
    /// - time
    /// - ink types (StrokeInkType) - ink, eraser
    /// When filled - it is able to generate Ink.Strokes
    /// </summary>
    public class StrokeInfo
    {
        /// <summary>
        /// These GUIDs are fixed keys for the ink stroke's extended properties. Changing them
        /// breaks matching with strokes tagged under the old keys.
        /// </summary>
        public readonly static Guid stroke_id = new Guid("ac1f0e63-8916-4363-b668-69f317f3d08c");
        public readonly static Guid inkTypeGuid = new Guid("4649fdde-2834-458c-bee9-0ed243c02c7b");
        public readonly static Guid inkDeletedGuid = new Guid("e0fcc16b-73d1-4cc7-b3ea-cf42b8ec88a1");
	    private static int PRESSURE_NOT_SUPPORTED = 18;

        private string m_parentStrokeGid = "";
        private bool m_hasParentStroke = false;
        private bool m_isDeletedStroke = false;
        private bool m_dirtyStroke = false;

        /// <summary>
        /// Tracks whether pressure is present so that
        /// the client does not need to worry about this
        /// </summary>
        private bool m_hasPressureData = false;

        /// <summary>
        /// Keep track of when the stroke starts so we can subtract it from the pen timestamp
        /// and store relative times.
        /// </summary>
        private long m_startTimeInMillis = 0;

		private TabletPropertyDescriptionCollection m_tpdc;

        // store the point data x, y, pressure, t
        private ArrayList m_data;

        private GALRORENStroke m_currentStroke = null;

        private string m_strokeGid;
        private StrokeInkType m_type;
        private DrawingAttributes m_drawingAttributes;

        private int m_numPoints;

        /// <summary>
        /// This is the basic Stroke constructor specifying the type, id and drawing attributes of the stroke.
        /// </summary>
        /// <param name="strokeType"></param>
        /// <param name="strokeGid"></param>
        /// <param name="da"></param>
        public StrokeInfo(StrokeInkType strokeType, string strokeGid, DrawingAttributes da)
        {
            m_tpdc = new TabletPropertyDescriptionCollection();

            TabletPropertyMetrics positionMetrics = new TabletPropertyMetrics();
            // These maxima are the declared ranges for the packet values: positions up to 100000,
            // pressure up to 255, and relative time up to int.MaxValue.
            positionMetrics.Maximum = 100000;
            TabletPropertyMetrics pressureMetrics = new TabletPropertyMetrics();
            pressureMetrics.Maximum = 255;
            TabletPropertyMetrics timeMetrics = new TabletPropertyMetrics();
            timeMetrics.Maximum = int.MaxValue;

			// This order (X, Y, NormalPressure, TimerTick) must match the order in which addData
			// appends values. CreateStroke reads the flat array using this description.
			m_tpdc.Add(new TabletPropertyDescription(PacketProperty.X, positionMetrics));
			m_tpdc.Add(new TabletPropertyDescription(PacketProperty.Y, positionMetrics));
			m_tpdc.Add(new TabletPropertyDescription(PacketProperty.NormalPressure, pressureMetrics));
            m_tpdc.Add(new TabletPropertyDescription(PacketProperty.TimerTick, timeMetrics));
            m_data = new ArrayList();
            m_numPoints = 0;

            // No stroke has been built yet, so this simply starts the info clean.
            setDirtyStatus(false);

            m_type = strokeType;
            m_strokeGid = strokeGid;

            m_drawingAttributes = da;

            m_currentStroke = null;
        }

        /// <summary>
        /// This is the detailed Stroke constructor specifying
        /// the major features that a stroke can have.
        /// </summary>
        /// <param name="strokeType"></param>
        /// <param name="strokeGid"></param>
        /// <param name="baseAttributes"></param>
        /// <param name="c">Color to use for drawing</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="penTip">one of PenTip.Ball or PenTip.Rectangle</param>
        /// <param name="raster">one of RasterOperation.CopyPen or RasterOperation.MaskPen</param>
        public StrokeInfo(StrokeInkType strokeType, string strokeGid, 
            DrawingAttributes baseAttributes, Color c, float width, 
            float height, string penTip, string raster) : 
            this(strokeType, strokeGid, baseAttributes.Clone())
        {
            m_drawingAttributes.Color = c;
            // Ink transparency is the inverse of alpha. Alpha 255 gives 0 (opaque), and alpha 128
            // gives 127.
            m_drawingAttributes.Transparency = (byte)(255 - c.A);
            m_drawingAttributes.Width = width;
            m_drawingAttributes.Height = height;

            // The tip is matched against the enum name as a string. Any other value, including one
            // with different casing, falls back to Ball.
            if (penTip.Equals(PenTip.Rectangle.ToString()))
            {
                m_drawingAttributes.PenTip = PenTip.Rectangle;
            }
            else
            {
                m_drawingAttributes.PenTip = PenTip.Ball;
            }

            // In the same way, only the exact name "MaskPen" selects MaskPen, and everything else
            // uses CopyPen.
            if (raster.Equals(RasterOperation.MaskPen.ToString()))
            {
                m_drawingAttributes.RasterOperation = RasterOperation.MaskPen;
            }
            else
            {
                m_drawingAttributes.RasterOperation = RasterOperation.CopyPen;
            }

        }

        /// <summary>
        /// Get the number of points that make up this stroke.
        /// </summary>
        /// <returns></returns>
        public int getNumPoints()
        {
            return m_numPoints;
        }

        /// <summary>
        /// Get the start time for the first point on this stroke;
        /// </summary>
        /// <returns></returns>
        public long getStartTimeInMillis()
        {
            return m_startTimeInMillis;
        }


        public void setStroke(GALRORENStroke myStroke)
        {
            m_currentStroke = myStroke;
            // Attaching an existing stroke clears the dirty flag only when its point count matches
            // the collected points.
            setDirtyStatus(false);
        }

        public GALRORENStroke getStroke()
        {
            return m_currentStroke;
        }

        public void setTypeToDeleted()
        {
            m_isDeletedStroke = true;
        }

        public bool isDeletedStroke()
        {
            return m_isDeletedStroke;
        }

        public DrawingAttributes getDrawingAttributes()
        {
            // A clone is returned so callers cannot change the attributes this stroke draws with.
            return m_drawingAttributes.Clone();
        }

        public bool isFirstPointSame(Point point)
        {
            // The first point's X and Y are always at indices 0 and 1. This needs at least one
            // point.
            return (point.X == (int)m_data[0]) 
                && (point.Y == (int) m_data[1]);

        }

        public bool isLastPointSame(Point point)
        {
            // Points are stored flat, four ints each (X, Y, pressure, time), so the last point
            // starts at (count - 1) * 4. With 3 points that is index 8, and X and Y are at 8 and
            // 9. This needs at least one point.
            int start = (this.getNumPoints() - 1) * m_tpdc.Count;

            return  (point.X == (int) m_data[start]) 
                && (point.Y == (int) m_data[start+1]);
        }


        /// <summary>
        /// This adds new point with timestamp and updates start time if this is a new stroke
        /// </summary>
        /// <param name="sp"></param>
        public void updateStrokeData(SketchPoint sp)
        {
            // This value is used for the pressure slot when the point reports no pressure. It
            // keeps every point at four values.
            int pres = PRESSURE_NOT_SUPPORTED;

            // forward pressure if supported
            if (sp.hasPressure())
            {
                // Once any point carries pressure, the stroke reports pressure data from then on.
                m_hasPressureData = true;
                pres = sp.getPressure();
            }

            if (isErase())
            {
                this.addData(sp.getX(), sp.getY(), sp.getTime(), pres, 2);
            }
            else
            { 
                this.addData(sp.getX(), sp.getY(), sp.getTime(), pres, 1);
            }
        }

        /// <summary>
        /// Create/copy an Ink.Stroke from the raw data needed for constructing an Ink.Stroke.
        /// </summary>
        /// <param name="timedInk"></param>
        public void createNewStroke(NetworkTimedInkPicture timedInk)
        {
            try
            {
                int[] intData;
                GALRORENStroke myOldStroke;
                Stroke inkStroke;

                // This uses the same lock as addData, so the array is not copied while a point is
                // half-appended.
                lock (this)
                {
                    // Every entry in m_data is added as an int, so the list converts to int[] for
                    // CreateStroke.
                    intData = (int[])m_data.ToArray(typeof(int));

                    myOldStroke = m_currentStroke;

                    // TabletPropertyDescriptionCollection: X, Y, NormalPressure, TimerTick
                    inkStroke = timedInk.Ink.CreateStroke(intData, m_tpdc);

                    // The previously built stroke is removed from the picture before its
                    // replacement is set, so the picture never keeps both.
                    if (myOldStroke != null)
                    {
                        timedInk.removeStroke(myOldStroke);
                    }

                    inkStroke.DrawingAttributes = this.m_drawingAttributes;

                    // These GUID keys tag the ink stroke with its id, its deleted flag and its ink
                    // type, so the stroke can be matched back later.
                    inkStroke.ExtendedProperties.Add(stroke_id, m_strokeGid);

                    inkStroke.ExtendedProperties.Add(inkDeletedGuid, m_isDeletedStroke);

                    if (isErase())
                    {
                        inkStroke.ExtendedProperties.Add(inkTypeGuid, StrokeInkType.EraseInk);
                        // Eraser strokes are drawn in white over the existing ink.
                        inkStroke.DrawingAttributes.Color = Color.White;
                    }
                    else
                    {
                        inkStroke.ExtendedProperties.Add(inkTypeGuid, StrokeInkType.Ink);
                    }

                    m_currentStroke = new GALRORENStroke(inkStroke);

                    // set clean and remember the number of points
                    this.setStrokeInfoClean();
                }
            }
            catch (Exception)
            {
                // this can be caused by (rarely) the point array being zero length or data not being added in a thread-safe way
            }
        }



        /// <summary>
        /// Data points from a stroke are appended to an internal collection and marked dirty.
        /// </summary>
        /// <param name="x"> x value for the stroke point</param>
        /// <param name="y"> y value for the stroke point</param>
        /// <param name="t"> time for the stroke point</param>
        /// <param name="p"> pressure for the stroke point</param>
        /// <param name="ps"></param>
        private void addData(int x, int y, long t, int p, int ps)
        {
            int offset;

            lock (this)
            {
                // The first point fixes the start time that every later point is measured from.
                if (m_numPoints == 0)
                {
                    m_startTimeInMillis = t;
                }

                // Times are stored relative to the first point, so the first point gets 0. A point
                // taken 1500 ms after the first gets 1500. The long difference is cast to int to
                // fit the TimerTick packet value.
                offset = (int)(t - m_startTimeInMillis);

                ///// DO NOT CHANGE THIS!!!! //////
                // this order MUST be the same as in the TabletPropertyDescriptionCollection
                m_data.Add(x);
                m_data.Add(y);
                m_data.Add(p);
                m_data.Add(offset);

                this.setDirtyStatus(true);
                // The count is raised only after all four values are added, which keeps count * 4
                // equal to the list length.
                m_numPoints++;
            }
        }

        /// <summary>
        /// get the type of ink for this stroke.
        /// </summary>
        /// <returns>
        /// Returns the StrokeInkType
        /// </returns>
        public StrokeInkType getStrokeType()
        {
            return m_type;
        }


        #region PARENT_INFO

        /// <summary>
        /// converts a string (type - such as 'erase') into its corresponding StrokeInkType
        /// </summary>
        /// <param name="type">type of ink (stroke) to be converted</param>
        public static StrokeInkType convertType(string type)
        {
            // The match ignores case. "deleted" and any unrecognised name map to Ink, so only
            // "erase" yields EraseInk. A null type throws.
            if (type.ToLower().Equals("stroke"))
            {
                return StrokeInkType.Ink;
            }
            else if (type.ToLower().Equals("erase"))
            {
                return StrokeInkType.EraseInk;
            }
            else if (type.ToLower().Equals("deleted"))
            {
                return StrokeInkType.Ink;
            }
            else
            {
                return StrokeInkType.Ink;
            }
        }

        public enum StrokeInkType { Ink, EraseInk }

        #endregion

        #region QUERY_INFO

        /// <summary>
        /// Query if this is a eraser stroke.
        /// </summary>
        /// <returns></returns>
        public bool isErase()
        {
            return (this.m_type == StrokeInkType.EraseInk);
        }


        /// <summary>
        /// Store the id of the stroke this stroke was drawn on top of.
        /// </summary>
        /// <param name="parentGid"></param>
        public void setParentStrokeGid(string parentGid)
        {
            // Setting any parent id, even an empty one, marks the stroke as having a parent.
            m_parentStrokeGid = parentGid;
            m_hasParentStroke = true;
        }

        /// <summary>
        /// Determine if there is any parent stroke - this determines if this ink was drawn "on top" of
        /// some existing stroke (of some InkType)
        /// </summary>
        /// <returns></returns>
        public bool hasParentStroke()
        {
            return this.m_hasParentStroke;
        }

        public string getParentStrokeGid()
        {
            return this.m_parentStrokeGid;
        }

        /// <summary>
        /// Pressure is a beast!  We record it only if its relevant
        /// </summary>
        /// <returns></returns>
        public bool hasPressureData()
        {
            return this.m_hasPressureData;
        }

        #endregion

        /// <summary>
        /// This is a debug method outputing stroke info to a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string ret = "StrokeInfo: id: " + m_strokeGid +
                " parentId: " + m_parentStrokeGid +
                " points: " + m_numPoints;

            ret += " type: ";
            // The two checks are exclusive, since the enum has only these two values.
            if (m_type.Equals(StrokeInkType.EraseInk))
            {
                ret += "erase ink ";
            }
            if (m_type.Equals(StrokeInkType.Ink))
            {
                ret += "ink ";
            }

            ret += "deleted stroke? " + this.isDeletedStroke();

            return ret;
        }
        #region CLEAN/DIRTY_STUFF

        /// <summary>
        /// Query if this stroke points have changed since the last initialization.
        /// </summary>
        /// <returns></returns>
        public bool isDirty()
        {
            return m_dirtyStroke;
        }

        /// <summary>
        /// Update that this stroke is clean.
        /// </summary>
        public void setStrokeInfoClean()
        {
            setDirtyStatus(false);
        }

        /// <summary>
        /// Externally (player) and internally (recording) set if the end points have changed.
        /// </summary>
        /// <param name="status"></param>
        public void setDirtyStatus(bool status)
        {
            if (status)
            { // set dirty status - assume always sets it to dirty
                // Adding data always marks the stroke dirty, whatever the point counts are.
                m_dirtyStroke = true;
                return;
            }

            // set clean
            if (this.getStroke() == null)
            {
                m_dirtyStroke = false;
                return;
            }


            // When the counts differ, the dirty flag is left unchanged, so a stroke built from
            // fewer points than collected stays dirty.
            if (this.getNumPoints() == this.getStroke().getPointCount())
            {
                m_dirtyStroke = false;
            }
        }
        #endregion CLEAN/DIRTY_STUFF
    }
}
