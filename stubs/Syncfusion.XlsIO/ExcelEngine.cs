// Stand-in for Syncfusion.XlsIO (package Syncfusion.Xamarin.XlsIO, not served here): the engine,
// workbooks, worksheets and cells Telneria uses to write the HACCP report and to open it again for the
// PDF renderer. Each workbook is a real ClosedXML workbook, saved and opened as .xlsx.
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>The entry point: its Excel application opens and creates workbooks.</summary>
    public class ExcelEngine : IDisposable
    {
        private readonly ExcelApplication _application = new ExcelApplication();

        public IApplication Excel => _application;

        public void Dispose()
        {
            _application.CloseAll();
        }
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        /// <summary>Opens the .xlsx file read from stream.</summary>
        IWorkbook Open(Stream stream);

        /// <summary>A new workbook with the given number of empty worksheets.</summary>
        IWorkbook Create(int worksheetCount);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }

        /// <summary>Writes the workbook as .xlsx to stream.</summary>
        void SaveAs(Stream stream);

        void Close();
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }

        int Count { get; }
    }

    public interface IWorksheet
    {
        string Name { get; set; }

        /// <summary>The cells of the worksheet: Range[row, column] (from 1) or Range["A1"].</summary>
        IRange Range { get; }
    }

    public interface IRange
    {
        IRange this[int row, int column] { get; }

        IRange this[string name] { get; }

        string Text { get; set; }

        double Number { get; set; }
    }

    internal sealed class ExcelApplication : IApplication, IWorkbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        public IWorkbooks Workbooks => this;

        public IWorkbook Open(Stream stream) => Track(new Workbook(new XLWorkbook(stream)));

        public IWorkbook Create(int worksheetCount)
        {
            var book = new XLWorkbook();
            for (var i = 1; i <= Math.Max(1, worksheetCount); i++)
            {
                book.AddWorksheet("Sheet" + i);
            }
            return Track(new Workbook(book));
        }

        private Workbook Track(Workbook workbook)
        {
            _open.Add(workbook);
            return workbook;
        }

        public void CloseAll()
        {
            foreach (var workbook in _open)
            {
                workbook.Close();
            }
            _open.Clear();
        }
    }

    internal sealed class Workbook : IWorkbook, IWorksheets
    {
        private XLWorkbook _book;

        public Workbook(XLWorkbook book)
        {
            _book = book;
        }

        public IWorksheets Worksheets => this;

        public IWorksheet this[int index] => new Worksheet(_book.Worksheet(index + 1));

        public int Count => _book.Worksheets.Count;

        public void SaveAs(Stream stream) => _book.SaveAs(stream);

        public void Close()
        {
            _book?.Dispose();
            _book = null;
        }
    }

    internal sealed class Worksheet : IWorksheet, IRange
    {
        public Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        internal IXLWorksheet Sheet { get; }

        public string Name
        {
            get => Sheet.Name;
            set => Sheet.Name = value;
        }

        public IRange Range => this;

        public IRange this[int row, int column] => new Cell(Sheet.Cell(row, column));

        public IRange this[string name] => new Cell(Sheet.Cell(name));

        public string Text
        {
            get => Sheet.Cell(1, 1).GetFormattedString();
            set => Sheet.Cell(1, 1).Value = value;
        }

        public double Number
        {
            get => Sheet.Cell(1, 1).GetDouble();
            set => Sheet.Cell(1, 1).Value = value;
        }

        /// <summary>The shown text of each used cell, row by row, from the first row and column.</summary>
        internal List<IReadOnlyList<string>> ReadRows()
        {
            var rows = new List<IReadOnlyList<string>>();
            var used = Sheet.RangeUsed();
            if (used == null)
            {
                return rows;
            }

            var lastRow = used.LastRow().RowNumber();
            var lastColumn = used.LastColumn().ColumnNumber();
            for (var r = 1; r <= lastRow; r++)
            {
                var cells = new List<string>();
                for (var c = 1; c <= lastColumn; c++)
                {
                    cells.Add(Sheet.Cell(r, c).GetFormattedString());
                }
                rows.Add(cells);
            }
            return rows;
        }
    }

    internal sealed class Cell : IRange
    {
        private readonly IXLCell _cell;

        public Cell(IXLCell cell)
        {
            _cell = cell;
        }

        public IRange this[int row, int column] => new Cell(_cell.Worksheet.Cell(row, column));

        public IRange this[string name] => new Cell(_cell.Worksheet.Cell(name));

        public string Text
        {
            get => _cell.GetFormattedString();
            set => _cell.Value = value;
        }

        public double Number
        {
            get => _cell.GetDouble();
            set => _cell.Value = value;
        }
    }
}
