namespace QUALERIO.Function.Xml
{
    /// <summary>
    /// The report of an analysis: each task that found data, with its objects.
    /// </summary>
    public class XmlAnalyserReportTask : XmlReport
    {
    }
}
