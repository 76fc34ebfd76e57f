using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;
using System.Threading;

namespace  GALROREN.Ink
{
	/// <summary>
	/// Summary description for NetworkTimedInkPicture.
	/// </summary>
	public class NetworkTimedInkPicture : TimedInkPicture
	{
        // Is the pressure property present in the packets?
		bool m_hasPressureData; 
        // Use Pixel Erasure?
        bool m_pixelErase;
		// Rendering graphics
		Graphics m_graphics;
		// Tells us which packet item is which
		int m_xIndex, m_yIndex, m_pressureIndex, m_timeIndex;
        // Store strokes that need to be deleted
        Strokes m_toDelete;
        // StrokeCatalog
        StrokeCatalog m_strokeCatalog;

        private enum EraseState
        {
            Off, Manually, Pen
        }
        // state of erasing
        private EraseState m_eraseState;

		public NetworkTimedInkPicture()
		{
			// Stays false unless GetXYPIndexes finds NormalPressure in the desired packet
			// description.
			m_hasPressureData = false;
            m_pixelErase = false;
            // Strokecatalog
            m_strokeCatalog = null;
            m_eraseState = EraseState.Off;

			// Set up rendering surface
			m_graphics = CreateGraphics();

			// Set the packet interpreters
			GetXYPIndexes( ref m_xIndex, ref m_yIndex, ref m_pressureIndex, ref m_timeIndex);

            // Listen for newinairpacket event
            NewInAirPackets += new InkCollectorNewInAirPacketsEventHandler(NetworkTimedInkPicture_NewInAirPackets);

			// Set up for double buffering (performance and flashing)
			SetStyle(ControlStyles.UserPaint, true);
			// With UserPaint and DoubleBuffer, painting goes through OnPaint into an off-screen
			// buffer, so strokes are drawn once per frame without flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true); // Turn off background redraw for speed
			SetStyle(ControlStyles.DoubleBuffer, true); // Enable double buffering
			
			// Disable Auto-redraw
			this.AutoRedraw = false; // Stop auto redraw, as we will be drawing ourselves

            // Only the eraser mode is set here; whether the pen actually erases is decided per
            // stroke through IsErasing and EditingMode.
            this.EraserMode = InkOverlayEraserMode.PointErase;

            // Strokes queued for deletion are kept here and only removed from Ink when no ink is
            // being collected (see deleteOldInk).
            m_toDelete = Ink.CreateStrokes();

		}

        /// <summary>
        /// Gets/sets whether to use pixel erasure mode
        /// </summary>
        public bool PixelErase
        {
            get
            {
                return m_pixelErase;
            }
            set
            {
                m_pixelErase = value;
            }
        }

        protected bool IsErasing(Microsoft.Ink.Cursor cursor)
        {
            // Both pen inversion and manual erase mode count as erasing only while PixelErase is
            // on; with it off, strokes are always tagged as Ink.
            return (PixelErase && (cursor.Inverted || inManualEraseMode()));
        }

        /// <summary>
        /// Set the StrokeCatalog that associates with this NetworkTimedInkPicture
        /// </summary>
        /// <param name="strokeCatalog"></param>
        public void setStrokeCatalog(StrokeCatalog strokeCatalog)
        {
            m_strokeCatalog = strokeCatalog;
        }

        /// <summary>
		/// X resolution of screen used
		/// </summary>
		public float getXResolution()
		{
			return m_graphics.DpiX;
		}

		/// <summary>
		/// Y resolution of screen used
		/// </summary>
		public float getYResolution()
		{			
			return m_graphics.DpiY;
		}

		/// <summary>
		/// Figure out the item ordering of the packets and save it for use later.
		/// </summary>
		/// <param name="theXIndex">Index of X</param>
		/// <param name="theYIndex">Index of Y</param>
		/// <param name="thePressureIndex">Index of pressure</param>
		/// <param name="theTimeIndex">Index of time</param>
		private void GetXYPIndexes(ref int theXIndex, ref int theYIndex, ref int thePressureIndex, ref int theTimeIndex) 
		{
			// The packet layout is read once, here in the constructor; if DesiredPacketDescription
			// changes later, the saved indexes go stale.
			Guid [] packetGuids = this.DesiredPacketDescription;
			for (int packetIndex = 0; packetIndex < packetGuids.Length; packetIndex++) 
			{
				if (packetGuids[packetIndex].Equals(Microsoft.Ink.PacketProperty.X))
					theXIndex = packetIndex; // We found index of X
				
				if (packetGuids[packetIndex].Equals(Microsoft.Ink.PacketProperty.Y))
					theYIndex = packetIndex; // We found index of Y
				
				if (packetGuids[packetIndex].Equals(Microsoft.Ink.PacketProperty.NormalPressure)) 
				{
					// Pressure counts as present only when NormalPressure is in the packet
					// description; OnNewPackets relies on this flag before reading
					// m_pressureIndex.
					m_hasPressureData = true;
					thePressureIndex = packetIndex;
				}
				
				if (packetGuids[packetIndex].Equals(Microsoft.Ink.PacketProperty.TimerTick))
					theTimeIndex = packetIndex; // We found index of time
			}
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			// The base paint must run first, so updateDisplay draws on top of it.
			base.OnPaint(e);

			// Update display must be done after base.OnPaint is called.
            updateDisplay(e);
		}

		/// <summary>
		/// Event handler called when user presses pen to inking surface.
		/// </summary>
		/// <param name="e">
		/// CollectorNewPackets event contains packets recorded since last event.
		/// </param>
		protected override void OnCursorDown(InkCollectorCursorDownEventArgs e)
		{
			base.OnCursorDown(e);
			try
			{
				StrokeInfo.StrokeInkType inkType;

                GALRORENStroke galrorenStroke = new GALRORENStroke(e.Stroke);
                // Every stroke is tagged with its ink type and a not-deleted flag when it starts,
                // so OnStroke can tell real ink from erase strokes.
                if (IsErasing(e.Cursor))
                {
                    inkType = StrokeInfo.StrokeInkType.EraseInk;
                    galrorenStroke.addExtendedProperty(StrokeInfo.inkTypeGuid,
                        StrokeInfo.StrokeInkType.EraseInk);
                }
                else
                {
                    inkType = StrokeInfo.StrokeInkType.Ink;
                    galrorenStroke.addExtendedProperty(StrokeInfo.inkTypeGuid,
                        StrokeInfo.StrokeInkType.Ink);
                }
                galrorenStroke.addExtendedProperty(StrokeInfo.inkDeletedGuid, false);

                if (m_strokeCatalog != null) 
                {
                    // Handing the stroke to the catalog is optional; without a catalog the stroke
                    // stays local. Any exception here is swallowed so pen input goes on.
                    m_strokeCatalog.addLocalStroke(galrorenStroke, inkType);
                }
			}
			catch(Exception)
			{
			}
        }

        /// <summary>
        /// Override to handle erasing the stroke
        /// </summary>
        /// <param name="e"></param>
		protected override void OnStroke(InkCollectorStrokeEventArgs e)
		{
			base.OnStroke(e);
			try
			{
                // Check to see if it has any extended properties
                // and extract those properties as necessary.  Also, add remote stroke id
                // if needed.
                GALRORENStroke s = new GALRORENStroke(e.Stroke);


                // Check to see if stroke already has an existing id (either remote or assigned locally
                string strokeId = m_strokeCatalog.getStrokeGlobalId(s.getId());
                // Note: If this is the first time the host has received this stroke, then all points
                // have probably been sent but the END STROKE must be attached here.
                if (strokeId != null)
                {
                    // The end-of-stroke message is sent for any stroke that already has a global
                    // id, before the type check, so erase strokes are ended too.
                    m_strokeCatalog.sendEndStrokeMessage(strokeId);
                }
                // Check 
				if (s.hasExtendedProperty(StrokeInfo.inkTypeGuid)
					&& (StrokeInfo.StrokeInkType) s.getExtendedProperty(StrokeInfo.inkTypeGuid) 
						== StrokeInfo.StrokeInkType.Ink
					&& !s.isDeleted())
				{
					// A stroke with no deleted flag counts as not deleted, so only strokes
					// explicitly marked deleted are skipped.
					if (!s.hasExtendedProperty(StrokeInfo.inkDeletedGuid)
						|| s.getExtendedProperty(StrokeInfo.inkDeletedGuid).Equals(false))
					{
						// Add global id to stroke
                        if (strokeId != null)
                        {
                            m_strokeCatalog.createUpdatedLocalStroke(strokeId, this);
                        }
					}
				}
			}
			catch(Exception)
			{
			}
        }

        protected override void OnNewPackets(InkCollectorNewPacketsEventArgs e)
		{
			// Do something fancy with realtime strokes
			try
			{
                // The local Ink stroke Id is the key the catalog uses to collect the points of
                // this stroke.
                int strokeId = e.Stroke.Id;

                // Notify that the stroke has new points
                // Set a dirty flag for this stroke (id)
                // Only send urgent packet when the dirty flag for this is true.
                if (m_strokeCatalog != null)
                {
                    m_strokeCatalog.setStrokeInfoDirty(strokeId);
                }
                // Send information about the stroke
                // Send UrgentPacket(client id, packet, stroke id)
                // Packet data holds PacketCount packets of PacketSize values each, one after another.
                for (int i = 0; i < e.PacketCount; i++)
                {
                    int packetStart = i * e.Stroke.PacketSize;
                    int x = e.PacketData[packetStart + m_xIndex];
                    int y = e.PacketData[packetStart + m_yIndex];
                    int time = e.PacketData[packetStart + m_timeIndex];
                    // The raw TimerTick value is turned into the catalog's time base before it is
                    // stored in the point.
                    long lTime = StrokeTimer.convertSampleTime(time);

                    // Create a sketch point with or without pressure info.
                    SketchPoint p;
                    // A point gets pressure only when the packets carry it; otherwise it uses the
                    // constructor that leaves pressure at -1.
                    if (m_hasPressureData)
                    {
                        int pressure = e.PacketData[packetStart + m_pressureIndex];
                        p = new SketchPoint(x, y, pressure, lTime);
                    }
                    else
                    {
                        p = new SketchPoint(x, y, lTime);
                    }

                    if (m_strokeCatalog != null)
                    {
                        m_strokeCatalog.addLocalPoint(strokeId, p);
                    }
                }
            }
			catch(Exception)
			{
			}
            // Call base to ensure rendering of ink to Picture Box
			base.OnNewPackets(e);
		}

        /// <summary>
        /// This can only be called when a stroke has finished sketching
        /// </summary>
        public void stopSketch()
        {
                // No null check: with no catalog set, this throws.
                m_strokeCatalog.stopSketch();
        }

        /// <summary>
        /// Queue the stroke for removal from the inkpicture.
        /// Add to extended properties the DELETED tag.  
        /// </summary>
        /// <param name="s">
        /// GALRORENStroke
        /// </param>
        public void removeStroke(GALRORENStroke s)
        {
            try
            {
                // The lock is needed because deleteOldInk swaps m_toDelete for a new collection
                // under the same SyncRoot; adding without it could put a stroke into a collection
                // that has already been deleted.
                lock (m_toDelete.SyncRoot)
                {
                    m_toDelete.Add(s.getStroke());
                    // The stroke is only queued here; it stays in Ink until the next deleteOldInk
                    // and is marked deleted so OnStroke skips it.
                    if (!s.isDeleted())
                        s.addExtendedProperty(StrokeInfo.inkDeletedGuid, true);
                }
			}
			catch(Exception)
			{
            }
        }

        /// <summary>
        /// Adds a point received from a remote participant
        /// </summary>
        /// <param name="strokeId">global stroke id</param>
        /// <param name="pointId">global point id</param>
        /// <param name="sp">the received sketch point</param>
        public void newStrokePointReceived(string strokeId, string pointId, SketchPoint sp)
        {
            if (m_strokeCatalog != null)
            {
                try
                {
                    // Exceptions from the catalog are swallowed, so a bad remote point is dropped.
                    m_strokeCatalog.addRemotePoint(strokeId, pointId, sp, this);
                }
			    catch(Exception)
			    {
                }
            }
        }

        public void newStrokeReceived(string type, string strokeId, Color c, float width, float height, string penTip, string raster, ArrayList strokePointIds)
        {
            if (m_strokeCatalog != null)
            {
                StrokeInfo.StrokeInkType strokeInfoType = StrokeInfo.convertType(type);
                // Remote strokes start from a copy of the current defaults, so building a remote
                // stroke never changes the local pen.
                m_strokeCatalog.addRemoteStroke(strokeInfoType, strokeId, DefaultDrawingAttributes.Clone(), c, width, height, penTip, raster, strokePointIds, this);
            }
        }

        public void eraseStroke(string strokeId)
        {
            if (m_strokeCatalog != null)
            {
                try
                {
                    GALRORENStroke s = m_strokeCatalog.getStroke(strokeId);

                    // Strokes that are unknown or already deleted are ignored, so repeated erase
                    // messages do nothing.
                    if (s != null && !s.isDeleted())
                    {
                        if (m_strokeCatalog.deleteStroke(strokeId))
                        {
                            removeStroke(s);
                            // The stroke is only removed from Ink on the next paint, through
                            // updateDisplay and deleteOldInk.
                            Invalidate();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.AddMessage("In eraseStroke, " + exc.ToString());
                }
            }
        }

        /// <summary>
        /// Event handler called when there are new packets in the air.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event.
        /// </param>
        /// <param name="e">
        /// New in-air packet event arguments containing the in-air packets and
        /// other relevant information.
        /// </param>
        private void NetworkTimedInkPicture_NewInAirPackets(object sender, InkCollectorNewInAirPacketsEventArgs e)
        {
            // Manual erase mode stays in force; only outside it does the pen state choose between
            // delete and ink.
            if (!inManualEraseMode())
            {
                if (IsErasing(e.Cursor))
                {
                    // While the pen hovers inverted with PixelErase on, editing switches to Delete
                    // before it touches down, so the stroke erases.
                    m_eraseState = EraseState.Pen;
                    EditingMode = InkOverlayEditingMode.Delete;
                }
                else
                {
                    m_eraseState = EraseState.Off;
                    EditingMode = InkOverlayEditingMode.Ink;
                }
            }
        }

        public void setModePen(Color c)
        {
            // Drawing attributes change only when no stroke is being collected; ink is disabled
            // meanwhile and its earlier state restored.
            if (!this.CollectingInk)
            {
                bool enableInk = this.InkEnabled;
                this.InkEnabled = false;
                DefaultDrawingAttributes.Color = c;
                DefaultDrawingAttributes.PenTip = PenTip.Ball;
                DefaultDrawingAttributes.RasterOperation = Microsoft.Ink.RasterOperation.CopyPen;
                DefaultDrawingAttributes.Transparency = 0;
                // A 150 x 1 ball pen; the 1.0 height keeps the tip thin along one axis.
                DefaultDrawingAttributes.Width = 150.0f;
                DefaultDrawingAttributes.Height = 1.0f;
                this.InkEnabled = enableInk;
                return;
            }

            // if currently collecting, wait and try again
            Thread.Sleep(50);
            setModePen(c);
        }

        public void setModeHighlight(Color c)
        {
            if (!this.CollectingInk)
            {
                bool enableInk = this.InkEnabled;
                this.InkEnabled = false;
                DefaultDrawingAttributes.Color = c;
                DefaultDrawingAttributes.PenTip = PenTip.Rectangle;
                // MaskPen with transparency 150 of 255 lets ink underneath show through, as a
                // highlighter does.
                DefaultDrawingAttributes.RasterOperation = Microsoft.Ink.RasterOperation.MaskPen;
                DefaultDrawingAttributes.Transparency = 150;
                DefaultDrawingAttributes.Width = 150.0f;
                // A 150 x 500 rectangle gives a broad, flat marker tip.
                DefaultDrawingAttributes.Height = 500.0f;
                this.InkEnabled = enableInk;
                return;
            }
            // if currently collecting, wait and try again
            Thread.Sleep(50);
            setModeHighlight(c);
        }

        public bool deleteOldInk()
        {
            // Do not delete ink while collecting ink because this will affect the
            // updatedisplay adversely.
            if (!this.CollectingInk)
            {
                bool enableInk = this.InkEnabled;
                this.InkEnabled = false;
                try
                {
                    Strokes tmpToDelete;
                    lock (m_toDelete.SyncRoot)
                    {
                        // The queue is swapped under the lock so removeStroke can go on queuing
                        // while the old batch is deleted outside the lock.
                        tmpToDelete = m_toDelete;
                        m_toDelete = Ink.CreateStrokes();
                    }
                    Ink.DeleteStrokes(tmpToDelete);
                }
                catch (Exception)
                {
                }
                // Returns true even if the deletion threw, since the exception is swallowed; false
                // means ink was being collected and nothing was done.
                this.InkEnabled = enableInk;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates ink on the display, drawing each stroke with a global id only once.
        /// </summary>
        /// <param name="e"></param>
        private void updateDisplay(PaintEventArgs e)
        {
            // Deletion is skipped mid-stroke; queued strokes wait for a paint that happens while
            // no ink is collected.
            if (!CollectingInk && m_toDelete.Count > 0)
            {
                deleteOldInk();
            }

            // Draw strokes
            Strokes strokes = Ink.Strokes;

            if (strokes.Count > 0)
            {
                // Render using default renderer (unadorned)
                // Lock om each stroke to prevent multi-access issues

                ArrayList drawn = new ArrayList();


                for (int i = 0; i < strokes.Count; i++)
                {
                    Stroke s = strokes[i];
                    try
                    {
                        // Locks on the Stroke object to keep other code that locks the same stroke
                        // from changing it mid-draw.
                        lock(s)
                        {
                            if (s != null && !s.Deleted)
                            {
                                // check unique id
                                if (s.ExtendedProperties.DoesPropertyExist(StrokeInfo.stroke_id))
                                {
                                    string strokeId = (string)s.ExtendedProperties[StrokeInfo.stroke_id].Data;
                                    if (strokeId != null)
                                    {
                                        if (!drawn.Contains(strokeId))
                                        {
                                            Renderer.Draw(e.Graphics, s);
                                            drawn.Add(strokeId);
                                        }
                                    }
                                    else
                                    {
                                        // Strokes with no global id, or with a null one, are
                                        // always drawn and never deduplicated.
                                        Renderer.Draw(e.Graphics, s);
                                    }
                                }
                                else
                                {
                                    Renderer.Draw(e.Graphics, s);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
  
        }


        public bool inManualEraseMode()
        {
            return (m_eraseState == EraseState.Manually);
        }

        /// <summary>
        /// Leaving manual mode sets the state to Off even if the pen is still inverted; the next
        /// in-air packet sets it again.
        /// </summary>
        public void setManualEraseActivation(bool activationState)
        {
            if (activationState)
            {
                m_eraseState = EraseState.Manually;
            }
            else
            {
                m_eraseState = EraseState.Off;
            }

        }


	}

    /// <summary>
    /// A structure that represents a stroke point (x,y,pressure,time) all packed into one
    /// structure
    /// </summary>
    public class SketchPoint
    {
        private int m_x = 0;
        private int m_y = 0;
        private long m_time = 0;
        /// <summary>
        /// -1 stands for no pressure; check hasPressure() rather than this value.
        /// </summary>
        private int m_pressure = -1;
        private bool m_hasPressure = false;

        /// <summary>
        /// Construct a sketch point
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="pressure">pen pressure, if available</param>
        /// <param name="time">timestamp</param>
        public SketchPoint(int x, int y, int pressure, long time)
        {
            m_x = x;
            m_y = y;
            m_pressure = pressure;
            m_hasPressure = true;
            m_time = time;
        }

        /// <summary>
        /// Construct a sketch point
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="time">timestamp</param>
        public SketchPoint(int x, int y, long time)
        {
            m_x = x;
            m_y = y;
            m_time = time;
        }

        /// <summary>
        /// Gets the x coordinate of the sketch point
        /// </summary>
        /// <returns>x coordinate</returns>
        public int getX()
        {
            return m_x;
        }

        /// <summary>
        /// Gets the y coordinate of the sketch point
        /// </summary>
        /// <returns>y coordinate</returns>
        public int getY()
        {
            return m_y;
        }

        /// <summary>
        /// Gets the time stamp of the sketch point
        /// </summary>
        /// <returns>time stamp</returns>
        public long getTime()
        {
            return m_time;
        }

        /// <summary>
        /// Gets the pressure associated with the sketch point
        /// </summary>
        /// <returns>pressure</returns>
        public int getPressure()
        {
            return m_pressure;
        }

        /// <summary>
        /// Determines whether the sketchpoint has pressure information
        /// </summary>
        /// <returns>true if the sketch point contains pressure info, false otherwise</returns>
        public bool hasPressure()
        {
            return m_hasPressure;
        }

        public string toString()
        {
            string s = "";
            s += "x: " + getX().ToString() + " ";
            s += "y: " + getY().ToString() + " ";
            s += "time: " + getTime().ToString() + " ";
            if (hasPressure())
            {
                s += "pressure: " + getPressure().ToString() + " ";
            }
            return s;
        }
    }



    /// <summary>
    /// A class that maps stroke id / sketch point id to a sketch point object.
    /// </summary>
    public class SketchPointIndex
    {
        /// <summary>
        /// A Hashtable that maps strokes to a hashtable of x coordinate
        /// </summary>
        private Hashtable m_strokeGidToPoints;
        /// <summary>
        /// Point global id mapped to its SketchPoint; only addPoint fills this table, and only for
        /// new keys.
        /// </summary>
        private Hashtable m_pointIdToSketchPoint;

        /// <summary>
        /// Constructor for SketchPointIndex
        /// </summary>
        public SketchPointIndex()
        {
            Hashtable strokeGidToPoints = new Hashtable(10);
            // Synchronized wrappers make single reads and writes thread-safe, but a Contains check
            // followed by a write is not atomic.
            m_strokeGidToPoints = Hashtable.Synchronized(strokeGidToPoints);

            Hashtable pointIdToSketchPoint = new Hashtable(100);
            m_pointIdToSketchPoint = Hashtable.Synchronized(pointIdToSketchPoint);
        }

        /// <summary>
        /// Gets the point id associated with the q request
        /// </summary>
        /// <param name="strokeGid">stroke id</param>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="time">timestamp</param>
        /// <returns>the point id if it exists.  Otherwise, an empty string</returns>
        public string getPointId(string strokeGid, int x, int y, long time)
        {
            // An empty string, not null, means no point was found at any level of the lookup.
            string pointId = "";
            if (m_strokeGidToPoints.Contains(strokeGid))
            {
                Hashtable xValues = (Hashtable) m_strokeGidToPoints[strokeGid];

                if (xValues.Contains(x))
                {
                    Hashtable yValues = (Hashtable) xValues[x];

                    if (yValues.Contains(y))
                    {
                        Hashtable timeValues = (Hashtable) yValues[y];
                        if (timeValues.Contains(time))
                        {
                            pointId = (string) timeValues[time];
                        }
                    }
                }
            }
            return pointId;
        }

        /// <summary>
        /// Adds a point to the sketch point index
        /// </summary>
        /// <param name="strokeGid">
        /// stroke id, used in conjunction with the x coordinate, y coordinate, and timestamp to index the point
        /// </param>
        /// <param name="pointGid">
        /// Point id of the point sp.
        /// </param>
        /// <param name="sp">
        /// Sketch point object to be associated with the x coordinate, y coordinate, and time associated with a stroke id
        /// </param>
        /// <returns>true if the point was added, false otherwise</returns>
        public bool addPoint(string strokeGid, string pointGid, SketchPoint sp)
        {
            int x = sp.getX();
            int y = sp.getY();
            long time = sp.getTime();

            Hashtable xValues;
            if (m_strokeGidToPoints.Contains(strokeGid))
            {
                xValues = (Hashtable) m_strokeGidToPoints[strokeGid];
            }
            else
            {
                // Levels are nested stroke id -> x -> y -> time -> point id; missing levels are
                // created on first use.
                xValues = Hashtable.Synchronized(new Hashtable(10));
                m_strokeGidToPoints[strokeGid] = xValues;
            }

            Hashtable yValues;
            if (xValues.Contains(x))
            {
                yValues = (Hashtable) xValues[x];
            }
            else
            {
                yValues = Hashtable.Synchronized(new Hashtable(10));
                xValues[x] = yValues;
            }

            Hashtable timeValues;
            if (yValues.Contains(y))
            {
                timeValues = (Hashtable) yValues[y];
            }
            else
            {
                timeValues = Hashtable.Synchronized(new Hashtable(5));
                yValues[y] = timeValues;
            }

            if (timeValues.Contains(time))
            {
                // The same (stroke, x, y, time) under a different point id is refused, and the
                // first id is kept; the same id again counts as success and changes nothing.
                if (!pointGid.Equals(timeValues[time]))
                    return false;
                return true;
            }
            else
            {
                timeValues[time] = pointGid;
                m_pointIdToSketchPoint[pointGid] = sp;
                return true;
            }
        }

        public SketchPoint getPoint(string pointId)
        {
            if (m_pointIdToSketchPoint.Contains(pointId))
            {
                return (SketchPoint) m_pointIdToSketchPoint[pointId];
            }
            else
            {
                return null;
            }
        }

    }
}
