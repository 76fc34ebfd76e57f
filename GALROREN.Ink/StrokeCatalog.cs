/*
 * Keeps a two-way registry between the integer ids of strokes drawn in the ink picture and the
 * GUID strings that identify strokes and points on the network, and turns ink activity into
 * DataProcessor messages. Local strokes are registered by addLocalStroke and streamed point by
 * point through addLocalPoint. Later, update diffs the picture's strokes against m_previousStrokes
 * and reports added, changed and deleted strokes; a changed stroke is re-sent under a fresh global
 * id whose parent is the old one. Remote strokes and points are stored in the SketchPointIndex and
 * StrokeInfo table, then drawn by rebuilding a picture stroke. To limit rebuilds, one remote
 * stroke at a time waits in a pending slot that a thread-pool timer flushes every REDRAW_DELAY
 * milliseconds. The four tables and m_previousStrokes change together under m_dataLock, while the
 * pending slot has its own lock.
 */
using System;
using System.Windows.Forms; 
using System.Drawing;
using System.Collections;
using System.Threading;
using Microsoft.Ink;

namespace GALROREN.Ink
{
	public class StrokeCatalog
	{
		/// <summary>
		/// Local id to the GALRORENStroke wrapper drawn with that id; entries are added but never
		/// removed in this class.
		/// </summary>
		private Hashtable m_localIdToStrokeHt;
		/// <summary>
		/// Local id to global id. After a rebuild gives a stroke a new local id, the old local id
		/// still maps to the same global id, which isStrokeCurrent and deletedStroke use to tell
		/// the current copy from a superseded one.
		/// </summary>
		private Hashtable m_localIdToGlobalIdHt;
		/// <summary>
		/// Entries stay after deleteStroke; deletion is only a flag on the StrokeInfo.
		/// </summary>
		private Hashtable m_globalIdToStrokeInfoHt;	//full data for a stroke
		/// <summary>
		/// Global id to the local id of the copy currently drawn for it; doUpdatedStroke overwrites
		/// it on every rebuild.
		/// </summary>
		private Hashtable m_globalIdToLocalIdHt;
		private static readonly Guid strokeStartTimeGuid = TimedInkPicture.startTimeGuid;//never changes
		/// <summary>
		/// Guards multi-step changes across the four tables and m_previousStrokes; each table is
		/// also a synchronized wrapper, so single reads elsewhere take no lock.
		/// </summary>
		private string m_dataLock = "";
		/// <summary>
		/// Global id of the most recent local erase stroke, attached to every delete message.
		/// </summary>
		private string m_lastEraseStrokeId = "";
		private SketchPointIndex m_sketchPointIndex;
		private DataProcessor m_dataSender;
		/// <summary>
		/// Strokes known at the last update plus those registered since; update diffs the picture
		/// against this list and then replaces it.
		/// </summary>
		ArrayList m_previousStrokes = new ArrayList();
        System.Threading.Timer m_redrawTimer;

		public StrokeCatalog(DataProcessor dataSender)
		{
			m_localIdToStrokeHt = Hashtable.Synchronized(new Hashtable(10));
			m_localIdToGlobalIdHt = Hashtable.Synchronized(new Hashtable(10));
			m_globalIdToStrokeInfoHt = Hashtable.Synchronized(new Hashtable(10));
			m_globalIdToLocalIdHt = Hashtable.Synchronized(new Hashtable(10));
			m_sketchPointIndex = new SketchPointIndex();
			m_dataSender = dataSender;
            // The timer callback runs on a thread-pool thread, first after REDRAW_DELAY ms and
            // then every REDRAW_DELAY ms, so doUpdatedStroke can run alongside callers on other
            // threads.
            m_redrawTimer = new System.Threading.Timer(new System.Threading.TimerCallback(redrawThread_TimerCallback), null, REDRAW_DELAY, REDRAW_DELAY);
		}

		/// <summary>
		/// Returns the local id of the copy currently drawn for the global id, or -1 when the
		/// global id is unknown.
		/// </summary>
		public int getLocalStrokeId(string strokeGlobalId) 
		{//old id will be returned if global id has not changed yet
			object temp = m_globalIdToLocalIdHt[strokeGlobalId];
			if (temp == null) 
			{
				return -1;
			}
			else 
			{
				return (int)temp;
			}
		}

		/// <summary>
		/// A dirty info is skipped by update's point-count and end-point checks until addLocalPoint
		/// marks it clean again; a global id with no StrokeInfo is ignored.
		/// </summary>
		public void setStrokeInfoDirty(int strokeLocalId)
		{
			string strokeGid = getStrokeGlobalId(strokeLocalId);
			StrokeInfo strInfo = (StrokeInfo) m_globalIdToStrokeInfoHt[strokeGid];
			if (strInfo!=null) 
			{
				strInfo.setDirtyStatus(true);
			}
		}

		/// <summary>
		/// Returns null for an unknown id; a stroke flagged deleted is still returned.
		/// </summary>
		public GALRORENStroke getStroke(string strokeGlobalId)
		{
			StrokeInfo info = (StrokeInfo)m_globalIdToStrokeInfoHt[strokeGlobalId];
			if (info==null) return null;
			return info.getStroke();
		}
	
		public string getStrokeGlobalId(int strokeLocalId) 
		{
			lock(m_dataLock) 
			{
				return (String)m_localIdToGlobalIdHt[strokeLocalId];
			}
		}
		
		/// <summary>
		/// The stroke must carry the shared start-time property holding a long.
		/// </summary>
		private long getStrokeStartTime(GALRORENStroke s)
		{
			return (long) s.getStroke().ExtendedProperties[strokeStartTimeGuid].Data;
		}

		/// <summary>
		/// Returns true only when the stroke is announced, which happens for Ink or EraseInk; other
		/// types are registered but not sent, and any exception yields false.
		/// </summary>
		public bool addLocalStroke(GALRORENStroke s, StrokeInfo.StrokeInkType type)
		{
			bool res = false;
			try
			{
				lock(s) 
				{//cannot add stroke if the system is deleting it
					if(s.isDeleted()) return res;
					string globalId = generateNewGid();
					int localId = s.getId();
					StrokeInfo info = new StrokeInfo(type, globalId, s.getDrawingAttributesCopy());
					info.setStroke(s);
					long startTime = getStrokeStartTime(s);
					// Tagging the ink stroke with its global id lets changedStroke and addedStroke
					// later find its previous StrokeInfo and type.
					s.addExtendedProperty(StrokeInfo.stroke_id, globalId);
					//if erase or stroke, send dataGram
					lock(m_dataLock) 
					{
						m_globalIdToLocalIdHt[globalId] = localId;
						m_localIdToGlobalIdHt[localId]  = globalId;
						m_localIdToStrokeHt[localId]    = s;
						m_globalIdToStrokeInfoHt[globalId] = info;
						// Tracking the stroke here keeps the next update from treating it as newly
						// appeared.
						m_previousStrokes.Add(s);
					}

					if(type== StrokeInfo.StrokeInkType.Ink) 
					{
						m_dataSender.processNewInProgressStroke(info.getDrawingAttributes(), "Stroke", globalId, startTime);
						res =  true;
					}
					else if(type == StrokeInfo.StrokeInkType.EraseInk)
					{
						// Remembered so later delete messages can name this erase stroke.
						m_lastEraseStrokeId=globalId;
						m_dataSender.processNewInProgressStroke(info.getDrawingAttributes(), "Erase", globalId, startTime);
						res =  true;
					}
				}
			}
			catch(Exception)
			{
			}
			return res;
		}

		/// <summary>
		/// Stores a remote stroke, then draws or queues it through the pending slot. A global id
		/// that is already known returns false and causes no redraw.
		/// </summary>
		public bool addRemoteStroke(StrokeInfo.StrokeInkType type, string strokeGlobalId, Microsoft.Ink.DrawingAttributes baseAttributes, Color c, float width, float height, string penTip, string raster, ArrayList strokePointIds, NetworkTimedInkPicture timedInk)
		{ //not possible to happen at the same time when the local user draws
		  //otherwise, the current for loop to add all the packetdata will have to be done in processNewStroke in NETWorkTimedInkPicture
		  //in order to ensure that the packets will be added only when the stroke is completely retrieved		
			bool res = addRemoteStrokeData(type, strokeGlobalId, baseAttributes, c, width, height, penTip, raster, strokePointIds);
            if (res)
            {
                res = createUpdatedRemoteStroke(strokeGlobalId, timedInk);
            }
            return res;
		}

		/// <summary>
		/// Builds a StrokeInfo from points already in the index. Every listed point id must be
		/// known: one missing point returns false before the info is stored, so the stroke is not
		/// registered at all.
		/// </summary>
		private bool addRemoteStrokeData(StrokeInfo.StrokeInkType type, string strokeGlobalId, Microsoft.Ink.DrawingAttributes baseAttributes, Color c, float width, float height, string penTip, string raster, ArrayList strokePointIds)
		{
			bool res = false;
			//id might be altered between local and remote
			StrokeInfo info = (StrokeInfo)m_globalIdToStrokeInfoHt[strokeGlobalId];
			if (info==null) 
			{
				info = new StrokeInfo(type, strokeGlobalId, baseAttributes, c, width, height, penTip, raster);
				if (strokePointIds!=null && strokePointIds.Count>0) 
				{
					for (int i=0; i<strokePointIds.Count; i++) 
					{
						string pointGlobalId = (string) strokePointIds[i];
						SketchPoint point = m_sketchPointIndex.getPoint(pointGlobalId);
						if (point==null) return false;//actually should not have null
						// The point is also filed under this stroke; only points the index accepts
						// change the stroke data.
						res = m_sketchPointIndex.addPoint(strokeGlobalId, pointGlobalId, point);
						if (res) 
						{
							info.updateStrokeData(point);
						}
					}
				}
				lock(m_dataLock) 
				{
					m_globalIdToStrokeInfoHt[strokeGlobalId] = info;
				}
				res = true;
			}
			return res;
		}

		/// <summary>
		/// Each local point gets a fresh global id and is sent at once, with pressure only when the
		/// sample has it. Returns false when the stroke has no global id or no info, or the index
		/// rejects the point.
		/// </summary>
		public bool addLocalPoint(int strokeLocalId, SketchPoint sp)
		{//sent
			bool res = false;
			string strokeGlobalId = (String)m_localIdToGlobalIdHt[strokeLocalId];
			if (strokeGlobalId!=null) 
			{
				string pointGlobalId = generateNewGid();
				StrokeInfo info = (StrokeInfo)m_globalIdToStrokeInfoHt[strokeGlobalId];
				if (info==null) 
				{
					return false;
				}
				//don't calculate rectangle here
				res = m_sketchPointIndex.addPoint(strokeGlobalId, pointGlobalId, sp);
				if (res) 
				{
					info.updateStrokeData(sp);
					// Marking the info clean lets update resume comparing it with the drawn
					// stroke.
					info.setStrokeInfoClean();
					if (sp.hasPressure())
					{
						m_dataSender.processNewPoint(strokeGlobalId, pointGlobalId, sp.getX(), sp.getY(), sp.getTime(), sp.getPressure());
					}
					else
					{
						m_dataSender.processNewPoint(strokeGlobalId, pointGlobalId, sp.getX(), sp.getY(), sp.getTime());
					}
				}
			}
			return res;
		}

		public void stopSketch()
		{
			m_dataSender.stopSketch();
		}

		/// <summary>
		/// The index must accept the point before anything else happens; when no StrokeInfo exists
		/// yet, only the index holds the point.
		/// </summary>
		public bool addRemotePoint(string strokeGlobalId, string pointGlobalId, SketchPoint sp, NetworkTimedInkPicture timedInk)
		{
			bool res = m_sketchPointIndex.addPoint(strokeGlobalId, pointGlobalId, sp);
			if (!res) 
			{
				return res;
			}
			StrokeInfo info = (StrokeInfo)m_globalIdToStrokeInfoHt[strokeGlobalId];
			if(info!=null)
			{ //this is done every time a point is added
				info.updateStrokeData(sp);	
			}

			res = createUpdatedRemoteStroke(strokeGlobalId, timedInk);
			return res;
		}

		/// <summary>
		/// Guards the pending slot below; kept apart from m_dataLock so marking a stroke pending
		/// does not wait for a rebuild in progress.
		/// </summary>
		private object m_redrawLock = "lock";
		/// <summary>
		/// Global id of the one remote stroke waiting to be rebuilt, or null; a new value replaces
		/// the old one, so callers flush first.
		/// </summary>
		private string m_pendingId = null;
		private NetworkTimedInkPicture m_pendingInk = null;

		/// <summary>
		/// Trace for stroke A with nothing drawn yet: A is not pending, so any other pending stroke
		/// is drawn and A becomes pending; since A has no drawn copy, updatePending draws it now
		/// and empties the slot. The next point of A makes it pending again, where it stays until
		/// the timer or a point of another stroke flushes it. Returns the last flush result, or
		/// true if no flush ran.
		/// </summary>
		public bool createUpdatedRemoteStroke(string strokeGlobalId, NetworkTimedInkPicture timedInk)
		{
            bool updated = true;
			if (!(isPending(strokeGlobalId))) 
			{
				// The pending thing isn't this stroke, meaning it hasn't been
				// drawn yet, so be safe and update it (draw a complete image
				// for it at least) so we don't get incomplete images until
				// the timer catches up later
				updated = updatePending();
                makePending(strokeGlobalId, timedInk);
			}
            StrokeInfo info = (StrokeInfo)m_globalIdToStrokeInfoHt[strokeGlobalId];
            if (info != null && info.getStroke() == null)
            {
                updated = updatePending();
            }

            return updated;
            }

        /// <summary>
        /// Local callers rebuild at once, bypassing the pending slot.
        /// </summary>
        public bool createUpdatedLocalStroke(string strokeGlobalId, NetworkTimedInkPicture timedInk)
        {
            return doUpdatedStroke(strokeGlobalId, timedInk);
        }

        /// <summary>
        /// Replaces the drawn copy of a stroke with one built from its StrokeInfo points. The new
        /// local id takes over the global-to-local entry while the old local id keeps its global
        /// id, so the old copy reads as superseded. Unknown ids and strokes without points count as
        /// success; only an exception returns false.
        /// </summary>
        private bool doUpdatedStroke(string strokeGlobalId, NetworkTimedInkPicture timedInk)
        {
            bool res = false;
            try
            {
                StrokeInfo info = (StrokeInfo)m_globalIdToStrokeInfoHt[strokeGlobalId];
                if (info != null)
                {//deleted strokes can still have points added?
                    if (info.getNumPoints() > 0)
                    {
                        GALRORENStroke oldStroke = info.getStroke();
                        lock (m_dataLock)
                        {
                            info.createNewStroke(timedInk);
                            int localId = info.getStroke().getId();
                            m_globalIdToLocalIdHt[strokeGlobalId] = localId;
                            m_localIdToGlobalIdHt[localId] = strokeGlobalId;
                            m_localIdToStrokeHt[localId] = info.getStroke();
                            // Tracking the new copy and dropping the old one means neither shows
                            // up in update's lists of new or vanished strokes.
                            m_previousStrokes.Add(info.getStroke());
                            if (oldStroke != null)
                            {
                                timedInk.removeStroke(oldStroke);
                                timedInk.Invalidate();
                                m_previousStrokes.Remove(oldStroke);
                            }
                        }
                    }
                    res = true;
                }
                else res = true;
            }
            catch (Exception)
            {
            }
            return res;
        }

		/// <summary>
		/// True only when the stroke is not deleted and this local id is still the one drawn for
		/// its global id; a copy replaced by doUpdatedStroke gives false. The local id must be
		/// registered, as neither lookup is checked for null.
		/// </summary>
		public bool isStrokeCurrent(int strokeLocalId)
		{
			string strokeGlobalId = (string)m_localIdToGlobalIdHt[strokeLocalId];
			int localIdTemp = (int) m_globalIdToLocalIdHt[strokeGlobalId];
			StrokeInfo info = (StrokeInfo) m_globalIdToStrokeInfoHt[strokeGlobalId];
			return (info.isDeletedStroke()==false && strokeLocalId==localIdTemp);
		}

		/// <summary>
		/// Deletion only flags the StrokeInfo and stops tracking its drawn stroke; all id mappings
		/// stay, so lookups by either id still work.
		/// </summary>
		public bool deleteStroke(string strokeGlobalId)
		{
			StrokeInfo info = (StrokeInfo) m_globalIdToStrokeInfoHt[strokeGlobalId];
			if (info==null) 
			{
				return false;
			}
			lock(m_dataLock) 
			{
				
				info.setTypeToDeleted();
				m_previousStrokes.Remove(info.getStroke());
			}
			return true;
		}

		/// <summary>
		/// The erase message gets a fresh id and names the erased stroke, the last local erase
		/// stroke and the current time; a null or empty id sends nothing.
		/// </summary>
		public void sendDeleteStrokeMessage(string strokeGlobalId)
		{
			if (strokeGlobalId!=null && strokeGlobalId!="" )
			{
				string deleteStrokeId = generateNewGid();
				m_dataSender.processStrokeErase(deleteStrokeId, strokeGlobalId, m_lastEraseStrokeId, StrokeTimer.getCurrentTime());
			}
		}

		/// <summary>
		/// Sends an end message under a fresh id; a null or empty id sends nothing.
		/// </summary>
		public void sendEndStrokeMessage(string strokeGlobalId)
		{
			if (strokeGlobalId!=null && strokeGlobalId!="" )
			{
				string endStrokeId = generateNewGid();
				m_dataSender.processStrokeEnd(endStrokeId, strokeGlobalId);
			}
		}

		private string generateNewGid()
		{
			return System.Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Called by update when a tracked stroke's point count shrank or its first or last point
		/// moved. The stroke is re-sent as a new stroke under a fresh global id with the old id as
		/// parent, then the old id is flagged deleted and an erase is sent for it. When the stroke
		/// carries no known global id, the type defaults to Ink.
		/// </summary>
		private void changedStroke(GALRORENStroke s)
		{
			if (s.isDeleted()==false)//delete handled externally?
			{
				StrokeInfo.StrokeInkType strokeType = StrokeInfo.StrokeInkType.Ink;
				string oldStrokeGid = "";
				if (s.hasExtendedProperty(StrokeInfo.stroke_id)) 
				{
					oldStrokeGid = (string) s.getExtendedProperty(StrokeInfo.stroke_id);
				}
				if (m_globalIdToStrokeInfoHt.ContainsKey(oldStrokeGid)) 
				{
					StrokeInfo oldInfo = (StrokeInfo) m_globalIdToStrokeInfoHt[oldStrokeGid];
					strokeType = oldInfo.getStrokeType();
				}
				
				string newStrokeGid = generateNewGid();//always generate new gid - the protocol handles indicating it's a change
				StrokeInfo info = new StrokeInfo(strokeType, newStrokeGid, s.getDrawingAttributesCopy());
				info.setParentStrokeGid(oldStrokeGid);
				// Points go out before the finished-stroke message because addRemoteStrokeData
				// rejects a stroke whose listed point ids are not yet known.
				ArrayList pointIds = getAndSendPointsInStroke(s, info, oldStrokeGid, newStrokeGid);

				// Re-tagging the ink stroke and remapping its local id make the next update
				// compare it against the new info.
				lock(m_dataLock) 
				{
					info.setStroke(s);
					s.addExtendedProperty(StrokeInfo.stroke_id, newStrokeGid);
					int localId = s.getId();
					m_localIdToStrokeHt[localId] = s;
					m_localIdToGlobalIdHt[localId] = newStrokeGid;
					m_globalIdToStrokeInfoHt[newStrokeGid] = info;
					m_globalIdToLocalIdHt[newStrokeGid] = localId;
				}
				long timeStamp = StrokeTimer.getCurrentTime();

				if(strokeType== StrokeInfo.StrokeInkType.Ink) 
				{
					m_dataSender.processNewFinishedStroke(s.getDrawingAttributes(), "Stroke", newStrokeGid, pointIds, oldStrokeGid, info.getStartTimeInMillis(), timeStamp);
				}
				else if(strokeType == StrokeInfo.StrokeInkType.EraseInk)
				{
					// The erase variant carries no parent id, unlike the Ink variant.
					m_dataSender.processNewFinishedStroke(s.getDrawingAttributes(), "Erase", newStrokeGid, pointIds, info.getStartTimeInMillis(), timeStamp);
				}
				deleteStroke(oldStrokeGid);
				sendDeleteStrokeMessage(oldStrokeGid);
			} 
            else
			{
				// A deleted stroke is only announced under its current global id; its StrokeInfo
				// is left as it is.
				string delId = (string) m_localIdToGlobalIdHt[s.getId()];
				if (delId!=null) 
				{
					sendDeleteStrokeMessage(delId);
				}
			}
		}
		/// <summary>
		/// Does the same re-send as changedStroke for strokes newly seen in the picture with
		/// inkDeletedGuid set to false, without deleting or erasing the old id.
		/// </summary>
		private void addedStroke(GALRORENStroke s)
		{
			if (s.isDeleted()==false)//delete handled externally?
			{
				StrokeInfo.StrokeInkType strokeType = StrokeInfo.StrokeInkType.Ink;
				string oldStrokeGid = "";
				if (s.hasExtendedProperty(StrokeInfo.stroke_id)) 
				{
					oldStrokeGid = (string) s.getExtendedProperty(StrokeInfo.stroke_id);
				}
				if (m_globalIdToStrokeInfoHt.ContainsKey(oldStrokeGid)) 
				{
					StrokeInfo oldInfo = (StrokeInfo) m_globalIdToStrokeInfoHt[oldStrokeGid];
					strokeType = oldInfo.getStrokeType();
				}
				
				string newStrokeGid = generateNewGid();//always generate new gid - the protocol handles indicating it's a change
				StrokeInfo info = new StrokeInfo(strokeType, newStrokeGid, s.getDrawingAttributesCopy());
				info.setParentStrokeGid(oldStrokeGid);
				ArrayList pointIds = getAndSendPointsInStroke(s, info, oldStrokeGid, newStrokeGid);

				lock(m_dataLock) 
				{
					info.setStroke(s);
					s.addExtendedProperty(StrokeInfo.stroke_id, newStrokeGid);
					int localId = s.getId();
					m_localIdToStrokeHt[localId] = s;
					m_localIdToGlobalIdHt[localId] = newStrokeGid;
					m_globalIdToStrokeInfoHt[newStrokeGid] = info;
					m_globalIdToLocalIdHt[newStrokeGid] = localId;
				}
				long timeStamp = StrokeTimer.getCurrentTime();

				if(strokeType== StrokeInfo.StrokeInkType.Ink) 
				{
					m_dataSender.processNewFinishedStroke(s.getDrawingAttributes(), "Stroke", newStrokeGid, pointIds, oldStrokeGid, info.getStartTimeInMillis(), timeStamp);
				}
				else if(strokeType == StrokeInfo.StrokeInkType.EraseInk)
				{
					m_dataSender.processNewFinishedStroke(s.getDrawingAttributes(), "Erase", newStrokeGid, pointIds, info.getStartTimeInMillis(), timeStamp);
				}
				//don't need to call deleteStroke(oldStrokeGid) - local delete already handled
				//don't need to call sendDeleteStrokeMessage(oldStrokeGid) - local delete already handled
			} 
		}

		/// <summary>
		/// Flags the stroke's info deleted, but sends the erase only if the global id still maps to
		/// this stroke's local id, so removing a superseded copy sends nothing.
		/// </summary>
		private void deletedStroke(GALRORENStroke s)
		{
			string delId = (string) m_localIdToGlobalIdHt[s.getId()];
			if (delId != null)
			{
				deleteStroke(delId);
			}
			if (delId != null && m_globalIdToLocalIdHt[delId] != null && m_globalIdToLocalIdHt[delId].Equals(s.getId()))
			{
				sendDeleteStrokeMessage(delId);
			}
		}

		/// <summary>
		/// Fills two set differences and the intersection of two stroke lists. ArrayList.Remove and
		/// Contains compare with Equals, and Remove drops only the first match, so duplicates can
		/// survive. aIntersectb receives entries from a and should come in empty; aMinusb and
		/// bMinusa are replaced.
		/// </summary>
		private void computeArrays(ref ArrayList a, ref ArrayList b, ref ArrayList aMinusb, ref ArrayList bMinusa, ref ArrayList aIntersectb)
		{
			aMinusb = (ArrayList) a.Clone();
			bMinusa = (ArrayList) b.Clone();

			for (int i = 0; i < a.Count; i++)
			{
				GALRORENStroke stroke = (GALRORENStroke) a[i];
				bMinusa.Remove(stroke);

				if (b.Contains(stroke))
				{
					aIntersectb.Add(stroke);
				}
			}

			for (int i = 0; i < b.Count; i++)
			{
				GALRORENStroke stroke = (GALRORENStroke) b[i];
				aMinusb.Remove(stroke);
			}
		}

		public bool update(NetworkTimedInkPicture timedInk)
		{
			try
			{
                bool changed = false;
                // Held for the whole diff; the helper methods lock m_dataLock again, which Monitor
                // allows on the same thread.
                Monitor.Enter(m_dataLock);
                try
                {
                    ArrayList curStrokes = new ArrayList();
                    // Fresh wrappers are built on each call, so matching them with earlier lists
                    // rests on GALRORENStroke.Equals.
                    foreach (Microsoft.Ink.Stroke s in timedInk.Ink.Strokes)
                    {
                        curStrokes.Add(new GALRORENStroke(s));
                    }

                    // This copy becomes the new m_previousStrokes, edited as strokes are added or
                    // dropped.
                    ArrayList allPreviousStrokes = new ArrayList(m_previousStrokes);

                    ArrayList aMinusb = new ArrayList();
                    ArrayList bMinusa = new ArrayList();
                    ArrayList aIntersectb = new ArrayList();
                    ArrayList deletedStrokes = new ArrayList();

                    // With curStrokes passed as a, the local bMinusa receives current minus
                    // previous (new strokes) and aMinusb receives previous minus current (vanished
                    // strokes). Example: previous [P,Q] and current [Q,R] give aMinusb [P],
                    // bMinusa [R] and aIntersectb [Q].
                    computeArrays(ref curStrokes, ref m_previousStrokes, ref bMinusa, ref aMinusb, ref aIntersectb);

                    for (int i = 0; i < aMinusb.Count; i++)
                    {
                        GALRORENStroke s = (GALRORENStroke)aMinusb[i];
                        // A vanished stroke counts as deleted when its wrapper says so or its
                        // inkDeletedGuid property is false; otherwise it is dropped from tracking
                        // without any message.
                        if (s.isDeleted())
                        {
                            deletedStrokes.Add(s);
                        }
                        else if (s.hasExtendedProperty(StrokeInfo.inkDeletedGuid) && ((bool)s.getExtendedProperty(StrokeInfo.inkDeletedGuid) == false))
                        {
                            deletedStrokes.Add(s);
                        }
                        else
                        {
                            allPreviousStrokes.Remove(s);
                        }
                    }

                    for (int i = 0; i < bMinusa.Count; i++)
                    {
                        GALRORENStroke s = (GALRORENStroke)bMinusa[i];
                        // Only new strokes that are live and carry inkDeletedGuid set to false are
                        // announced and tracked; the others stay untracked and reappear as new on
                        // the next call.
                        if (  (s.isDeleted() == false)
                            && (s.hasExtendedProperty(StrokeInfo.inkDeletedGuid) == true)
                            && ((bool)s.getExtendedProperty(StrokeInfo.inkDeletedGuid) == false) )
                        {
                            changed = true;
                            addedStroke(s);
                            allPreviousStrokes.Add(s); //a new stroke has been added
                        }
                    }

                    for (int i = 0; i < aIntersectb.Count; i++)
                    {
                        GALRORENStroke s = (GALRORENStroke)aIntersectb[i];
                        if (s.isDeleted() == false)
                        {
                            int strokeId = s.getId();
                            object temp = m_localIdToGlobalIdHt[strokeId];
                            if (temp != null)
                            {//existing strokes that don't have new data or are deleted?
                                string globalStrokeId = (string)temp;
                                temp = m_globalIdToStrokeInfoHt[globalStrokeId];
                                if (temp != null)
                                {
                                    StrokeInfo info = (StrokeInfo)temp;
                                    if (info != null)
                                    {
                                        lock (info)
                                        {
                                            // Dirty infos, and infos whose recorded stroke is a
                                            // different copy, are skipped.
                                            if (((info.isDirty() == false) && (s.Equals(info.getStroke()))))
                                            {
                                                int thisNumPoints = info.getNumPoints();
                                                int newNumPoints = s.getPointCount();
                                                if (thisNumPoints != newNumPoints)
                                                {
                                                    // A growing point count is left alone; a shrinking
                                                    // count, or a moved first or last point at equal
                                                    // counts, makes the stroke be re-sent.
                                                    if (thisNumPoints < newNumPoints)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        changed = true;
                                                        changedStroke(s);
                                                        continue;
                                                    }
                                                }

                                                if (s.hasPoints())
                                                {
                                                    Point firstPoint = s.getPoint(0);
                                                    Point lastPoint = s.getPoint(newNumPoints - 1);
                                                    if (!info.isFirstPointSame(firstPoint) || !info.isLastPointSame(lastPoint))
                                                    {
                                                        changed = true;
                                                        changedStroke(s);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Deletions run after adds and changes, and each one is removed from the
                    // tracked list.
                    for (int i = 0; i < deletedStrokes.Count; i++)
                    {
                        GALRORENStroke s = (GALRORENStroke)deletedStrokes[i];
                        changed = true;
                        deletedStroke(s);
                        allPreviousStrokes.Remove(s);
                    }
                    // Reached only if no step threw; after an exception the old list stays in
                    // place.
                    m_previousStrokes = allPreviousStrokes;
                }
                finally
                {
                    Monitor.Exit(m_dataLock);
                }
                return changed;
            }
            catch(Exception)
			{
                return true; //catchall for nasty bug -> use the most memory
            }
		}

		/// <summary>
		/// Copies a stroke's packets into the index under newStrokeGid and returns their point ids
		/// in packet order. Returns null for a deleted stroke, for one with no packets, or on any
		/// exception.
		/// </summary>
		private ArrayList getAndSendPointsInStroke(GALRORENStroke s, StrokeInfo newStrokeInfo, string oldStrokeGid, string newStrokeGid)
		{
			try
			{
				if (s.isDeleted()) return null;
				if (s.getPacketCount()<=0) return null;
				StrokeInfo oldStrokeInfo = (StrokeInfo) m_globalIdToStrokeInfoHt[oldStrokeGid];			
				long startTime;
				// Without the start-time property the old StrokeInfo supplies the start time; if
				// that info is also missing, the access throws and the method returns null.
				if (s.hasExtendedProperty(strokeStartTimeGuid)) 
				{
					startTime = getStrokeStartTime(s);
				}
				else 
				{
					startTime = oldStrokeInfo.getStartTimeInMillis();
				}

				int[] xvals = s.getPacketValuesByProperty(PacketProperty.X);
				int[] yvals = s.getPacketValuesByProperty(PacketProperty.Y);
				int[] ticks = s.getPacketValuesByProperty(PacketProperty.TimerTick);
				long[] timeStamps = new long[ticks.Length];
				// Each timestamp is the tick plus the start time, so a start of 1000 and a tick of
				// 15 give 1015.
				for(int i = 0; i < ticks.Length; i++)
				{
					timeStamps[i] = ticks[i] + startTime;
				}

				ArrayList ptIds = new ArrayList(xvals.Length);
				for (int i=0; i<xvals.Length; i++ )
				{
					// A point of the old stroke with the same x, y and timestamp keeps its id and
					// pressure and is not resent; any other point gets a fresh id and is sent now.
					string ptGid = m_sketchPointIndex.getPointId(oldStrokeGid, xvals[i], yvals[i], timeStamps[i]);
					int pressure = -1;
					bool hasPres = false;
					if (ptGid == "") 
					{
						ptGid = generateNewGid();
						// A stroke with no known parent sends its points without pressure.
						if (oldStrokeInfo != null && oldStrokeInfo.hasPressureData())
						{
							// Pressure is read for this packet index only.
							pressure = s.getPacketValuesByProperty(PacketProperty.NormalPressure, i)[0];
							m_dataSender.processNewPoint(newStrokeGid, ptGid, xvals[i], yvals[i], timeStamps[i], pressure);
							hasPres = true;
						}
						else
						{
							m_dataSender.processNewPoint(newStrokeGid, ptGid, xvals[i], yvals[i], timeStamps[i]);
						}
					}
					else
					{
						SketchPoint tempPoint = m_sketchPointIndex.getPoint(ptGid);
						if (tempPoint.hasPressure())
						{
							pressure = tempPoint.getPressure();
							hasPres = true;
						}
					}

					//need a new point with the new ptGid
					SketchPoint sp;
					if(hasPres)
					{
						sp = new SketchPoint(xvals[i], yvals[i], pressure, timeStamps[i]);
					}
					else
					{
						sp = new SketchPoint(xvals[i], yvals[i], timeStamps[i]);
					}
					// Only points the index accepts are added to the stroke data and to the
					// returned ids.
					bool pointAdded = m_sketchPointIndex.addPoint(newStrokeGid, ptGid, sp);
					if (pointAdded) 
					{
						newStrokeInfo.updateStrokeData(sp);
						ptIds.Add(ptGid);
					}
				}
				return ptIds;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// True only when gsid is the stroke currently waiting in the pending slot.
		/// </summary>
		private bool isPending(string gsid) 
		{
			lock (m_redrawLock) 
			{
				if (m_pendingId == null) 
				{
					return false;
				}
				return (gsid == m_pendingId);
			}
		}

		/// <summary>
		/// Flushes the pending stroke on each timer tick.
		/// </summary>
		public void redrawThread_TimerCallback(Object state) 
		{
			updatePending();
		}

		/// <summary>
		/// Takes the pending stroke and clears the slot under the lock, then rebuilds it outside
		/// the lock. Returns true when nothing was pending, otherwise the rebuild result.
		/// </summary>
		private bool updatePending() 
		{
			String strokeGlobalId;
			NetworkTimedInkPicture timedInk;
			lock (m_redrawLock) 
			{
				if (m_pendingId == null || m_pendingInk == null) 
				{
					return true;
				}
				strokeGlobalId = m_pendingId;
				timedInk = m_pendingInk;
				m_pendingId = null;
				m_pendingInk = null;
			}
			return doUpdatedStroke(strokeGlobalId, timedInk);
		}

		/// <summary>
		/// Replaces any stroke already pending without drawing it.
		/// </summary>
		private void makePending(string gsid, NetworkTimedInkPicture ink) 
		{
			lock (m_redrawLock) 
			{
				m_pendingId = gsid;
				m_pendingInk = ink;
			}
		}
		/// <summary>
		/// Timer due time and period, in milliseconds.
		/// </summary>
		private static int REDRAW_DELAY = 1000;
	}
}
