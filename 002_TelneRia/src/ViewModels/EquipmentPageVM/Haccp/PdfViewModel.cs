using System.IO;

namespace Telneria.ViewModels
{
    /// <summary>
    /// A PDF file shown by the PDF viewer page: the viewer reads PdfDocumentStream.
    /// </summary>
    public class PdfViewModel : BaseViewModel
    {
        public PdfViewModel(string path)
        {
            FilePath = path;
            // The file is read whole, so the viewer does not keep it open.
            PdfDocumentStream = new MemoryStream(File.ReadAllBytes(path));
        }

        /// <summary>Where the PDF file is.</summary>
        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        private Stream _pdfDocumentStream;
        public Stream PdfDocumentStream
        {
            get => _pdfDocumentStream;
            set => SetValue(ref _pdfDocumentStream, value);
        }
    }
}
