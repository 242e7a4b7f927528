namespace PellaRa.LineGene.Commons.Log
{
    /// <summary>
    /// Logging interface used by the algorithms.
    /// </summary>
    public interface ILogger
    {
        bool IsDebugEnabled { get; }

        void Debug(string format, params object[] args);

        void Info(string message);
    }
}
