// Stand-in for Utils.Logger, which no registry here serves: loggers per type, made by the factory handed to LogManager.SetLoggerFactory; the default one writes timestamped lines to standard error.
using System;

namespace Utils.Logger
{
    public interface ILogger
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }

    public interface ILoggerFactory
    {
        ILogger Create(Type type);
    }

    public static class LogManager
    {
        private static ILoggerFactory factory = new DefaultLoggerFactory();

        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            factory = loggerFactory ?? new DefaultLoggerFactory();
        }

        /// <summary>The logger asks the factory set at the time of each call, so static loggers made before SetLoggerFactory write through it too.</summary>
        public static ILogger GetLogger(Type type) => new FactoryLogger(type);

        private sealed class DefaultLoggerFactory : ILoggerFactory
        {
            public ILogger Create(Type type) => new Logger(type);
        }

        private sealed class FactoryLogger : LoggerBase
        {
            private ILoggerFactory createdBy;
            private ILogger target;

            public FactoryLogger(Type type) : base(type) { }

            protected override void Write(string level, object message, Exception exception)
            {
                ILoggerFactory current = factory;
                if (target == null || createdBy != current)
                {
                    target = current.Create(Type);
                    createdBy = current;
                }

                switch (level)
                {
                    case "DEBUG": target.Debug(message, exception); break;
                    case "INFO": target.Info(message, exception); break;
                    case "WARN": target.Warn(message, exception); break;
                    case "ERROR": target.Error(message, exception); break;
                    default: target.Fatal(message, exception); break;
                }
            }
        }
    }

    /// <summary>Routes every level to one Write method.</summary>
    public abstract class LoggerBase : ILogger
    {
        protected LoggerBase(Type type) { Type = type; }

        public Type Type { get; }

        protected abstract void Write(string level, object message, Exception exception);

        public void Debug(object message) => Write("DEBUG", message, null);
        public void Debug(object message, Exception exception) => Write("DEBUG", message, exception);
        public void Info(object message) => Write("INFO", message, null);
        public void Info(object message, Exception exception) => Write("INFO", message, exception);
        public void Warn(object message) => Write("WARN", message, null);
        public void Warn(object message, Exception exception) => Write("WARN", message, exception);
        public void Error(object message) => Write("ERROR", message, null);
        public void Error(object message, Exception exception) => Write("ERROR", message, exception);
        public void Fatal(object message) => Write("FATAL", message, null);
        public void Fatal(object message, Exception exception) => Write("FATAL", message, exception);
    }

    /// <summary>Writes one line per entry to standard error (or the writer given).</summary>
    public class Logger : LoggerBase
    {
        private static readonly object Sync = new object();
        private readonly System.IO.TextWriter writer;

        public Logger(Type type) : this(type, null) { }

        public Logger(Type type, System.IO.TextWriter writer) : base(type) { this.writer = writer; }

        protected override void Write(string level, object message, Exception exception)
        {
            if (level == "DEBUG" && !LoggerUtilities.IsVerboseLogging) return;
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-5} {Type?.Name}: {message}";
            if (exception != null) line += Environment.NewLine + exception;
            lock (Sync) (writer ?? Console.Error).WriteLine(line);
        }
    }
}
