// Stand-in for the maker's common library (Zensaro.Core.Common): the logger contract and a text
// logger that the host registers in DIContainer under the logger key.
using System;
using System.IO;

namespace Zensaro.Core.Common
{
    public enum Category
    {
        General,
        GeneralPurpose,
        Info,
        Exception,
    }

    public enum Severity
    {
        Warning,
        High,
        Error,
        FatalError,
    }

    public interface ILogger
    {
        void Write(string message, Category category, Severity severity);
    }

    /// <summary>
    /// Appends one line a message to a text file.
    /// </summary>
    public class TextLogger : ILogger
    {
        private readonly string _path;
        private readonly object _sync = new object();

        public TextLogger(string path)
        {
            _path = path;
        }

        public void Write(string message, Category category, Severity severity)
        {
            lock (_sync)
            {
                File.AppendAllText(_path, string.Format("{0:o}\t{1}\t{2}\t{3}{4}", DateTime.Now, category, severity, message, Environment.NewLine));
            }
        }
    }
}
