/*
 * Writes every event raised by Logs.Logger.OnLogEvent into a timestamped text file under
 * LogRelativePath, one block per entry with type, time, message, the output of each registered
 * extra-info callback and, depending on simpleFormat, a stack trace. Awake does all setup in
 * order: it removes an earlier instance, sets which levels get verbose stack traces, opens every
 * level of the Global module, deletes the oldest files beyond StoredLogCounts, opens the writer
 * and only then subscribes HandleLog. The static helpers locate the live component to edit its
 * callback list. OnDestroy unsubscribes and closes the writer, and on quit the native output log
 * is copied beside the file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using Logs;

/// <summary>
/// Component to log availble debug information into file.
/// </summary>
/// <remarks>
/// Platform: ALL
/// </remarks>
public class ReleaseLog : MonoBehaviour
{
	[SerializeField]
	LogLevel VerboseStackTraces = LogLevel.Exception | LogLevel.Error;
	[SerializeField]
	int StoredLogCounts = 50;
	[SerializeField]
	StackTraceSource stackTraceSource;
	[SerializeField]
	string LogRelativePath;
	TextWriter writer;
	public bool simpleFormat;

	string timestamp;
	string Timestamp { get { return timestamp; } }

	/// <summary>
	/// Set by the most recent Awake; the next Awake destroys this object's GameObject, so an older
	/// copy stops writing once a new one starts.
	/// </summary>
	static ReleaseLog Instance;

	static public void CleanUpAdditionalLogsInfo()
	{
		var instance = FindObjectOfType<ReleaseLog>();

		if (instance) instance.CleanUp();
	}

	/// <summary>
	/// These helpers look the component up with FindObjectOfType rather than Instance, and silently
	/// do nothing when no ReleaseLog is loaded.
	/// </summary>
	static public void RegisterAdditionalLogsInfo(Func<string> logInfo)
	{
		var instance = FindObjectOfType<ReleaseLog>();

		if (instance) instance.Register(logInfo);
	}

	static public void UnregisterAdditionalLogsInfo(Func<string> logInfo)
	{
		var instance = FindObjectOfType<ReleaseLog>();

		if (instance) instance.Unregister(logInfo);
	}


	/// <summary>
	/// Each callback is invoked through SafeInvoke for every written entry, and its result is
	/// written on its own line after the message.
	/// </summary>
	List<Func<string>> AdditionLogsInfo = new List<Func<string>>();

	void CleanUp()
	{
		AdditionLogsInfo.Clear();
	}

	void Register(Func<string> logInfo)
	{
		AdditionLogsInfo.Add(logInfo);
	}

	void Unregister(Func<string> logInfo)
	{
		AdditionLogsInfo.Remove(logInfo);
	}

	string LogPath
	{
		get
		{
			return Utils.PathUtils.GetPath(LogRelativePath);
		}
	}

	enum StackTraceSource
	{
		Native,
		SelfMade,
		Both
	}

	protected void Awake()
	{
		if (Instance) Destroy(Instance.gameObject);

		// Debug builds also record verbose stack traces for Assert, on top of the serialized
		// levels.
		if (UnityEngine.Debug.isDebugBuild) VerboseStackTraces |= LogLevel.Assert;

		Logs.Logger.VerboseStackTraces = VerboseStackTraces;

		Instance = this;
		DontDestroyOnLoad(gameObject);

		timestamp = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");

		// All bits set, so every level of the Global module config is enabled.
		Logs.Internal.Singleton<LogModuleConfigs.Global>.Instance.LogLevels = (LogLevel)~0;

		var fullname = "ReleaseLog";
		fullname = fullname + "_" + Timestamp + ".txt";

		try
		{
			Directory.CreateDirectory(LogPath);

			var logs = Directory.GetFiles(LogPath).Select((f) => new FileInfo(f)).OrderBy((f) => f.CreationTime).ToList();
			// The count is taken before the new file is created and includes every file in the
			// folder, such as copied native logs; with 53 files and StoredLogCounts 50, del is 3
			// and the three oldest by creation time are deleted.
			var del = logs.Count - StoredLogCounts;
			if (del > 0)
			{
				foreach (var log in logs)
				{
					log.Delete();

					if (--del <= 0) break;
				}
			}

			fullname = Path.Combine(LogPath, fullname);
			writer = File.CreateText(fullname);

			Logs.Logger.OnLogEvent += HandleLog;

			LogModule.i("ReleaseLog on object: {0} ", gameObject.name);
			LogModule.i("ReleaseLog path {0}", fullname);
			LogModule.i("StackTrace source: {0}", stackTraceSource);

			if (!Application.isEditor)
			{
				// invoke every 10 seconds, 0 means after 0 seconds.
				InvokeRepeating("MemoryReport", 0, 10);
			}
		}
		catch (Exception e)
		{
			LogModule.e("Failed initialize Release log {0}", e);
			// If setup fails, the component removes itself; OnDestroy copes with a null writer.
			Destroy(this);
		}
	}

	static string ToMb(long value)
	{
		// Divides by 1024 twice, so 3145728 bytes gives "3Mib".
		return (value / 1024.0f / 1024.0f) + "Mib";
	}

	public static string Memory()
	{
		return string.Format("total: {0} mh: {1} mhu: {2} res: {3} ",
			ToMb(UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong()),
			ToMb(UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong()),
			ToMb(UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong()),
			ToMb(UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong()));
	}

	void MemoryReport()
	{
		LogModule.i("Memory: {0}", Memory());
	}

	private void HandleLog(ref LogEvent logEvent)
	{
		// Levels not listed below, such as Info, keep the plain Log type.
		var type = UnityEngine.LogType.Log;

		switch (logEvent.logLevel)
		{
			case LogLevel.Error:
				type = UnityEngine.LogType.Error;
				break;

			case LogLevel.Exception:
				type = UnityEngine.LogType.Exception;
				break;

			case LogLevel.Warning:
			case LogLevel.Assert:
				type = UnityEngine.LogType.Warning;
				break;
		}

		HandleLog(logEvent.message, logEvent.stackTrace, type);
	}

	private void HandleLog(string logString, string stackTrace, UnityEngine.LogType type)
	{
		// SelfMade and Both build a managed trace at this point, so it also contains the frames of
		// this handler and the logger.
		switch (stackTraceSource)
		{
			case StackTraceSource.SelfMade:
				stackTrace = "SELFMADE: " + new System.Diagnostics.StackTrace().ToString();
				break;

			case StackTraceSource.Native:
				stackTrace = "NATIVE: " + stackTrace;
				break;

			case StackTraceSource.Both:
				stackTrace = string.Format("NATIVE: {0}{1}SELFMADE: {2}", stackTrace, Environment.NewLine, new System.Diagnostics.StackTrace().ToString());
				break;
		}

		writer.WriteLine(string.Format("TYPE: {0}", type));
		writer.WriteLine(string.Format("TIME: {0}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff")));
		writer.WriteLine(string.Format("MESSAGE: {0}", logString));

		if (AdditionLogsInfo.Count > 0)
		{
			foreach (var additionInfo in AdditionLogsInfo)
				writer.WriteLine(additionInfo.SafeInvoke());
		}

		// In simple format, only Error and Exception entries get a stack trace.
		if (!simpleFormat || (type != LogType.Log && type != LogType.Warning))
		{
			writer.WriteLine(string.Format("STACKTRACE: {0}", stackTrace));
		}

		writer.WriteLine();
		// Flushing after each entry keeps the file current if the process ends without OnDestroy.
		writer.Flush();
	}

	void OnDestroy()
	{
		Logs.Logger.OnLogEvent -= HandleLog;

		if (writer != null) writer.Close();
	}

	string NativeLogPath { get { return Path.Combine(Application.dataPath, "output_log.txt"); } }

	void OnApplicationQuit()
	{
		if (File.Exists(NativeLogPath))
			File.Copy(NativeLogPath, Path.Combine(LogPath, "output_log_" + Timestamp + ".txt"));
	}
}
