namespace LorsaRex
{
    /// <summary>
    /// Log line of an updater with its progress 0..100. If update is true, the line replaces the
    /// last one, so a running status stays on one line.
    /// </summary>
    public delegate void LogHandler(string message, int progress, bool update);
}
