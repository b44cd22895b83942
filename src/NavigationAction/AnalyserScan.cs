/*
 * Wraps the analyser as a lazily created navigation item that starts and cancels an analysis and
 * follows its life cycle. Start raises started and launches the analysis, and the analyser's
 * finished event raises stopped on the same instance.
 */
using QUALERIO.Function;
using FunctionCore;
using QUALERIO.Function.Xml;

namespace QUALERIO.NavigationAction
{
    /// <summary>
    ///     For Analyser purposes
    /// </summary>
    internal class AnalyserScan : NavigationBase
    {
        #region Methods

        private static AnalyserScan _instance;

        internal static AnalyserScan Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AnalyserScan();
                    _instance.Name = Strings.Analyse;
                    _instance.Description = Strings.Analyse;
                    // Subscribed only when the instance is first created, so the static handler is
                    // attached once and then stays attached.
                    Analyser.AnalyserFinishedWorking += Analyser_AnalyserFinishedWorking;
                }
                return _instance;

            }
        }

        static void Analyser_AnalyserFinishedWorking(object sender, Analyser.AnalyserFinishedEventArgs e)
        {
            Instance.OnStopped();
        }

        internal static void Start()
        {
            Instance.OnStarted();
            var analysParam = new Analyser.AnalyserParameter();
            // Browser data and temporary Windows data are analysed only outside BlueCon and only
            // when their settings are on; the report folder stays empty and no cleaning follows
            // the analysis.
            analysParam.AnalyseForUndeletedInternetFiles = (!FunctionCore.Helper.AmIBlueCon() && QUALERIO.Function.Properties.Settings.Default.AnalyseBrowserData);
            analysParam.AnalyseForUndeletedWindowsAndAppFiles = (!FunctionCore.Helper.AmIBlueCon() && QUALERIO.Function.Properties.Settings.Default.AnalyseTempWinData);
            analysParam.AnalyseSettingForUnsafeDeletedFiles = SettingsClass.GetAnalyseSettingForUnsafeDeletedFiles();
            analysParam.AutomaticSaveReport = QUALERIO.Function.Properties.Settings.Default.AutomaticSaveReports;
            analysParam.SaveReportFolder = string.Empty;
            analysParam.DoCleanAfterAnalyse = false;
            Analyser.StartAnalysis(analysParam);
        }

        internal static void Stop()
        {
            // Only asks the analyser to cancel and does not raise stopped itself.
            Analyser.CancelAnalyzeProcess();
        }

        #endregion
    }
}
