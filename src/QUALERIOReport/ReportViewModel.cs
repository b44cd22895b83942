using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QUALERIO.Function.Xml;

namespace QUALERIO.QUALERIOReport
{
    /// <summary>Raised when a search of the report window's elements is done.</summary>
    public delegate void ReadyEventHandler();

    /// <summary>
    /// A saved report as the report window shows it: the head rows, the tasks with their objects
    /// (only those a search leaves shown) and whether the window is busy.
    /// </summary>
    public class ReportViewModel : INotifyPropertyChanged
    {
        #region Fields

        private readonly ReportContent content;
        private bool isNotProcessing = true;

        #endregion

        #region Construction

        /// <summary>Reads the report at <paramref name="path"/>.</summary>
        public ReportViewModel(string path)
        {
            this.content = new ReportContent(path);
            this.Groups = this.content.Groups.Select(g => new ReportGroupView(g)).ToList();
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The head of the report as label and value rows.</summary>
        public List<ReportInfoRow> InfoRows => this.content.InfoRows;

        /// <summary>The tasks of the report with their shown objects.</summary>
        public List<ReportGroupView> Groups { get; }

        /// <summary>The report itself.</summary>
        public XmlReport CurrentReport => this.content.Report;

        /// <summary>False while the window prints or exports.</summary>
        public bool IsNotProcessing
        {
            get
            {
                return this.isNotProcessing;
            }
            set
            {
                this.isNotProcessing = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsNotProcessing)));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows only the objects that contain <paramref name="text"/>; an empty text shows all.
        /// </summary>
        public void Find(string text)
        {
            this.content.Find(text);
            foreach (ReportGroupView group in this.Groups)
            {
                group.Update();
            }
        }

        #endregion
    }

    /// <summary>
    /// A task of the report with the objects currently shown.
    /// </summary>
    public class ReportGroupView : INotifyPropertyChanged
    {
        private readonly ReportGroup group;

        /// <summary>Wraps <paramref name="group"/>.</summary>
        public ReportGroupView(ReportGroup group)
        {
            this.group = group;
            this.Update();
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Task name with its object count and size.</summary>
        public string Title => this.group.Title;

        /// <summary>The objects shown.</summary>
        public List<ReportDataItem> DataItems { get; private set; }

        internal void Update()
        {
            this.DataItems = this.group.DataItems.Where(i => i.IsShown).ToList();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DataItems)));
        }
    }
}
