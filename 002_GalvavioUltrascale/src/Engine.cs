using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

namespace Galvavio.Ultrascale
{
    /// <summary>
    /// This class represents a high-level Ultrascale utilization engine.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Matched as plain substrings against the first 1024 characters of XML input. A format is
        /// chosen only when both its namespace and its root name appear there.
        /// </summary>
        private static readonly string XSLFONS = "http://www.w3.org/1999/XSL/Format";
        private static readonly string SVGNS = "http://www.w3.org/2000/svg";
        private static readonly string WORDMLNS = "http://schemas.microsoft.com/office/word/2003/wordml";

        /// <summary>
        /// Root names are substring matches, not parsed element names, so "root" also matches any
        /// longer text that contains it.
        /// </summary>
        private static readonly string XSLFOROOT = "root";
        private static readonly string SVGROOT = "svg";
        private static readonly string WORDMLROOT = "wordDocument";

        /// <summary>
        /// Sent as the first four bytes of every connection, ahead of the parameters message.
        /// </summary>
        const int clientVersion = 5;

        /// <summary>
        /// Specifies what information does the getPageCount method return about the document.
        /// </summary>
        private int commandType = -1;
        /// <summary>
        /// -1 means no count is cached. The cache is matched to pageCountInput by reference only,
        /// so passing the same Stream object after its contents changed returns the earlier count.
        /// </summary>
        private int pageCount = -1;
        /// <summary>
        /// The input stream whose page count pageCount holds.
        /// </summary>
        private Stream pageCountInput = null;

        /// <summary>
        /// Creates an instance of Ultrascale utilization engine.
        /// </summary>
        public Engine()
        {
        }

        /// <summary>
        /// Starts the document conversion.
        /// <param name="inputStream">
        /// Stream that stores input XML document.
        /// </param>
        /// <param name="outputStream">
        /// Stream for storing output AFP document.
        /// </param>
        /// <param name="parameters">
        /// Parameters for the conversion process.
        /// </param>
        /// </summary>
        public void Render(Stream inputStream, Stream outputStream, RenderingParameters parameters)
        {
            // Reset template stream.
            if (parameters.TemplateStream != null)
            {
                // The template is sent from its current position. Rewinding lets a parameters
                // object that an earlier render read to the end send the whole template again.
                parameters.TemplateStream.Seek(0, SeekOrigin.Begin);
            }

            this.render(inputStream, outputStream, parameters);
        }

        /// <summary>
        /// Returns the page count of the input stream using the specified parameters.
        /// </summary>
        /// <param name="inputStream">
        /// Stream that stores input XML document.
        /// </param>
        /// <param name="parameters">
        /// Parameters for the conversion process.
        /// </param>
        /// <returns>
        /// Returns the page count.
        /// </returns>
        public int GetPageCount(Stream inputStream, RenderingParameters parameters)
        {
            return this.getPageCount(inputStream, parameters);
        }

        /// <summary>
        /// Returns a new unique merge context identifier.
        /// </summary>
        public static string GetNewMergeContextID()
        {
            // A GUID string is 36 characters, which fits the 48-byte field MergeContextID is sent
            // in.
            return Guid.NewGuid().ToString();
        }

        #region Helper methods
        
        /// <summary>
        /// Specifies how image errors are handled.
        /// </summary>
        public enum ImageErrorsHandlingMode
        {
            /// <summary>
            /// These values, like those of the other enums here, are sent to the server as ints, so
            /// renumbering changes what the server receives.
            /// </summary>
            ThrowError = 0,
            Ignore = 1,
            IgnoreAndDisplayImageNotFound = 2
        }

        /// <summary>
        /// Specifies supported input formats.
        /// </summary>
        public enum InputFormat
        {
            Unknown = 0,
            XSLFO = 1,
            SVG  = 2,
            XML = 3,
            WordML = 4,
            DocX = 5,
            PDF = 6,
            HTML = 7,
            EPS = 8
        }

        /// <summary>
        /// Specifies supported output formats.
        /// </summary>
        public enum OutputFormat
        {
            Unknown = 0,
            PDF = 1,
            AFP = 2,
            POSTSCRIPT = 3,
            WordML = 4,
            Silverlight = 5,
            XPS = 6,
            TIFF = 7,
            PRN = 8,
            HTML = 9,
            XSLFO = 10,
            JPEG = 11,
            GIF = 12,
            PNG = 13,
            SVG = 14
        }

        /// <summary>
        /// Specifies supported compression types.
        /// </summary>
        public enum CompressionAlgorithm
        {
            None = 0,
            CCITT3 = 1,
            CCITT4 = 2,
            LZW = 3,
            RLE = 4
        }

        /// <summary>
        /// Specifies AFP output flags.
        /// </summary>
        [FlagsAttribute]
        public enum AFPFlags
        { 
            /// <summary>
            /// Values start at 2, and bit value 1 has no member. The combined flags go out as one
            /// int.
            /// </summary>
            UseNativeRasterFonts = 2,
            UseNativeOutlineFonts = 4,
            EmbedNonNativeFonts = 8,
            WriteSentinels = 16,
            ConvertColorsToGrayscale = 32,
            UsePatternsForGrayscale = 64,
            UseHighlightForGrayscale = 128,
            AutoRotateLandscapePages = 256
        }

        /// <summary>
        /// Specifies PDF output flags.
        /// </summary>
        [FlagsAttribute]
        public enum PDFFlags
        { 
            PDF14 = 2,
            PDFX = 4,
            PDFA_1A = 8,
            PDFA_1B = 16
        }

        /// <summary>
        /// Specifies PDF security permissions.
        /// </summary>
        [FlagsAttribute]
        public enum PDFPermissionFlags
        { 
            /// <summary>
            /// 4 | 2048 = 2052 includes AllowDegradedPrinting's bit 4, so a test for
            /// AllowDegradedPrinting is also true whenever AllowPrinting is set.
            /// </summary>
            AllowPrinting = 4 | 2048,
            AllowModifyContents = 8,
            AllowCopy = 16,
            AllowModifyAnnotations = 32,
            AllowFillIn = 256,
            AllowScreenReaders = 512,
            AllowAssembly = 1024,
            AllowDegradedPrinting = 4
        }

        public enum PDFImageCompression
        {
            FLAT = 0,
            JPEG = 1
        }

        /// <summary>
        /// Specifies which XSLT engine to use while processing Xsl-fo part in Xml input documents.
        /// </summary>
        public enum XsltEngine
        {
            Unknown = 0,
            MSXML = 1,
            DotNet20 = 2
        }

        /// <summary>
        /// Specifies Html input engine settings.
        /// </summary>
        public class HtmlInputSettings
        {
            /// <summary>
            /// Each of these strings is sent in a 32-byte field. A value longer than 32 UTF-8 bytes
            /// makes the send throw.
            /// </summary>
            public string PageWidth;
            public string PageHeight;
            public string PageMarginTop;
            public string PageMarginLeft;
            public string PageMarginRight;
            public string PageMarginBottom;
            public string PageHeaderMargin;
            public string PageFooterMargin;
            public bool ShowPageNumber; 
            public bool ShowTitle; 

            /// <summary>
            /// Creates an instance of Html input engine settings with default values.
            /// </summary>
            public HtmlInputSettings()
            {
                PageWidth = "auto";
                PageHeight = "auto";
                PageMarginTop = "1in";
                PageMarginLeft = "1in";
                PageMarginRight = "1in";
                PageMarginBottom = "1in";
                PageHeaderMargin = "0.5in";
                PageFooterMargin = "0.5in";
                ShowPageNumber = true;
                ShowTitle = true;
            }
        }

        /// <summary>
        /// Specifies Html output engine settings.
        /// </summary>
        public class HtmlOutputSettings
        {
            public bool GenerateHtmlDocument;
            public bool UseFixedBodyWidth;

            /// <summary>
            /// Creates an instance of Html output engine settings with default values.
            /// </summary>
            public HtmlOutputSettings()
            {
                GenerateHtmlDocument = true;
                UseFixedBodyWidth = false;
            }
        }

        /// <summary>
        /// Detects the input format from the xml header.
        /// </summary>
        /// <param name="firstChunk">
        /// Header chunk.
        /// </param>
        /// <returns>
        /// Input format.
        /// </returns>
        private InputFormat detectInputFormat(string firstChunk)
        {
            // Order matters: a chunk that matches both XSL-FO and SVG is reported as XSL-FO.
            if (firstChunk.IndexOf(XSLFOROOT) != -1 && firstChunk.IndexOf(XSLFONS) != -1) 
            {
                return InputFormat.XSLFO;
            } 
            if (firstChunk.IndexOf(SVGROOT) != -1 && firstChunk.IndexOf(SVGNS) != -1)
            {
                return InputFormat.SVG;
            } 
            // The Word processing instruction alone is enough for WordML, even without the root
            // name and namespace.
            if (firstChunk.IndexOf("<?mso-application progid=\"Word.Document\"?>") != -1
                || (firstChunk.IndexOf(WORDMLROOT) != -1 && firstChunk.IndexOf(WORDMLNS) != -1)
                )
            {
                return InputFormat.WordML;
            }
            // Content that matches none of the checks stays plain XML, which then requires a
            // template.
            return InputFormat.XML;
        }
        #endregion Helper methods


        /// <summary>
        /// Starts the remote document rendering.
        /// </summary>
        /// <param name="inputStream">
        /// Stream that stores input XML document.
        /// </param>
        /// <param name="outputStream">
        /// Stream for storing output AFP document.
        /// </param>
        /// <param name="parameters">
        /// Parameters for the conversion process.
        /// </param>
        private void render (Stream inputStream, Stream outputStream, RenderingParameters parameters)
        {

            // Saved because detection reads ahead and the stream must be returned to where the
            // caller left it.
            long pos = inputStream.Position;
            if (parameters.InputFormat == InputFormat.XML)
            {
                // Check if XML file contains XSL-FO stylesheet,
                // or maybe SVG images.
                StreamReader sr = new StreamReader(inputStream);
                // StreamReader buffers beyond the characters it returns, hence the seek back to
                // pos. The reader is left undisposed because disposing it would close inputStream.
                // On input shorter than 1024 characters, the unread slots stay '\0', which the
                // substring search ignores.
                Char[] chunk = new Char[1024];
                sr.Read(chunk, 0, 1024);
                string strChunk = new string(chunk);

                // This overwrites the caller's InputFormat, so a reused parameters object skips
                // detection on later renders.
                parameters.InputFormat = this.detectInputFormat(strChunk);
                inputStream.Seek(pos, SeekOrigin.Begin);	
            }

            // Renders the given document remotely.
            try
            {
                // The retrying path buffers the whole result in memory before anything reaches
                // outputStream.
                if (parameters.RetryFailedRequests)
                {
                    this.renderRemoteRetrying(inputStream, outputStream, parameters);
                }
                else
                {
                    this.renderRemote(inputStream, outputStream, parameters);
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown to the caller.
                Log.Error(ex);
                throw ex;
            }
        }

        private void renderRemoteRetrying(Stream inputStream, Stream outputStream, RenderingParameters parameters)
        {
            // WARNING: sometimes the Receiver.ReceiveData may still receive data AFTER writing data sent by
            // the socket and flushing the socket stream, but BEFORE closing the socket stream.
            // If this happens, this retrying logic may occasionally retry the transfer even thought the result is already returned.
            // That's why we write data to the temporary MemoryStream first.
            Stream resultingStream = new MemoryStream();
            // A first attempt that fails writes only to the private buffer, so outputStream never
            // holds partial output from it.
            try
            {
                this.renderRemote(inputStream, resultingStream, parameters);
                if (resultingStream != null && resultingStream.Length > 0)
                {
                    resultingStream.Seek(0, SeekOrigin.Begin);
                    byte[] b = new byte[1024];
                    int i;
                    do
                    {
                        // The loop ends at the first read shorter than the buffer, which for a
                        // MemoryStream is the end of the data. For example, 2500 bytes are copied
                        // as 1024, 1024 and 452.
                        i = resultingStream.Read(b, 0, b.Length);
                        if (i > 0)
                        {
                            outputStream.Write(b, 0, i);
                        }
                    }
                    while (i >= b.Length);
                }
            }
            catch (SocketException ex)
            {
                // Only a connection reset is retried, and only once. The second attempt writes
                // straight to outputStream, and any failure from it propagates.
                if (ex.ErrorCode == (int)SocketError.ConnectionReset)
                {
                    Thread.Sleep(100);
                    // The first attempt has read the template and language streams too.
                    if (parameters.TemplateStream != null)
                    {
                        // The input stream needs no rewind here because renderRemote seeks it to 0
                        // itself.
                        parameters.TemplateStream.Seek(0, SeekOrigin.Begin);
                    }
                    if (parameters.LanguageStream != null)
                    {
                        parameters.LanguageStream.Seek(0, SeekOrigin.Begin);
                    }
                    this.renderRemote(inputStream, outputStream, parameters);
                    return;
                }
                throw ex;
            }
        }

        private void renderRemote(Stream inputStream, Stream outputStream, RenderingParameters parameters)
        {
            Log.Info("Started the remote processing of '{0}' using {1}:{2}...", parameters.InputBytesID, parameters.Server, parameters.ServerPort);

            // Length requires a seekable input stream.
            if (inputStream.Length == 0)
            {
                throw new Exception("The input stream is empty.");
            }

            // Checked because the factor is sent as an integer percent.
            if (parameters.ZoomFactor <= 0.0f)
            {
                throw new Exception("The zoom factor has to be greater than 0.");
            }

            // XML input needs exactly one template source: a server-side ID or a template stream.
            // ServerTemplateID must not be null on this path.
            if (parameters.InputFormat == InputFormat.XML)
            {
                if (parameters.ServerTemplateID.Length != 0 && parameters.TemplateStream != null)
                {
                    throw new Exception("Both ServerTemplateID and Template are specified. Only one of them must be specified.");
                }

                if (parameters.ServerTemplateID.Length == 0 && parameters.TemplateStream == null)
                {
                    throw new Exception("When InputFormat is XML you must specify ServerTemplateID or TemplateStream.");
                }
            }

            // Rewinds after format detection and after any earlier attempt, so every request sends
            // the input from its start.
            inputStream.Seek(0, SeekOrigin.Begin);


            // Parse parameters
            if (parameters.UserName == null || parameters.UserName == "")
            {
                // This changes the caller's parameters. A "Guest" name also skips authentication
                // below.
                parameters.UserName = "Guest";
            }

            // Connect to the receiver 
            IPAddress remoteIPAddress = null;
            int port = parameters.ServerPort;
            Receiver receiver = null;

            try
            {
                // The socket is IPv4 only. Disposing it at the end of the block closes the
                // connection after the receiver has finished.
                using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
                {
                    // Connect to the remote host
                    Log.Trace("Trying to connect ...");
                    // A literal address is connected directly. Anything else is resolved as a host
                    // name by Connect.
                    if (IPAddress.TryParse(parameters.Server, out remoteIPAddress) && remoteIPAddress != null)
                    {
                        s.Connect(remoteIPAddress, port);
                    }
                    else
                    {
                        s.Connect(parameters.Server, port);
                    }
                    Log.Trace("Connected");


                    if (parameters.RequestTimeout > 0)
                    {
                        // RequestTimeout is in seconds, so 30 gives 30000 ms. A longer wait fails
                        // in the receiver thread. Zero or a negative value leaves the socket
                        // without a receive timeout.
                        s.ReceiveTimeout = parameters.RequestTimeout * 1000;
                    }

                    // Start the worker thread that receives the data from the server
                    receiver = new Receiver(s, outputStream);
                    // The receiver starts before anything is sent. This lets authenticate wait for
                    // a challenge the receiver reads, and server output is drained while the
                    // client is still sending.
                    Thread workerThread = new Thread(new ThreadStart(receiver.ReceiveData));
                    workerThread.Start();

                    // Send our configuration
                    Log.Trace("Sending parameters ...");
                    // Field order, widths and types must match what the server reads. Ints go as 4
                    // bytes, bools as ints 0 or 1, and strings as fixed-width space-padded fields.
                    this.sendInt(s, clientVersion);
                    this.sendMessage(s, SocketMessageId.SMID_RenderingParameters);

                    this.sendInt(s, (int)parameters.InputFormat);
                    this.sendInt(s, (int)parameters.OutputFormat);
                    this.sendInt(s, parameters.XResolution);
                    this.sendInt(s, parameters.YResolution);
                    this.sendInt(s, parameters.PageIdx);
                    this.sendInt(s, (int)parameters.AFPOutputFlags);
                    this.sendBool(s, parameters.UseResolverThread);
                    this.sendBool(s, parameters.PreloadDocument);
                    this.sendInt(s, parameters.AutoLayoutRowCount);
                    this.sendInt(s, (int)parameters.ImageErrorsHandlingMode);
                    this.sendInt(s, (int)parameters.CompressionAlgorithm);
                    // Percent, truncated: 1.5 sends 150 and 0.999 sends 99.
                    this.sendInt(s, (int)(parameters.ZoomFactor * 100));
                    this.sendInt(s, (int)parameters.PDFOutputFlags);
                    this.sendInt(s, (int)parameters.PDFOutputPermissionFlags);
                    this.sendInt(s, parameters.PDFEncryptionStrength);
                    // Passwords are limited to 32 UTF-8 bytes. A longer one throws after part of
                    // the request has already been sent.
                    this.sendString(s, parameters.PDFUserPassword, 32);
                    this.sendString(s, parameters.PDFOwnerPassword, 32);
                    this.sendInt(s, (int)parameters.PDFImageCompression);
                    this.sendString(s, parameters.PrinterName, 32);

                    // Send Html input and output parameters.
                    this.sendString(s, parameters.HtmlInputSettings.PageWidth, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageHeight, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageMarginTop, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageMarginLeft, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageMarginRight, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageMarginBottom, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageHeaderMargin, 32);
                    this.sendString(s, parameters.HtmlInputSettings.PageFooterMargin, 32);
                    this.sendBool(s, parameters.HtmlInputSettings.ShowPageNumber);
                    this.sendBool(s, parameters.HtmlInputSettings.ShowTitle);
                    this.sendBool(s, parameters.HtmlOutputSettings.GenerateHtmlDocument);
                    this.sendBool(s, parameters.HtmlOutputSettings.UseFixedBodyWidth);

                    this.sendString(s, parameters.UserName, 32);
                    this.sendString(s, parameters.ServerTemplateID, 128);
                    this.sendInt(s, (int)parameters.XSLTEngine); 
                    this.sendString(s, parameters.LanguageID, 32);
                    this.sendString(s, parameters.MergeContextID, 48);
                    this.sendBool(s, parameters.IsLastDocumentInMergeContext);
                    this.sendInt(s, parameters.MaxMergeContextInactivityTTL);
                    // -1 for an ordinary render. getPageCount sets this to SMID_ComputePageCount's
                    // value, 16, for its request.
                    this.sendInt(s, commandType);
                    this.sendString(s, parameters.DasAddress, 32);
                    this.sendInt(s, parameters.DasPort);
                    this.sendBool(s, parameters.RetryFailedRequests);
                    this.sendInt(s, parameters.RequestTimeout);

                    // Variable-length values go as data packets followed by an end marker. A null
                    // or empty value is one zero-length packet.
                    this.sendMessage(s, SocketMessageId.SMID_RenderingParameterBaseUrl);
                    this.sendStringAsStream(s, parameters.BaseUrl);

                    this.sendMessage(s, SocketMessageId.SMID_RenderingParameterInputBytesID);
                    this.sendStringAsStream(s, parameters.InputBytesID);

                    this.sendMessage(s, SocketMessageId.SMID_RenderingParameterOutputBytesID);
                    this.sendStringAsStream(s, parameters.OutputBytesID);

                    this.sendMessage(s, SocketMessageId.SMID_RenderingParameterTemplateBytes);
                    // A null stream sends only the end marker.
                    this.sendStream(s, parameters.TemplateStream);

                    this.sendMessage(s, SocketMessageId.SMID_RenderingParameterLanguageBytes);
                    this.sendStream(s, parameters.LanguageStream);

                    Log.Trace("Parameters sent");

                    // The comparison is case-insensitive. Authentication has to come after the
                    // parameters and before the input data.
                    if (parameters.UserName.ToUpper() != "GUEST")
                    {
                        this.authenticate(s, parameters, receiver);
                    }

                    // Send input data
                    this.sendStream(s, inputStream);

                    // Join waits until the receiver gets DataEnd or fails. Only after that are its
                    // page count and ReceiveError settled.
                    workerThread.Join();
                }
            }
            catch (Exception ex)
            {
                // The receiver closes the socket when it fails, so a send error here is usually a
                // consequence. The receiver's exception carries the server's own message.
                if (receiver != null && receiver.ReceiveError != null)
                {
                    throw receiver.ReceiveError;
                }
                else
                {
                    throw ex;
                }
            }

            if (receiver != null)
            {
                // Stays -1 when no DocumentStatistics arrived. It is stored even when the receive
                // failed, before that error is thrown below.
                this.pageCount = receiver.getPageCount();
                this.pageCountInput = inputStream;
            }

            if (receiver != null && receiver.ReceiveError != null)
            {
                throw receiver.ReceiveError;
            }

            Log.Info("Finished the remote processing of '{0}'.", parameters.InputBytesID);
        }

        /// <summary>
        /// Returns the page count of the document.
        /// </summary>
        /// <param name="inputStream">
        /// Stream that stores input XML document.
        /// </param>
        /// <param name="parameters">
        /// Parameters for the conversion process.
        /// </param>
        private int getPageCount(Stream inputStream, RenderingParameters parameters)
        {
            // A cached count is returned without contacting the server.
            if (this.pageCount != -1 && this.pageCountInput == inputStream)
                return this.pageCount;

            MemoryStream outputStream = new MemoryStream();
            // Reset in finally so that a failed count does not send later renders as count
            // requests.
            this.commandType = (int)SocketMessageId.SMID_ComputePageCount;
            try
            {
                this.renderRemote(inputStream, outputStream, parameters);
            }
            finally
            {
                this.commandType = -1;
            }

            // Read the page number from the outputStream
            outputStream.Seek(0, SeekOrigin.Begin);
            // The first line of the server's output is parsed as a decimal integer, and that value
            // replaces the count taken from the statistics message.
            using (TextReader r = new StreamReader(outputStream))
            {
                // Read the page count from the first row.
                string firstLine = r.ReadLine() ?? "";
                firstLine = firstLine.Trim();

                // Try to parse the page count.
                if (Int32.TryParse(firstLine, out this.pageCount))
                {
                    // Conversion succeeded - return the page count.
                    return this.pageCount;
                }
            }

            // Conversion failed.
            this.pageCount = -1;
            // TryParse stores 0 when it fails, so the reset above puts -1 back. This keeps a
            // failed parse from being cached as a count of zero.
            return this.pageCount;
        }

        /// <summary>
        /// Authenticates to the server.
        /// </summary>
        /// <param name="s">
        /// Socket connected to the server.
        /// </param>
        /// <param name="parameters">
        /// Rendering parameters object.
        /// </param>
        /// <param name="receiver">
        /// Receiver object (for accessing the challenge).
        /// </param>
        private void authenticate(Socket s, RenderingParameters parameters, Receiver receiver)
        {
            // Ask for challenge
            Log.Trace("Asking for the challenge...");
            // The receiver thread reads the reply; this thread only sends.
            this.sendMessage(s, SocketMessageId.SMID_GetChallenge);
            // Returns when SetChallenge arrives or when the receiver ends. It throws if no
            // challenge came.
            receiver.WaitForChallenge();	// Blocks until the challenge has arrived.
            // Encrypt challenge with password, send to the server
            this.sendMessage(s, SocketMessageId.SMID_AuthorizeRequest);
            this.sendString(s, parameters.UserName, 32);

            // The 32 encrypted bytes are sent raw, with no message id or length prefix.
            s.Send(receiver.EncryptChallenge(System.Text.Encoding.UTF8.GetBytes(parameters.Password)));

            Log.Trace("Authorize request sent.");
        }

        /// <summary> 
        /// Sends a fixed-width string to the specified socket.
        /// </summary>
        /// <param name="s">
        /// Socket to send the string to.
        /// </param>
        /// <param name="toSend">
        /// String to send.
        /// </param>
        /// <param name="fixedWidth">
        /// Fixed width of the string.
        /// </param>
        private void sendString(Socket s, string toSend, int fixedWidth)
        {
            if (toSend == null)
            {
                toSend = "";
            }

            // The limit is in UTF-8 bytes, not characters, so "é" counts as 2. A null string is
            // sent as all spaces.
            if (Encoding.UTF8.GetByteCount(toSend) > fixedWidth)
            {
                throw new Exception("Internal error.");
            }

            byte[] bytes = new byte[fixedWidth];
            byte[] toSendBytes = Encoding.UTF8.GetBytes(toSend);

            for (int i = 0; i < toSendBytes.Length; i++)
            {
                bytes[i] = toSendBytes[i];
            }
            for (int i = toSendBytes.Length; i < bytes.Length; i++)
            {
                // Padding with spaces (32): "Guest" in a 32-byte field is 5 bytes plus 27 spaces.
                // A trailing space in a value cannot be told apart from padding.
                bytes[i] = 32;
            }

            s.Send(bytes);
        }

        /// <summary>
        /// Sends an integer to the specified socket.
        /// </summary>
        /// <param name="s">
        /// Socket to send the integer to.
        /// </param>
        /// <param name="toSend">
        /// Integer to send.
        /// </param>
        private void sendInt(Socket s, int toSend)
        {
            // Four bytes in the host's byte order. On a little-endian machine, 5 goes as 05 00 00
            // 00.
            s.Send(BitConverter.GetBytes(toSend));
        }

        /// <summary>
        /// Sends a bool to the specified socket.
        /// </summary>
        /// <param name="s">
        /// Socket to send the boolean to.
        /// </param>
        /// <param name="toSend">
        /// Boolean to send.
        /// </param>
        private void sendBool(Socket s, bool toSend)
        {
            this.sendInt(s, toSend ? 1 : 0);
        }

        /// <summary>
        /// Sends a SocketMessageId to the specified socket.
        /// </summary>
        /// <param name="s">
        /// Socket to send to.
        /// </param>
        /// <param name="smid">
        /// SocketMessageId for sending.
        /// </param>
        private void sendMessage(Socket s, SocketMessageId smid)
        {
            this.sendInt(s, (int)smid);
        }

        /// <summary>
        /// Sends a stream to the specified socket.
        /// It can be used to send data to the server when the length of the data is not known during the call to this method.
        /// </summary>
        /// <param name="s">
        /// Socket to send to.
        /// </param>
        /// <param name="stm">
        /// Stream to send.
        /// </param>
        private void sendStream(Socket s, Stream stm)
        {
            // The stream is sent from its current position and is not rewound here. Packets carry
            // at most 1024 bytes, so 2500 bytes go as 1024, 1024 and 452.
            if (stm != null)
            {
                byte[] buffer = new byte[1024];
                int i;
                // Read data from the given stream and send it to the server in successive data packets
                do
                {
                    i = stm.Read(buffer, 0, buffer.Length);
                    if (i > 0)
                    {
                        this.sendMessage(s, SocketMessageId.SMID_Data);
                        s.Send(BitConverter.GetBytes(i));
                        s.Send(buffer, i, SocketFlags.None);
                    }
                }
                while (i > 0);
            }

            // Send the 'END DATA' marker
            this.sendMessage(s, SocketMessageId.SMID_DataEnd);
        }

        /// <summary>
        /// Sends a string as a stream to the specified socket.
        /// This method uses UTF-8 for sending the string data - this guarantees the same results on all platforms.
        /// </summary>
        /// <param name="s">
        /// Socket to send to.
        /// </param>
        /// <param name="str">
        /// String to send.
        /// </param>
        private void sendStringAsStream(Socket s, string str)
        {
            if (str == null)
            {
                str = "";
            }

            // Always a single packet whatever the length, followed by the end marker.
            byte[] buffer = Encoding.UTF8.GetBytes(str);
            this.sendMessage(s, SocketMessageId.SMID_Data);
            s.Send(BitConverter.GetBytes(buffer.Length));
            s.Send(buffer, buffer.Length, SocketFlags.None);
            // Send the 'END DATA' marker
            this.sendMessage(s, SocketMessageId.SMID_DataEnd);
        }

    }
}
