// Stand-in for the rendering server, a host that can't be had here. It speaks the server side of the
// socket protocol of Galvavio.Ultrascale (Engine.renderRemote, Engine.authenticate, Receiver) on
// 127.0.0.1: it reads the rendering parameters, checks the login, reads the input and "renders" it as
// plain text: a line naming the output format, the input format, the InputBytesID and the page count,
// then the text content of the document (XML inputs, after the XSLT template if any) or its bytes
// (other inputs). Printing writes the output into the spool folder; merge contexts collect their
// documents until the last one.
// Usage: mono UltrascaleServer.exe [--port N] [--user name:password]... [--spool DIR] [--templates DIR]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using Galvavio.Ultrascale;

namespace UltrascaleServer
{
    /// <summary>
    /// Accepts connections on the loopback address and gives each one a background thread, which
    /// runs handle once and closes the socket. handle reads the request in a fixed order: the
    /// fixed-width parameter block, then the tagged parameter streams through expect and
    /// readStream, then the challenge login when it is asked for, then the input stream. It renders
    /// the input into a Part and answers with one of these: an error, a page-count statistics
    /// message, an empty stream for a merge document that is not the last one or for printed
    /// output, or the header followed by the body. The static merges dictionary is shared by all
    /// connection threads and is touched only under its lock, while users and the folders are set
    /// in Main before the listener starts. The readers throw when the client closes the connection
    /// or sends an unexpected message id, and Serve catches and logs these errors.
    /// </summary>
    class Program
    {
        // These mirror the values of Galvavio.Ultrascale.SocketMessageId (internal there).
        const int SMID_ErrorOccured = 1;
        const int SMID_RenderingParameters = 2;
        const int SMID_Data = 3;
        const int SMID_DataEnd = 5;
        const int SMID_RenderingParameterBaseUrl = 6;
        const int SMID_RenderingParameterInputBytesID = 7;
        const int SMID_RenderingParameterOutputBytesID = 8;
        const int SMID_GetChallenge = 10;
        const int SMID_AuthorizeRequest = 11;
        const int SMID_SetChallenge = 12;
        const int SMID_RenderingParameterTemplateBytes = 14;
        const int SMID_RenderingParameterLanguageBytes = 15;
        const int SMID_ComputePageCount = 16;
        const int SMID_DocumentStatistics = 17;

        static Dictionary<string, string> users = new Dictionary<string, string>();
        static string spoolDir = ".";
        static string templatesDir = ".";

        /// <summary>
        /// Documents of the open merge contexts, by MergeContextID.
        /// </summary>
        static Dictionary<string, List<Part>> merges = new Dictionary<string, List<Part>>();

        /// <summary>
        /// One rendered document.
        /// </summary>
        class Part
        {
            public string InputFormat;
            public string InputBytesID;
            public int PageCount;
            public byte[] Body;
        }

        static void Main(string[] args)
        {
            int port = 1099;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = Int32.Parse(args[i + 1]);
                        break;
                    case "--user":
                        int colon = args[i + 1].IndexOf(':');
                        users[args[i + 1].Substring(0, colon).ToUpper()] = args[i + 1].Substring(colon + 1);
                        break;
                    case "--spool":
                        spoolDir = args[i + 1];
                        break;
                    case "--templates":
                        templatesDir = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("Usage: UltrascaleServer.exe [--port N] [--user name:password]... [--spool DIR] [--templates DIR]");
                        return;
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.Out.WriteLine("Listening on 127.0.0.1:{0}.", port);
            while (true)
            {
                Socket s = listener.AcceptSocket();
                Thread t = new Thread(new Program(s).Serve);
                t.IsBackground = true;
                t.Start();
            }
        }

        private Socket s;

        Program(Socket s)
        {
            this.s = s;
        }

        /// <summary>
        /// Handles one connection: reads the whole request, then answers it.
        /// </summary>
        void Serve()
        {
            try
            {
                using (this.s)
                {
                    this.handle();
                }
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Connection dropped: {0}", ex.Message);
            }
        }

        void handle()
        {
            this.readInt();	// client version
            this.expect(SMID_RenderingParameters);
            Engine.InputFormat inputFormat = (Engine.InputFormat)this.readInt();
            Engine.OutputFormat outputFormat = (Engine.OutputFormat)this.readInt();
            // XResolution .. PDFEncryptionStrength, 13 ints and bools the stand-in doesn't use
            this.readBytes(13 * 4);
            this.readString(32);	// PDFUserPassword
            this.readString(32);	// PDFOwnerPassword
            this.readInt();	// PDFImageCompression
            string printerName = this.readString(32);
            this.readBytes(8 * 32 + 4 * 4);	// Html input and output settings
            string userName = this.readString(32);
            string serverTemplateID = this.readString(128);
            this.readInt();	// XSLTEngine: .NET's own XSLT is used
            this.readString(32);	// LanguageID
            string mergeContextID = this.readString(48);
            bool isLastDocument = this.readInt() != 0;
            this.readInt();	// MaxMergeContextInactivityTTL
            int commandType = this.readInt();
            this.readString(32);	// DasAddress
            this.readBytes(3 * 4);	// DasPort, RetryFailedRequests, RequestTimeout
            this.expect(SMID_RenderingParameterBaseUrl);
            this.readStream(this.readInt());
            this.expect(SMID_RenderingParameterInputBytesID);
            string inputBytesID = Encoding.UTF8.GetString(this.readStream(this.readInt()));
            this.expect(SMID_RenderingParameterOutputBytesID);
            string outputBytesID = Encoding.UTF8.GetString(this.readStream(this.readInt()));
            this.expect(SMID_RenderingParameterTemplateBytes);
            byte[] template = this.readStream(this.readInt());
            this.expect(SMID_RenderingParameterLanguageBytes);
            this.readStream(this.readInt());

            string error = null;
            int next = this.readInt();
            if (next == SMID_GetChallenge)
            {
                error = this.login();
                next = this.readInt();
            }
            else if (userName.ToUpper() != "GUEST")
            {
                error = string.Format("User '{0}' did not log in.", userName);
            }
            byte[] input = this.readStream(next);

            Part part = new Part();
            part.InputFormat = inputFormat.ToString();
            part.InputBytesID = inputBytesID;
            if (error == null)
            {
                error = render(inputFormat, outputFormat, input, template, serverTemplateID, part);
            }
            if (error != null)
            {
                Console.Out.WriteLine("{0}: error: {1}", inputBytesID, error);
                this.sendError(error);
                return;
            }

            if (commandType == SMID_ComputePageCount)
            {
                Console.Out.WriteLine("{0}: {1} pages", inputBytesID, part.PageCount);
                MemoryStream stats = new MemoryStream();
                stats.Write(BitConverter.GetBytes(SMID_DocumentStatistics), 0, 4);
                stats.Write(BitConverter.GetBytes(part.PageCount), 0, 4);
                this.s.Send(stats.ToArray());
                this.sendOutput(Encoding.UTF8.GetBytes(part.PageCount + "\n"));
                return;
            }

            if (mergeContextID.Length > 0)
            {
                List<Part> parts;
                lock (merges)
                {
                    if (!merges.TryGetValue(mergeContextID, out parts))
                    {
                        parts = new List<Part>();
                        merges[mergeContextID] = parts;
                    }
                    parts.Add(part);
                    if (isLastDocument)
                    {
                        merges.Remove(mergeContextID);
                    }
                }
                if (!isLastDocument)
                {
                    Console.Out.WriteLine("{0}: kept for merge context {1}", inputBytesID, mergeContextID);
                    this.sendOutput(new byte[0]);
                    return;
                }
                part = new Part();
                List<string> formats = new List<string>();
                List<string> ids = new List<string>();
                MemoryStream body = new MemoryStream();
                foreach (Part p in parts)
                {
                    if (!formats.Contains(p.InputFormat))
                    {
                        formats.Add(p.InputFormat);
                    }
                    ids.Add(p.InputBytesID);
                    part.PageCount += p.PageCount;
                    body.Write(p.Body, 0, p.Body.Length);
                }
                part.InputFormat = string.Join("+", formats.ToArray());
                part.InputBytesID = string.Join(";", ids.ToArray());
                part.Body = body.ToArray();
            }

            MemoryStream output = new MemoryStream();
            byte[] header = Encoding.UTF8.GetBytes(string.Format("{0} {1} {2} {3}\n",
                outputFormat, part.InputFormat, part.InputBytesID, part.PageCount));
            output.Write(header, 0, header.Length);
            output.Write(part.Body, 0, part.Body.Length);
            Console.Out.WriteLine("{0}: {1} {2}, {3} pages", part.InputBytesID, outputFormat, part.InputFormat, part.PageCount);

            if (printerName.Length > 0)
            {
                string spoolFile = Path.Combine(spoolDir, printerName + "-" + Path.GetFileName(outputBytesID));
                File.WriteAllBytes(spoolFile, output.ToArray());
                Console.Out.WriteLine("Printed to {0}", spoolFile);
                this.sendOutput(new byte[0]);
                return;
            }
            this.sendOutput(output.ToArray());
        }

        /// <summary>
        /// Sends the challenge and checks the answer. Returns the error, or null when the user is in.
        /// </summary>
        string login()
        {
            byte[] challenge = new byte[32];
            new RNGCryptoServiceProvider().GetBytes(challenge);
            byte[] message = new byte[36];
            BitConverter.GetBytes(SMID_SetChallenge).CopyTo(message, 0);
            challenge.CopyTo(message, 4);
            this.s.Send(message);

            this.expect(SMID_AuthorizeRequest);
            string userName = this.readString(32);
            byte[] answer = this.readBytes(32);

            string password;
            if (!users.TryGetValue(userName.ToUpper(), out password))
            {
                return string.Format("Unknown user '{0}'.", userName);
            }
            byte[] key = Encoding.UTF8.GetBytes(password);
            byte[] expected = new byte[32];
            try
            {
                new BlowfishNET.BlowfishECB(key, 0, key.Length).Encrypt(challenge, 0, expected, 0, 32);
            }
            catch (ArgumentException ex)
            {
                return string.Format("The password of user '{0}' is not a usable key: {1}", userName, ex.Message);
            }
            for (int i = 0; i < 32; i++)
            {
                if (expected[i] != answer[i])
                {
                    return string.Format("Wrong password for user '{0}'.", userName);
                }
            }
            return null;
        }

        /// <summary>
        /// Renders the input into part (body and page count). Returns the error, or null.
        /// </summary>
        static string render(Engine.InputFormat inputFormat, Engine.OutputFormat outputFormat, byte[] input,
            byte[] template, string serverTemplateID, Part part)
        {
            if (outputFormat == Engine.OutputFormat.Unknown || !Enum.IsDefined(typeof(Engine.OutputFormat), outputFormat))
            {
                return string.Format("Unsupported output format {0}.", (int)outputFormat);
            }
            switch (inputFormat)
            {
                case Engine.InputFormat.DocX:
                case Engine.InputFormat.PDF:
                case Engine.InputFormat.EPS:
                    part.PageCount = 1;
                    part.Body = input;
                    return null;
                case Engine.InputFormat.XSLFO:
                case Engine.InputFormat.SVG:
                case Engine.InputFormat.XML:
                case Engine.InputFormat.WordML:
                case Engine.InputFormat.HTML:
                    break;
                default:
                    return string.Format("Unsupported input format {0}.", (int)inputFormat);
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(new MemoryStream(input));
            }
            catch (XmlException ex)
            {
                return string.Format("The input is not well-formed XML: {0}", ex.Message);
            }

            if (inputFormat == Engine.InputFormat.XML && (template.Length > 0 || serverTemplateID.Length > 0))
            {
                if (template.Length == 0)
                {
                    string file = Path.Combine(templatesDir, serverTemplateID);
                    if (!File.Exists(file))
                    {
                        return string.Format("Server template '{0}' not found.", serverTemplateID);
                    }
                    template = File.ReadAllBytes(file);
                }
                try
                {
                    XslCompiledTransform xslt = new XslCompiledTransform();
                    xslt.Load(XmlReader.Create(new MemoryStream(template)));
                    MemoryStream result = new MemoryStream();
                    xslt.Transform(doc, null, result);
                    result.Seek(0, SeekOrigin.Begin);
                    doc = new XmlDocument();
                    doc.Load(result);
                }
                catch (Exception ex)
                {
                    return string.Format("The template failed: {0}", ex.Message);
                }
            }

            part.PageCount = Math.Max(1, doc.SelectNodes("//*[local-name()='page-sequence' or local-name()='page']").Count);
            StringBuilder text = new StringBuilder();
            foreach (XmlNode node in doc.SelectNodes("//text()"))
            {
                string line = node.Value.Trim();
                if (line.Length > 0)
                {
                    text.Append(line).Append('\n');
                }
            }
            part.Body = Encoding.UTF8.GetBytes(text.ToString());
            return null;
        }

        /// <summary>
        /// Sends the error, cut to 512 characters, in one piece.
        /// </summary>
        void sendError(string error)
        {
            if (error.Length > 512)
            {
                error = error.Substring(0, 512);
            }
            MemoryStream m = new MemoryStream();
            m.Write(BitConverter.GetBytes(SMID_ErrorOccured), 0, 4);
            m.Write(BitConverter.GetBytes(error.Length), 0, 4);
            byte[] text = Encoding.Unicode.GetBytes(error);
            m.Write(text, 0, text.Length);
            this.s.Send(m.ToArray());
        }

        /// <summary>
        /// Sends the data as SMID_Data packets (each packet in one send), then SMID_DataEnd.
        /// </summary>
        void sendOutput(byte[] data)
        {
            for (int pos = 0; pos < data.Length; pos += 4096)
            {
                int length = Math.Min(4096, data.Length - pos);
                byte[] packet = new byte[8 + length];
                BitConverter.GetBytes(SMID_Data).CopyTo(packet, 0);
                BitConverter.GetBytes(length).CopyTo(packet, 4);
                Array.Copy(data, pos, packet, 8, length);
                this.s.Send(packet);
            }
            this.s.Send(BitConverter.GetBytes(SMID_DataEnd));
        }

        byte[] readBytes(int count)
        {
            byte[] buff = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = this.s.Receive(buff, done, count - done, SocketFlags.None);
                if (n == 0)
                {
                    throw new EndOfStreamException("The client closed the connection.");
                }
                done += n;
            }
            return buff;
        }

        int readInt()
        {
            return BitConverter.ToInt32(this.readBytes(4), 0);
        }

        string readString(int width)
        {
            return Encoding.UTF8.GetString(this.readBytes(width)).TrimEnd(' ');
        }

        void expect(int smid)
        {
            int got = this.readInt();
            if (got != smid)
            {
                throw new InvalidDataException(string.Format("Expected message {0}, got {1}.", smid, got));
            }
        }

        /// <summary>
        /// Reads a stream whose first message id (smid) is already read: SMID_Data packets up to SMID_DataEnd.
        /// </summary>
        byte[] readStream(int smid)
        {
            MemoryStream m = new MemoryStream();
            while (smid == SMID_Data)
            {
                int length = this.readInt();
                m.Write(this.readBytes(length), 0, length);
                smid = this.readInt();
            }
            if (smid != SMID_DataEnd)
            {
                throw new InvalidDataException(string.Format("Expected data, got message {0}.", smid));
            }
            return m.ToArray();
        }
    }
}
