// Stand-in for the maker's gs game-services SDK (gs.log, gs.LoggerFactory): named loggers with
// levels, writing to the console.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace gs.log
{
	public enum LogLevel
	{
		ALL = 0,
		DEBUG = 1,
		Debug = 1,
		INFO = 2,
		Info = 2,
		WARN = 3,
		Warn = 3,
		ERROR = 4,
		Error = 4,
		OFF = 5
	}

	public class Logger
	{
		public string Name { get; private set; }

		public Logger(string name)
		{
			Name = name;
		}

		/// <summary>The level set for this name (or the longest dotted prefix of it, or ".default").</summary>
		public LogLevel Level
		{
			get { return LoggerFactory.LevelFor(Name); }
		}

		public bool IsLevelEnabled(LogLevel level)
		{
			return level >= Level && level != LogLevel.OFF;
		}

		public bool IsDebugEnabled { get { return IsLevelEnabled(LogLevel.DEBUG); } }

		public void Debug(string format, params object[] args) { Write(LogLevel.DEBUG, format, args); }
		public void Info(string format, params object[] args) { Write(LogLevel.INFO, format, args); }
		public void Warn(string format, params object[] args) { Write(LogLevel.WARN, format, args); }
		public void Error(string format, params object[] args) { Write(LogLevel.ERROR, format, args); }

		private void Write(LogLevel level, string format, object[] args)
		{
			if (!IsLevelEnabled(level)) return;
			string text = format ?? "null";
			if (args != null && args.Length > 0)
			{
				try { text = string.Format(CultureInfo.InvariantCulture, text, args); }
				catch (FormatException) { text = text + " " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a))); }
			}
			LoggerFactory.Output(level, "[" + level.ToString().ToUpperInvariant() + "] " + Name + ": " + text);
		}
	}
}

namespace gs
{
	using gs.log;

	public static class LoggerFactory
	{
		private static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();
		private static readonly Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel> { { ".default", LogLevel.INFO } };

		/// <summary>Where lines go; the console by default (errors to stderr).</summary>
		public static Action<LogLevel, string> Output = (level, line) =>
		{
			if (level >= LogLevel.ERROR) Console.Error.WriteLine(line);
			else Console.WriteLine(line);
		};

		public static Logger GetLogger<T>()
		{
			return GetLogger(typeof(T));
		}

		public static Logger GetLogger(Type type)
		{
			return GetLogger(type.FullName);
		}

		public static Logger GetLogger(string name)
		{
			lock (loggers)
			{
				Logger logger;
				if (!loggers.TryGetValue(name ?? ".default", out logger))
				{
					logger = new Logger(name ?? ".default");
					loggers[logger.Name] = logger;
				}
				return logger;
			}
		}

		/// <summary>Sets levels by logger name or dotted prefix; ".default" is the fallback. Values are
		/// LogLevel or numbers.</summary>
		public static void SetLevels(IDictionary<string, object> newLevels)
		{
			if (newLevels == null) return;
			lock (loggers)
			{
				foreach (var pair in newLevels)
				{
					LogLevel level;
					if (gs.data.Data.TryConvert(pair.Value, out level)) levels[pair.Key] = level;
				}
			}
		}

		internal static LogLevel LevelFor(string name)
		{
			lock (loggers)
			{
				string key = name;
				while (!string.IsNullOrEmpty(key))
				{
					LogLevel level;
					if (levels.TryGetValue(key, out level)) return level;
					int dot = key.LastIndexOf('.');
					key = dot > 0 ? key.Substring(0, dot) : null;
				}
				return levels[".default"];
			}
		}
	}
}
