/*
 * An MVC controller for the reporting front end that answers ajax requests with JSON wrapped in a
 * ResultModel or with file downloads. Report export is a two-step exchange. UploadImage stores a
 * base64 PNG in the user's session under ImageSessionKey, and ExportReportAsImage or
 * ExportReportAsPDF later reads those bytes back from the same session. The PDF route also passes
 * them through GetPdf. Most data endpoints only log a trace and return an empty ResultModel, and
 * the paged endpoints additionally reject a null filters array. Errors are logged and copied into
 * the ResultModel by Core.FillResultModelByException instead of being thrown to the client.
 */
using Cyrarix.Common;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Models;

using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Reflection;

using iTextSharp.text;
using iTextSharp.text.pdf;
using Cyrarix.Common.Logging;

namespace CCSAdminReporting.Controllers
{
    public class CPController : Controller
    {
        // --------------------------------------------------------------------
        // attributes and consts
        // --------------------------------------------------------------------

        public static byte[] imageBytedata;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Shared by UploadImage and both export actions, so an export only sees an image uploaded
        /// earlier in the same session.
        /// </summary>
        private const string ImageSessionKey = "CPController.ImageData";

        /// <summary>
        /// Builds a one-page PDF holding a single image and returns the MemoryStream that the
        /// writer filled.
        /// </summary>
        public static MemoryStream GetPdf(byte[] imageBytes)
        {
	        MemoryStream pdfStream = new MemoryStream();
            Document doc = new Document(PageSize.A4.Rotate());
            // iTextSharp takes margins in points in left, right, top, bottom order, so the image
            // is inset 20 on the left and 40 from the top, with no right or bottom margin.
            doc.SetMargins(20, 0, 40, 0);
            PdfWriter writer = PdfWriter.GetInstance(doc, pdfStream);

            // Image.GetInstance detects the format from the bytes, so any format iTextSharp reads
            // works here, not only the PNG that UploadImage expects.
            Image pageImage = Image.GetInstance(imageBytes);
            pageImage.Alignment = Image.MIDDLE_ALIGN | Image.TEXTWRAP;
            // The image is drawn at half its pixel size, so a 1600 by 1000 pixel capture becomes
            // 800 by 500 points on the 842 by 595 point landscape A4 page.
            pageImage.ScalePercent(50f);
            
            // The document must be opened before content is added and closed afterwards so that
            // the PDF structure is written into pdfStream.
            doc.Open();
            doc.Add(pageImage);
            doc.Close();
            writer.Flush();

            // Callers should read the result with ToArray, as ExportReportAsPDF does, because
            // MemoryStream.ToArray still returns the bytes after the stream has been closed by
            // doc.Close.
            return pdfStream;
        }

        /// <summary>
        /// Rewrites filter codes that have exactly five decimal digits, keeping their first two
        /// digits and forcing the rest to 111. For example, 12345 becomes the string "012111",
        /// which parses to 12111. Codes of any other length are left as they are.
        /// </summary>
        public int?[] ChangeStatusOfFilter(int?[] filters)
        {
		    logger.Trace("ChangeStatusOfFilter...");

            // The caller's array is changed in place and also returned.
            Int32 len = 4; // all filters length of 4
            
            // Only the first four entries are visited, so an array shorter than four throws
            // IndexOutOfRangeException, and entries past the fourth are never changed.
            for (int i = 0; i < len; ++i)
            {
                // A null entry converts to an empty string, so it fails the length test and stays
                // null.
                string sFilter = Convert.ToString(filters[i]);
                // The length counts a minus sign, so -1234 also matches and yields "0-1111", which
                // Convert.ToInt32 rejects with a FormatException.
                if (sFilter.Length == 5)
                {
                    string sTmpFilter = "0" + sFilter[0] + sFilter[1] + "111";
                    filters[i] = Convert.ToInt32(sTmpFilter);
                }
            }

            return filters;
        }

        // --------------------------------------------------------------------
        // public methods (ajax-requests)
        // --------------------------------------------------------------------

        [Authorize]
        public FileResult ExportReportAsImage( string reportName )
        {
		    logger.Trace("ExportReportAsImage...");
        
            ResultModel resultModel = new ResultModel();
  
            try
            {
		        // If nothing was uploaded in this session, the cast gives null, File then fails,
		        // and control drops to the catch block. reportName is not used and the download is
		        // always named report.png.
		        return File(Session[ImageSessionKey] as byte[], "image/png", "report.png");			    
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                // The text response below is built from resultModel.ErrorMessage, which this call
                // is expected to fill.
                Core.FillResultModelByException(resultModel, ex);
            }

            // Reached only after an exception. The error message is answered as plain text.
            return File(System.Text.Encoding.UTF8.GetBytes(resultModel.ErrorMessage ?? string.Empty), "text/plain");            		
        }

        [Authorize]
        public JsonResult GetResourceData()
        {
		    logger.Trace("GetResourceData...");

            ResultModel resultModel = new ResultModel();

            try
            {
                // Resources are looked up from this web assembly, and any failure is reported
                // through the ResultModel rather than as an HTTP error.
                resultModel.Value = Core.GetResourceData(Assembly.GetExecutingAssembly());   
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
			    Core.FillResultModelByException(resultModel, ex);
            }

            // AllowGet is needed because MVC refuses to send a JsonResult in answer to a GET
            // request without it. Every JSON action in this controller passes it.
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Unlike the other actions, this one carries no [Authorize] attribute of its own and has
        /// no try/catch, so an exception from Core.GetVersion propagates to MVC.
        /// </summary>
        public JsonResult GetVersion()
        {
		    logger.Trace("GetVersion...");
        
	        return Json(Core.GetVersion(), JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        [HttpPost]
        public JsonResult UploadImage(string imageData)
        {
		    logger.Trace("UploadImage...");

            ResultModel resultModel = new ResultModel();
  
            try
            {
                // A missing imageData is turned into a WRONG_PARAM error in the ResultModel, and
                // the session keeps whatever image it held before.
                if (imageData == null)
                    throw new WindowsException(WindowsException.ErrorCodes.WRONG_PARAM);
                               
                // A single fixed file name in the shared temp folder is used, so every upload
                // overwrites the previous one whatever the user. The export actions read the
                // session, not this file.
                string path = System.IO.Path.Combine(Path.GetTempPath(), @"exportTempImage.png");
                System.IO.FileStream stream = new FileStream(path, FileMode.Create);
                System.IO.BinaryWriter writer = new BinaryWriter(stream);
                
                // Invalid base64 throws FormatException here, before the session is touched, so an
                // earlier upload stays available for export.
                byte[] Imagebytes = Convert.FromBase64String(imageData);
                // The session is updated before the file write, so a failing write still leaves
                // the new image exportable.
                Session[ImageSessionKey] = Imagebytes;

                writer.Write(Imagebytes);
                writer.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }

            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public FileResult ExportReportAsPDF( string reportName )
        {
		    logger.Trace("ExportReportAsPDF...");
        
            ResultModel resultModel = new ResultModel();
  
            try
            {
		        // GetPdf runs on each request, so the PDF always reflects the latest image in the
		        // session. A missing image makes the conversion fail, and the catch below answers
		        // with a plain-text error instead of a PDF.
		        return File(GetPdf(Session[ImageSessionKey] as byte[]).ToArray(), "application/pdf", "report.pdf");
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }

            return File(System.Text.Encoding.UTF8.GetBytes(resultModel.ErrorMessage ?? string.Empty), "text/plain");            		
        }

        /// <summary>
        /// This action and the other parameterless data endpoints below only log and return a
        /// ResultModel with no value set.
        /// </summary>
        [Authorize]
        public JsonResult GetApplicationByOSNameID()
        {
		    logger.Trace("GetApplicationByOSNameID...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetApplicationOverview()
        {
		    logger.Trace("GetApplicationOverview...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetApplicationVersionNames()
        {
		    logger.Trace("GetApplicationVersionNames()");

            ResultModel resultModel = new ResultModel();

            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetCCSCoverageOverview()
        {
		    logger.Trace("GetCCSCoverageOverview...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        [HttpPost]
        public JsonResult GetHardwareOverViewDataTable(int pageSize, int pageIndex,String sortPropertyName, String sortDescription, int?[] filters)
        {
		    logger.Trace("GetHardwareOverViewDataTable...");

            ResultModel resultModel = new ResultModel();
            
            try
            {
                // Paging and sorting arguments are accepted but not used. The only effect is that
                // a null filters array becomes a WRONG_PARAM error, and otherwise an empty
                // ResultModel is returned.
                if (filters == null)                
                    throw new WindowsException(WindowsException.ErrorCodes.WRONG_PARAM);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }
            
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The check is the same as in the data-table action: null filters give WRONG_PARAM, and
        /// anything else gives an empty ResultModel.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult GetHardwareOverViewTotalItemCount(int?[] filters)
        {
		    logger.Trace("GetHardwareOverViewTotalItemCount(int?[] filters)");

            ResultModel resultModel = new ResultModel();

            try
            {
			    if (filters == null)                
                    throw new WindowsException(WindowsException.ErrorCodes.WRONG_PARAM);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }

            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetManufacturerModelNames()
        {
		    logger.Trace("GetManufacturerModelNames()");

            ResultModel resultModel = new ResultModel();

            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }
            
        [Authorize]
        public JsonResult GetManufacturerModelsByManufacturerID()
        {
		    logger.Trace("GetManufacturerModelsByManufacturerID...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetManufacturerOverview()
        {
		    logger.Trace("GetManufacturerOverview...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetOSOverview()
        {
		    logger.Trace("GetOSOverview...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetOSVersionNames()
        {
		    logger.Trace("GetOSVersionNames...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetOSVersionsByOSID()
        {
		    logger.Trace("GetOSVersionsByOSID...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetRoamingOverview()
        {
		    logger.Trace("GetRoamingOverview...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        [HttpPost]
        public JsonResult GetRoamingOverViewDataTable(int pageSize, int pageIndex,String sortPropertyName, String sortDescription, int?[] filters)
        {
		    logger.Trace("GetRoamingOverViewDataTable(int pageSize, int pageIndex,string sortPropertyName, string sortDescription,, int?[] filters)");

            ResultModel resultModel = new ResultModel();
            
            try
            {
                // This endpoint reports a null filters array as an ArgumentNullException naming
                // the parameter, whereas its sibling endpoints use the WRONG_PARAM
                // WindowsException. Clients reading the error code see a different result here.
                if (filters == null)                
                    throw new ArgumentNullException("filters");
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }
            
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same null check as the other total-count actions: WRONG_PARAM on null, otherwise an
        /// empty ResultModel.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult GetRoamingOverViewTotalItemCount(int?[] filters)
        {
		    logger.Trace("GetRoamingOverViewTotalItemCount...");

            ResultModel resultModel = new ResultModel();

            try
            {
			    if (filters == null)                
                    throw new WindowsException(WindowsException.ErrorCodes.WRONG_PARAM);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }

            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Storage paging follows the hardware pattern, with its arguments unused beyond the null
        /// check on filters.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult GetStorageOverViewDataTable(int pageSize, int pageIndex,String sortPropertyName, String sortDescription, int?[] filters)
        {
		    logger.Trace("GetStorageOverViewDataTable...");

            ResultModel resultModel = new ResultModel();
            
            try
            {
                if (filters == null)                
                    throw new WindowsException(WindowsException.ErrorCodes.WRONG_PARAM);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }
            
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Storage count only validates filters, and no count is placed in the ResultModel.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult GetStorageOverViewTotalItemCount(int?[] filters)
        {
		    logger.Trace("GetStorageOverViewTotalItemCount...");

            ResultModel resultModel = new ResultModel();

            try
            {
			    if (filters == null)                
                    throw new WindowsException(WindowsException.ErrorCodes.WRONG_PARAM);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(resultModel, ex);
            }

            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The top-N endpoints from here on return an empty ResultModel, and the number in each
        /// name is not enforced by any code here.
        /// </summary>
        [Authorize]
        public JsonResult GetTop10Applications()
        {
		    logger.Trace("GetTop10Applications...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetTop10ApplicationsFromPlatforms()
        {
		    logger.Trace("GetTop10ApplicationsFromPlatforms...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetTop10Manufacturers()
        {
		    logger.Trace("GetTop10Manufacturers...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetTop5ApplicationsFromPlatforms()
        {
		    logger.Trace("GetTop5ApplicationsFromPlatforms...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetTop5OSVersionsByOSID()
        {
		    logger.Trace("GetTop5OSVersionsByOSID...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// No count is computed, so clients receive a ResultModel without a value.
        /// </summary>
        [Authorize]
        public JsonResult GetTotalMobileDevicesCount()
        {
		    logger.Trace("GetTotalMobileDevicesCount...");

            ResultModel resultModel = new ResultModel();
  
            return Json(resultModel, JsonRequestBehavior.AllowGet);
        }
    }
}
