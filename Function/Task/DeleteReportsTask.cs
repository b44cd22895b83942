// SKELETON (part H replaces this file)
using System;
using FunctionCore;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function.Task
{
    public class DeleteReportsTask : BaseTask
    {
        private DeleteReportsTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); }
        public static DeleteReportsTask Instance { get; } = new DeleteReportsTask();
        public bool DeleteReportList(XmlReportLite report) { throw new NotImplementedException(); }
    }
}
