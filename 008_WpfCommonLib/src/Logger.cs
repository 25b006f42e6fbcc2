/*
 * Writes log entries to daily files. Each call builds a Log stamped at creation and queues it. The
 * queue is flushed when it reaches queueSize, when maxLogAge seconds have passed, or for warnings
 * and above. Flushing appends each entry to logDir/<entry date>/logFile under both an in-process
 * lock and a cross-process file lock. The first read of Instance creates the queue and resets
 * isOutLog to true, so turning output off only holds after that; logDir and logFile must be set
 * before the first flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace WpfCommonLib
{
	public class Logger
	{
		const int DEBUG_LEVEL = 0;
		const int INFO_LEVEL  = 1;
		const int WARN_LEVEL  = 2;
		const int ERROR_LEVEL = 3;
		const int FATAL_LEVEL = 4;
		private static Logger instance;
		private static Queue<Log> logQueue;
		private static DateTime LastFlushed = DateTime.Now;
		private static object lockObj = new object();

		public static String logDir { set; get; }
		public static String logFile { set; get; }
		/// <summary>
		/// Left at 0, queueSize and maxLogAge make every entry flush at once, since a count and an
		/// elapsed age are never below zero.
		/// </summary>
		public static Int32 maxLogAge { set; get; }
		public static Int32 queueSize { set; get; }
		public static Boolean isOutLog { get; set; }
		/// <summary>
		/// When true, each written entry also goes to the sandbox's debug log (TrayUtil).
		/// </summary>
		public Boolean UseSandBoxLog { get; set; }

		private static string ProcId = "-";

		private Logger()
		{

		}


		~Logger()
		{
			FlushLog();
		}

		public static Logger Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Logger();
					logQueue = new Queue<Log>();
					isOutLog = true;
					try
					{
						// If the process id cannot be read, entries show "-" in its place.
						ProcId = Process.GetCurrentProcess().Id.ToString();
					}
					catch
					{
					}
				}
				return instance;
			}
		}

		public void WriteDebugLog(String message, params Object[] args)
		{
			WriteLog(DEBUG_LEVEL, message, args);
		}

		public void WriteInfoLog(String message, params Object[] args)
		{
			WriteLog(INFO_LEVEL, message, args);
		}

		public void WriteWarnLog(String message, params Object[] args)
		{
			WriteLog(WARN_LEVEL, message, args);
		}

		public void WriteErrorLog(String message, params Object[] args)
		{
			WriteLog(ERROR_LEVEL, message, args);
		}

		public void WriteFatalLog(String message, params Object[] args)
		{
			WriteLog(FATAL_LEVEL, message, args);
		}

		private void WriteLog(int level, String message, params Object[] args)
		{
			if(!isOutLog)
			{
				return;
			}

			lock (lockObj)
			{
				// Frame 1 is the caller of WriteLog; when that caller is one of the Logger
				// wrappers, frame 2, the code that called the wrapper, is named instead.
				var StackTrace = new StackTrace(true);

				var Method = "unknown";
				var Line = "unknown";
				if (StackTrace != null)
				{
					var StackFrame = StackTrace.GetFrame(1);
					if (StackFrame != null)
					{
						var callMethod = StackFrame.GetMethod();
						if (callMethod != null)
						{
							Method = callMethod.ReflectedType.FullName + "." + callMethod.Name;
							if (Method.StartsWith("WpfCommonLib.Logger."))
							{
								//Logger経由の場合は1つ上のスタックフレーム取得
								StackFrame = StackTrace.GetFrame(2);
								if (StackFrame != null)
								{
									callMethod = StackFrame.GetMethod();
									if (callMethod != null)
									{
										Method = callMethod.ReflectedType.FullName + "." + callMethod.Name;
									}
								}
							}
						}
						// The line is 0 when the assembly has no debug symbols.
						Line = StackFrame.GetFileLineNumber().ToString();
					}
				}

				String levelName = "";
				// Unknown levels print as DEBUG; INFO and WARN are padded to five characters so
				// the columns line up.
				switch(level)
				{
					case DEBUG_LEVEL:
						levelName = "DEBUG";
						break;
					case INFO_LEVEL:
						levelName = "INFO ";
						break;
					case WARN_LEVEL:
						levelName = "WARN ";
						break;
					case ERROR_LEVEL:
						levelName = "ERROR";
						break;
					case FATAL_LEVEL:
						levelName = "FATAL";
						break;
					default:
						levelName = "DEBUG";
						break;
				}

				try
				{
					// A message is run through String.Format only when arguments are given, so
					// braces in a bare message are kept as written.
					if (args != null && args.Length > 0)
					{
						Log newLog = new Log(levelName, Method, Line, String.Format(message, args));
						logQueue.Enqueue(newLog);
					}
					else
					{
						Log newLog = new Log(levelName, Method, Line, message);
						logQueue.Enqueue(newLog);
					}
					// Flushes when the queue reaches queueSize, when maxLogAge seconds have
					// passed, or for a warning, error or fatal entry.
					if (logQueue.Count >= queueSize || DoPeriodicFlush() || level == WARN_LEVEL || level == ERROR_LEVEL || level == FATAL_LEVEL)
					{
						FlushLog();
					}
				}
				catch (Exception ex)
				{
					// If formatting fails, for instance with a {1} placeholder and one argument,
					// the exception text and the raw message are queued as two entries.
					Log newLog1 = new Log(levelName, Method, Line, ex.Message);
					logQueue.Enqueue(newLog1);
					Log newLog2 = new Log(levelName, Method, Line, message);
					logQueue.Enqueue(newLog2);
					if (logQueue.Count >= queueSize || DoPeriodicFlush() || level == WARN_LEVEL || level == ERROR_LEVEL || level == FATAL_LEVEL)
					{
						FlushLog();
					}
				}
			}
		}

		/// <summary>
		/// The timer restarts only when this returns true; because it is tested after the size
		/// check, a flush caused by a full queue leaves the timer running.
		/// </summary>
		private bool DoPeriodicFlush()
		{
			if ((DateTime.Now - LastFlushed).TotalSeconds >= maxLogAge)
			{
				LastFlushed = DateTime.Now;
				return true;
			}
			return false;
		}

		public void FlushLog()
		{
			// The named lock keeps processes from interleaving writes; lockObj guards the
			// queue within this one.
			lock (lockObj)
			{
				using (IpcFileLock.Acquire(GateNames.Log, 5000))
				{
					try
					{
						// An exception ends the loop, and entries not yet dequeued stay for the
						// next flush.
						while (logQueue.Count > 0)
						{
							Log outLog = logQueue.Dequeue();
							// Each entry goes to the folder of its own LogFileDate, so a batch
							// spanning midnight is split over two folders; the file is opened and
							// closed for each line.
							String fileDir = Path.Combine(logDir, outLog.LogFileDate);
							String logFileFullPath = Path.Combine(fileDir, logFile);

							if (!Directory.Exists(fileDir))
							{
								Directory.CreateDirectory(fileDir);
							}
							String line = string.Format(@"{0} {1} ({2}) [{3}][{4}({5})] {6}", outLog.LogDate, outLog.LogTime, ProcId, outLog.Level, outLog.Method, outLog.Line, outLog.Message);
							using (FileStream fs = File.Open(logFileFullPath, FileMode.Append, FileAccess.Write))
							using (StreamWriter writer = new StreamWriter(fs))
							{
								writer.WriteLine(line);
							}
							if (UseSandBoxLog)
							{
								// A missing TrayUtil.dll must not stop the file log.
								try
								{
									TrayPluginWrapper.OutputDebugLog(line);
								}
								catch
								{
								}
							}
						}
					}
					catch
					{
					}
				}
			}
		}

	}

	/// <summary>
	/// Captures the date, folder date and time when the entry is created, that is when it is
	/// queued, not when it is written.
	/// </summary>
	public class Log
	{
		public String Message { get; set; }

		public String LogTime { get; set; }

		public String LogDate { get; set; }

		public String LogFileDate { get; set; }

		public String Method { get; set; }

		public String Line { get; set; }

		public String Level { get; set; }


		public Log(String level, String method, String line, String message)

		{
			Level = level;
			Method = method;
			Line = line;
			Message = message;
			LogDate = DateTime.Now.ToString("yyyy/MM/dd");
			LogFileDate = DateTime.Now.ToString("yyyyMMdd");
			LogTime = DateTime.Now.ToString("HH:mm:ss.fff");

		}
	}
}
