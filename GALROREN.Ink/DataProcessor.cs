/*
 * Defines the abstract receiver for ink events: points, strokes, erases, stroke ends, username,
 * resolution and sketch stop. Both concrete stroke helpers funnel into the seven-argument abstract
 * processNewFinishedStroke, so subclasses implement only that one stroke method.
 */
using System;
using Microsoft.Ink;
using System.Collections;

namespace GALROREN.Ink
{
	/*
	 * The abstract class that all forms of data post processing should extend
	 * 
	 */
	public abstract class DataProcessor
	{

		/// <summary>
		/// Overload carrying pen pressure p; the next one omits pressure entirely.
		/// </summary>
		public abstract void processNewPoint(String strokeId, String pointId, int x, int y, long t, int p);
		public abstract void processNewPoint(String strokeId, String pointId, int x, int y, long t);

		// Alternative method to starting a new in progress stroke
		public void processNewInProgressStroke(DrawingAttributes da, String type, string strokeId, long strokeStartTimeInMillis)
		{
			// Reuses the finished-stroke path with null points and an end time of -1, which
			// NetSendStrokeData turns into an empty shape stamped with the start time.
			processNewFinishedStroke(da, type, strokeId, null, strokeStartTimeInMillis, -1);
		}

		public void processNewFinishedStroke(DrawingAttributes da, String type, string strokeId, ArrayList strokePoints, long strokeStartTimeInMillis, long strokeEndTimeInMillis)
		{
			// An empty parent id marks a top-level stroke, for which NetSendStrokeData omits
			// subStrokeOf.
			processNewFinishedStroke(da, type, strokeId, strokePoints, "", strokeStartTimeInMillis, strokeEndTimeInMillis);
		}

		public abstract void processNewFinishedStroke(DrawingAttributes da, String type, string strokeId, ArrayList strokePoints, string parentStrokeGid, long strokeStartTimeInMillis, long strokeEndTimeInMillis);

		public abstract void processStrokeErase(String msgId, String strokeId, String triggerId, long eraseTime);
		public abstract void processStrokeEnd(String msgId, String strokeId);
		public abstract void setUsername(string newUsername);
		public abstract void setResolution(float xRes, float yRes);
		public abstract void stopSketch();
	}
}
