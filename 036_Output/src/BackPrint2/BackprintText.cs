using System;
using System.Collections.Generic;
using OMInterfaces.BackPrint;
using OMSqlite2020a;

namespace BackPrint2
{
    /// <summary>
    /// The backprint text of one output's stored backprint. Each line has an A and a B part; each
    /// part names a field (BackprintName's labels, e.g. "Order number") whose value is printed,
    /// cut to the part's length (A takes LineAValue characters, B the rest of the line).
    /// </summary>
    public class BackprintText
    {
        private static readonly BackprintName Names = new BackprintName();
        private readonly BackprintInputs _backprintInputs;
        private readonly BackPrintLineData1 _lineData;

        public BackprintText(Guid id, BackprintInputs backprintInputs)
        {
            _backprintInputs = backprintInputs;
            _lineData = ((IBackprintData)new BackPrintData()).BackprintLineSettings(id);
        }

        /// <summary>
        /// The two lines for a print of the named product and file; a line the backprint does not
        /// use (Type 1: line 1 only, 2: line 2 only, 0: none) is empty.
        /// </summary>
        public List<string> BackPrintText(string name, string file, string photoDate, bool isIndex)
        {
            var lines = new List<string> { "", "" };
            if (_lineData?.LineSettings == null)
                return lines;
            foreach (var lineSetting in _lineData.LineSettings)
            {
                var used = _lineData.Type == 3 || _lineData.Type == lineSetting.Line;
                if (!used || lineSetting.Line < 1 || lineSetting.Line > 2)
                    continue;
                var partA = Cut(FieldValue(lineSetting.LineAText, name, file, photoDate, isIndex), lineSetting.LineAValue);
                var partB = Cut(FieldValue(lineSetting.LineBText, name, file, photoDate, isIndex), lineSetting.LineBValue);
                lines[lineSetting.Line - 1] = (partA + " " + partB).Trim();
            }
            return lines;
        }

        /// <summary>
        /// Both lines as one, for outputs that print a single backprint line.
        /// </summary>
        public string BackPrintTextSingleLine(BackprintInputs backprintInputs, string name, string file, string photoDate = null)
        {
            var lines = new BackprintText(_lineData, backprintInputs).BackPrintText(name, file, photoDate, false);
            return (lines[0] + " " + lines[1]).Trim();
        }

        private BackprintText(BackPrintLineData1 lineData, BackprintInputs backprintInputs)
        {
            _lineData = lineData;
            _backprintInputs = backprintInputs;
        }

        private string FieldValue(string field, string name, string file, string photoDate, bool isIndex)
        {
            if (field == Names.Customername) return _backprintInputs?.Customername;
            if (field == Names.Labname || field == Names.Companyname || field == Names.Businessname) return _backprintInputs?.Labname;
            if (field == Names.Ordernumber) return _backprintInputs?.Ordernumber;
            if (field == Names.Imagename) return isIndex ? "Index" : file;
            if (field == Names.Productname) return name;
            if (field == Names.Date) return DateTime.Now.ToString(string.IsNullOrWhiteSpace(_lineData.Dateformat) ? "d" : _lineData.Dateformat);
            if (field == Names.Customtext) return _lineData.Customtext;
            if (field == Names.PhotoDate) return photoDate;
            return "";
        }

        private static string Cut(string value, int length)
        {
            value = value ?? "";
            return value.Length > length ? value.Substring(0, length) : value;
        }
    }
}
