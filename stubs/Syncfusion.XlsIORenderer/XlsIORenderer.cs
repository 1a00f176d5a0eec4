// Stand-in for Syncfusion.XlsIORenderer (package Syncfusion.Xamarin.XlsIORenderer, not served here):
// converts a worksheet to a PDF document holding its cells as a table.
using System;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;

namespace Syncfusion.XlsIORenderer
{
    public class XlsIORenderer
    {
        /// <summary>A PDF whose pages show the worksheet's used cells, row by row.</summary>
        public PdfDocument ConvertToPDF(IWorksheet worksheet)
        {
            if (!(worksheet is Worksheet sheet))
            {
                throw new ArgumentException("The worksheet was not opened by XlsIO.", nameof(worksheet));
            }

            var document = new PdfDocument();
            document.AddTable(sheet.Name, sheet.ReadRows());
            return document;
        }
    }
}
