// Stand-in for MvvmCross (not the real library): IMvxLog/IMvxLogProvider written onto Serilog.
using System;
using Serilog.Events;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public enum MvxLogProviderType
    {
        Serilog
    }

    public interface IMvxLog
    {
        bool IsLogLevelEnabled(MvxLogLevel logLevel);
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(Type type);
        IMvxLog GetLogFor<T>();
        IMvxLog GetLogFor(string name);
    }

    public static class MvxLog
    {
        /// <summary>The framework's own log, set by setup.</summary>
        public static IMvxLog Instance { get; set; }
    }

    /// <summary>
    /// Defines only Trace, Warn and Error, unlike MvvmCross, which also has Debug, Info and Fatal
    /// extensions among others.
    /// </summary>
    public static class MvxLogExtensions
    {
        public static void Trace(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Trace, () => message, null, args);

        public static void Warn(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Warn, () => message, null, args);

        public static void Error(this IMvxLog log, Exception exception, string message, params object[] args) => log.Log(MvxLogLevel.Error, () => message, exception, args);
    }

    public class MvxSerilogLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(Type type) => GetLogFor(type.FullName);

        public IMvxLog GetLogFor<T>() => GetLogFor(typeof(T));

        public IMvxLog GetLogFor(string name) => new SerilogLog(name);

        /// <summary>Reads Serilog.Log.Logger at each call, so a logger configured later is used.</summary>
        private class SerilogLog : IMvxLog
        {
            private readonly string _name;

            public SerilogLog(string name)
            {
                _name = name;
            }

            public bool IsLogLevelEnabled(MvxLogLevel logLevel) => Serilog.Log.Logger.IsEnabled(ToSerilog(logLevel));

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                if (messageFunc == null || !IsLogLevelEnabled(logLevel))
                {
                    return IsLogLevelEnabled(logLevel);
                }
                Serilog.Log.Logger.ForContext("SourceContext", _name).Write(ToSerilog(logLevel), exception, messageFunc(), formatParameters);
                return true;
            }

            private static LogEventLevel ToSerilog(MvxLogLevel level) => level switch
            {
                MvxLogLevel.Trace => LogEventLevel.Verbose,
                MvxLogLevel.Debug => LogEventLevel.Debug,
                MvxLogLevel.Info => LogEventLevel.Information,
                MvxLogLevel.Warn => LogEventLevel.Warning,
                MvxLogLevel.Error => LogEventLevel.Error,
                _ => LogEventLevel.Fatal
            };
        }
    }
}
