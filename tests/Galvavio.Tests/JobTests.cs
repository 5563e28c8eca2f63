/*
 * Runs the console programs and the library end to end against the StandInServer shared through
 * the server collection, checking the files they write and the text they print. xUnit builds a new
 * instance for each test, so each test writes a.fo and b.fo into the directory TempDir gives it,
 * where b.fo has Bee in place of Hello. Options points every program at the fixture's port, and
 * Render runs an executable under Mono in that directory and returns its console text. Expected
 * file contents begin with output format, input format, input names and page count, followed by
 * one line per page.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Galvavio.Ultrascale;
using Xunit;

namespace Galvavio.Tests
{
    // The jobs of URender.NET, URender.NET2.0, ULoad.NET and the library, run end to end against
    // the stand-in rendering server.
    [Collection("server")]
    public class JobTests
    {
        const string R5 = "URender.NET", R6 = "URender.NET2.0";
        readonly StandInServer server;
        readonly string dir = Programs.TempDir();

        public JobTests(StandInServer server)
        {
            this.server = server;
            Files.Write(dir, "a.fo", Files.FO);
            Files.Write(dir, "b.fo", Files.FO.Replace("Hello", "Bee"));
        }

        string Options(string more)
        {
            // more is appended right after the port, so extra options must start with ';' to stay
            // separate key=value pairs.
            return "-parameters:remoteserver=127.0.0.1;serverport=" + server.Port + more;
        }

        string Render(string exe, string inputs, string output, string more)
        {
            return Programs.RunMono(exe + ".exe", dir, inputs, output, Options(more));
        }

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(dir, name));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void OneInputToExplicitOutput(string exe)
        {
            string o = Render(exe, "a.fo", "out.afp", "");
            Assert.Contains("Took", o);
            Assert.Equal("AFP XSLFO a.fo 2\nHello first\nHello second\n", Read("out.afp"));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void SeveralInputsWithoutMerge(string exe)
        {
            // With two inputs and no merge, each input goes to a .pdf beside it, and the given
            // output name is never created.
            Render(exe, "a.fo;b.fo", "ignored.afp", "");
            Assert.StartsWith("PDF XSLFO a.fo 2\n", Read("a.pdf"));
            Assert.StartsWith("PDF XSLFO b.fo 2\nBee first", Read("b.pdf"));
            Assert.False(File.Exists(Path.Combine(dir, "ignored.afp")));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void OutputsAreClosedWhenMainReturns(string exe)
        {
            // Run takes the Program class name, unlike RunMono; reading both files straight after
            // it returns checks they were complete and closed by then.
            Programs.Run(exe, "URender.NET.Program", dir, "a.fo;b.fo", "ignored.afp", Options(""));
            Assert.StartsWith("PDF XSLFO a.fo 2\n", Read("a.pdf"));
            Assert.StartsWith("PDF XSLFO b.fo 2\nBee first", Read("b.pdf"));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void MergeIntoOneFile(string exe)
        {
            // merge=true joins both inputs into the one named output; the header lists a.fo;b.fo
            // and counts 4 pages, two from each input.
            string o = Render(exe, "a.fo;b.fo", "m.ps", ";merge=true");
            Assert.Contains("Adding", o);
            Assert.Equal("POSTSCRIPT XSLFO a.fo;b.fo 4\nHello first\nHello second\nBee first\nBee second\n", Read("m.ps"));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void Login(string exe)
        {
            Render(exe, "a.fo", "in.pdf", ";username=alice;password=secret1");
            Assert.StartsWith("PDF XSLFO a.fo 2", Read("in.pdf"));

            // The wrong password comes back as a server error message, which the program prints
            // after Error:.
            string o = Render(exe, "a.fo", "out.pdf", ";username=alice;password=wrong");
            Assert.Contains("Error: Server exception occurred: Wrong password for user 'alice'.", o);
        }

        [Theory]
        [InlineData(R5, ";template=items.xsl")]
        [InlineData(R6, ";template=items.xsl")]
        [InlineData(R5, ";servertemplateid=items.xsl")]
        public void TemplateWithXmlData(string exe, string template)
        {
            // template= sends the local items.xsl, while servertemplateid= names it on the server;
            // only R5 is tried with the latter.
            Files.Write(dir, "items.xsl", Files.Template);
            Files.Write(dir, "data.xml", Files.Data);
            Render(exe, "data.xml", "d.pdf", template);
            // The header says XML because the data file, not an FO file, is the input rendered
            // through the template.
            Assert.Equal("PDF XML data.xml 2\nItem: Apples\nItem: Pears\n", Read("d.pdf"));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void PrinterName(string exe)
        {
            // With a printer name the output goes to the server's spool, named printer-outputname,
            // and no local file is written.
            Render(exe, "a.fo", "p.pdf", ";printername=lp0");
            Assert.False(File.Exists(Path.Combine(dir, "p.pdf")));
            Assert.StartsWith("PDF XSLFO a.fo 2", File.ReadAllText(Path.Combine(server.Spool, "lp0-p.pdf")));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void InputNotWellFormed(string exe)
        {
            // fo:block is never closed, so the server rejects the input and the program prints the
            // server's message.
            Files.Write(dir, "bad.fo", "<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\"><fo:block></fo:root>");
            string o = Render(exe, "bad.fo", "bad.pdf", "");
            Assert.Contains("Error: Server exception occurred: The input is not well-formed XML", o);
        }

        [Fact]
        public void LogLevelAllWritesTheLog()
        {
            // Under Mono with MONO_IOMAP=all the log goes to /usr/share/Galvavio/Log, which the
            // program creates when it is missing.
            string logDir = "/usr/share/Galvavio/Log";
            if (Directory.Exists(logDir))
            {
                // Removed first so the run must create the directory again and the log file holds
                // only this run's lines.
                Directory.Delete(logDir, true);
            }
            string log = Path.Combine(logDir, "URender.NET" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            long before = 0;

            Render(R5, "a.fo", "l.pdf", ";loglevel=all");

            Assert.StartsWith("PDF XSLFO a.fo 2", Read("l.pdf"));
            string text;
            // FileShare.ReadWrite lets the open succeed even while another handle still has the
            // file open for writing; before is 0, so the whole log is read.
            using (FileStream s = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                s.Seek(before, SeekOrigin.Begin);
                text = new StreamReader(s).ReadToEnd();
            }
            Assert.Contains("Finished the remote processing of 'a.fo'.", text);
            Assert.Contains("TRACE:", text);
        }

        [Fact]
        public void LoadTestOnTwoThreads()
        {
            // Three jobs: the second has an unknown output extension and the third uses quoted
            // names.
            Files.Write(dir, "load.txt", "a.fo a.pdf\nb.fo b.unknown\n\"b.fo\" \"b.xps\"\n");
            string o = Programs.RunMono("ULoad.NET.exe", dir, "load.txt", "-p", server.Port.ToString(), "-t", "2");

            // Labels follow each job's line in the load file, 001 to 003, even with -t 2; the
            // failing second job does not stop the third from finishing.
            Assert.Contains("Thread 002 - Exception occured: Unrecognized output file extension.", o);
            Assert.Contains("Thread 001 - Finished", o);
            Assert.Contains("Thread 003 - Finished", o);
            // The header holds the full input path because parseLoadFile combines names with the
            // load file's directory.
            Assert.StartsWith("XPS XSLFO " + Path.Combine(dir, "b.fo") + " 2", Read("b.xps"));
        }

        [Fact]
        public void LibraryRenderAndPageCount()
        {
            RenderingParameters p = new RenderingParameters();
            p.ServerPort = server.Port;
            // InputBytesID is the input name that appears in the output header.
            p.InputBytesID = "a.fo";
            MemoryStream output = new MemoryStream();
            new Engine().Render(new MemoryStream(Encoding.UTF8.GetBytes(Files.FO)), output, p);
            Assert.StartsWith("PDF XSLFO a.fo 2", Encoding.UTF8.GetString(output.ToArray()));

            // With nothing failing, turning retry on must give the same output.
            p.RetryFailedRequests = true;
            output = new MemoryStream();
            new Engine().Render(new MemoryStream(Encoding.UTF8.GetBytes(Files.FO)), output, p);
            Assert.StartsWith("PDF XSLFO a.fo 2", Encoding.UTF8.GetString(output.ToArray()));

            p = new RenderingParameters();
            p.ServerPort = server.Port;
            p.InputFormat = Engine.InputFormat.XSLFO;
            Engine engine = new Engine();
            Assert.Equal(2, engine.GetPageCount(new MemoryStream(Encoding.UTF8.GetBytes(Files.FO)), p));
            // Files.FO has two page sequences; cutting at the last one and closing fo:root leaves
            // one page.
            string onePage = Files.FO.Substring(0, Files.FO.LastIndexOf("<fo:page-sequence>")) + "</fo:root>";
            Assert.Equal(1, engine.GetPageCount(new MemoryStream(Encoding.UTF8.GetBytes(onePage)), p));

            // A failed page count request leaves the engine rendering.
            p.ServerPort = 1;
            // Nothing is expected to listen on port 1, so the count request fails.
            Assert.ThrowsAny<Exception>(() => engine.GetPageCount(new MemoryStream(Encoding.UTF8.GetBytes(onePage)), p));
            p.ServerPort = server.Port;
            output = new MemoryStream();
            engine.Render(new MemoryStream(Encoding.UTF8.GetBytes(Files.FO)), output, p);
            // The new p has no InputBytesID, so the header's ID is empty, hence the two spaces; a
            // PDF header rather than a count shows the same engine rendered.
            Assert.StartsWith("PDF XSLFO  2", Encoding.UTF8.GetString(output.ToArray()));
        }
    }
}
