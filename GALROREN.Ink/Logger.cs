/*
 * Writes timestamped messages to one numbered text log, created in a fixed shared directory when
 * the class is first used, and flushes after each write.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace GALROREN.Ink {
public class Logger
{
	public const bool ACTIVE = false;

	private static StreamWriter m_writer;
	private static string m_logDirectory;

	/// <summary>
	/// Tries log0.txt, log1.txt and so on, taking the first name that does not exist yet, so
	/// earlier logs are never overwritten.
	/// </summary>
	static Logger()
	{
		m_logDirectory = @"\\fileserver.example\u\l\loguser\logs\";
		int i = 0;

		String filename = createFilename(i);
		while (File.Exists(filename))
		{
			i++;
			filename = createFilename(i);
		}
		m_writer = File.CreateText(filename);
		m_writer.WriteLine("Log started: " + DateTime.Now.ToLongDateString());
		m_writer.WriteLine("Computer name: " + Environment.MachineName);
		m_writer.WriteLine("-----------------------------------------------------------");
		m_writer.WriteLine();
		m_writer.WriteLine();
		m_writer.Flush();
	}

    public static void AddMessage(string msg) 
	
	{
		// Any write failure is swallowed, so logging never throws into callers.
		try { 
			lock (m_writer)
			{
				m_writer.WriteLine(DateTime.Now.ToLongTimeString() + "  -->  " + msg);
				m_writer.Flush();
			}
		} 
		catch {}
	}

	private static string createFilename(int i)
	{
		return (m_logDirectory + "log" + i + ".txt");
	}
}

}
