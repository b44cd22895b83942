// SKELETON (part G replaces this file)
using System;
using System.Collections.Generic;
using FunctionCore;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function
{
    public enum OperationState { NotStarted, Running, Finished, Cancelled, Failed }

    public static class Analyser
    {
        public class AnalyserParameter
        {
            public bool AnalyseForUndeletedInternetFiles { get; set; }
            public bool AnalyseForUndeletedWindowsAndAppFiles { get; set; }
            public bool AnalyseSettingForUnsafeDeletedFiles { get; set; }
            public bool AutomaticSaveReport { get; set; }
            public string SaveReportFolder { get; set; }
            public bool DoCleanAfterAnalyse { get; set; }
        }
        public class AnalyserFinding { public BaseTask Task { get; set; } public int ObjectCount { get; set; } public long Size { get; set; } }
        public class AnalyserResult { public OperationState State { get; set; } public List<AnalyserFinding> Findings { get; } = new List<AnalyserFinding>(); }
        public class AnalyserFinishedEventArgs : EventArgs { public AnalyserResult Result { get; set; } }
        public static event EventHandler<AnalyserFinishedEventArgs> AnalyserFinishedWorking;
        public static AnalyserResult _currentAnalyserResult = new AnalyserResult();
        public static XmlAnalyserReportTask cachedReport;
        public static void StartAnalysis(AnalyserParameter parameter) { AnalyserFinishedWorking?.Invoke(null, null); throw new NotImplementedException(); }
        public static void CancelAnalyzeProcess() { throw new NotImplementedException(); }
    }
}
