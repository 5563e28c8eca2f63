using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Galvavio.Ultrascale;
using Xunit;

namespace Galvavio.Tests
{
    // Rules of the library that the rendering jobs rest on.
    public class EngineRulesTests
    {
        // Feeds the given server messages (ints, byte arrays, strings as UTF-16) to a Receiver
        // and returns what it wrote; error is its ReceiveError.
        static string Receive(out Exception error, params object[] messages)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                client.Connect((IPEndPoint)l.LocalEndpoint);
                using (Socket server = l.AcceptSocket())
                {
                    List<byte> bytes = new List<byte>();
                    foreach (object m in messages)
                    {
                        bytes.AddRange(m is int ? BitConverter.GetBytes((int)m) : m is string ? Encoding.Unicode.GetBytes((string)m) : (byte[])m);
                    }
                    server.Send(bytes.ToArray());
                    MemoryStream output = new MemoryStream();
                    Receiver r = new Receiver(client, output);
                    r.ReceiveData();
                    error = r.ReceiveError;
                    l.Stop();
                    return Encoding.ASCII.GetString(output.ToArray());
                }
            }
        }

        static object[] Data(string text)
        {
            return new object[] { (int)SocketMessageId.SMID_Data, text.Length, Encoding.ASCII.GetBytes(text) };
        }

        static object[] Seek(int offset, int origin)
        {
            return new object[] { (int)SocketMessageId.SMID_Seek, offset, origin };
        }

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
            string o = Receive(out error, Join(Data("abcdef"), Seek(-4, 1), Data("XY"), Seek(0, 2), Data("!"), Seek(1, 0), Data("B"),
                new object[] { (int)SocketMessageId.SMID_DataEnd }));
            Assert.Null(error);
            Assert.Equal("aBXYef!", o);

            Receive(out error, Join(Data("ab"), Seek(0, 3)));
            Assert.IsType<InvalidOperationException>(error);
        }

        [Fact]
        public void ReceiverSkipsNopAndReportsServerErrors()
        {
            Exception error;
            string o = Receive(out error, Join(new object[] { (int)SocketMessageId.SMID_NOP, 4, "ping" }, Data("z"),
                new object[] { (int)SocketMessageId.SMID_DataEnd }));
            Assert.Null(error);
            Assert.Equal("z", o);

            Receive(out error, (int)SocketMessageId.SMID_ErrorOccured, 5, "boom!");
            Assert.Equal("Server exception occurred: boom!", error.Message);
        }

        [Theory]
        [InlineData("<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\">", Engine.InputFormat.XSLFO)]
        [InlineData("<svg xmlns=\"http://www.w3.org/2000/svg\">", Engine.InputFormat.SVG)]
        [InlineData("<?mso-application progid=\"Word.Document\"?><x/>", Engine.InputFormat.WordML)]
        [InlineData("<w:wordDocument xmlns:w=\"http://schemas.microsoft.com/office/word/2003/wordml\">", Engine.InputFormat.WordML)]
        [InlineData("<root><svg/></root>", Engine.InputFormat.XML)]
        public void InputFormatDetection(string chunk, Engine.InputFormat expected)
        {
            MethodInfo detect = typeof(Engine).GetMethod("detectInputFormat", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(expected, detect.Invoke(new Engine(), new object[] { chunk }));
        }

        [Fact]
        public void ChecksBeforeConnecting()
        {
            Func<RenderingParameters, string> render = p =>
                Assert.ThrowsAny<Exception>(() => new Engine().Render(new MemoryStream(Encoding.UTF8.GetBytes(Files.Data)), new MemoryStream(), p)).Message;

            RenderingParameters parameters = new RenderingParameters();
            Assert.Equal("When InputFormat is XML you must specify ServerTemplateID or TemplateStream.", render(parameters));
            parameters.ServerTemplateID = "items.xsl";
            parameters.TemplateStream = new MemoryStream();
            Assert.Equal("Both ServerTemplateID and Template are specified. Only one of them must be specified.", render(parameters));
            parameters.TemplateStream = null;
            parameters.ZoomFactor = 0;
            Assert.Equal("The zoom factor has to be greater than 0.", render(parameters));
        }
    }
}
