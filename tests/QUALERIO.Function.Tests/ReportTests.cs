/*
 * Tests of saved reports: listing, reading, searching, deleting and Excel export. The first test
 * runs a real erase with automatic saving on, adds an older analyser report and two foreign XML
 * files, and checks XmlReportLite.ListReports, ReportContent and DeleteReportsTask against them.
 * The second renders ReportTemplate.xlsx with ClosedXML.Report and checks where the place and
 * signature lines appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using ClosedXML.Report;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class ReportTests
    {
        [Fact]
        public void RunReportIsListedReadFoundAndShredded()
        {
            using var home = new TempHome();
            // Automatic saving makes the run write its report to the Reports folder, where
            // ListReports finds it.
            Settings.Default.AutomaticSaveReports = true;
            Settings.Default.StandardMethod = "SingleZeroPass";
            string wanted = home.Write("data/Quarterly-Ledger.txt", "ledger");
            string other = home.Write("data/holiday.txt", "holiday");
            foreach (string path in new[] { wanted, other })
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Add(new XmlFileSystemObject { ObjectType = XmlFileSystemObjectType.File, ObjectPath = path });
            }
            TasksToExecute.Add(DeleteFilesFoldersTask.Instance);
            XmlReport run;
            try
            {
                run = TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);
            }
            finally
            {
                // The singleton's selection is cleared even if the run throws.
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
            // An analyser report dated one day before the run and saved with status Warning.
            var older = new XmlAnalyserReportTask { StartTime = run.StartTime.AddDays(-1), Status = XmlReportStatus.Warning };
            older.Save();
            // A foreign root element and a truncated document, both of which have to be left out
            // of the listing.
            home.Write("Reports/notes.xml", "<Other><StartTime>2020-01-01T00:00:00</StartTime></Other>");
            home.Write("Reports/broken.xml", "<Report><StartTime>");

            var listed = XmlReportLite.ListReports();

            // Only the two real reports are listed, newest first.
            Assert.Equal(new[] { run.FileNameOfReport, older.FileNameOfReport }, listed.Select(r => r.FileName));
            XmlReportLite lite = listed[0];
            Assert.Equal(run.StartTime, lite.Date);
            Assert.Equal("XmlReport", lite.Type);
            Assert.Equal(XmlReportStatus.Success, lite.Status);
            Assert.Equal("XmlAnalyserReportTask", listed[1].Type);
            Assert.Equal(XmlReportStatus.Warning, listed[1].Status);

            var content = new ReportContent(lite.FullPath);
            Assert.Equal("XmlReport", content.Report.Type);
            // Eight info rows in this order; the entries at indexes 1, 3, 6 and 7 are checked
            // below.
            Assert.Equal(
                new[] { "ProductVersion", "ComputerName", "Username", "DeleteMethod", "StartTime", "EndTime", "StatusString", "Status" },
                content.InfoRows.Select(r => r.Label));
            Assert.Equal(Environment.MachineName, content.InfoRows[1].Data);
            Assert.Equal(new Constants.TMethod(NativeMethods.ESafeEraseMethode.SingleZeroPass).Name, content.InfoRows[3].Data);
            Assert.Equal(Strings.StatusSuccess, content.InfoRows[6].Data);
            Assert.Equal("Success", content.InfoRows[7].Data);
            ReportGroup group = Assert.Single(content.Groups);
            Assert.Contains(DeleteFilesFoldersTask.Instance.Name, group.Title);
            Assert.Equal(2, group.DataItems.Count);
            Assert.All(group.DataItems, i => Assert.Equal(Strings.ResultErased, i.Result));

            // Lowercase "quarterly" matches the Quarterly-Ledger path and shows only that item; an
            // empty text shows every item again.
            content.Find("quarterly");
            ReportDataItem shown = Assert.Single(group.DataItems, i => i.IsShown);
            Assert.Contains(wanted, shown.DataValue);
            content.Find("");
            Assert.All(group.DataItems, i => Assert.True(i.IsShown));

            // Deletion removes the file, and the next listing holds only the older report.
            Assert.True(DeleteReportsTask.Instance.DeleteReportList(lite));
            Assert.False(File.Exists(lite.FullPath));
            Assert.Equal(new[] { older.FileNameOfReport }, XmlReportLite.ListReports().Select(r => r.FileName));
        }

        [Fact]
        public void ExcelExportHasPlaceAndSignatureLinesOnlyWhileTheSettingIsOn()
        {
            using var home = new TempHome();
            string path = new XmlReport { StartTime = DateTime.Now, Tasks = { new XmlReportTask { Name = "first" }, new XmlReportTask { Name = "last" } } }.Save();
            string file = Path.Combine(home.Root, "export.xlsx");
            foreach (bool on in new[] { true, false })
            {
                Settings.Default.ShowLocationAndSignatureOnReports = on;
                using (var report = new XLTemplate(Path.Combine(AppContext.BaseDirectory, "ReportTemplate.xlsx")))
                {
                    report.AddVariable(new ReportContent(path).Report);
                    report.Generate();
                    report.SaveAs(file);
                }
                using var book = new XLWorkbook(file);
                // Row number of the first cell with exactly this text, or 0 when no cell has it,
                // so a missing line never comes after the last task's row.
                int Row(string text) => book.Worksheet(1).CellsUsed().FirstOrDefault(c => c.GetString() == text)?.Address.RowNumber ?? 0;
                // With the setting on, both lines follow the last task row; with it off, neither
                // is found after it.
                Assert.Equal(on, Row(Strings.ReportPlaceAndDateLine) > Row("last"));
                Assert.Equal(on, Row(Strings.ReportSignatureLine) > Row("last"));
            }
        }
    }
}
