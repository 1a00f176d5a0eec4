/*
 * Builds report file paths and turns an Excel report into a PDF that the app then shows.
 * GetExcelReportPath picks a platform folder for the report name. OpenFileAsync passes a workbook
 * path to ConvertToPdf, which writes a .pdf file beside it, and then navigates to a PDF view bound
 * to that new path. One shared instance is exposed through GetInstance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Telneria.ViewModels;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;
using Syncfusion.XlsIORenderer;
using Xamarin.Forms;

namespace Telneria.Helpers
{
    public class FileHelper
    {

        #region Constants
        /// <summary>
        /// The {0} slot takes the date text passed to GetExcelReportPath, so a date of "X" gives
        /// "HACCP Compliance (X).xlsx".
        /// </summary>
        private const string EXCEL_REPORT_FILE_NAME = "HACCP Compliance ({0}).xlsx";
        public const string FIRMWARE_FILE_NAME = "deviceFirmware.bin";
        public const string THERMOSTAT_CONFIG_FILE_NAME = "thermostatConfigFile.bin";

        #endregion

        #region SINGLETON
        private static readonly FileHelper _instance = new FileHelper();
        private FileHelper() { }
        public static FileHelper GetInstance() => _instance;
        #endregion


        #region Methods

        /// <summary>
        /// Returns the text after the last '/', so "docs/r/a.xlsx" gives "a.xlsx". A path with no
        /// '/' comes back whole, and backslashes are not treated as separators.
        /// </summary>
        public string GetFileNameFromPath(string path)
        {
            string[] arrayPath = path.Split('/');
            return arrayPath[arrayPath.Length - 1];
        }

        public void WriteBytes(string path, byte[] content) => File.WriteAllBytes(path, content);

        public async Task OpenFileAsync(string path, string extension)
        {
            PdfViewModel pdfViewModel = new PdfViewModel(ConvertToPdf(path));
            await App.NavigationService.NavigateAsync(new Pages.Equipment.HaccpDetails.PdfView(pdfViewModel),
                true);
        }

        /// <summary>
        /// Renders only the first worksheet. The PDF is saved to memory first and then copied to a
        /// file whose name swaps ".xlsx" for ".pdf", overwriting any file already there, and the
        /// new path is returned.
        /// </summary>
        private string ConvertToPdf(string path)
        {
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                IApplication application = excelEngine.Excel;
                Assembly assembly = typeof(App).GetTypeInfo().Assembly;
                Stream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                IWorkbook workbook = application.Workbooks.Open(fileStream);
                //Gets the first worksheet in the workbook
                IWorksheet worksheet = workbook.Worksheets[0];
                XlsIORenderer renderer = new XlsIORenderer();

                PdfDocument pdfDocument = renderer.ConvertToPDF(worksheet);
                //Save the resultant PDF file.
                MemoryStream memoryStream = new MemoryStream();
                pdfDocument.Save(memoryStream);
                memoryStream.Position = 0;
                path = path.Replace(".xlsx", ".pdf");
                var stream = File.Open(path, FileMode.Create);
                memoryStream.Position = 0;
                memoryStream.CopyTo(stream);
                stream.Flush();
                stream.Close();
                fileStream.Dispose();
                memoryStream.Dispose();
                return path;
            }
        }

        public static string GetExcelReportPath(string equipmentName, string date)
        {
            string file = String.Format(EXCEL_REPORT_FILE_NAME, date);

            // On platforms other than iOS and Android, the bare file name is returned with no
            // folder.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), file);
                    break;
                case Device.Android:
                    file = Path.Combine(DependencyService.Get<IDpendencyService>().GetExternalStorage(), file);
                    break;
            }

            return file;
        }
        #endregion
    }
}
