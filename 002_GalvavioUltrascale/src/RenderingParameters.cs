using Galvavio.Ultrascale;
using System.IO;


namespace Galvavio.Ultrascale
{
    /// <summary>
    /// This class specifies rendering parameters.
    /// </summary>
    public class RenderingParameters
    {

        public int ServerPort = 1099;
        public string Server = "127.0.0.1";
        /// <summary>
        /// A null or empty UserName becomes "Guest"; any other name, compared case-insensitively,
        /// triggers challenge authentication with Password.
        /// </summary>
        public string UserName = "";
        public string Password = "";
        public string BaseUrl = "";
        public string InputBytesID = "";
        public string OutputBytesID = "";
        public bool RetryFailedRequests = false;
        /// <summary>
        /// Seconds; a value above 0 becomes the socket receive timeout in milliseconds (30 gives
        /// 30000).
        /// </summary>
        public int RequestTimeout = 0;
        /// <summary>
        /// For XML, Engine.render detects the real format from the first 1024 characters, and
        /// exactly one of ServerTemplateID or TemplateStream is required.
        /// </summary>
        public Engine.InputFormat InputFormat = Engine.InputFormat.XML;
        public Engine.OutputFormat OutputFormat = Engine.OutputFormat.PDF;
        public bool UseResolverThread = true;
        public bool PreloadDocument = false;
        public int AutoLayoutRowCount = 100;
        public Engine.ImageErrorsHandlingMode ImageErrorsHandlingMode = Engine.ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;
        public Engine.CompressionAlgorithm CompressionAlgorithm = Engine.CompressionAlgorithm.None;
        public int XResolution = 0;
        public int YResolution = 0;
        /// <summary>
        /// Must be above 0; it is sent as a whole percentage, so 1.25 is sent as 125.
        /// </summary>
        public float ZoomFactor = 1.0f;
        public int PageIdx = -1;
        public Engine.AFPFlags AFPOutputFlags = 0;
        public Engine.PDFFlags PDFOutputFlags;
        public Engine.PDFPermissionFlags PDFOutputPermissionFlags;
        public int PDFEncryptionStrength = 0;
        /// <summary>
        /// Strings sent as fixed-width fields must fit their UTF-8 byte limit (32 here, 128 for
        /// ServerTemplateID, 48 for MergeContextID), or sending throws.
        /// </summary>
        public string PDFUserPassword = "";
        public string PDFOwnerPassword = "";
        public Engine.PDFImageCompression PDFImageCompression = Engine.PDFImageCompression.JPEG;
        public string PrinterName = "";
        public Engine.HtmlInputSettings HtmlInputSettings = new Engine.HtmlInputSettings();
        public Engine.HtmlOutputSettings HtmlOutputSettings = new Engine.HtmlOutputSettings();
        public string DasAddress = "127.0.0.1";
        public int DasPort = 50000;
        /// <summary>
        /// A retry after a connection reset rewinds both streams, because the first attempt has
        /// already read them.
        /// </summary>
        public Stream TemplateStream = null;
        public Stream LanguageStream = null;
        public string ServerTemplateID = "";
        public Engine.XsltEngine XSLTEngine = Engine.XsltEngine.MSXML;
        public string LanguageID = "";
        public string MergeContextID = null;
        public bool IsLastDocumentInMergeContext = false;
        public int MaxMergeContextInactivityTTL = 120;
    }
}
