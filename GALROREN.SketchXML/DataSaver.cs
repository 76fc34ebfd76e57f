/*
 * Builds a sketch as an in-memory XmlDocument whose root sketch element gains one child per event,
 * in the order the DataProcessor overrides are called. Points, finished strokes, erases, stroke
 * ends, resolution changes and the stop token each become an element through addElement, which
 * appends it and sets the modified flag. Root attributes such as id, domain and study are set in
 * place instead. The current username is written as the author when an element is built, and
 * saveXmlDoc writes the file and clears the flag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;

using Microsoft.Ink;
using GALROREN.Ink;

namespace GALROREN.SketchXML
{
	/// <summary>
	/// Keeps the sketch as an XML document: the root sketch element holds, in order, the element
	/// NetSendStrokeData would send for each stroke event.
	/// </summary>
	public class DataSaver : DataProcessor
	{
		private XmlDocument m_xmlDoc;
		private XmlElement m_root;
		/// <summary>
		/// Read when each element is built, so a later setUsername leaves the author attributes
		/// already written as they were.
		/// </summary>
		private string m_username;
		/// <summary>
		/// Set by every appended element and every root attribute change, and cleared only by
		/// saved.
		/// </summary>
		private bool m_modified;

		public DataSaver(string username, string sketchId, string units, float xRes, float yRes)
		{
			// Must be set before setResolution below, which writes it as the author of the first
			// dpi element.
			m_username = username;

			m_xmlDoc = new XmlDocument();
			m_xmlDoc.AppendChild(m_xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
			m_root = m_xmlDoc.CreateElement("sketch");
			m_xmlDoc.AppendChild(m_root);

			setSketchId(sketchId);
			m_root.SetAttribute("units", units);
			setResolution(xRes, yRes);

			// Nothing the user made has been added yet
			m_modified = false;
		}

		public override void setUsername(string newUsername)
		{
			m_username = newUsername;
		}

		public void setSketchId(string sketchId)
		{
			setRootAttribute("id", sketchId);
		}

		public void setDomain(string domain)
		{
			setRootAttribute("domain", domain);
		}

		public void setStudyName(string studyName)
		{
			setRootAttribute("study", studyName);
		}

		/// <summary>
		/// Marks the sketch modified even when there was no study attribute to remove.
		/// </summary>
		public void removeStudyName()
		{
			m_root.RemoveAttribute("study");
			m_modified = true;
		}

		/// <summary>
		/// Example: pressure 512 at (120, 45) with t=300 yields a point with x="120" y="45"
		/// time="300" pressure="512", followed by the author.
		/// </summary>
		public override void processNewPoint(string strokeId, string pointId, int x, int y, long t, int p)
		{
			XmlElement point = createPoint(strokeId, pointId, x, y, t);
			// Pressure goes before the author, as NetSendStrokeData writes it
			point.SetAttribute("pressure", p.ToString());
			point.SetAttribute("author", m_username);
		}

		public override void processNewPoint(string strokeId, string pointId, int x, int y, long t)
		{
			createPoint(strokeId, pointId, x, y, t).SetAttribute("author", m_username);
		}

		/// <summary>
		/// Example: opaque black (Transparency 0) gives alpha 255, which is ARGB 0xFF000000,
		/// written as -16777216. A Transparency outside 0 to 255 makes Color.FromArgb throw before
		/// any element is appended.
		/// </summary>
		public override void processNewFinishedStroke(DrawingAttributes da, String type, string strokeId, ArrayList strokePoints, string parentStrokeGid, long strokeStartTimeInMillis, long strokeEndTimeInMillis)
		{
			// Transparency runs opposite to alpha, packed as a signed ARGB int
			int argbColor = Color.FromArgb(255 - da.Transparency, da.Color.R, da.Color.G, da.Color.B).ToArgb();

			XmlElement shape = addElement("shape");
			shape.SetAttribute("type", type);
			shape.SetAttribute("id", strokeId);
			// An end time of zero or less falls back to the start time
			shape.SetAttribute("time", ((strokeEndTimeInMillis > 0) ? strokeEndTimeInMillis : strokeStartTimeInMillis).ToString());
			shape.SetAttribute("color", argbColor.ToString());
			shape.SetAttribute("width", da.Width.ToString());
			shape.SetAttribute("height", da.Height.ToString());
			shape.SetAttribute("penTip", da.PenTip.ToString());
			shape.SetAttribute("raster", da.RasterOperation.ToString());
			shape.SetAttribute("author", m_username);
			if (parentStrokeGid != "")
			{
				shape.SetAttribute("subStrokeOf", parentStrokeGid);
			}

			// A stroke that has only begun has no points yet
			if (strokePoints != null)
			{
				// Each item must be a string, or the cast throws partway and leaves the shape
				// holding only the args added so far.
				foreach (String pointId in strokePoints)
				{
					addArg(shape, "Point", pointId);
				}
			}
		}

		/// <summary>
		/// The erased stroke's shape stays in the document, and the erase is recorded as a later
		/// edit element holding a trigger and a Stroke arg.
		/// </summary>
		public override void processStrokeErase(String msgId, String strokeId, String triggerId, long eraseTime)
		{
			XmlElement edit = addElement("edit");
			edit.SetAttribute("type", "Erase");
			edit.SetAttribute("id", msgId);
			edit.SetAttribute("author", m_username);
			edit.SetAttribute("time", eraseTime.ToString());

			XmlElement trigger = m_xmlDoc.CreateElement("trigger");
			trigger.SetAttribute("type", "EraseStroke");
			trigger.InnerText = triggerId;
			edit.AppendChild(trigger);

			addArg(edit, "Stroke", strokeId);
		}

		public override void processStrokeEnd(String msgId, String strokeId)
		{
			XmlElement strokeEnd = addElement("strokeEnd");
			strokeEnd.SetAttribute("id", msgId);
			addArg(strokeEnd, "Stroke", strokeId);
		}

		/// <summary>
		/// Each call appends another dpi element rather than replacing one, so the resolution given
		/// to the constructor is always the root's first child.
		/// </summary>
		public override void setResolution(float xRes, float yRes)
		{
			XmlElement dpi = addElement("dpi");
			dpi.SetAttribute("author", m_username);
			dpi.SetAttribute("x", xRes.ToString());
			dpi.SetAttribute("y", yRes.ToString());
		}

		public override void stopSketch()
		{
			addElement("sketchToken");
		}

		/// <summary>
		/// True once anything was added or changed since this was made or last saved.
		/// </summary>
		public bool isModified()
		{
			return m_modified;
		}

		public void saved()
		{
			m_modified = false;
		}

		/// <summary>
		/// If Save throws, saved is not reached and the sketch stays marked modified.
		/// </summary>
		public void saveXmlDoc(string filename)
		{
			m_xmlDoc.Save(filename);
			saved();
		}

		/// <summary>
		/// Overwrites any attribute of that name, and marks the sketch modified even when the value
		/// is unchanged.
		/// </summary>
		private void setRootAttribute(string name, string value)
		{
			m_root.SetAttribute(name, value);
			m_modified = true;
		}

		private XmlElement addElement(string name)
		{
			XmlElement element = m_xmlDoc.CreateElement(name);
			m_root.AppendChild(element);
			m_modified = true;
			return element;
		}

		private XmlElement createPoint(string strokeId, string pointId, int x, int y, long t)
		{
			XmlElement point = addElement("point");
			point.SetAttribute("strokeId", strokeId);
			point.SetAttribute("pointId", pointId);
			point.SetAttribute("x", x.ToString());
			point.SetAttribute("y", y.ToString());
			point.SetAttribute("time", t.ToString());
			return point;
		}

		/// <summary>
		/// Leaves m_modified alone, because every caller builds the parent with addElement, which
		/// has already set it.
		/// </summary>
		private void addArg(XmlElement parent, string type, string value)
		{
			XmlElement arg = m_xmlDoc.CreateElement("arg");
			arg.SetAttribute("type", type);
			arg.InnerText = value;
			parent.AppendChild(arg);
		}
	}
}
