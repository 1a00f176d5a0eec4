// Stand-in for the Syncfusion.Xamarin.SfPdfViewer package (not served here): SfPdfViewer, the PDF
// viewer. It keeps the document stream it is given; it draws nothing.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null);

        /// <summary>The PDF document shown.</summary>
        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }
    }
}
