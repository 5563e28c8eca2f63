/*
 * Converts one or more input documents into output files, or into one merged output, by passing
 * each file to a Galvavio.Ultrascale Engine. Main first turns the optional "-parameters:" argument
 * into a single RenderingParameters object through parseParameters. It then takes each
 * semicolon-separated input in turn: getOutputFileName gives the target path, the file extensions
 * choose the input and output formats, and Engine.Render does the work. Every iteration shares
 * that one parameters object, so per-file fields are overwritten each time while the parsed
 * options and any merge context carry over. An exception ends the whole batch with an error
 * message and exit code 1.
 */
using System;
using System.IO;
using Galvavio.Ultrascale;

namespace URender.NET
{
	class Program
	{
		/// <summary>
		/// Takes one to three arguments: the input list, an optional output path and an optional
		/// option string. Any other count prints the usage text and returns with the default exit
		/// code of zero.
		/// </summary>
		static void Main(string[] args)
		{
			if( args.Length != 1 && args.Length != 2 && args.Length != 3 )
			{

				printUsage();

				return;

			}

			try
			{
				// Input paths are separated by semicolons, so "a.fo;b.svg" gives two files
				// rendered in that order. An empty segment, such as one left by a trailing ";",
				// becomes an empty path, and Path.GetFullPath rejects it with an exception.
				string[] listInFile = args[0].Split( new char[]{';'} );

				string optionsString = "";

				// Options are recognised only by a leading "-" in the last position. With two
				// arguments, args[1] may be either an output path or options. With three, args[2]
				// is used as options only if it starts with "-" and is otherwise ignored.
				if( args.Length == 2 && args[1].StartsWith( "-" ) )
				{
					optionsString = args[1];
				}
				else if( args.Length == 3 && args[2].StartsWith( "-" ) )
				{
					optionsString = args[2];
				}

				// Parsing runs once, before the loop, so a template or language file opened during
				// parsing stays open for the whole batch and is closed after it.
				Galvavio.Ultrascale.RenderingParameters renderingParams = parseParameters( optionsString );

				Console.Out.WriteLine( "Using server {0}:{1}.", renderingParams.Server, renderingParams.ServerPort );

				// Kept across iterations so that a merge can go on writing into one file. It is
				// null until the first output file is opened, and it stays null for the whole run
				// when a printer name is set.
				Stream mergeOutFileStream = null;
			
				for( int n = 0; n != listInFile.Length; n++ )
				{
					// GetFullPath resolves a relative input path against the current directory.
					string inFile = Path.GetFullPath( listInFile[n] );

					// Computed per input because, without merging, a multi-file batch gives each
					// input its own ".pdf" beside it.
					string outFile = getOutputFileName( inFile, args, renderingParams );
			
					string inFileDir = Path.GetDirectoryName( inFile );

					// These per-file values overwrite the previous iteration's values on the
					// shared parameters object. The IDs are bare file names, and BaseUrl is the
					// input's own directory.
					renderingParams.InputBytesID = Path.GetFileName( inFile );
					renderingParams.OutputBytesID = Path.GetFileName( outFile );
					renderingParams.BaseUrl = inFileDir;

					// A client template stream or a server template ID forces XML input whatever
					// the extension, so "data.txt" is accepted when a template is given. EndsWith
					// is case-sensitive by default, so "REPORT.FO" falls through to the exception.
					if( renderingParams.TemplateStream != null || renderingParams.ServerTemplateID.Length > 0 || inFile.EndsWith( ".xml" ) )
					{
						renderingParams.InputFormat = Engine.InputFormat.XML;
					}
					else if( inFile.EndsWith( ".fo" ) )
					{
						renderingParams.InputFormat = Engine.InputFormat.XSLFO;
					}
					else if( inFile.EndsWith( ".svg" ) )
					{
						renderingParams.InputFormat = Engine.InputFormat.SVG;
					}
					else if( inFile.EndsWith( ".docx" ) )
					{
						renderingParams.InputFormat = Engine.InputFormat.DocX;
					}
					else if( inFile.EndsWith( ".pdf" ) )
					{
						renderingParams.InputFormat = Engine.InputFormat.PDF;
					}
					else if( inFile.EndsWith( ".html" ) || inFile.EndsWith( ".htm" ) )
					{
						renderingParams.InputFormat = Engine.InputFormat.HTML;
					}
					else if( inFile.EndsWith( ".eps" ) || inFile.EndsWith( ".ps" ) )
					{
						// ".ps" is read as EPS input here, but as an output extension it selects
						// PostScript.
						renderingParams.InputFormat = Engine.InputFormat.EPS;
					}
					else
					{
						// The throw lands in Main's catch, so the inputs after this one in the
						// list are not rendered.
						throw new Exception( "Unrecognized input file extension." );
					}

					// The output format comes only from the output extension, and ".xml" selects
					// WordML. When no explicit output path is given, getOutputFileName always
					// supplies ".pdf".
					if( outFile.EndsWith( ".pdf" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.PDF;
					}
					else if( outFile.EndsWith( ".afp" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.AFP;
					}
					else if( outFile.EndsWith( ".ps" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.POSTSCRIPT;
					}
					else if( outFile.EndsWith( ".xml" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.WordML;
					}
					else if( outFile.EndsWith( ".xap" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.Silverlight;
					}
					else if( outFile.EndsWith( ".xps" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.XPS;
					}
					else if( outFile.EndsWith( ".tiff" ) || outFile.EndsWith( ".tif" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.TIFF;
					}
					else if( outFile.EndsWith( ".html" ) || outFile.EndsWith( ".htm" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.HTML;
					}
					else if( outFile.EndsWith( ".fo" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.XSLFO;
					}
					else if( outFile.EndsWith( ".gif" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.GIF;
					}
					else if( outFile.EndsWith( ".jpg" ) || outFile.EndsWith( ".jpeg" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.JPEG;
					}
					else if( outFile.EndsWith( ".png" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.PNG;
					}
					else if( outFile.EndsWith( ".svg" ) )
					{
						renderingParams.OutputFormat = Engine.OutputFormat.SVG;
					}
					else
					{
						// Both format checks run before any stream is opened for this input, so an
						// unsupported extension creates no new output file.
						throw new System.Exception( "Unrecognized output file extension." );
					}

					// Only the final input is marked as the last document of the merge context.
					// With a single input, that input is both the first and the last.
					if( renderingParams.MergeContextID != null && n == listInFile.Length - 1 )
					{
						renderingParams.IsLastDocumentInMergeContext = true;
					}

					if( renderingParams.MergeContextID != null )
					{
						Console.Out.WriteLine( "Adding '{0}' into '{1}'", inFile, outFile );
					}
					else
					{
						Console.Out.WriteLine( "Rendering '{0}' to '{1}'", inFile, outFile );
					}

					// The timing covers opening the streams and the render call; format selection
					// comes before it.
					DateTime top = DateTime.Now;

					// The input is opened read-only. A missing file throws FileNotFoundException,
					// which the catch below reports.
					Stream inFileStream = new FileStream( inFile, FileMode.Open, FileAccess.Read );

					// When a printer name is set, no output file is created and Render receives a
					// null output stream.
					if( renderingParams.PrinterName.Length == 0 )
					{
						// Without merging, each input closes the previous output and creates its
						// own file, truncating any existing one. When merging, the file is created
						// only for the first input, and every later render writes through the same
						// stream.
						if( renderingParams.MergeContextID == null || mergeOutFileStream == null )
						{
							if( mergeOutFileStream != null )
							{
								mergeOutFileStream.Close();
							}
							mergeOutFileStream = new FileStream( outFile, FileMode.Create, FileAccess.Write );
						}
					}

					// A new Engine is created per input. In this code, merged inputs are linked
					// only by the shared parameters with their MergeContextID and by the reused
					// output stream.
					Engine urender = new Engine();

					urender.Render( inFileStream, mergeOutFileStream, renderingParams );
					inFileStream.Close();
				
					DateTime bottom = DateTime.Now;

					TimeSpan duration = bottom - top;

					// The "0.000" format prints seconds with three decimals, so a 1.5 second span
					// shows as "1.500".
					Console.WriteLine( "Took {0:0.000} seconds", duration.TotalSeconds );
				}

				// The merged stream is closed only after the loop, so every merged document goes
				// into one file. Without merging, this closes the last input's output.
				if( mergeOutFileStream != null )
				{
					mergeOutFileStream.Close();
				}
				// These streams were opened by parseParameters for the "template" and
				// "languagetext" options and were shared by every render.
				if( renderingParams.TemplateStream != null )
				{
					renderingParams.TemplateStream.Close();
				}
				if( renderingParams.LanguageStream != null )
				{
					renderingParams.LanguageStream.Close();
				}
			}
			catch( System.Exception ex )
			{
				// Only the exception message is printed, to standard error. Because Main returns
				// void, ExitCode is what sets the process's exit status of 1.
				Console.Error.WriteLine( "Error: " + ex.Message );
				Environment.ExitCode = 1;
			}
		}

		/// <summary>
		/// Writes the command syntax and the recognised option keys to standard error. Keys must be
		/// typed exactly as listed, lower case included, because parseParameters compares them
		/// case-sensitively; "htmlpagefootermaring" is spelled the way the parser matches it.
		/// </summary>
		static void printUsage()
		{
			Console.Error.WriteLine( "Usage: urender.net.exe inFile1;inFile2;..;inFileN [outFile] [-parameters:name=value;name=value...]" );
			Console.Error.WriteLine( "\tParameters:" );
			Console.Error.WriteLine( "\t\tremoteserver=IPAddress" );
			Console.Error.WriteLine( "\t\tserverport=intValue" );
			Console.Error.WriteLine( "\t\tmerge=boolValue" );
			Console.Error.WriteLine( "\t\tloglevel=none|errors|all" );
			Console.Error.WriteLine( "\t\tretryfailedrequests=boolValue" );
			Console.Error.WriteLine( "\t\trequesttimeout=intValue(seconds)" );
			Console.Error.WriteLine( "\t\tresolution=intValue" );
			Console.Error.WriteLine( "\t\tpageidx=intValue" );
			Console.Error.WriteLine( "\t\tafpconverttograyscale=boolValue" );
			Console.Error.WriteLine( "\t\tuseresolverthread=boolValue" );
			Console.Error.WriteLine( "\t\tpreloaddocument=boolValue" );
			Console.Error.WriteLine( "\t\timageerrors=throw|ignore|usestock" );
			Console.Error.WriteLine( "\t\tencodercompressiontype=none|ccitt3|ccitt4|lzw|rle" );
			Console.Error.WriteLine( "\t\tzoom=intValue" );
			Console.Error.WriteLine( "\t\tservertemplateid=stringValue" );
			Console.Error.WriteLine( "\t\tusername=stringValue" );
			Console.Error.WriteLine( "\t\tpassword=stringValue" );
			Console.Error.WriteLine( "\t\ttemplate=stringValue" );
			Console.Error.WriteLine( "\t\txsltengine=MSXML|DOTNET20" );
			Console.Error.WriteLine( "\t\tlanguageid=stringValue" );
			Console.Error.WriteLine( "\t\tlanguagetext=stringValue" );
			Console.Error.WriteLine( "\t\tpdfconformance=stringValue" );
			Console.Error.WriteLine( "\t\tpdfpermissions=stringValue" );
			Console.Error.WriteLine( "\t\tpdfuserpassword=stringValue" );
			Console.Error.WriteLine( "\t\tpdfownerpassword=stringValue" );
			Console.Error.WriteLine( "\t\tpdfimagecompression=jpeg|flat" );
			Console.Error.WriteLine( "\t\tprintername=stringValue" );
			Console.Error.WriteLine( "\t\tpdfencryptionstrength=intValue" );
			Console.Error.WriteLine( "\t\thtmlpagewidth=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpageheight=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpagemargintop=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpagemarginleft=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpagemarginright=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpagemarginbottom=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpageheadermargin=stringValue" );
			Console.Error.WriteLine( "\t\thtmlpagefootermaring=stringValue" );
			Console.Error.WriteLine( "\t\thtmlshowpagenumber=boolValue" );
			Console.Error.WriteLine( "\t\thtmlshowtitle=boolValue" );
			Console.Error.WriteLine( "\t\thtmlgeneratehtmltag=boolValue" );
			Console.Error.WriteLine( "\t\thtmlusefixedbodywidth=boolValue" );
		}

		static Galvavio.Ultrascale.RenderingParameters parseParameters( string paramsList )
		{
			// Stays 0 unless "resolution" is given, and the X and Y values are always set
			// together.
			int xRes = 0;

			int yRes = 0;

			int pageIdx = -1;

			string server = "127.0.0.1";

			int serverPort = 1099;

			// The flag variables start at zero, with no flags set, and gather bits with |=, so
			// repeated keys add flags rather than replace them. For example,
			// "pdfconformance=PDF1.4;pdfconformance=PDFA_1B" sets both flags.
			Galvavio.Ultrascale.Engine.AFPFlags AFPFlags = 0;

			Galvavio.Ultrascale.Engine.PDFFlags PDFFlags = 0;

			Galvavio.Ultrascale.Engine.PDFPermissionFlags PDFPermissionFlags = 0;

			System.Int32 encryptionStrength = 0;

			bool useResolverThread = true;

			bool preloadDocument = false;

			// This default is the same mode the "usestock" value selects.
			Galvavio.Ultrascale.Engine.ImageErrorsHandlingMode imageErrorsHandlingMode = Galvavio.Ultrascale.Engine.ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;

			Galvavio.Ultrascale.Engine.CompressionAlgorithm compressionAlgorithm = Galvavio.Ultrascale.Engine.CompressionAlgorithm.None;

			float zoomFactor = 1.0f;

			string templateId = "";

			string user = "Guest";

			string password = "";

			string templatePath = "";

			System.IO.Stream templateStream = null;

			Galvavio.Ultrascale.Engine.XsltEngine xsltEngine = Galvavio.Ultrascale.Engine.XsltEngine.MSXML;

			string languageId = "";

			string languageTextSettingsPath = "";

			System.IO.Stream languageTextSettingsStream = null;

			string pdfUserPassword = "";

			string pdfOwnerPassword = "";

			string printerName = "";

			bool doMerge = false;

			Galvavio.Ultrascale.Engine.PDFImageCompression pdfImageCompression = Galvavio.Ultrascale.Engine.PDFImageCompression.JPEG;

			// Both settings objects start with their own defaults, and only the fields whose keys
			// appear are changed.
			Galvavio.Ultrascale.Engine.HtmlInputSettings htmlInputSettings = new Galvavio.Ultrascale.Engine.HtmlInputSettings();

			Galvavio.Ultrascale.Engine.HtmlOutputSettings htmlOutputSettings = new Galvavio.Ultrascale.Engine.HtmlOutputSettings();

			bool retryFailedRequests = false;

			int requestTimeout = 0;


			if( paramsList.Length > 0 )
			{
				// Drops the first 12 characters, the length of the "-parameters:" prefix in the
				// usage text, without checking what they are. "-parameters:zoom=2" becomes
				// "zoom=2".
				paramsList = paramsList.Substring( 12 );

				// Pairs are split on ";", so "zoom=2;resolution=300" gives two pairs, each then
				// split on "=".
				string[] pairs = paramsList.Split( new char[] { ';' } );


				foreach( string pairStr in pairs )
				{
					string[] pair = pairStr.Split( new char[] { '=' } );

					// Only segments with exactly one "=" are used. A bare key, or a value that
					// itself contains "=" (such as a password "a=b"), is skipped silently. Each
					// key is tested by a separate if, and for keys other than those that OR flags
					// together, a later pair overwrites an earlier one.
					if( pair.Length == 2 )
					{
						//
						// Remote server
						//
						if( pair[0] == "remoteserver" )
						{
							server = pair[1];

							Console.Out.WriteLine( "Remote Server set to {0}.", server );
						}

						//
						// Server port
						//
						if( pair[0] == "serverport" )
						{
							// Int32.Parse throws FormatException for non-numeric text. The
							// exception reaches Main's catch and ends the run before anything is
							// rendered.
							serverPort = Int32.Parse( pair[1] );

							Console.Out.WriteLine( "TCP port set to {0}.", serverPort );
						}

						//
						// Merge
						//
						if( pair[0] == "merge" && pair[1] == "true" )
						{
							doMerge = true;

							Console.Out.WriteLine( "This is a 'merge' operation.");
						}

						//
						// Log level
						//
						if( pair[0] == "loglevel" )
						{
							// The log level goes straight into the global Settings.Log and is not
							// stored in the returned parameters. An unknown value leaves the level
							// unchanged and prints nothing.
							switch( pair[1].ToUpper() )
							{
								case "NONE":

									Galvavio.Ultrascale.Settings.Log.LogLevel = Galvavio.Ultrascale.LogLevel.None;

									Console.Out.WriteLine( "Log level set to 'None'." );

									break;
								
								case "ERRORS":

									Galvavio.Ultrascale.Settings.Log.LogLevel = Galvavio.Ultrascale.LogLevel.Errors;

									Console.Out.WriteLine( "Log level set to 'Errors'." );

									break;

								case "ALL":

									Galvavio.Ultrascale.Settings.Log.LogLevel = Galvavio.Ultrascale.LogLevel.All;

									Console.Out.WriteLine( "Log level set to 'all'." );

									break;
							}
						}
						//
						// Resolution
						//
						if( pair[0] == "resolution" )
						{
							// One value sets both axes, so "resolution=300" gives 300 by 300.
							yRes = xRes = Int32.Parse( pair[1] );

							Console.Out.WriteLine( "X/Y resolution set to {0}.", xRes );
						}

						//
						// Page idx
						//
						if( pair[0] == "pageidx" )
						{
							pageIdx = Int32.Parse( pair[1] );

							Console.Out.WriteLine( "Page index set to {0}.", pageIdx );
						}

						//
						// AFP grayscale conversion
						//
						if( pair[0] == "afpconverttograyscale" && pair[1] == "true" )
						{
							AFPFlags |= Galvavio.Ultrascale.Engine.AFPFlags.ConvertColorsToGrayscale;

							Console.Out.WriteLine( "Flag Engine.AFPFlags.ConvertColorsToGrayscale is set.");
						}

						//
						// PDF Conformance
						//
						if( pair[0] == "pdfconformance" )
						{
							// Values are compared after ToUpper, so "pdfa_1b" also matches. An
							// unknown value only prints a message and adds no flag.
							switch( pair[1].ToUpper() )
							{
								case "PDF1.4":

									PDFFlags |= Galvavio.Ultrascale.Engine.PDFFlags.PDF14;

									Console.Out.WriteLine( "Flag Engine.PDFFlags.PDF14 is set");

									break;

								case "PDF_X":

									PDFFlags |= Galvavio.Ultrascale.Engine.PDFFlags.PDFX;

									Console.Out.WriteLine( "Flag Engine.PDFFlags.PDFX is set");

									break;

								case "PDFA_1A":

									PDFFlags |= Galvavio.Ultrascale.Engine.PDFFlags.PDFA_1A;
                              
									Console.Out.WriteLine( "Flag Engine.PDFFlags.PDFA_1A is set");

									break;

								case "PDFA_1B":

									PDFFlags |= Galvavio.Ultrascale.Engine.PDFFlags.PDFA_1B;

									Console.Out.WriteLine( "Flag Engine.PDFFlags.PDFA_1B is set");
								
									break;

								default:

									Console.Out.WriteLine( "Unrecognized pdf conformance" );

									break;
							}
						}

						//
						// PDF Permissions
						//
						if( pair[0] == "pdfpermissions" )
						{
							// Permissions are split on commas and spaces, so "AllowPrinting,
							// AllowCopy" gives "AllowPrinting", "" and "AllowCopy". The empty
							// piece reaches the default branch, prints an "Unrecognized" line and
							// sets nothing.
							string[] permissions = pair[1].Split( new char[] { ',', ' '} );

							for (int i = 0; i < permissions.Length; i++)
							{
								switch( permissions[i].ToUpper() )
								{
									case "ALLOWPRINTING":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowPrinting;
										break;

									case "ALLOWMODIFYCONTENTS":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowModifyContents;
										break;

									case "ALLOWCOPY":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowCopy;
										break;

									case "ALLOWMODIFYANNOTATIONS":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowModifyAnnotations;
										break;

									case "ALLOWFILLIN":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowFillIn;
										break;

									case "ALLOWSCREENREADERS":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowScreenReaders;
										break;

									case "ALLOWASSEMBLY":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowAssembly;
										break;

									case "ALLOWDEGRADEDPRINTING":
										PDFPermissionFlags |= Galvavio.Ultrascale.Engine.PDFPermissionFlags.AllowDegradedPrinting;
										break;

									default:
										Console.Out.WriteLine( string.Format("Unrecognized PDF permission: {0}", permissions[i]) );
										break;
								}
							}							

							// This message is printed whether or not any permission was
							// recognised.
							Console.Out.WriteLine( "PDF permissions flags are set.");
						}

						//
						// PDF user password
						//
						if( pair[0] == "pdfuserpassword" )
						{
							// The PDF passwords are stored but never echoed; only a confirmation
							// line is printed.
							pdfUserPassword = pair[1];

							Console.Out.WriteLine( "PDF user password is set");
						}

						//
						// PDF owner password
						//
						if( pair[0] == "pdfownerpassword" )
						{
							pdfOwnerPassword = pair[1];

							Console.Out.WriteLine( "PDF owner password is set");
						}

						//
						// Printer name
						// 
						if( pair[0] == "printername" )
						{
							// A non-empty printer name makes Main skip creating output files.
							printerName = pair[1];

							Console.Out.WriteLine( "Printer name set");
						}

						//
						// PDF Output encryption strength
						//
						if( pair[0] == "pdfencryptionstrength" )
						{
							// Convert.ToInt32 throws for non-numeric text. Numeric values other
							// than 40 or 128 are reported and reset to 0, so
							// "pdfencryptionstrength=256" ends as 0.
							encryptionStrength = System.Convert.ToInt32( pair[1] );

							if( encryptionStrength == 40 || encryptionStrength == 128 )
							{
								Console.Out.WriteLine( "Encryption strength is set");
							}
							else
							{
								Console.Out.WriteLine( "Valid values for encryption strength are 128 and 40. Encryption strength could not be set." );
								encryptionStrength = 0;
							}
						}

						//
						// Use resolver thread
						//
						if( pair[0] == "useresolverthread" && pair[1] == "false" ) 
						{
							// The resolver thread is on by default, and only the exact lowercase
							// value "false" turns it off.
							useResolverThread = false;

							Console.Out.WriteLine( "Resolver thread is disabled.");
						}

						//
						// Preload document
						//
						if( pair[0] == "preloaddocument" && pair[1] == "true" ) 
						{
							preloadDocument = true;

							Console.Out.WriteLine( "Document will be loaded entirely in memory.");
						}

						//
						// Image handling mode
						//
						if( pair[0] == "imageerrors" && pair[1].ToUpper() == "THROW" ) 
						{
							// The three imageerrors checks compare case-insensitively. Any other
							// value leaves the current mode as it is, with no message.
							imageErrorsHandlingMode = Galvavio.Ultrascale.Engine.ImageErrorsHandlingMode.ThrowError;

							Console.Out.WriteLine( "Image errors will be reported.");
						}

						if( pair[0] == "imageerrors" && pair[1].ToUpper() == "IGNORE" ) 
						{
							imageErrorsHandlingMode = Galvavio.Ultrascale.Engine.ImageErrorsHandlingMode.Ignore;

							Console.Out.WriteLine( "Image errors will be ignored.");
						}

						if( pair[0] == "imageerrors" && pair[1].ToUpper() == "USESTOCK" ) 
						{
							imageErrorsHandlingMode = Galvavio.Ultrascale.Engine.ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;

							Console.Out.WriteLine( "A stock image will be used whenever an image is not found.");
						}

						//
						// Image Compression
						//
						if( pair[0] == "encodercompressiontype"  && pair[1].ToUpper() == "NONE" )
						{
							// The compression checks follow the same pattern. An unrecognised
							// value keeps the previous algorithm silently, and the starting value
							// is None.
							compressionAlgorithm = Galvavio.Ultrascale.Engine.CompressionAlgorithm.None;

							Console.Out.WriteLine( "Compression set to {0}", pair[1] );
						}

						if( pair[0] == "encodercompressiontype"  && pair[1].ToUpper() == "CCITT3" )
						{
							compressionAlgorithm = Galvavio.Ultrascale.Engine.CompressionAlgorithm.CCITT3;

							Console.Out.WriteLine( "Compression set to {0}", pair[1] );
						}

						if( pair[0] == "encodercompressiontype"  && pair[1].ToUpper() == "CCITT4" )
						{
							compressionAlgorithm = Galvavio.Ultrascale.Engine.CompressionAlgorithm.CCITT4;

							Console.Out.WriteLine( "Compression set to {0}", pair[1] );
						}

						if( pair[0] == "encodercompressiontype"  && pair[1].ToUpper() == "LZW" )
						{
							compressionAlgorithm = Galvavio.Ultrascale.Engine.CompressionAlgorithm.LZW;

							Console.Out.WriteLine( "Compression set to {0}", pair[1] );
						}

						if( pair[0] == "encodercompressiontype"  && pair[1].ToUpper() == "RLE" )
						{
							compressionAlgorithm = Galvavio.Ultrascale.Engine.CompressionAlgorithm.RLE;

							Console.Out.WriteLine( "Compression set to {0}", pair[1] );
						}

						//
						// Zoom factor
						//
						if( pair[0] == "zoom" )
						{
							// The value is parsed as an integer and then stored in a float.
							// "zoom=2" gives 2.0, while "zoom=1.5" throws FormatException.
							zoomFactor = Int32.Parse( pair[1] );

							Console.Out.WriteLine( "Zoom set to {0}.", zoomFactor );
						}

						//
						// Template settings
						//
						if( pair[0] == "servertemplateid" )
						{
							// A non-empty server template ID makes Main treat every input as XML.
							templateId = pair[1];
						
							Console.Out.WriteLine( "Using server template '{0}'.", templateId );
						}

						if( pair[0] == "username" )
						{
							user = pair[1];
						
							Console.Out.WriteLine( "Logging in as '{0}'.", user );
						}

						if( pair[0] == "password" )
						{
							password = pair[1];
						}

						if( pair[0] == "template" )
						{
							templatePath = pair[1];

							// The template file is opened now, so a missing file throws before any
							// rendering. The stream is passed on in the parameters, forces XML
							// input in Main, and is closed by Main after the loop.
							templateStream = new FileStream( templatePath, FileMode.Open, FileAccess.Read );
						
							Console.Out.WriteLine( "Using client-specified template '{0}'.", templatePath );
						}

						if( pair[0] == "xsltengine" && pair[1].ToUpper() == "MSXML" )
						{
							xsltEngine = Galvavio.Ultrascale.Engine.XsltEngine.MSXML;

							Console.Out.WriteLine( "Using MSXML XSLT processing engine." );
						}

						if( pair[0] == "xsltengine" && pair[1].ToUpper() == "DOTNET20" ) 
						{
							xsltEngine = Galvavio.Ultrascale.Engine.XsltEngine.DotNet20;

							Console.Out.WriteLine( "Using .NET 2.0 XSLT processing engine." );
						}
							
						// For any other value, xsltEngine keeps its current value: MSXML unless an
						// earlier pair chose DOTNET20.
						if( pair[0] == "xsltengine" 
							&& pair[1].ToUpper() != "DOTNET20" 
							&& pair[1].ToUpper() != "MSXML" )
						{
							Console.WriteLine( "Warning: Invalid XSLT engine option for user template, defaulting to MSXML.");
						}


						//
						// Language text settings
						//
						if( pair[0] == "languageid" )
						{
							// The language ID is stored as given, and nothing is printed for it.
							languageId = pair[1];
						}

						if( pair[0] == "languagetext" )
						{
							languageTextSettingsPath = pair[1];

							// The language file is opened immediately, like the template file, and
							// Main closes it after the loop.
							languageTextSettingsStream = new FileStream( languageTextSettingsPath, FileMode.Open, FileAccess.Read );

							Console.Out.WriteLine( "Using client-specified language '{0}'.", languageTextSettingsPath );
						}

						// PDF Image Compression
						if( pair[0] == "pdfimagecompression"  && pair[1].ToUpper() == "FLAT" )
						{
							// Any other pdfimagecompression value keeps the default JPEG.
							pdfImageCompression = Galvavio.Ultrascale.Engine.PDFImageCompression.FLAT;

							Console.Out.WriteLine( "Using PDF Image compression FLAT." );
						}
						if( pair[0] == "pdfimagecompression"  && pair[1].ToUpper() == "JPEG" )
						{
							pdfImageCompression = Galvavio.Ultrascale.Engine.PDFImageCompression.JPEG;

							Console.Out.WriteLine( "Using PDF Image compression JPEG." );
						}

						// Html input options
						if( pair[0] == "htmlpagewidth" ) 
						{
							// The HTML page sizes and margins are passed on as lowercased strings
							// without validation here, so "21CM" becomes "21cm".
							htmlInputSettings.PageWidth = pair[1].ToLower();
						}
						if( pair[0] == "htmlpageheight" ) 
						{
							htmlInputSettings.PageHeight = pair[1].ToLower();
						}
						if( pair[0] == "htmlpagemargintop" ) 
						{
							htmlInputSettings.PageMarginTop = pair[1].ToLower();
						}
						if( pair[0] == "htmlpagemarginleft" ) 
						{
							htmlInputSettings.PageMarginLeft = pair[1].ToLower();
						}
						if( pair[0] == "htmlpagemarginright" ) 
						{
							htmlInputSettings.PageMarginRight = pair[1].ToLower();
						}
						if( pair[0] == "htmlpagemarginbottom" ) 
						{
							htmlInputSettings.PageMarginBottom = pair[1].ToLower();
						}
						if( pair[0] == "htmlpageheadermargin" ) 
						{
							htmlInputSettings.PageHeaderMargin = pair[1].ToLower();
						}
						if( pair[0] == "htmlpagefootermaring" ) 
						{
							htmlInputSettings.PageFooterMargin = pair[1].ToLower();
						}
						if( pair[0] == "htmlshowpagenumber" )
						{
							// These HTML booleans become true only for "true" in any case. Any
							// other value sets them false, unlike "merge", which ignores other
							// values.
							htmlInputSettings.ShowPageNumber = (pair[1].ToLower() == "true");
						}
						if( pair[0] == "htmlshowtitle" ) 
						{
							htmlInputSettings.ShowTitle = (pair[1].ToLower() == "true");
						}
						if( pair[0] == "htmlgeneratehtmltag" ) 
						{
							htmlOutputSettings.GenerateHtmlDocument = (pair[1].ToLower() == "true");
						}
						if( pair[0] == "htmlusefixedbodywidth" ) 
						{
							htmlOutputSettings.UseFixedBodyWidth = (pair[1].ToLower() == "true");
						}

						if( pair[0] == "retryfailedrequests" )
						{
							// Any value other than "true", in any case, sets retrying off
							// explicitly.
							if( pair[1].ToLower() == "true" )
							{
								retryFailedRequests = true;
							}
							else
							{
								retryFailedRequests = false;
							}
							Console.Out.WriteLine("RetryFailedRequests set to {0}.", retryFailedRequests);
						}

						if( pair[0] == "requesttimeout" ) 
						{
							// The timeout stays 0 when not given. A non-numeric value throws, just
							// as for the other integer options.
							requestTimeout = Int32.Parse( pair[1] );

							Console.Out.WriteLine( "Request timeout set to {0}.", requestTimeout );
						}
					}
				}
			}

			//
			// Build output settings
			//
			Galvavio.Ultrascale.RenderingParameters renderingParams = new Galvavio.Ultrascale.RenderingParameters();

			// Copies every parsed value into the new object. The per-file fields (input and output
			// IDs, base URL, formats) are left for Main to fill on each iteration.
			renderingParams.Server = server;

			renderingParams.ServerPort = serverPort;

			renderingParams.XResolution = xRes;

			renderingParams.YResolution = yRes;

			renderingParams.AFPOutputFlags = AFPFlags;

			renderingParams.PDFOutputFlags = PDFFlags;

			renderingParams.UseResolverThread = useResolverThread;

			renderingParams.PreloadDocument = preloadDocument;

			renderingParams.ImageErrorsHandlingMode = imageErrorsHandlingMode;

			renderingParams.CompressionAlgorithm = compressionAlgorithm;

			renderingParams.ZoomFactor = zoomFactor;

			renderingParams.ServerTemplateID = templateId;

			renderingParams.TemplateStream = templateStream;

			renderingParams.UserName = user;

			renderingParams.Password = password;

			renderingParams.PDFUserPassword = pdfUserPassword;

			renderingParams.PDFOwnerPassword = pdfOwnerPassword;

			renderingParams.PDFEncryptionStrength = encryptionStrength;

			renderingParams.PrinterName = printerName;

			renderingParams.PDFOutputPermissionFlags = PDFPermissionFlags;

			renderingParams.XSLTEngine = xsltEngine;

			renderingParams.LanguageID = languageId;

			renderingParams.LanguageStream = languageTextSettingsStream;

			renderingParams.PDFImageCompression = pdfImageCompression;

			renderingParams.HtmlInputSettings = htmlInputSettings;

			renderingParams.HtmlOutputSettings = htmlOutputSettings;

			renderingParams.RetryFailedRequests = retryFailedRequests;

			renderingParams.RequestTimeout = requestTimeout;

			renderingParams.PageIdx = pageIdx;
			
			// Merge?
			if( doMerge )
			{
				// One merge context ID is requested per run, and every input in the list shares
				// it. Main and getOutputFileName detect merging by this ID being non-null.
				renderingParams.MergeContextID = Galvavio.Ultrascale.Engine.GetNewMergeContextID();
			}

			return renderingParams;
			
		}

		/// <summary>
		/// Chooses the output path for one input from the argument count and the merge setting.
		/// When merging, every input gets the same path: an explicit one, or the first input's path
		/// with ".pdf", so "docs\a.fo;b.svg" goes into the full path of docs\a.pdf. Without
		/// merging, a lone input can have an explicit path, but several inputs each get their own
		/// ".pdf".
		/// </summary>
		static string getOutputFileName( string inFile, string[] args, Galvavio.Ultrascale.RenderingParameters renderingParams )
		{
			// Merging is read back from the context ID set by parseParameters rather than from the
			// option text.
			bool doMerge = (renderingParams.MergeContextID != null);

			// The input list is split again the same way Main split it, so inFileArr[0] is the
			// first input of the batch.
			string[] inFileArr = args[0].Split( new char[]{';'} );

			string outFile;

			if( doMerge )
			{
				// The merged output name is taken from the first input, not from inFile, so every
				// iteration returns the same path.
				if( args.Length == 1 )
				{
					string fullInFile = Path.GetFullPath( inFileArr[0] );

					outFile = Path.ChangeExtension( fullInFile, ".pdf" );
				}
				else if( args.Length == 2 )
				{
					if( !args[1].StartsWith( "-" ) )
					{
						outFile = Path.GetFullPath( args[1] );
					}
					else
					{
						string fullInFile = Path.GetFullPath( inFileArr[0] );

						outFile = Path.ChangeExtension( fullInFile, ".pdf" );
					}
				}
				else if( args.Length == 3 )
				{
					// With three arguments, args[1] is taken as the output path without checking
					// for a leading "-".
					outFile = Path.GetFullPath( args[1] );
				}
				else
				{
					throw new System.Exception( "Unexpected number of arguments." );
				}			
			}
			else
			{
				// Without merging, several inputs ignore any explicit output path. "a.fo;b.svg
				// out.pdf" writes a.pdf and b.pdf, and never out.pdf.
				if( inFileArr.Length > 1 )
				{
					outFile = Path.ChangeExtension( inFile, ".pdf" );
				}
				else if( args.Length == 1 )
				{
					outFile = Path.ChangeExtension( inFile, ".pdf" );
				}
				else if( args.Length == 2 )
				{
					// A second argument starting with "-" is the option string, not an output
					// path, so the default ".pdf" name is used.
					if( args[1].StartsWith( "-" ) )
					{
						outFile = Path.ChangeExtension( inFile, ".pdf" );
					}
					else
					{
						outFile = Path.GetFullPath( args[1] );
					}
				}
				else if( args.Length == 3 )
				{
					outFile = Path.GetFullPath( args[1] );
				}
				else
				{
					throw new System.Exception( "Unexpected number of arguments.");
				}
			}
			return outFile;
		}
	}
}
