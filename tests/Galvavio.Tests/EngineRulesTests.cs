/*
 * Checks library rules without a rendering server. A Receiver is fed hand-built socket messages
 * over a loopback connection, and private Engine and Transform methods are reached by reflection.
 * Receive plays the server on its own thread while the test thread runs ReceiveData, so a test
 * sees both what reached the output and the error the receiver kept. Data, Seek and Join build the
 * message sequences as flat object lists for Receive. Two more tests play a server that resets
 * connections and check that parameter errors are reported when no server is started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Galvavio.Ultrascale;
using Xunit;

namespace Galvavio.Tests
{
    // Rules of the library that the rendering jobs rest on.
    public class EngineRulesTests
    {
        // Feeds the given server messages (ints, byte arrays, strings as UTF-16; null sends what
        // came before and pauses) to a Receiver and returns what it wrote; error is its ReceiveError.
        static string Receive(out Exception error, params object[] messages)
        {
            // Port 0 lets the system pick a free port; the client below connects to whatever
            // LocalEndpoint then reports.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                client.Connect((IPEndPoint)l.LocalEndpoint);
                // AcceptSocket returns the server end of the one connection, which the sender
                // thread writes to.
                using (Socket server = l.AcceptSocket())
                {
                    new Thread(() =>
                    {
                        List<byte> bytes = new List<byte>();
                        try
                        {
                            foreach (object m in messages)
                            {
                                // A null sends what is queued and sleeps 200 ms, so the receiver
                                // gets a message split across reads and must wait for the rest.
                                if (m == null)
                                {
                                    server.Send(bytes.ToArray());
                                    bytes.Clear();
                                    Thread.Sleep(200);
                                    continue;
                                }
                                // Ints become 4 bytes via BitConverter in machine byte order,
                                // strings 2 bytes per character as UTF-16, and byte arrays go as
                                // they are.
                                bytes.AddRange(m is int ? BitConverter.GetBytes((int)m) : m is string ? Encoding.Unicode.GetBytes((string)m) : (byte[])m);
                            }
                            server.Send(bytes.ToArray());
                        }
                        catch (Exception)
                        {
                            // The receiver has closed the connection.
                        }
                    }).Start();
                    MemoryStream output = new MemoryStream();
                    Receiver r = new Receiver(client, output);
                    // ReceiveData runs on the test thread, and ReceiveError is read only after it
                    // returns.
                    r.ReceiveData();
                    error = r.ReceiveError;
                    l.Stop();
                    // The Data helper sends ASCII, so decoding the output as ASCII gives back the
                    // written text.
                    return Encoding.ASCII.GetString(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds an SMID_Data message of id, byte count and ASCII bytes; the count equals
        /// text.Length because ASCII uses one byte per character.
        /// </summary>
        static object[] Data(string text)
        {
            return new object[] { (int)SocketMessageId.SMID_Data, text.Length, Encoding.ASCII.GetBytes(text) };
        }

        /// <summary>
        /// Builds an SMID_Seek message; as the first test traces, origin 0 counts from the start, 1
        /// from the current position and 2 from the end.
        /// </summary>
        static object[] Seek(int offset, int origin)
        {
            return new object[] { (int)SocketMessageId.SMID_Seek, offset, origin };
        }

        /// <summary>
        /// Flattens message parts so a single params array reaches Receive.
        /// </summary>
        static object[] Join(params object[][] parts)
        {
            List<object> all = new List<object>();
            foreach (object[] p in parts) all.AddRange(p);
            return all.ToArray();
        }

        [Fact]
        public void ReceiverSeeksTheOutput()
        {
            Exception error;
            // Trace: abcdef leaves the position at 6; Seek(-4, 1) moves to 2; XY overwrites,
            // giving abXYef at 4; Seek(0, 2) goes to the end, 6; ! appends, giving abXYef!;
            // Seek(1, 0) goes to 1; B overwrites, giving aBXYef!.
            string o = Receive(out error, Join(Data("abcdef"), Seek(-4, 1), Data("XY"), Seek(0, 2), Data("!"), Seek(1, 0), Data("B"),
                new object[] { (int)SocketMessageId.SMID_DataEnd }));
            Assert.Null(error);
            Assert.Equal("aBXYef!", o);

            // Origin 3 is none of the three origins, and the receiver is expected to stop with
            // InvalidOperationException.
            Receive(out error, Join(Data("ab"), Seek(0, 3)));
            Assert.IsType<InvalidOperationException>(error);
        }

        [Fact]
        public void ReceiverWaitsForMessagesThatArriveInParts()
        {
            Exception error;
            byte[] id = BitConverter.GetBytes((int)SocketMessageId.SMID_Data);
            // The 4-byte id is split in two with a pause between, and another pause follows the
            // length, so both the header and the payload arrive over several reads.
            string o = Receive(out error, new byte[] { id[0], id[1] }, null, new byte[] { id[2], id[3] }, 2, null, Encoding.ASCII.GetBytes("ok"),
                (int)SocketMessageId.SMID_DataEnd);
            Assert.Null(error);
            Assert.Equal("ok", o);
        }

        [Fact]
        public void ReceiverSkipsNopAndReportsServerErrors()
        {
            Exception error;
            // NOP and ErrorOccured counts are in UTF-16 characters: ping is 4 characters but 8
            // bytes, so Data(z) only parses if the receiver skips all 8.
            string o = Receive(out error, Join(new object[] { (int)SocketMessageId.SMID_NOP, 4, "ping" }, Data("z"),
                new object[] { (int)SocketMessageId.SMID_DataEnd }));
            Assert.Null(error);
            Assert.Equal("z", o);

            // No DataEnd is sent here, so ReceiveData has to return on the error message itself.
            Receive(out error, (int)SocketMessageId.SMID_ErrorOccured, 5, "boom!");
            Assert.Equal("Server exception occurred: boom!", error.Message);

            // Longer than the receive buffer.
            string longText = new string('x', 600);
            // 600 characters are 1200 bytes of UTF-16, so both the skip and the error text span
            // more than one buffer fill.
            o = Receive(out error, Join(new object[] { (int)SocketMessageId.SMID_NOP, 600, longText }, Data("y"),
                new object[] { (int)SocketMessageId.SMID_DataEnd }));
            Assert.Null(error);
            Assert.Equal("y", o);
            Receive(out error, (int)SocketMessageId.SMID_ErrorOccured, 600, longText);
            Assert.Equal("Server exception occurred: " + longText, error.Message);
        }

        [Fact]
        public void RetryResendsTheTemplate()
        {
            // A server that resets both connections once the client has sent its request.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            List<byte[]> requests = new List<byte[]>();
            // Accepts at most two connections, reading and recording what the client sent on each.
            Thread server = new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 2; i++)
                    {
                        using (Socket s = l.AcceptSocket())
                        {
                            // The pause lets the whole request arrive so that Available covers it
                            // and one Receive reads it.
                            Thread.Sleep(300);
                            byte[] request = new byte[s.Available];
                            s.Receive(request);
                            requests.Add(request);
                            // Linger on with a zero timeout makes the Dispose at the end of the
                            // using block send a reset instead of a normal close, which the client
                            // sees as a SocketException.
                            s.LingerState = new LingerOption(true, 0);
                        }
                    }
                }
                catch (SocketException)
                {
                    // No retry came before the listener stopped.
                }
            });
            server.Start();

            RenderingParameters p = new RenderingParameters();
            p.ServerPort = ((IPEndPoint)l.LocalEndpoint).Port;
            p.RetryFailedRequests = true;
            p.TemplateStream = new MemoryStream(Encoding.UTF8.GetBytes(Files.Template));
            // Render is expected to fail with SocketException once the retry has also been reset.
            Assert.ThrowsAny<SocketException>(() => new Engine().Render(new MemoryStream(Encoding.UTF8.GetBytes(Files.Data)), new MemoryStream(), p));
            // Waits up to 10 s for the server thread, so its two Adds are done before requests is
            // counted.
            server.Join(10000);
            l.Stop();
            // Two requests mean a first try and one retry; equal bytes mean the template went out
            // again in full.
            Assert.Equal(2, requests.Count);
            Assert.Equal(requests[0], requests[1]);
        }

        [Fact]
        public void FixedWidthStringsCountBytes()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                client.Connect((IPEndPoint)l.LocalEndpoint);
                // sendString is private and found by reflection; its third argument is the field
                // width, 32 here.
                MethodInfo send = typeof(Engine).GetMethod("sendString", BindingFlags.NonPublic | BindingFlags.Instance);
                // 20 characters, 40 bytes in UTF-8.
                Exception e = Assert.Throws<TargetInvocationException>(() => send.Invoke(new Engine(), new object[] { client, new string('\u00e9', 20), 32 }));
                // Invoke wraps what sendString throws in TargetInvocationException, so the message
                // comes from InnerException; 20 characters would fit in 32, so the error shows the
                // width is checked against the 40 encoded bytes.
                Assert.Equal("Internal error.", e.InnerException.Message);
            }
            l.Stop();
        }

        [Fact]
        public void TranslationsAreEscaped()
        {
            // getLanguageXml is private and static, so Invoke gets null as its target.
            MethodInfo read = typeof(Transform).GetMethod("getLanguageXml", BindingFlags.NonPublic | BindingFlags.Static);
            string xml = (string)read.Invoke(null, new object[] { new MemoryStream(Encoding.UTF8.GetBytes("# note\ntitle - Title =Tom & \"Jerry\" <3\n")) });
            XmlDocument doc = new XmlDocument();
            // The result is a fragment and gets one root element; LoadXml throws unless the &, the
            // quotes and the < in the text were escaped.
            doc.LoadXml("<l>" + xml + "</l>");
            // The # line must add no node, since the first child is expected to be the title
            // entry, and its value attribute must round-trip to the raw text.
            Assert.Equal("Tom & \"Jerry\" <3", doc.DocumentElement.FirstChild.Attributes["value"].Value);
        }

        [Theory]
        [InlineData("<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\">", Engine.InputFormat.XSLFO)]
        [InlineData("<svg xmlns=\"http://www.w3.org/2000/svg\">", Engine.InputFormat.SVG)]
        [InlineData("<?mso-application progid=\"Word.Document\"?><x/>", Engine.InputFormat.WordML)]
        [InlineData("<w:wordDocument xmlns:w=\"http://schemas.microsoft.com/office/word/2003/wordml\">", Engine.InputFormat.WordML)]
        [InlineData("<root><svg/></root>", Engine.InputFormat.XML)]
        public void InputFormatDetection(string chunk, Engine.InputFormat expected)
        {
            // detectInputFormat takes the start of the document as a string; in the last row an
            // svg element below another root still gives XML, so a nested svg doesn't count.
            MethodInfo detect = typeof(Engine).GetMethod("detectInputFormat", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(expected, detect.Invoke(new Engine(), new object[] { chunk }));
        }

        [Fact]
        public void ChecksBeforeConnecting()
        {
            // Returns the message of whatever exception Render throws; no server is started here,
            // so each message has to come from the parameter checks.
            Func<RenderingParameters, string> render = p =>
                Assert.ThrowsAny<Exception>(() => new Engine().Render(new MemoryStream(Encoding.UTF8.GetBytes(Files.Data)), new MemoryStream(), p)).Message;

            RenderingParameters parameters = new RenderingParameters();
            // Default parameters carry neither a server template nor a template stream.
            Assert.Equal("When InputFormat is XML you must specify ServerTemplateID or TemplateStream.", render(parameters));
            parameters.ServerTemplateID = "items.xsl";
            parameters.TemplateStream = new MemoryStream();
            Assert.Equal("Both ServerTemplateID and Template are specified. Only one of them must be specified.", render(parameters));
            // With only ServerTemplateID left, the template checks pass, and the zero zoom is the
            // next failure reported.
            parameters.TemplateStream = null;
            parameters.ZoomFactor = 0;
            Assert.Equal("The zoom factor has to be greater than 0.", render(parameters));
        }
    }
}
