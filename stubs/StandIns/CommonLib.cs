// Stand-in for the host program's plug-in library (DalleRex.CommonLib): only the members that the
// import plug-ins and the host stand-in call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	public delegate void NewFileEventPoll(object source, string filename);

	/// <summary>
	/// Polls a folder and reports each new file that matches the filters.
	/// </summary>
	public class FileWatchItemPoll : IDisposable
	{
		private readonly System.Threading.Timer	m_objTimer;
		private HashSet<string>					m_setSeen		= new HashSet<string>();
		private bool							m_blnStarted;

		public event NewFileEventPoll NewFileArrived;

		public FileWatchItemPoll()
		{
			Interval	= 1000;
			m_objTimer	= new System.Threading.Timer(Poll);
		}

		public string Path { get; set; }
		/// <summary>
		/// One or more patterns split by ';'; none matches every file.
		/// </summary>
		public string Filters { get; set; }
		public object Payload { get; set; }
		/// <summary>
		/// Milliseconds between polls.
		/// </summary>
		public int Interval { get; set; }
		public ISynchronizeInvoke SynchronizingObject { get; set; }

		public bool Started
		{
			get	{	return m_blnStarted;	}
			set
			{
				m_blnStarted	= value;
				m_objTimer.Change(value ? Interval : Timeout.Infinite, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Counts the files there now as seen.
		/// </summary>
		public void ExistingFiles()
		{
			HashSet<string> setFiles = Files();
			lock (this)
				m_setSeen	= setFiles;
		}

		private HashSet<string> Files()
		{
			HashSet<string> setFiles = new HashSet<string>();
			if (Directory.Exists(Path))
				foreach (string strFilter in (Filters ?? "").Split(';'))
					setFiles.UnionWith(Directory.GetFiles(Path, strFilter.Trim() == "" ? "*" : strFilter.Trim()));
			return setFiles;
		}

		private void Poll(object state)
		{
			// A poll never starts while the last one runs; that one times the next.
			if (!Monitor.TryEnter(m_objTimer))
				return;
			try
			{
				HashSet<string>	setFiles	= Files();
				List<string>	lstNew		= new List<string>();
				lock (this)
				{
					foreach (string strFile in setFiles)
						if (!m_setSeen.Contains(strFile))
							lstNew.Add(strFile);
					m_setSeen	= setFiles;
				}
				foreach (string strFile in lstNew)
				{
					NewFileEventPoll objHandler = NewFileArrived;
					if (!m_blnStarted || objHandler == null)
						break;
					if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
						SynchronizingObject.Invoke(objHandler, new object[]{this, strFile});
					else
						objHandler(this, strFile);
				}
			}
			catch (Exception objException)
			{
				Console.WriteLine(objException.Message);
			}
			finally
			{
				try
				{
					if (m_blnStarted)
						m_objTimer.Change(Interval, Timeout.Infinite);
				}
				catch (ObjectDisposedException)
				{}
				Monitor.Exit(m_objTimer);
			}
		}

		public void Dispose()
		{
			m_blnStarted	= false;
			m_objTimer.Dispose();
		}
	}

	/// <summary>
	/// Wraps the progress bar that an importer advances, and the Abort flag it reads.
	/// </summary>
	public class PWProgressBar
	{
		private readonly ProgressBar m_prgBar;

		public PWProgressBar(ProgressBar prgBar)
		{
			m_prgBar	= prgBar;
		}

		public PWProgressBar() : this(null)
		{
		}

		public bool Abort { get; set; }

		public void Init()
		{
			Abort	= false;
			if (m_prgBar != null)
				m_prgBar.Value	= m_prgBar.Minimum;
		}

		/// <summary>
		/// Advances the bar by one of iTotal steps and lets the window handle its clicks, so that
		/// Abort can be pressed.
		/// </summary>
		public void Step(int iTotal)
		{
			if (m_prgBar == null)
				return;
			m_prgBar.Maximum	= iTotal;
			m_prgBar.Value		= Math.Min(m_prgBar.Value + 1, iTotal);
			Application.DoEvents();
		}
	}

	public static class ModelessMessageBox
	{
		/// <summary>
		/// Shows the box on a background thread without blocking the caller.
		/// </summary>
		public static void Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			Thread objThread = new Thread(() => MessageBox.Show(text, caption, buttons, icon, defaultButton));
			objThread.IsBackground	= true;
			objThread.Start();
		}
	}

	/// <summary>
	/// Reached turns true once the given time has passed.
	/// </summary>
	public class TimeoutFlag : IDisposable
	{
		private readonly Stopwatch	m_objWatch	= Stopwatch.StartNew();
		private readonly int		m_intMilliseconds;

		public TimeoutFlag(int milliseconds)
		{
			m_intMilliseconds	= milliseconds;
		}

		public bool Reached
		{
			get	{	return m_objWatch.ElapsedMilliseconds >= m_intMilliseconds;	}
		}

		public void Dispose()
		{
			m_objWatch.Stop();
		}
	}
}
