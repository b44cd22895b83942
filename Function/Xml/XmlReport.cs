using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QUALERIO.Function.Properties;

namespace QUALERIO.Function.Xml
{
    /// <summary>Outcome of a run, of a task or of an object.</summary>
    public enum XmlReportStatus
    {
        /// <summary>Everything was done.</summary>
        Success,
        /// <summary>Something was left out.</summary>
        Warning,
        /// <summary>Something failed.</summary>
        Error,
        /// <summary>The user stopped the run.</summary>
        Cancelled
    }

    /// <summary>What became of one object.</summary>
    public enum XmlObjectResult
    {
        /// <summary>Found and listed only (analysis).</summary>
        Found,
        /// <summary>Overwritten and removed.</summary>
        Erased,
        /// <summary>Left alone, with the reason in the message.</summary>
        Skipped,
        /// <summary>Could not be erased, with the reason in the message.</summary>
        Failed
    }

    /// <summary>One object of a task in a report.</summary>
    public class XmlReportObject
    {
        /// <summary>Path, drive root or disk name of the object.</summary>
        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>Size in bytes.</summary>
        [XmlAttribute]
        public long Size { get; set; }

        /// <summary>What became of it.</summary>
        [XmlAttribute]
        public XmlObjectResult Result { get; set; }

        /// <summary>Why, when it was skipped or failed.</summary>
        [XmlAttribute]
        public string Message { get; set; }
    }

    /// <summary>One task of a run in a report.</summary>
    public class XmlReportTask
    {
        /// <summary>Id of the task.</summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>Name of the task.</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Objects the task handled, all of them even when fewer are listed.</summary>
        [XmlAttribute]
        public int ObjectCount { get; set; }

        /// <summary>Bytes of the objects the task handled.</summary>
        [XmlAttribute]
        public long TotalSize { get; set; }

        /// <summary>Outcome of the task.</summary>
        [XmlAttribute]
        public XmlReportStatus Status { get; set; }

        /// <summary>The objects listed.</summary>
        [XmlElement("Object")]
        public List<XmlReportObject> Objects { get; set; } = new List<XmlReportObject>();
    }

    /// <summary>
    /// The report of a run: who ran what with which method, when, with what outcome, and each task
    /// with its objects. Saved as XML in the reports folder.
    /// </summary>
    [XmlRoot("Report")]
    [XmlInclude(typeof(XmlAnalyserReportTask))]
    public class XmlReport
    {
        #region Properties

        /// <summary>Kind of the report, the name of its class.</summary>
        [XmlIgnore]
        public string Type => this.GetType().Name;

        /// <summary>Version of the program that ran.</summary>
        public string ProductVersion { get; set; }

        /// <summary>Computer it ran on.</summary>
        public string ComputerName { get; set; }

        /// <summary>User who ran it, or an anonymous name.</summary>
        public string Username { get; set; }

        /// <summary>Erase method used.</summary>
        public string DeleteMethod { get; set; }

        /// <summary>Start of the run.</summary>
        public DateTime StartTime { get; set; }

        /// <summary>End of the run.</summary>
        public DateTime EndTime { get; set; }

        /// <summary>Outcome of the run.</summary>
        public XmlReportStatus Status { get; set; }

        /// <summary>Outcome of the run in words.</summary>
        public string StatusString { get; set; }

        /// <summary>True when the run only listed what it would erase.</summary>
        public bool AnalyseOnly { get; set; }

        /// <summary>The tasks of the run.</summary>
        [XmlArrayItem("Task")]
        public List<XmlReportTask> Tasks { get; set; } = new List<XmlReportTask>();

        /// <summary>File name of the saved report in the reports folder; null until saved.</summary>
        [XmlIgnore]
        public string FileNameOfReport { get; set; }

        /// <summary>Place and date line below the exported report while the settings ask for it; empty otherwise.</summary>
        [XmlIgnore]
        public string PlaceAndDateLine => Settings.Default.ShowLocationAndSignatureOnReports ? Strings.ReportPlaceAndDateLine : string.Empty;

        /// <summary>Signature line below the exported report while the settings ask for it; empty otherwise.</summary>
        [XmlIgnore]
        public string SignatureLine => Settings.Default.ShowLocationAndSignatureOnReports ? Strings.ReportSignatureLine : string.Empty;

        /// <summary>
        /// The reports folder of the settings; the default folder, stored in the settings, when none is set.
        /// </summary>
        public static string ReportsFolder
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.Default.ReportsFolder))
                {
                    Settings.Default.ReportsFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "QUALERIO", "Reports");
                    Settings.Default.Save();
                }
                return Settings.Default.ReportsFolder;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the report in <paramref name="folder"/> (the reports folder when none is given) under
        /// a name made of its kind and start time and returns the path; a report saved before keeps
        /// its file name.
        /// </summary>
        public string Save(string folder = null)
        {
            folder = string.IsNullOrEmpty(folder) ? ReportsFolder : folder;
            Directory.CreateDirectory(folder);
            if (this.FileNameOfReport == null)
            {
                string stem = string.Format("{0}_{1:yyyyMMdd_HHmmss}", this.Type, this.StartTime);
                this.FileNameOfReport = stem + ".xml";
                for (int i = 2; File.Exists(System.IO.Path.Combine(folder, this.FileNameOfReport)); i++)
                {
                    this.FileNameOfReport = stem + "_" + i + ".xml";
                }
            }
            string path = System.IO.Path.Combine(folder, this.FileNameOfReport);
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(XmlReport)).Serialize(stream, this);
            }
            return path;
        }

        /// <summary>
        /// Reads a saved report.
        /// </summary>
        public static XmlReport Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var report = (XmlReport)new XmlSerializer(typeof(XmlReport)).Deserialize(stream);
                report.FileNameOfReport = System.IO.Path.GetFileName(path);
                return report;
            }
        }

        #endregion
    }
}
