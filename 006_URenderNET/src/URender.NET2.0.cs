/*
 * Renders one or more input documents through the rendering Engine, producing either one output
 * file per input or, with merge=true, a single combined output. Main checks the argument count and
 * lets parseParameters turn the optional '-parameters:name=value;...' argument into one
 * RenderingParameters object. It then loops over the semicolon-separated inputs: each one gets a
 * target path from getOutputFileName, input and output formats chosen from file extensions,
 * in-place updates to that same RenderingParameters object, and an Engine.Render call. In merge
 * mode one output stream is shared by every input and closed once after the loop, along with any
 * template or language stream opened during parsing.
 */
using System;

using System.IO;
using System.Net;
using Galvavio.Ultrascale;

namespace URender.NET
{
    /// <summary>
    /// Holds no instance state; parseParameters builds a RenderingParameters object, Main changes
    /// it for each file, and getOutputFileName reads it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Accepts 1 to 3 arguments: the input list, an optional output path, and an optional
        /// parameter string starting with '-'. Any exception raised while parsing or rendering ends
        /// the whole run, and the files after the failing one are not processed.
        /// </summary>
        static void Main(string[] args)
        {
            //validate command line 
            if ((args.Length != 1) && (args.Length != 2) && (args.Length != 3))
            {
                  // Any other argument count prints usage to stderr and returns without changing
                  // Environment.ExitCode, so the process still exits with 0.
                  printUsage();
                  return;
            }

            // One try block covers parameter parsing, every file and the final closes, so the
            // first failure skips all the work that remains.
            try
            {   
                    //get input file list
                    String inFileList = args[0];
                    // An empty segment, as in 'a.xml;;b.xml', gives an empty name, which fails
                    // later in Path.GetFullPath and lands in the catch.
                    String[] inFiles = inFileList.Split(';');

                    //get parameters if present
                    String paramsList="";
                    // With two arguments, args[1] is the parameter string only if it starts with
                    // '-'; otherwise it is the output path. With three arguments, args[1] is the
                    // output and args[2] the parameters. For example, 'in.fo -parameters:zoom=2'
                    // gives paramsList '-parameters:zoom=2', while 'in.fo out.pdf' leaves it empty
                    // so every default is used.
                    if( args.Length == 2 && args[1].StartsWith("-")) 
                        paramsList = args[1];
                    else
                    if ( args.Length == 3 && args[2].StartsWith("-"))
                        paramsList = args[2];

                    //extract the rendering parameters if present
                    RenderingParameters renderingParams = parseParameters(paramsList);

                    // Shows the server actually in use, which is the parsed value or the default
                    // set in parseParameters when remoteserver is not given.
                    Console.Out.WriteLine("Using server {0}:{1}.", renderingParams.Server, renderingParams.ServerPort);

                  
                    //now render
                    Stream outputByteStream = null;
                    // The same renderingParams instance is reused on every pass. Per-file values
                    // such as the IDs, BaseUrl and formats are overwritten each time, and
                    // everything parsed from the command line carries over unchanged.
                    for (int inFileIndex = 0; inFileIndex != inFiles.Length; inFileIndex++)
                    {
                        // Resolving to a full path makes relative names work against the current
                        // directory and gives GetDirectoryName a real directory to put into
                        // BaseUrl.
                        String currentInputFile = Path.GetFullPath(inFiles[inFileIndex]);
                        // In merge mode this returns the same path on every pass; otherwise each
                        // input can get its own path.
                        string currentOutputFile = getOutputFileName(currentInputFile, args, renderingParams);
                        string dir = Path.GetDirectoryName(currentInputFile);

                        // The two IDs are bare file names with no directory. The input's directory
                        // travels separately in BaseUrl.
                        renderingParams.InputBytesID = Path.GetFileName(currentInputFile);
                        renderingParams.OutputBytesID = Path.GetFileName(currentOutputFile);
                        renderingParams.BaseUrl = dir;

                        //determine input format
                        if ((renderingParams.TemplateStream != null) || (renderingParams.ServerTemplateID.Length > 0) || currentInputFile.EndsWith(".xml"))
                        {
                            //either the template specified as part of the 
                            //rendering parameters, or the template chosen by
                            //the server via a server template resolver
                            //will take XML as input
                            renderingParams.InputFormat =  Engine.InputFormat.XML;
                        }
                        else if (currentInputFile.EndsWith(".fo"))
                        {
                            // This branch is reached only when no client template and no server
                            // template ID is set, because the first test sends any input to XML
                            // when either is present. So 'report.fo' together with template= is
                            // read as XML, not XSL-FO.
                            renderingParams.InputFormat = Engine.InputFormat.XSLFO;
                        }
                        else if (currentInputFile.EndsWith(".svg"))
                        {
                            renderingParams.InputFormat = Engine.InputFormat.SVG;
                        }
                        else if (currentInputFile.EndsWith(".docx"))
                        {
                            renderingParams.InputFormat = Engine.InputFormat.DocX;
                        }
                        else if (currentInputFile.EndsWith(".pdf"))
                        {
                            renderingParams.InputFormat = Engine.InputFormat.PDF;
                        }
                        else if (currentInputFile.EndsWith(".html") || currentInputFile.EndsWith(".htm"))
                        {
                            renderingParams.InputFormat = Engine.InputFormat.HTML;
                        }
                        else
                        {
                            // EndsWith here uses the default case-sensitive comparison, so 'A.PDF'
                            // or 'page.HTM' falls through to this exception before any stream is
                            // opened for the file.
                            throw new Exception("Unrecognized input file extension.");
                        }

                        //detect output format
                        if (currentOutputFile.EndsWith(".pdf"))
                        {
                            // The output format depends only on the output path's extension. In
                            // merge mode every pass shares one path, so every document is rendered
                            // in the same format.
                            renderingParams.OutputFormat = Engine.OutputFormat.PDF;
                        }
                        else
                        if (currentOutputFile.EndsWith(".afp"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.AFP;
                        }
                        else
                        if (currentOutputFile.EndsWith(".ps"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.POSTSCRIPT;
                        }
                        else
                        if (currentOutputFile.EndsWith(".xml"))
                        {
                            // An output name ending in '.xml' selects WordML, so 'in.fo out.xml'
                            // produces WordML output.
                            renderingParams.OutputFormat = Engine.OutputFormat.WordML;
                        }
                        else
                        if (currentOutputFile.EndsWith(".xap"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.Silverlight;
                        }
                        else
                        if (currentOutputFile.EndsWith(".xps"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.XPS;
                        }
                        else
                        if (currentOutputFile.EndsWith(".tiff") || currentOutputFile.EndsWith(".tif"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.TIFF;
                        }
                        else
                        if (currentOutputFile.EndsWith(".html") || currentOutputFile.EndsWith(".htm"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.HTML;
                        }
                        else
                        if (currentOutputFile.EndsWith(".fo"))
                        {
                            renderingParams.OutputFormat = Engine.OutputFormat.XSLFO;
                        }
                        else
                        {
                            // Thrown before the input or output file is opened for this pass.
                            // Outputs already written by earlier passes stay on disk.
                            throw new Exception("Unrecognized output file extension.");
                        }

                        //is this the last file in the list
                        if((renderingParams.MergeContextID != null) && (inFileIndex == (inFiles.Length - 1)))
                        {
                            // Set only on the final pass of a merge. For 'a.xml;b.xml;c.xml' that
                            // is index 2, so the first two renders keep the flag's prior value and
                            // the third has it true.
                            renderingParams.IsLastDocumentInMergeContext = true;
                        }

                        // A non-null MergeContextID is the only sign of merge mode used throughout
                        // Main and getOutputFileName.
                        if (renderingParams.MergeContextID != null)
                        {
                            Console.Out.WriteLine("Adding '{0}' into '{1}'", currentInputFile, currentOutputFile);
                        }
                        else
                        {
                            Console.Out.WriteLine("Rendering '{0}' to '{1}'", currentInputFile, currentOutputFile);
                        }


                        // The measured time covers opening the files and the Render call, because
                        // start is taken before the input stream is opened.
                        DateTime start = DateTime.Now;

                        //open input file
                        Stream inputByteStream = new FileStream(currentInputFile, FileMode.Open, FileAccess.Read);


                        //open output file (if we're not printing)
                        if (renderingParams.PrinterName.Length == 0)
                        {
                            // When printername is set, no output file is opened and
                            // outputByteStream stays null for Render. Otherwise a new file is
                            // created on every pass outside merge mode, and only on the first pass
                            // in merge mode, so later merged documents go into the stream already
                            // open.
                            if ((renderingParams.MergeContextID == null) || (outputByteStream == null))
                            {
                                //if this is not a part of a merge operation,
                                //or if the output stream is not set (this is the first operation)
                                //we want to crate a FileStream
                                if (outputByteStream != null)
                                {
                                    // Outside merge mode the previous pass's output is closed
                                    // before the next file replaces the reference.
                                    outputByteStream.Close();
                                }
                                // FileMode.Create truncates an existing file of the same name. In
                                // non-merge mode with two inputs that map to the same output name,
                                // the second render replaces the first.
                                outputByteStream = new FileStream(currentOutputFile, FileMode.Create, FileAccess.Write);
                            }
                        }

                        // A new Engine is created for every file. Across files, only the shared
                        // output stream and the MergeContextID in renderingParams persist.
                        Engine engine = new Engine();

                        // The call reads from the input stream and writes to outputByteStream,
                        // which is null when printing. How the result is routed then depends on
                        // renderingParams.
                        engine.Render(inputByteStream, outputByteStream, renderingParams);
                        // The input stream is closed only after Render returns; a throw from
                        // Render goes straight to the catch.
                        inputByteStream.Close();

                        DateTime end = DateTime.Now;
                        TimeSpan length = end - start;
                        // '{0:0.000}' prints the seconds with exactly three decimals, so 1.23456 s
                        // shows as '1.235'.
                        Console.WriteLine("Took {0:0.000} seconds", length.TotalSeconds);
           
                }

                // In merge mode this is the only place the combined output is closed. Outside
                // merge mode it closes the output of the last file.
                if (outputByteStream != null)
                {
                    outputByteStream.Close();
                }
                // The template and language streams are opened once during parsing and used for
                // every file, so they are closed only after the loop.
                if (renderingParams.TemplateStream != null)
                {
                    renderingParams.TemplateStream.Close();
                }
                if (renderingParams.LanguageStream != null)
                {
                    renderingParams.LanguageStream.Close();
                }
            }
            catch (Exception e)
            {
                // Only the exception message is printed, with no stack trace. Exit code 1 lets
                // calling scripts detect the failure.
                Console.Error.WriteLine("Error: " + e.Message);
                Environment.ExitCode = 1;
            }
        }
                 
        /// <summary>
        /// Lists the parameter names that parseParameters matches. parseParameters also accepts
        /// languageid and languagetext, which are not listed here.
        /// </summary>
        private static void printUsage()
        {
            Console.Error.WriteLine("Usage: urender.net.exe inFile1;inFile2;..;inFileN [outFile] [-parameters:name=value;name=value...]");
            Console.Error.WriteLine("\tParameters:");
            Console.Error.WriteLine("\t\tremoteserver=IPAddress");
            Console.Error.WriteLine("\t\tserverport=intValue");
            Console.Error.WriteLine("\t\tmerge=boolValue");
            Console.Error.WriteLine("\t\tloglevel=none|errors|all");
            Console.Error.WriteLine("\t\tresolution=intValue");
            Console.Error.WriteLine("\t\tafpconverttograyscale=boolValue");
            Console.Error.WriteLine("\t\tuseresolverthread=boolValue");
            Console.Error.WriteLine("\t\timageerrors=throw|ignore|usestock");
            Console.Error.WriteLine("\t\tencodercompressiontype=none|ccitt3|ccitt4|lzw|rle");
            Console.Error.WriteLine("\t\tzoom=intValue");
            Console.Error.WriteLine("\t\tservertemplateid=stringValue");
            Console.Error.WriteLine("\t\tusername=stringValue");
            Console.Error.WriteLine("\t\tpassword=stringValue");
            Console.Error.WriteLine("\t\ttemplate=stringValue");
            Console.Error.WriteLine("\t\txsltengine=MSXML|DOTNET20");
            Console.Error.WriteLine("\t\tpdfconformance=stringValue");
            Console.Error.WriteLine("\t\tpdfpermissions=stringValue");
            Console.Error.WriteLine("\t\tpdfuserpassword=stringValue");
            Console.Error.WriteLine("\t\tpdfownerpassword=stringValue");
            Console.Error.WriteLine("\t\tpdfimagecompression=jpeg|flat");
            Console.Error.WriteLine("\t\tprintername=stringValue");
            Console.Error.WriteLine("\t\tpdfencryptionstrength=intValue");
            Console.Error.WriteLine("\t\thtmlpagewidth=stringValue");
            Console.Error.WriteLine("\t\thtmlpageheight=stringValue");
            Console.Error.WriteLine("\t\thtmlpagemargintop=stringValue");
            Console.Error.WriteLine("\t\thtmlpagemarginleft=stringValue");
            Console.Error.WriteLine("\t\thtmlpagemarginright=stringValue");
            Console.Error.WriteLine("\t\thtmlpagemarginbottom=stringValue");
            Console.Error.WriteLine("\t\thtmlpageheadermargin=stringValue");
            // This spelling matches the case label in parseParameters letter for letter, so change
            // the two together or the parameter stops being recognized.
            Console.Error.WriteLine("\t\thtmlpagefootermaring=stringValue");
            Console.Error.WriteLine("\t\thtmlshowpagenumber=boolValue");
            Console.Error.WriteLine("\t\thtmlshowtitle=boolValue");
            Console.Error.WriteLine("\t\thtmlgeneratehtmltag=boolValue");
            Console.Error.WriteLine("\t\thtmlusefixedbodywidth=boolValue");
        }

        /// <summary>
        /// Starts from a local default for every setting, then applies each name=value pair in
        /// order, so a later duplicate overwrites an earlier one, except for flag sets that
        /// accumulate. The locals are copied into a new RenderingParameters at the end. Invalid
        /// numbers throw, and Main catches them. The template and language files are opened here,
        /// and loglevel takes effect immediately rather than through the returned object.
        /// </summary>
        private static RenderingParameters parseParameters(String paramsList)
        {
            //default resolution        
            int xRes = 0, yRes = 0;

            // Used as the server address unless remoteserver overrides it.
            String remoteIP = "127.0.0.1";

            int serverPort = 1099;

            //engine flags
            Engine.AFPFlags afpFlags = 0;
            Engine.PDFFlags pdfFlags = 0;
            Engine.PDFPermissionFlags pdfPermissionFlags = 0;

            // This stays 0 unless pdfencryptionstrength is given as 40 or 128.
            int pdfEncryptionStrength=0;

            //default resolver type
            bool useResolverThread = true;

            // The same mode that imageerrors=usestock selects, so leaving the parameter out
            // behaves like usestock.
            Engine.ImageErrorsHandlingMode imageErrorsHandlingMode = Engine.ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;

            Engine.CompressionAlgorithm compressionAlgorithm = Engine.CompressionAlgorithm.None;

            // Stays 1.0 unless zoom is given. zoom only accepts whole numbers, so values like 1.5
            // cannot be reached.
            float zoomFactor = 1.0f;

            String serverTemplateID = "";

            // Used as the login name when username is not given; password defaults to empty.
            String username = "Guest";
            String password = "";

            Stream templateStream = null;

            // Also used when xsltengine is missing or holds a value other than the two recognized
            // ones.
            Engine.XsltEngine userTemplateXsltEngine = Engine.XsltEngine.MSXML;

            String languageID = "";

            String languageSheetFilename = "";

            Stream languageStream = null;

            String pdfUserPassword = "";
            String pdfOwnerPassword = "";

            String printerName = "";

            // Only records the request. The merge context ID itself is fetched once, after all
            // pairs are read.
            bool mergeContextMode = false;

            Engine.PDFImageCompression PDFImageCompressionValue = Engine.PDFImageCompression.JPEG;

            // Parameters for HTML
            Engine.HtmlInputSettings htmlInputSettings = new Engine.HtmlInputSettings();
            // Both settings objects are always created, so the returned parameters never carry
            // null HTML settings even when no html* option is given.
            Engine.HtmlOutputSettings htmlOutputSettings = new Engine.HtmlOutputSettings();
           
            // An empty string skips all parsing and returns the defaults. A non-empty one must
            // begin with the 12 characters '-parameters:', which are cut off unchecked;
            // '-parameters:zoom=2;merge=true' becomes 'zoom=2;merge=true'.
            if (paramsList.Length > 0)
            {
                //strip the -parameters:
                paramsList = paramsList.Substring(12);

                // Pairs are separated only by ';'. A trailing ';' yields an empty entry, which the
                // length check below drops.
                String[] parameterPairs = paramsList.Split(';');

                foreach (String parameterPair in parameterPairs)
                {
                    // Only entries that split into exactly two parts are used. 'merge' (no '=')
                    // and 'password=a=b' (three parts) are skipped without any message.
                    String[] nameValue = parameterPair.Split('=');

                    if (nameValue.Length == 2)
                    {
                        // Names must match exactly in lowercase. An unknown or differently cased
                        // name, such as 'Zoom=2', matches no case and is ignored silently.
                        switch (nameValue[0])
                        {
                            case "remoteserver":
                                remoteIP = nameValue[1];
                                Console.Out.WriteLine("Remote Server set to {0}.", remoteIP);
                                break;

                            case "serverport":
                                // int.Parse throws FormatException for non-numeric text such as
                                // 'serverport=abc', which ends the run through Main's catch.
                                serverPort = int.Parse(nameValue[1]);
                                Console.Out.WriteLine("TCP port set to {0}.", serverPort);
                                break;

                            case "merge":
                                // Only the exact lowercase 'true' turns merging on. 'True' or
                                // 'yes' leave it off with no message.
                                if (nameValue[1] == "true")
                                {
                                       mergeContextMode = true;
                                       Console.Out.WriteLine("This is a 'merge' operation.");
                                }     
                                break;

                            case "loglevel":
                            {
                                 // The level is assigned to Settings.Log during parsing, not
                                 // stored in renderingParams. An unrecognized value leaves the
                                 // level as it was.
                                 switch(nameValue[1].ToUpper())
                                 {
                                    case "NONE":
                                        Settings.Log.LogLevel = LogLevel.None;
                                        Console.Out.WriteLine("Log level set to 'None'.");
                                        break;
                                    case "ERRORS":
                                        Settings.Log.LogLevel = LogLevel.Errors;
                                        Console.Out.WriteLine("Log level set to 'Errors'.");
                                        break;
                                    case "ALL":
                                        Settings.Log.LogLevel = LogLevel.All;
                                        Console.Out.WriteLine("Log level set to 'all'.");
                                        break;
                                 }
                            }
                            break;

                            case "resolution":
                                // One value sets both axes; 'resolution=300' gives xRes = yRes =
                                // 300. Without the parameter both stay 0.
                                xRes = yRes = int.Parse(nameValue[1]);
                                Console.Out.WriteLine("X/Y resolution set to {0}.", xRes);
                                break;

                            case "afpconverttograyscale":
                                  if (nameValue[1] == "true") 
                                  {
                                        // Only the exact value 'true' adds the flag. Any other
                                        // value leaves afpFlags unchanged, with no message.
                                        afpFlags |= Engine.AFPFlags.ConvertColorsToGrayscale;
                                        Console.Out.WriteLine("Flag Engine.AFPFlags.ConvertColorsToGrayscale is set.");
                                  }
                                  break;

                             case "pdfconformance":
                            {
                                 switch(nameValue[1].ToUpper())
                                 {
                                    case "PDF1.4":
                                        // Conformance flags are OR-ed, so repeating pdfconformance
                                        // with different values combines them instead of replacing
                                        // the earlier one.
                                        pdfFlags |= Engine.PDFFlags.PDF14;
                                        Console.Out.WriteLine("Flag Engine.PDFFlags.PDF14 is set");

                                        break;
                                    case "PDF_X":
                                        pdfFlags |= Engine.PDFFlags.PDFX;
                                        Console.Out.WriteLine("Flag Engine.PDFFlags.PDFX is set");
                                        break;
                                    case "PDFA_1A":
                                        pdfFlags |= Engine.PDFFlags.PDFA_1A;
                                        Console.Out.WriteLine("Flag Engine.PDFFlags.PDFA_1A is set");
                                        break;
                                    case "PDFA_1B":
                                        pdfFlags |= Engine.PDFFlags.PDFA_1B;
                                        Console.Out.WriteLine("Flag Engine.PDFFlags.PDFA_1B is set");
                                        break;
                                    default:
                                        Console.Out.WriteLine("Unrecognized pdf conformance");
                                        break;
                                 }
                            }
                            break;

                            case "pdfpermissions":
                            {
                                // Splits on commas and spaces. 'AllowPrinting,AllowCopy' sets both
                                // flags. 'AllowPrinting, AllowCopy' also produces an empty entry
                                // between the comma and the space, and that entry reaches the
                                // default branch.
                                String[] permissions = nameValue[1].Split(new Char[] { ',', ' ' });
                                for (int perm = 0; perm < permissions.Length; perm++)
                                {
                                    switch (permissions[perm].ToUpper())
                                    {
                                        case "ALLOWPRINTING":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowPrinting;
                                            break;
                                        case "ALLOWMODIFYCONTENTS":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowModifyContents;
                                            break;
                                        case "ALLOWCOPY":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowCopy;
                                            break;
                                        case "ALLOWMODIFYANNOTATIONS":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowModifyAnnotations;
                                            break;
                                        case "ALLOWFILLIN":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowFillIn;
                                            break;
                                        case "ALLOWSCREENREADERS":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowScreenReaders;
                                            break;
                                        case "ALLOWASSEMBLY":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowAssembly;
                                            break;
                                        case "ALLOWDEGRADEDPRINTING":
                                            pdfPermissionFlags |= Engine.PDFPermissionFlags.AllowDegradedPrinting;
                                            break;
                                        default:
                                              // An unknown name is reported and skipped; the
                                              // permissions recognized before and after it still
                                              // apply.
                                              Console.Out.WriteLine(String.Format("Unrecognized PDF permission: {0}", permissions[perm]));
                                              break;
                                    }
                                }
                                // Printed after the loop even when none of the listed names was
                                // recognized.
                                Console.Out.WriteLine("PDF permissions flags are set.");
                            }
                            break;

                            case "pdfuserpassword":
                                pdfUserPassword = nameValue[1];
                                Console.Out.WriteLine("PDF user password is set");
                                break;

                            case "pdfownerpassword":
                                pdfOwnerPassword = nameValue[1];
                                Console.Out.WriteLine("PDF owner password is set");
                                break;

                            case "printername":
                                printerName = nameValue[1];
                                Console.Out.WriteLine("Printer name set");
                                break;

                            case "pdfencryptionstrength":
                                 // Convert.ToInt32 throws FormatException on non-numeric text. A
                                 // numeric value other than 40 or 128, such as 64, is reported and
                                 // reset to 0 below.
                                 pdfEncryptionStrength = System.Convert.ToInt32(nameValue[1]);
                            
                                 if(pdfEncryptionStrength == 40 || pdfEncryptionStrength == 128)
                                 {
                                    Console.Out.WriteLine("Encryption strength is set");
                                 }
                                 else
                                 {
                                    Console.Out.WriteLine("Valid values for encryption strength are 128 and 40. Encryption strength could not be set.");
                                    pdfEncryptionStrength = 0;
                                 }
                                 break;

                            case "useresolverthread":
                                 // Only the exact value 'false' turns the resolver thread off.
                                 // Every other value keeps the default of true.
                                 if (nameValue[1] == "false")
                                 {
                                        useResolverThread = false;
                                        Console.Out.WriteLine("Resolver thread is disabled.");
                                 } 
                                 break;

                            case "imageerrors":
                                 // Compared in uppercase, so 'Throw' also works. A value outside
                                 // the three choices leaves the current mode, which is usestock by
                                 // default, with no message.
                                 if (nameValue[1].ToUpper() == "THROW")
                                 {
                                        imageErrorsHandlingMode = Engine.ImageErrorsHandlingMode.ThrowError;
                                        Console.Out.WriteLine("Image errors will be reported.");
                                  }
                                  else if (nameValue[1].ToUpper() == "IGNORE")
                                  {
                                        imageErrorsHandlingMode = Engine.ImageErrorsHandlingMode.Ignore;
                                        Console.Out.WriteLine("Image errors will be ignored.");
                                  }
                                  else if (nameValue[1].ToUpper() == "USESTOCK")
                                  {
                                        imageErrorsHandlingMode = Engine.ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;
                                        Console.Out.WriteLine("A stock image will be used whenever an image is not found.");
                                  }
                                  break;

                            case "encodercompressiontype":
                                 // Compared in uppercase. An unrecognized value such as 'jpeg'
                                 // keeps the previous algorithm and prints nothing.
                                 if (nameValue[1].ToUpper() == "NONE")
                                 {
                                        compressionAlgorithm = Engine.CompressionAlgorithm.None;
                                        Console.Out.WriteLine("Compression set to {0}", nameValue[1]);
                                 }
                                 else if (nameValue[1].ToUpper() == "CCITT3")
                                 {
                                        compressionAlgorithm = Engine.CompressionAlgorithm.CCITT3;
                                        Console.Out.WriteLine("Compression set to {0}", nameValue[1]);
                                 }
                                 else if (nameValue[1].ToUpper() == "CCITT4")
                                 {
                                        compressionAlgorithm = Engine.CompressionAlgorithm.CCITT4;
                                        Console.Out.WriteLine("Compression set to {0}", nameValue[1]);
                                 }
                                 else if (nameValue[1].ToUpper() == "LZW")
                                 {
                                        compressionAlgorithm = Engine.CompressionAlgorithm.LZW;
                                        Console.Out.WriteLine("Compression set to {0}", nameValue[1]);
                                 }
                                 else if (nameValue[1].ToUpper() == "RLE")
                                 {
                                        compressionAlgorithm = Engine.CompressionAlgorithm.RLE;
                                        Console.Out.WriteLine("Compression set to {0}", nameValue[1]);
                                 }
                                 break;

                            case "zoom":
                                 // The value is parsed as an int and widened to float: 'zoom=150'
                                 // gives 150.0, while 'zoom=1.5' throws FormatException and ends
                                 // the run.
                                 zoomFactor = int.Parse(nameValue[1]);
                                 Console.Out.WriteLine("Zoom set to {0}.", zoomFactor);
                                 break;

                            case "servertemplateid":
                                 serverTemplateID = nameValue[1];
                                 Console.Out.WriteLine("Using server template '{0}'.", serverTemplateID);
                                 break;

                            case "username":
                                 username = nameValue[1];
                                 Console.Out.WriteLine("Logging in as '{0}'.", username);
                                 break;

                            case "password":
                                 password = nameValue[1];
                                 break;

                            case "template":
                                 // The file is opened now, so a missing template fails during
                                 // parsing before anything is rendered. The stream stays open for
                                 // every input file and is closed at the end of Main.
                                 templateStream = new FileStream(nameValue[1], FileMode.Open, FileAccess.Read);
                                 Console.Out.WriteLine("Using client-specified template '{0}'.", nameValue[1]);
                                 break;

                            case "xsltengine":
                            {
                                if (nameValue[1].ToUpper() == "DOTNET20")
                                {
                                    // Only DOTNET20 and MSXML, in any case, change the engine.
                                    // Anything else prints the warning and leaves the value as it
                                    // was.
                                    userTemplateXsltEngine = Engine.XsltEngine.DotNet20;
                                    Console.Out.WriteLine("Using .NET 2.0 XSLT processing engine.");
                                } 
                                else
                                if (nameValue[1].ToUpper() == "MSXML")
                                {
                                    userTemplateXsltEngine = Engine.XsltEngine.MSXML;
                                    Console.Out.WriteLine("Using MSXML XSLT processing engine.");
                                }
                                else
                                {
                                    Console.WriteLine("Warning: Invalid XSLT engine option for user template, defaulting to MSXML.");
                                }
                                break;
                            }

                            
                            case "languageid":
                                // Stored with no validation and no console message.
                                languageID = nameValue[1];
                                break;
                            

                            case "languagetext":
                                 languageSheetFilename = nameValue[1];
                                 // Opened now, like the template, and closed at the end of Main
                                 // after all inputs are rendered.
                                 languageStream = new FileStream(languageSheetFilename, FileMode.Open, FileAccess.Read);
                                 Console.Out.WriteLine("Using client-specified language '{0}'.", languageSheetFilename);
                                 break;

                            case "pdfimagecompression":
                            {
                                // Compared in uppercase. A value other than FLAT or JPEG keeps the
                                // previous choice, JPEG by default, with no message.
                                if (nameValue[1].ToUpper() == "FLAT")
                                {
                                    PDFImageCompressionValue = Engine.PDFImageCompression.FLAT;
                                    Console.Out.WriteLine("Using PDF Image compression FLAT.");
                                }
                                else if (nameValue[1].ToUpper() == "JPEG")
                                {
                                    PDFImageCompressionValue = Engine.PDFImageCompression.JPEG;
                                    Console.Out.WriteLine("Using PDF Image compression JPEG.");
                                }
                                break;
                            }

                            case "htmlpagewidth":
                                // The HTML page size and margin values are passed through as text,
                                // lowercased, with no check of their format.
                                htmlInputSettings.PageWidth = nameValue[1].ToLower();
                                break;

                            case "htmlpageheight":
                                htmlInputSettings.PageHeight = nameValue[1].ToLower();
                                break;

                            case "htmlpagemargintop":
                                htmlInputSettings.PageMarginTop = nameValue[1].ToLower();
                                break;

                            case "htmlpagemarginleft":
                                htmlInputSettings.PageMarginLeft = nameValue[1].ToLower();
                                break;

                            case "htmlpagemarginright":
                                htmlInputSettings.PageMarginRight = nameValue[1].ToLower();
                                break;

                            case "htmlpagemarginbottom":
                                htmlInputSettings.PageMarginBottom = nameValue[1].ToLower();
                                break;

                            case "htmlpageheadermargin":
                                htmlInputSettings.PageHeaderMargin = nameValue[1].ToLower();
                                break;

                            case "htmlpagefootermaring":
                                htmlInputSettings.PageFooterMargin = nameValue[1].ToLower();
                                break;

                            case "htmlshowpagenumber":
                            {
                                // Unlike merge, any value other than 'true' in any case explicitly
                                // sets false, so a typo such as 'ture' turns the option off. The
                                // three boolean html options below follow the same rule.
                                if (nameValue[1].ToLower() == "true")
                                {
                                    htmlInputSettings.ShowPageNumber = true;
                                }
                                else
                                {
                                    htmlInputSettings.ShowPageNumber = false;
                                }
                                break;
                            }

                            case "htmlshowtitle":
                            {
                                if (nameValue[1].ToLower() == "true")
                                {
                                    htmlInputSettings.ShowTitle = true;
                                }
                                else
                                {
                                    htmlInputSettings.ShowTitle = false;
                                }
                                break;
                            }

                            case "htmlgeneratehtmltag":
                            {
                                if (nameValue[1].ToLower() == "true")
                                {
                                    htmlOutputSettings.GenerateHtmlDocument = true;
                                }
                                else
                                {
                                    htmlOutputSettings.GenerateHtmlDocument = false;
                                }
                                break;
                            }

                            case "htmlusefixedbodywidth":
                            {
                                if (nameValue[1].ToLower() == "true")
                                {
                                    htmlOutputSettings.UseFixedBodyWidth = true;
                                }
                                else
                                {
                                    htmlOutputSettings.UseFixedBodyWidth = false;
                                }
                                break;
                            }

                        }
                    }
                }
            }

            // Every local is copied into the result whether or not it was changed, so unset
            // options reach the engine with their default values.
            RenderingParameters renderingParams = new RenderingParameters();
            renderingParams.Server = remoteIP;
            renderingParams.ServerPort = serverPort;
            renderingParams.AFPOutputFlags = afpFlags;
            renderingParams.XResolution = xRes;
            renderingParams.YResolution = yRes;
            renderingParams.PDFOutputFlags = pdfFlags;
            renderingParams.UseResolverThread = useResolverThread;
            renderingParams.ImageErrorsHandlingMode = imageErrorsHandlingMode;
            renderingParams.CompressionAlgorithm = compressionAlgorithm;
            renderingParams.ZoomFactor = zoomFactor;
            renderingParams.ServerTemplateID = serverTemplateID;
            renderingParams.TemplateStream = templateStream;
            renderingParams.UserName = username;
            renderingParams.Password = password;
            renderingParams.PDFUserPassword = pdfUserPassword;
            renderingParams.PDFOwnerPassword = pdfOwnerPassword;
            renderingParams.PDFEncryptionStrength = pdfEncryptionStrength;
            renderingParams.PrinterName = printerName;
            renderingParams.PDFOutputPermissionFlags = pdfPermissionFlags;
            renderingParams.XSLTEngine = userTemplateXsltEngine;
            renderingParams.LanguageID = languageID;
            renderingParams.LanguageStream = languageStream;
            renderingParams.PDFImageCompression = PDFImageCompressionValue;
            renderingParams.HtmlInputSettings = htmlInputSettings;
            renderingParams.HtmlOutputSettings = htmlOutputSettings;

            if (mergeContextMode)
            {
                // Requested only when merge=true was given. A non-null ID is what puts Main and
                // getOutputFileName into merge mode.
                renderingParams.MergeContextID = Engine.GetNewMergeContextID();
            }
                      
            return renderingParams;
        }

        /// <summary>
        /// Picks the output path for one input file, based on the argument count, whether args[1]
        /// starts with '-', and whether renderingParams has a merge context. In merge mode the
        /// result ignores inFile, so every input maps to the same path.
        /// </summary>
        private static String getOutputFileName(String inFile, String[] args, RenderingParameters renderingParams)
        {
            // MergeContextID is set only by parseParameters, so this always agrees with the merge
            // flag that Main uses.
            bool mergeContextMode = (renderingParams.MergeContextID != null);

            String outFile;
            String inFileList = args[0];
            // The input list is split again from args[0] rather than passed in, so its count
            // matches Main's inFiles.
            String[] inFiles = inFileList.Split(';');

            if (mergeContextMode)
            {
                //when 'merging' documents the output file name
                //defaults to one of three methds:

                //1. if this is the last item in the command line and it doesn't start with '-'
                //   then it's the output file name specified by the user
                //2. if there is only one input file, use *its* name as the base
                //3. if there are more than one input file, use the first input file name as the base
                if (args.Length == 1)
                {
                    //no output file specified, default to the first path,*.pdf
                    String fullPathFirstInFile = Path.GetFullPath(inFiles[0]);
                    // For example, 'docs\a.xml;docs\b.fo' with merge and no output path produces
                    // '<current dir>\docs\a.pdf' for both inputs.
                    outFile = Path.ChangeExtension(fullPathFirstInFile, ".pdf");
                }
                else if (args.Length == 2)
                {
                    //if the second argument doesn't start with '-' then it's the output file 
                    //we're looking for
                    if (!args[1].StartsWith("-"))
                    {
                        // A plain second argument is the merged output, resolved against the
                        // current directory; 'a.xml;b.xml out.pdf' writes both into out.pdf.
                        outFile = Path.GetFullPath(args[1]);
                    }
                    else
                    {
                        //second argument is a command-line parameter, no output file has been
                        //specified, default to the first path,*.pdf
                        String fullPathFirstInFile = Path.GetFullPath(inFiles[0]);
                        outFile = Path.ChangeExtension(fullPathFirstInFile, ".pdf");
                    }

                }
                else if (args.Length == 3)
                {
                    // With three arguments, args[1] is always taken as the output path, even if it
                    // begins with '-'.
                    outFile = Path.GetFullPath(args[1]);
                }
                else
                {
                    throw new Exception("Unexpected number of arguments.");
                }
            }
            else
            {
                //when converting a single document into another format
                //the output file name defaults to one of three methods:
                //
                //1. if only one is specified use it
                //2. if this is the last item in the command line and it doesn't start with '-'
                //   the filename is the output filename
                //3. if neither (1) or (2) is true, the output filename is
                //the input filename with the appropriate extension.
                if (inFiles.Length > 1)
                {
                    // With several inputs and no merge, each output is named after its input with
                    // '.pdf', and any output path given in args[1] is ignored; 'a.xml;b.fo
                    // out.tif' writes a.pdf and b.pdf.
                    outFile = Path.ChangeExtension(inFile, ".pdf");
                }
                else
                {
                    //inFiles.Length should be == 1
                    if (args.Length == 1)
                    {
                        outFile = Path.ChangeExtension(inFile, ".pdf");
                    }
                    else if (args.Length == 2)
                    {
                        if (args[1].StartsWith("-"))
                        {
                            outFile = Path.ChangeExtension(inFile, ".pdf");
                        }
                        else
                        {
                            // A single input and a plain second argument give that path, whose
                            // extension then picks the output format in Main; 'in.docx out.tif'
                            // renders to TIFF.
                            outFile = Path.GetFullPath(args[1]);
                        }
                    }
                    else if (args.Length == 3)
                    {
                        outFile = Path.GetFullPath(args[1]);
                    }
                    else
                    {
                        throw new Exception("Unexpected number of arguments.");
                    }
                }
            }

            return outFile;
        }
    }
}
