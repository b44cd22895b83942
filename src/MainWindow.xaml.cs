/*
 * Hosts the program's single navigation frame and decides which page it shows first: under Windows
 * from command-line flags and the assembly title, under Windows PE from a delete list found on a
 * fixed drive. Toolbar buttons and shortcuts mostly forward to the page currently in `_mainFrame`
 * by looking up a public method or property by name through reflection, so each page must expose
 * the names a button calls (`Next_clicked`, `SaveReport`, `cancelBGWorker`, `Stop` and others).
 * The back, start and info handlers share the static `main`, `IsDirty` and `TasksToExecute`. When
 * changes are pending they ask for confirmation, then stop running work and reset that state
 * before navigating. Settings are saved right after each change they make.
 */
namespace QUALERIO;
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Pages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using static QUALERIO.Function.MessageChannel;
using static QUALERIO.Helper;
using Timer = System.Threading.Timer;
using System.Drawing;
/// <summary>
/// Interaktionslogik für MainWindow.xaml
/// </summary>
public partial class MainWindow : Window {
/// <summary>
/// Zeigt zum aktuellen Startzeitpunkt der QUALERIO verwendeten Mainwindow.cs an
/// </summary>
public static MainWindow main;
/// <summary>
/// Read by FinishButton_Click: when true, Finish closes the window instead of navigating;
/// Window_Loaded sets it false for a file-shredder start without queued tasks.
/// </summary>
public bool CloseMeWhenFinishClicked { get; set; }
/// <summary>
/// Boolean changed when Settings or DeleteList have changed
/// </summary>
public bool IsDirty { get; set; }
/// <summary>
/// shows if MessageBoxCancel already has shown up
/// </summary>
public bool WarningAlreadyShown { get; set; }
/// <summary>
/// Set to -1 by the constructor.
/// </summary>
public int objects { get; set; }
public long amount { get; set; }
/// <summary>
/// Set to the construction time by the constructor.
/// </summary>
public DateTime lastFileSearch { get; set; }
public List<CroppedBitmap> MenuBitmaps { get; private set; }
public List<CroppedBitmap> WindowBitmaps { get; private set; }
public List<CroppedBitmap> StatusBitmaps { get; private set; }
public List<CroppedBitmap> StatusBigBitmaps { get; private set; }
/// <summary>
/// Read through reflection on each access; null when the executing assembly has no title attribute.
/// The result is compared with the edition resource strings to pick the start page.
/// </summary>
public static string ProductName {
get {
var attribute = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute), false);
return attribute?.Title;
}
}
/// <summary>
/// constructor of MainWindow
/// determines if Windows or WinPE is running, load defined pagess
/// </summary>
public MainWindow() {
// The wait cursor stays until Window_Loaded resets it to the arrow, so it covers construction and
// the first page load.
Mouse.OverrideCursor = Cursors.Wait;
this.InitializeComponent();
// Assigned before any navigation, because the rest of the constructor positions and sizes the
// window through `main`.
main = this;
Application.Current.MainWindow = this;
if (!FunctionCore.Helper.AmIPE()) {
// probably Windows is running
if (Constants.CommandLineArgs.StartedFromFileShredder && QUALERIO.Function.TasksToExecute.Count == 0) {
this._mainFrame.Navigate(new DelFilesPage());
}
else if (Constants.CommandLineArgs.StartInSilentMode) {
this._mainFrame.Navigate(new MethodChooserPage());
}
else if (MainWindow.ProductName == Properties.Resources.BrowserPrivacyEdition) {
this._mainFrame.Navigate(new DelBrowserDataPage());
}
else if (MainWindow.ProductName == Properties.Resources.DiskEraseEdition) {
this._mainFrame.Navigate(new DelDrivesPage());
}
else if (MainWindow.ProductName == Properties.Resources.FileEraseEdition) {
this._mainFrame.Navigate(new DelFilesPage());
}
else {
this._mainFrame.Navigate(new StartPage());
}
// The saved position is used only when both coordinates are non-negative. A saved point such as
// (-1, 200) therefore centres the window instead.
if (Function.Properties.Settings.Default.LastPostition.Y >= 0 && Function.Properties.Settings.Default.LastPostition.X >= 0) {
main.Top = Function.Properties.Settings.Default.LastPostition.Y;
main.Left = Function.Properties.Settings.Default.LastPostition.X;
} else {
main.WindowStartupLocation = WindowStartupLocation.CenterScreen;
}
// check if BlancoCon is running to enable Central Logging
if (FunctionCore.Helper.AmIBlueCon()) {
// Only the first partition entry that is a drive on the hard bus is used; the loop breaks after
// it. Its mnemonic name becomes both the reports folder and the log location.
foreach (var x in PartitionModel.partitionCollection(false, !Function.Properties.Settings.Default.ShowUnpartitionedAreas, false, false)) {
if (x.ObjectType == XmlFileSystemObjectType.Drive && x.BusType == XmlBusType.Hard) {
Function.Properties.Settings.Default.ReportsFolder = x.ObjectMnemonicName;
var assemblyFile = System.Reflection.Assembly.GetEntryAssembly().Location;
string edition="";
// The edition name comes from the ending of the upper-cased entry-assembly path. A later match
// overwrites an earlier one, and the name stays empty when no ending matches.
if (assemblyFile.ToUpper().EndsWith("QUALERIO.EXE")) { edition = "QUALERIO"; }
if (assemblyFile.ToUpper().EndsWith("MIVETRO.EXE")) { edition = "MIVETRO"; }
if (assemblyFile.ToUpper().EndsWith("QUALERIO.EXE")) { edition = "QUALERIO"; }
if (assemblyFile.ToUpper().EndsWith("ELVOLIX.EXE")) { edition = "ELVOLIX"; }
if (assemblyFile.ToUpper().EndsWith("WELTEMEX.EXE")) { edition = "WELTEMEX"; }
ServiceInterface.SetLogging(true, x.ObjectMnemonicName,edition);
ServiceInterface.InitDiskImageBaseLog2(x.ObjectMnemonicName);
ServiceInterface.InitQUALERIOEngineLog2(x.ObjectMnemonicName);
Function.Properties.Settings.Default.Save();
break;
}
}
}
}
else {
// Windows PE is running
try {
// Under PE the window is pushed slightly off-screen and sized to the primary screen. Failures
// while doing so are ignored so that start-up continues.
main.Top = -20;
main.Left = -20;
main.Height = SystemParameters.PrimaryScreenHeight;
main.Width = SystemParameters.PrimaryScreenWidth;
}
catch { }
string deleteListPath = string.Empty;
bool deleteListLoaded = false;
// A path is built only for fixed drives. For any other drive the previous value is kept, which is
// empty at the start and after a failed load, and File.Exists returns false for an empty path.
foreach (DriveInfo drive in DriveInfo.GetDrives()) {
if (drive.DriveType == DriveType.Fixed) {
deleteListPath = drive.Name + "\\PEDeleteList" + Constants.DeleteListExtention();
}
if (File.Exists(deleteListPath)) {
// A successful load opens PEStartPage. When the loaded list asks for a report, central logging is
// also switched on for the first hard drive.
if (ActionSerializable.LoadDeleteListFromFile(deleteListPath)) {
this._mainFrame.Navigate(new QUALERIO.Pages.PEStartPage());
// select of logging
if (ActionSerializable.SaveReport) {
// enable Central Logging in the folder of the first hard drive
foreach (var x in PartitionModel.partitionCollection(false, !Function.Properties.Settings.Default.ShowUnpartitionedAreas, false, false)) {
if (x.ObjectType == XmlFileSystemObjectType.Drive && x.BusType == XmlBusType.Hard) {
Function.Properties.Settings.Default.ReportsFolder = x.ObjectMnemonicName;
var assemblyFile = System.Reflection.Assembly.GetEntryAssembly().Location;
string edition="";
if (assemblyFile.ToUpper().EndsWith("QUALERIO.EXE")) { edition = "QUALERIO"; }
if (assemblyFile.ToUpper().EndsWith("MIVETRO.EXE")) { edition = "MIVETRO"; }
if (assemblyFile.ToUpper().EndsWith("QUALERIO.EXE")) { edition = "QUALERIO"; }
if (assemblyFile.ToUpper().EndsWith("ELVOLIX.EXE")) { edition = "ELVOLIX"; }
if (assemblyFile.ToUpper().EndsWith("WELTEMEX.EXE")) { edition = "WELTEMEX"; }
ServiceInterface.SetLogging(true, x.ObjectMnemonicName,edition);
ServiceInterface.InitDiskImageBaseLog2(x.ObjectMnemonicName);
ServiceInterface.InitQUALERIOEngineLog2(x.ObjectMnemonicName);
Function.Properties.Settings.Default.Save();
break;
}
}
}
// Leaving the search here skips the StartPage fallback; the field and setting resets at the end of
// the constructor still run.
deleteListLoaded = true;
break;
}
// A file that exists but fails to load is logged, and the search continues with the next drive.
ServiceInterface.WriteToLog("Loading deletelist failed");
// Cleared so that a later drive that is not fixed does not try the same list again.
deleteListPath = string.Empty;
}
}
// Reached when no drive yielded a loadable list, including when there are no fixed drives at all.
if (!deleteListLoaded) {
ServiceInterface.WriteToLog("Deletelist could not be found or loaded");
this._mainFrame.Navigate(new StartPage());
}
}
// These resets run for both the Windows and the PE start.
this.objects = -1;
this.amount = -1;
this.lastFileSearch = DateTime.Now;
// Questions raised without a window are shown by QuestionEvent_Occurred, which moves them onto the
// UI thread.
MessageChannel.QuestionEvent += QuestionEvent_Occurred;
// Total erase is switched off and saved on every start, so it never carries over from a previous
// run.
Function.Properties.Settings.Default.TotalErase = false;
Function.Properties.Settings.Default.Save();
}
/// <summary>
/// does some stuff when the mainwindow is loaded, like change buttons and set the title
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void Window_Loaded(object sender, RoutedEventArgs e) {
Helper.LoadWindowButtonsAndTitle(this, true, false);
Mouse.OverrideCursor = Cursors.Arrow;
main.Title = MainWindow.ProductName;
main.TaskBarInfo.Description = MainWindow.ProductName;
if (Constants.CommandLineArgs.StartedFromFileShredder && TasksToExecute.Count == 0) {
CloseMeWhenFinishClicked = false;
}
// The splash screen is closed last, once the window has its buttons, title and taskbar text.
App.splash.Close();
}
/// <summary>
/// Initiates saving of Report
/// </summary>
internal void SaveButton_Click(object sender, RoutedEventArgs e) {
// GetMethod finds only public methods, so a page without a public parameterless SaveReport makes
// Invoke fail on a null reference.
_mainFrame.Content.GetType().GetMethod("SaveReport").Invoke(_mainFrame.Content, new object[] { });
}
/// <summary>
/// Enables dragging window by left mouse button
/// </summary>
private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
if (e.ChangedButton == MouseButton.Left) {
// Only the left button starts a drag, because DragMove requires the left button to be pressed.
this.DragMove();
}
}
/// <summary>
/// Closes currently active page, goes to StartPage
/// </summary>
public void BackToStart_Click(object sender, RoutedEventArgs e) {
// A yes answer stops the page's work and resets the pending state. A no answer keeps the current
// page. A dialog closed without an answer (null) falls through to the navigation at the end
// without resetting anything.
if (main.IsDirty || TasksToExecute.Count != 0) {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(Strings.ApplyChangesWithoutDeletionListQuestion, yesNo: true, CancelVisible: false);
bool? dialogResult = customMessageWindow.ShowDialog();
if (dialogResult == true) {
// The current page is recognised by its ToString text containing the class name.
if (_mainFrame.Content.ToString().Contains("ScanPage")) {
NavigationAction.AnalyserScan.Stop();
// The scan's report file is deleted only when a cached report exists, it was not marked to keep,
// and automatic saving is off. Its path is the reports folder plus "\" plus the report's file
// name.
if (Analyser.cachedReport != null && !ScanPage.keepReport && !Function.Properties.Settings.Default.AutomaticSaveReports) {
File.Delete(Function.Properties.Settings.Default.ReportsFolder + "\\" + Analyser.cachedReport.FileNameOfReport);
}
} else if (_mainFrame.Content.ToString().Contains("DelFilesPage") ||
_mainFrame.Content.ToString().Contains("ReportPage")) {
_mainFrame.Content.GetType().GetMethod("cancelBGWorker").Invoke(_mainFrame.Content, new object[] { });
}
_mainFrame.Navigate(new StartPage());
IsDirty = false;
TasksToExecute.Clear();
Function.Properties.Settings.Default.TotalErase = false;
Function.Properties.Settings.Default.Save();
} else if (dialogResult == false) {
return;
}
}
_mainFrame.Navigate(new StartPage());
}
/// <summary>
/// Closes currently active page, goes one step back in navigation stack
/// </summary>
public void BackButton_Click(object sender, RoutedEventArgs e) {
// Without a back stack the program returns to a fresh start. Clearing the shredder and silent
// flags stops later handlers from treating the session as such a start.
if (_mainFrame.BackStack == null) {
_mainFrame.Navigate(new StartPage());
TasksToExecute.Clear();
Constants.CommandLineArgs.StartedFromFileShredder = false;
Constants.CommandLineArgs.StartInSilentMode = false;
return;
}
// The frame's back stack lists the most recent entry first, so First() is the page that GoBack
// would return to.
var backstackPages = _mainFrame.BackStack.OfType<JournalEntry>();
// Back is ignored while a SecurityForm window is open or when the click came from the button named
// SecurityFormBackButton.
if (Application.Current.Windows.OfType<SecurityForm>().Any() || (sender as Button).Name == "SecurityFormBackButton") {
return;
}
// With pending changes and StartPage as the previous entry, the handler always returns here. It
// navigates only after a yes, and then also resets the state.
if (main.IsDirty || TasksToExecute.Count != 0) {
if (backstackPages.First().Name == "StartPage") {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(Strings.ApplyChangesWithoutDeletionListQuestion, yesNo: true, CancelVisible: false);
if (customMessageWindow.ShowDialog() == true) {
if (_mainFrame.Content.ToString().Contains("ScanPage")) {
NavigationAction.AnalyserScan.Stop();
// Unlike BackToStart_Click, the report is also kept when the analyser result is in the Cancelled
// state.
if (Analyser.cachedReport != null && !ScanPage.keepReport && !Function.Properties.Settings.Default.AutomaticSaveReports && Analyser._currentAnalyserResult.State != OperationState.Cancelled) {
File.Delete(Function.Properties.Settings.Default.ReportsFolder + "\\" + Analyser.cachedReport.FileNameOfReport);
}
} else if (_mainFrame.Content.ToString().Contains("DelFilesPage") ||
_mainFrame.Content.ToString().Contains("ReportPage")) {
_mainFrame.Content.GetType().GetMethod("cancelBGWorker").Invoke(_mainFrame.Content, new object[] { });
}
_mainFrame.Navigate(new StartPage());
IsDirty = false;
TasksToExecute.Clear();
Function.Properties.Settings.Default.TotalErase = false;
Function.Properties.Settings.Default.Save();
return;
}
return;
}
}
if (main.IsDirty || TasksToExecute.Count != 0) {
// With pending changes a new instance of the previous page is navigated to instead of restoring
// its journal entry.
if (backstackPages.First().Name == "DelDrivesPage") {
_mainFrame.Navigate(new DelDrivesPage());
return;
}
}
if (main.IsDirty || TasksToExecute.Count != 0) {
if (backstackPages.First().Name == "DelFreeSpacePage") {
_mainFrame.Navigate(new DelFreeSpacePage());
return;
}
}
// Going back from MethodChooserPage when a drive or free-space page came before it leaves the
// whole flow. Both a yes and an unanswered dialog end on StartPage with its history cleared; only
// a yes resets the pending state.
if (backstackPages.First().Name == "MethodChooserPage") {
if (backstackPages.ElementAtOrDefault(1)?.Name == "DelDrivesPage" || backstackPages.ElementAtOrDefault(1)?.Name == "DelFreeSpacePage") {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(Strings.ApplyChangesWithoutDeletionListQuestion, yesNo: true, CancelVisible: false);
bool? dialogResult = customMessageWindow.ShowDialog();
if (dialogResult == true) {
if (_mainFrame.Content.ToString().Contains("DelFilesPage") ||
_mainFrame.Content.ToString().Contains("ReportPage")) {
_mainFrame.Content.GetType().GetMethod("cancelBGWorker").Invoke(_mainFrame.Content, new object[] { });
}
_mainFrame.Navigate(new StartPage());
IsDirty = false;
TasksToExecute.Clear();
Function.Properties.Settings.Default.TotalErase = false;
Function.Properties.Settings.Default.Save();
}
else if (dialogResult == false) {
return;
}
_mainFrame.Navigate(new StartPage());
StartPage.clearHistory();
return;
}
}
// Same flow for a scan. Here a yes stops the analyser and may delete its report, but leaves total
// erase untouched.
if (backstackPages.First().Name == "MethodChooserPage" && backstackPages.ElementAtOrDefault(1)?.Name == "ScanPage") {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(Strings.ApplyChangesWithoutDeletionListQuestion, yesNo: true, CancelVisible: false);
bool? dialogResult = customMessageWindow.ShowDialog();
if (dialogResult == true) {
NavigationAction.AnalyserScan.Stop();
if (Analyser.cachedReport != null && !ScanPage.keepReport && !Function.Properties.Settings.Default.AutomaticSaveReports && Analyser._currentAnalyserResult.State != OperationState.Cancelled) {
File.Delete(Function.Properties.Settings.Default.ReportsFolder + "\\" + Analyser.cachedReport.FileNameOfReport);
}
_mainFrame.Navigate(new StartPage());
IsDirty = false;
TasksToExecute.Clear();
} else if (dialogResult == false) {
return;
}
_mainFrame.Navigate(new StartPage());
StartPage.clearHistory();
return;
}
// Every other case is an ordinary journal step back.
_mainFrame.NavigationService.GoBack();
}
/// <summary>
/// Executes next method of currently active
/// </summary>
public void NextButton_Click(object sender, RoutedEventArgs e) {
// The current page must have a public parameterless Next_clicked method.
_mainFrame.Content.GetType().GetMethod("Next_clicked").Invoke(_mainFrame.Content, new object[] { });
}
/// <summary>
/// Executes Finish method of currently active page, most likely navigating to StartPage
/// </summary>
public void FinishButton_Click(object sender, RoutedEventArgs e) {
if (_mainFrame.BackStack != null) {
var backstackPages = _mainFrame.BackStack.OfType<JournalEntry>();
// Free space is recorded only when the history contains a free-space or scan page and the user did
// not cancel on LastPage. It is the sum over ready drives, so 10 GB free on C: plus 5 GB on D:
// stores 15 GB; it stays 0 when ScanFreeSpace is off.
if (backstackPages.Any(o => o.Name.Contains("DelFreeSpacePage")) || backstackPages.Any(o => o.Name.Contains("ScanPage"))) {
if (!LastPage.UserCancelOperation) {
// save last FreeSpaceAmount to user settings to show it on startpage
long lastFreeSpace = 0;
if (Function.Properties.Settings.Default.ScanFreeSpace) {
foreach (DriveInfo drive in DriveInfo.GetDrives()) {
if (drive.IsReady) {
lastFreeSpace = lastFreeSpace + drive.TotalFreeSpace;
}
}
}
Function.Properties.Settings.Default.LastFreeSpaceAmount = lastFreeSpace;
Function.Properties.Settings.Default.Save();
// The analysis time is stored only when a scan page is in the history.
if (backstackPages.Any(o => o.Name.Contains("ScanPage"))) {
Function.Properties.Settings.Default.LastAnalysisDateTime = DateTime.Now;
Function.Properties.Settings.Default.Save();
}
}
}
}
// Leaving SettingsPage saves the settings first; the checks below still run after that navigation.
if (_mainFrame.Content.ToString().Contains("SettingsPage")) {
Function.Properties.Settings.Default.Save();
_mainFrame.Navigate(new StartPage());
}
if (main.CloseMeWhenFinishClicked) {
main.Close();
} else {
// Finish does nothing while both a SecurityForm window and a CustomMessageWindow are open.
if (Application.Current.Windows.OfType<SecurityForm>().Any() &&
Application.Current.Windows.OfType<CustomMessageWindow>().Any()) {
return;
}
// `&&` binds tighter than `||`, so this is (LastPage outside PE) or ReportPage or UpdateAboutPage.
// Each of these leads back to the edition's start page.
if (_mainFrame.Content.ToString().Contains("LastPage") && !FunctionCore.Helper.AmIPE() ||
(_mainFrame.Content.ToString().Contains("ReportPage") || _mainFrame.Content.ToString().Contains("UpdateAboutPage"))) {
if (MainWindow.ProductName == Properties.Resources.BrowserPrivacyEdition) {
_mainFrame.Navigate(new DelBrowserDataPage());
return;
} else if (MainWindow.ProductName == Properties.Resources.DiskEraseEdition) {
_mainFrame.Navigate(new DelDrivesPage());
return;
} else if (MainWindow.ProductName == Properties.Resources.FileEraseEdition) {
_mainFrame.Navigate(new DelFilesPage());
return;
} else {
_mainFrame.Navigate(new StartPage());
return;
}
}
// only in PE mode
if (_mainFrame.Content.ToString().Contains("LastPage") && FunctionCore.Helper.AmIPE()) {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(PageStrings.ShutDownNowQuestion, yesNo: true, CancelVisible: false);
customMessageWindow.ShowDialog();
if (customMessageWindow.DialogResult == true) {
var wpeutilcmd = System.Diagnostics.Process.Start("wpeutil.exe", "shutdown");
wpeutilcmd?.WaitForExit();
main.Close();
}
}
}
}
public void DelNowButton_Click(object sender, RoutedEventArgs e) {
ServiceInterface.WriteToLog("DelNowButton_Click");
// The call is logged before it is forwarded to the page's public parameterless DelNowButton_Click.
this._mainFrame.Content.GetType().GetMethod("DelNowButton_Click").Invoke(this._mainFrame.Content, new object[] { });
}
/// <summary>
/// calls method bases on page shown when helpbutton gets clicked
/// </summary>
public void HelpButton_Click(object sender, RoutedEventArgs e) {
// GetValue receives a null target, so HelpTopicId must be a public static property, and its value
// must unbox to int.
SeHelp.ShowHelp((int)_mainFrame.Content.GetType().GetProperty("HelpTopicId").GetValue(null, null));
}
internal void InfoButton_Click(object sender, RoutedEventArgs e) {
// After a yes, the pending state is cleared and then the about page opens. A no keeps the current
// page.
if (main.IsDirty || TasksToExecute.Count != 0) {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(Strings.ApplyChangesWithoutDeletionListQuestion, yesNo: true, CancelVisible: false);
if (customMessageWindow.ShowDialog() == true) {
main.IsDirty = false;
TasksToExecute.Clear();
_mainFrame.Navigate(new UpdateAboutPage());
}
} else {
_mainFrame.Navigate(new UpdateAboutPage());
}
}
internal void UpdateButton_Click(object sender, RoutedEventArgs e) {
// After a yes the about page opens, but IsDirty and the queued tasks are left as they are.
if (main.IsDirty || TasksToExecute.Count != 0) {
CustomMessageWindow customMessageWindow = new CustomMessageWindow(Strings.ApplyChangesWithoutDeletionListQuestion, yesNo: true, CancelVisible: false);
if (customMessageWindow.ShowDialog() == true ) {
_mainFrame.Navigate(new UpdateAboutPage());
}
} else {
_mainFrame.Navigate(new UpdateAboutPage());
}
}
/// <summary>
/// Processes Abort click in LastPage
/// </summary>
public void AbortButton_Click(object sender, RoutedEventArgs e) {
// On LastPage the page's public Stop method cancels the running job, logged before and after.
// Elsewhere only PE offers a shutdown; otherwise the click does nothing.
if (main._mainFrame.Content.ToString().Contains("LastPage")) {
ServiceInterface.WriteToLog("AbortButton_Click start");
this._mainFrame.Content.GetType().GetMethod("Stop").Invoke(this._mainFrame.Content, new object[] { });
ServiceInterface.WriteToLog("AbortButton_Click end");
} else {
if (FunctionCore.Helper.AmIPE()) {
// shutdown PE
CustomMessageWindow customMessageWindow = new CustomMessageWindow(PageStrings.ShutDownNowQuestion, yesNo: true, CancelVisible: false);
customMessageWindow.ShowDialog();
if (customMessageWindow.DialogResult == true) {
var wpeutilcmd = System.Diagnostics.Process.Start("wpeutil.exe", "shutdown");
wpeutilcmd?.WaitForExit();
main.Close();
}
}
}
}
/// <summary>
/// Handles all mainwindow keyboard shortcuts
/// </summary>
private void Window_KeyDown(object sender, KeyEventArgs e) {
if (e.Key == Key.F1) {
HelpButton_Click(sender, e);
}
if (e.Key == Key.F5) {
// The sender and the key event are passed on, so the page's RefreshButton_Click must take two
// parameters that accept them.
this._mainFrame.Content.GetType().GetMethod("RefreshButton_Click").Invoke(this._mainFrame.Content, new object[] { sender, e });
}
// Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+A does not select all. Select-all
// and Delete reach only DelFilesPage and ReportPage.
if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control) {
if (_mainFrame.Content.ToString().Contains("DelFilesPage") ||
_mainFrame.Content.ToString().Contains("ReportPage")) {
this._mainFrame.Content.GetType().GetMethod("SelectAll").Invoke(this._mainFrame.Content, new object[] { });
}
}
if (e.Key == Key.Delete) {
if (_mainFrame.Content.ToString().Contains("DelFilesPage") ||
_mainFrame.Content.ToString().Contains("ReportPage")) {
this._mainFrame.Content.GetType().GetMethod("Delete").Invoke(this._mainFrame.Content, new object[] { });
}
}
}
/// <summary>
/// Questionhandling for windowless questionevents
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
private void QuestionEvent_Occurred(object sender, QuestionEventArgs e) {
if (!this.Dispatcher.CheckAccess()) {
// Dispatcher.Invoke is synchronous, so the thread that raised the question waits until the dialog
// is closed on the UI thread.
this.Dispatcher.Invoke(() => QuestionEvent_Occurred(sender, e));
} else {
ThreeButtonMessageBox questionMessage = new ThreeButtonMessageBox(e.QuestionParameters);
questionMessage.ShowDialog();
}
}
/// <summary>
/// Saves current position of mainwindow
/// </summary>
private void Window_LocationChanged(object sender, EventArgs e) {
// Runs on every move and saves immediately; the position is truncated to whole pixels, so 100.7 is
// stored as 100.
Function.Properties.Settings.Default.LastPostition = new System.Drawing.Point((int)MainWindow.main.Left, (int)MainWindow.main.Top);
Function.Properties.Settings.Default.Save();
}
/// <summary>
/// The program's icon in the notification area, shown while the window is minimised there
/// </summary>
private System.Windows.Forms.NotifyIcon trayIcon;
/// <summary>
/// With MinimizedToTray on, minimising hides the window and shows the icon in the notification area
/// </summary>
private void Window_StateChanged(object sender, EventArgs e) {
// Only a minimise with MinimizedToTray on is handled; every other state change leaves the window
// as it is.
if (this.WindowState != WindowState.Minimized || !Function.Properties.Settings.Default.MinimizedToTray) {
return;
}
if (trayIcon == null) {
// The icon is taken from the entry assembly's file. It is disposed when the window closes, so it
// does not stay in the notification area.
trayIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetEntryAssembly().Location), Text = MainWindow.ProductName };
trayIcon.Click += TrayIcon_Click;
this.Closed += (s, a) => trayIcon.Dispose();
}
trayIcon.Visible = true;
// Hiding removes the window from the taskbar, which leaves the tray icon as the only way back.
this.Hide();
}
/// <summary>
/// A click on the icon in the notification area brings the window back and removes the icon
/// </summary>
private void TrayIcon_Click(object sender, EventArgs e) {
trayIcon.Visible = false;
// The window is shown before its state is set to Normal and it is activated, so it reappears
// restored and in front.
this.Show();
this.WindowState = WindowState.Normal;
this.Activate();
}
/// <summary>
/// Hides every context menu that reaches the window
/// </summary>
private void Window_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
// The menu belongs to the element that raised the event. It is hidden rather than the event being
// cancelled.
ContextMenu cm = (e.Source as FrameworkElement).ContextMenu;
if (cm != null) {
cm.Visibility = Visibility.Hidden;
}
}
}
