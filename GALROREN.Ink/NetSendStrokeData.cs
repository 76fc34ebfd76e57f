using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.Ink;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Security;


namespace GALROREN.Ink
{
	public class NetSendStrokeData : DataProcessor
	{

		private StreamWriter m_sketchWriter = null;
		private string m_userId;
		private string m_username;

		public NetSendStrokeData(StreamWriter sketchWriter, string userId, string username)
		{
			m_sketchWriter = sketchWriter;
			m_userId = userId;
			// Kept escaped, since the username is only written into attribute values
			m_username = SecurityElement.Escape(username);
		}

		/*
		 * Changes the username
		 * 
		 */
		public override void setUsername(string newUsername)
		{
			m_username = SecurityElement.Escape(newUsername);
		}


		/*
		 * Create a message and post it
		 * 
		 */
		public override void processNewPoint(string strokeId, string pointId, int x, int y, long t, int p)
		{
			processNewPoint(strokeId, pointId, x, y, t, true, p);
		}

		public override void processNewPoint(string strokeId, string pointId, int x, int y, long t)
		{
			processNewPoint(strokeId, pointId, x, y, t, false, 0);
		}

		/// <summary>
		/// Pressure is written only when supplied, so points without pressure omit the attribute
		/// rather than sending 0.
		/// </summary>
		private void processNewPoint(string strokeId, string pointId, int x, int y, long t, bool hasPressure, int p)
		{
			string postMessage = "<point ";
			postMessage += "strokeId=\"" + strokeId + "\" ";
			postMessage += "pointId=\"" + pointId + "\" ";
			postMessage += "x=\"" + x + "\" ";
			postMessage += "y=\"" + y + "\" ";
			postMessage += "time=\"" + t + "\" ";
			if (hasPressure)
			{
				postMessage += "pressure=\"" + p + "\" ";
			}
			postMessage += "author=\"" + m_username + "\" ";
			postMessage += "/>"; // closing tag
			sendMessage(postMessage);
		}

		/*
		 * Create a message and post it
		 * 
		 */
		public override void processNewFinishedStroke(DrawingAttributes da, String type, string strokeId, ArrayList strokePoints, string parentStrokeGid, long strokeStartTimeInMillis, long strokeEndTimeInMillis)
		{
			// Transparency runs opposite to alpha, so 255 - Transparency gives alpha; a
			// transparency of 55 yields alpha 200. The result is packed as a signed ARGB int.
			int argbColor = Color.FromArgb(255 - da.Transparency, da.Color.R, da.Color.G, da.Color.B).ToArgb();

			float width = da.Width;
			float height = da.Height;
			String penTip = da.PenTip.ToString();
			String rasterOperation = da.RasterOperation.ToString();

			string postMessage = "<shape type=\"" + type + "\" ";
			postMessage += "id=\"" + strokeId + "\" ";

			// Any end time of zero or less, including the -1 used for an in-progress stroke, falls
			// back to the start time.
			if (strokeEndTimeInMillis > 0)
			{
				postMessage += "time=\"" + strokeEndTimeInMillis + "\" ";
			}
			else
			{
				postMessage += "time=\"" + strokeStartTimeInMillis + "\" ";
			}
			postMessage += "color=\"" + argbColor + "\" ";
			postMessage += "width=\"" + width + "\" height=\"" + height + "\" ";
			postMessage += "penTip=\"" + penTip + "\" raster=\"" + rasterOperation + "\" ";
			postMessage += "author=\"" + m_username + "\" ";
			// Compared with "" rather than null, so a null parent id still writes an empty
			// subStrokeOf attribute.
			if (parentStrokeGid != "")
			{
				postMessage += "subStrokeOf=\"" + parentStrokeGid + "\" ";
			}
			postMessage += ">";

			// if strokePoints are null then this is only the start of the new stroke. strokePoints
			// haven't been defined, so just use this to create the pen.
			if (strokePoints != null)
			{
				for (int i = 0; i < strokePoints.Count; i++)
				{
					// Each element is cast to String, so a non-string entry throws
					// InvalidCastException before anything is sent.
					postMessage += "<arg type=\"Point\">" + (String)strokePoints[i] + "</arg>";
				}
			}
			postMessage += "</shape>";
			sendMessage(postMessage);
		}

		/*
		 * Create a message and post it
		 * 
		 */
		public override void processStrokeErase(String msgId, String strokeId, String triggerId, long eraseTime)
		{
			// Ids and trigger are concatenated without escaping, so markup characters in them pass
			// straight into the message.
			string postMessage = "<edit type=\"Erase\" id=\"" + msgId + "\" ";
			postMessage += "author=\"" + m_username + "\" time=\"" + eraseTime + "\">";
			postMessage += "<trigger type=\"EraseStroke\">";
			postMessage += triggerId;
			postMessage += "</trigger>";
			postMessage += "<arg type=\"Stroke\">";
			postMessage += strokeId;
			postMessage += "</arg></edit>";
			sendMessage(postMessage);
		}

		/*
		 * Create a message and post it
		 * 
		 */
		public override void processStrokeEnd(String msgId, String strokeId)
		{

			string postMessage = "<strokeEnd id=\"" + msgId + "\">";
			postMessage += "<arg type=\"Stroke\">";
			postMessage += strokeId;
			postMessage += "</arg></strokeEnd>";
			sendMessage(postMessage);
		}

		/*
		 * Set the resolution of the device which generated the ink.
		 * 
		 */
		public override void setResolution(float xRes, float yRes)
		{
			// Floats use the current culture's ToString, so the decimal separator depends on the
			// machine's locale.
			string postMessage = "<dpi author=\"" + m_username + "\" x=\"" + xRes.ToString() + "\" y=\"" + yRes.ToString() + "\"/>";
			sendMessage(postMessage);
		}

		/*
		 * Sends a close token for the sketch
		 * 
		 */
		public override void stopSketch()
		{

			string postMessage = "<sketchToken/>";
			sendMessage(postMessage);
		}

		/// <summary>
		/// Each message is one line, so readers can split the stream on newlines.
		/// </summary>
		private void sendMessage(string message)
		{
			try
			{
				// IOException is swallowed, so a broken stream silently drops messages; other
				// exceptions, such as a disposed writer, still propagate.
				m_sketchWriter.WriteLine(message);
			}
			catch (IOException)
			{
			}
		}
	}
}
