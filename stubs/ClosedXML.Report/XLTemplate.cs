// Stand-in for ClosedXML.Report (XLTemplate), which is not served here. It fills a workbook template
// with the served ClosedXML: {{Name}} placeholders in cells take the variables' values, and a row
// holding {{List.Member}} placeholders is repeated for each item of the list variable List.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace ClosedXML.Report
{
    /// <summary>
    /// A placeholder the template could not fill (it is left empty).
    /// </summary>
    public class TemplateError
    {
        /// <summary>Creates the error with its text.</summary>
        public TemplateError(string message)
        {
            this.Message = message;
        }

        /// <summary>What went wrong and where.</summary>
        public string Message { get; }
    }

    /// <summary>
    /// Outcome of <see cref="XLTemplate.Generate"/>.
    /// </summary>
    public class XLGenerateResult
    {
        /// <summary>The placeholders that could not be filled.</summary>
        public List<TemplateError> ParsingErrors { get; } = new List<TemplateError>();

        /// <summary>True when a placeholder could not be filled.</summary>
        public bool HasErrors => this.ParsingErrors.Count > 0;
    }

    /// <summary>
    /// A workbook template filled with variables.
    /// </summary>
    public class XLTemplate : IDisposable
    {
        #region Fields

        private static readonly Regex Placeholder = new Regex(@"\{\{\s*([A-Za-z_][A-Za-z0-9_]*)(?:\.([A-Za-z_][A-Za-z0-9_]*))?\s*\}\}");

        private readonly XLWorkbook workbook;
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.Ordinal);

        #endregion

        #region Construction

        /// <summary>
        /// Opens the template workbook at <paramref name="path"/>.
        /// </summary>
        public XLTemplate(string path)
        {
            this.workbook = new XLWorkbook(path);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the variable <paramref name="name"/>.
        /// </summary>
        public void AddVariable(string name, object value)
        {
            this.variables[name] = value;
        }

        /// <summary>
        /// Adds each public property of <paramref name="value"/> as a variable, leaving those set by name.
        /// </summary>
        public void AddVariable(object value)
        {
            foreach (var property in value.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                if (!this.variables.ContainsKey(property.Name))
                {
                    this.variables[property.Name] = property.GetValue(value, null);
                }
            }
        }

        /// <summary>
        /// Fills every placeholder of the workbook; those without a variable are listed as errors and left empty.
        /// </summary>
        public XLGenerateResult Generate()
        {
            var result = new XLGenerateResult();
            foreach (IXLWorksheet sheet in this.workbook.Worksheets)
            {
                var listRows = sheet.CellsUsed()
                    .Where(c => Placeholder.Matches(c.GetString()).Cast<Match>().Any(m => m.Groups[2].Success))
                    .Select(c => c.Address.RowNumber)
                    .Distinct()
                    .OrderByDescending(r => r)
                    .ToList();
                foreach (int row in listRows)
                {
                    this.FillListRow(sheet, row, result);
                }
                foreach (IXLCell cell in sheet.CellsUsed().ToList())
                {
                    this.FillCell(cell, name => this.Lookup(name, null, null, out object v) ? v : Missing(cell, name, result));
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the filled workbook as <paramref name="file"/>.
        /// </summary>
        public void SaveAs(string file)
        {
            this.workbook.SaveAs(file);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.workbook.Dispose();
        }

        private void FillListRow(IXLWorksheet sheet, int row, XLGenerateResult result)
        {
            var templates = sheet.Row(row).CellsUsed().ToDictionary(c => c.Address.ColumnNumber, c => c.GetString());
            string listName = templates.Values.SelectMany(t => Placeholder.Matches(t).Cast<Match>()).First(m => m.Groups[2].Success).Groups[1].Value;
            if (!this.variables.TryGetValue(listName, out object value) || !(value is IEnumerable list) || value is string)
            {
                result.ParsingErrors.Add(new TemplateError(string.Format("Row {0}: '{1}' is no list variable.", row, listName)));
                return;
            }
            var items = list.Cast<object>().ToList();
            if (items.Count > 1)
            {
                sheet.Row(row).InsertRowsBelow(items.Count - 1);
            }
            for (int i = 0; i < Math.Max(items.Count, 1); i++)
            {
                object item = i < items.Count ? items[i] : null;
                foreach (var template in templates)
                {
                    IXLCell cell = sheet.Cell(row + i, template.Key);
                    cell.Value = template.Value;
                    this.FillCell(cell, name => this.Lookup(name, listName, item, out object v) ? v : Missing(cell, name, result));
                }
            }
        }

        private bool Lookup(string placeholder, string listName, object item, out object value)
        {
            value = null;
            string[] parts = placeholder.Split('.');
            if (parts.Length == 1)
            {
                return this.variables.TryGetValue(parts[0], out value);
            }
            if (parts[0] != listName)
            {
                return false;
            }
            if (item == null)
            {
                return true;
            }
            var property = item.GetType().GetProperty(parts[1]);
            value = property?.GetValue(item, null);
            return property != null;
        }

        private static object Missing(IXLCell cell, string name, XLGenerateResult result)
        {
            result.ParsingErrors.Add(new TemplateError(string.Format("{0}: unknown variable '{1}'.", cell.Address, name)));
            return string.Empty;
        }

        private void FillCell(IXLCell cell, Func<string, object> resolve)
        {
            string text = cell.GetString();
            MatchCollection matches = Placeholder.Matches(text);
            if (matches.Count == 0)
            {
                return;
            }
            Func<Match, string> key = m => m.Groups[2].Success ? m.Groups[1].Value + "." + m.Groups[2].Value : m.Groups[1].Value;
            if (matches.Count == 1 && matches[0].Value == text.Trim())
            {
                object value = resolve(key(matches[0]));
                cell.Value = value == null ? Blank.Value : IsCellType(value) ? XLCellValue.FromObject(value) : (XLCellValue)value.ToString();
                return;
            }
            cell.Value = Placeholder.Replace(text, m => Convert.ToString(resolve(key(m))));
        }

        private static bool IsCellType(object value)
        {
            return value is string || value is bool || value is DateTime || value is TimeSpan
                || (value.GetType().IsPrimitive && !(value is char)) || value is decimal;
        }

        #endregion
    }
}
