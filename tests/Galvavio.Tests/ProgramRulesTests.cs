/*
 * Checks console program rules with no server. Some tests run a program and read its console text,
 * while others reach private methods such as getOutputFileName, parseParameters and parseLoadFile
 * through the Programs helpers or reflection and check the returned value. P is the Program class
 * name used for both URender builds.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Galvavio.Ultrascale;
using Xunit;

namespace Galvavio.Tests
{
    // Rules of the console programs that need no server.
    public class ProgramRulesTests
    {
        const string R5 = "URender.NET", R6 = "URender.NET2.0", P = "URender.NET.Program";

        [Theory]
        [InlineData(R5, "a.fo", "out.xyz", "Unrecognized output file extension.")]
        [InlineData(R6, "a.fo", "out.xyz", "Unrecognized output file extension.")]
        [InlineData(R5, "a.txt", "out.pdf", "Unrecognized input file extension.")]
        [InlineData(R5, "a.eps", "out.xyz", "Unrecognized output file extension.")]
        [InlineData(R6, "a.eps", "out.pdf", "Unrecognized input file extension.")]
        [InlineData(R6, "a.fo", "out.png", "Unrecognized output file extension.")]
        public void FormatsByExtensionAreCheckedBeforeConnecting(string exe, string input, string output, string error)
        {
            // No input file is written here, so the expected error comes from the extensions
            // alone; for a.eps, R5 reports the output error with out.xyz, while R6 with a valid
            // .pdf output rejects a.eps as input.
            string o = Programs.Run(exe, P, Programs.TempDir(), input, output);
            Assert.Contains("Error: " + error, o);
        }

        [Fact]
        public void NoArgumentsPrintUsage()
        {
            Assert.Contains("Usage: urender.net.exe", Programs.Run(R5, P, Programs.TempDir()));
            Assert.Contains("Usage: ULoad.NET.exe", Programs.Run("ULoad.NET", "ULoad.NET.Program", Programs.TempDir()));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void OutputFileNaming(string exe)
        {
            string d = Programs.TempDir();
            string a = Path.Combine(d, "a.fo"), b = Path.Combine(d, "b.fo"), x = Path.Combine(d, "x.afp");
            RenderingParameters p = new RenderingParameters();
            // name calls getOutputFileName(inFile, args, p) on the chosen build; p is shared, so
            // setting MergeContextID later changes every following call.
            Func<string, string[], string> name = (inFile, args) => (string)Programs.Call(exe, P, "getOutputFileName", inFile, args, p);

            Assert.Equal(Path.Combine(d, "a.pdf"), name(a, new[] { a }));
            Assert.Equal(x, name(a, new[] { a, x }));
            // A -parameters: argument is not taken as the output name, so the default .pdf beside
            // the input is kept.
            Assert.Equal(Path.Combine(d, "a.pdf"), name(a, new[] { a, "-parameters:merge=false" }));
            // Several inputs without merge: each gets its own .pdf, the output argument is ignored.
            Assert.Equal(Path.Combine(d, "b.pdf"), name(b, new[] { a + ";" + b, x }));

            // From here merge comes from p.MergeContextID, not from the args: with or without
            // merge=true, the output is named after the first input, a.pdf, even when asked about
            // b; an explicit x still wins.
            p.MergeContextID = "m";
            Assert.Equal(Path.Combine(d, "a.pdf"), name(b, new[] { a + ";" + b }));
            Assert.Equal(Path.Combine(d, "a.pdf"), name(b, new[] { a + ";" + b, "-parameters:merge=true" }));
            Assert.Equal(x, name(b, new[] { a + ";" + b, x, "-parameters:merge=true" }));
        }

        [Theory]
        [InlineData(R5)]
        [InlineData(R6)]
        public void OptionsParsing(string exe)
        {
            // Repeated pdfpermissions and pdfconformance keys add flags, names match regardless of
            // case, PDF1.4 maps to PDF14, and bad=a=b is expected not to stop the parsing.
            RenderingParameters p = (RenderingParameters)Programs.Call(exe, P, "parseParameters",
                "-parameters:remoteserver=localhost;serverport=1234;pdfpermissions=allowcopy,AllowFillIn;pdfpermissions=allowassembly;"
                + "pdfconformance=PDF1.4;pdfconformance=pdfa_1b;pdfencryptionstrength=128;username=alice;merge=true;bad=a=b");

            Assert.Equal("localhost", p.Server);
            Assert.Equal(1234, p.ServerPort);
            Assert.Equal(Engine.PDFPermissionFlags.AllowCopy | Engine.PDFPermissionFlags.AllowFillIn | Engine.PDFPermissionFlags.AllowAssembly, p.PDFOutputPermissionFlags);
            Assert.Equal(Engine.PDFFlags.PDF14 | Engine.PDFFlags.PDFA_1B, p.PDFOutputFlags);
            Assert.Equal(128, p.PDFEncryptionStrength);
            Assert.Equal("alice", p.UserName);
            // merge=true shows up as a non-null MergeContextID.
            Assert.NotNull(p.MergeContextID);

            p = (RenderingParameters)Programs.Call(exe, P, "parseParameters", "-parameters:pdfencryptionstrength=64");
            // 64 is not taken as a strength, and the result stays 0.
            Assert.Equal(0, p.PDFEncryptionStrength);

            p = (RenderingParameters)Programs.Call(exe, P, "parseParameters", "");
            // An empty string gives the defaults: the loopback server, port 1099 and no merge.
            Assert.Equal("127.0.0.1", p.Server);
            Assert.Equal(1099, p.ServerPort);
            Assert.Null(p.MergeContextID);
        }

        [Fact]
        public void LoadFileParsing()
        {
            string d = Programs.TempDir();
            // Covers a comment line, a blank line, leading spaces with a tab separator, quoted
            // names with spaces, an absolute input path and an unterminated quote.
            string load = Files.Write(d, "load.txt",
                "# comment\n\n  a.fo\tout/a.pdf\n\"my b.fo\" \"my b.afp\"\n" + Path.Combine(d, "c.fo") + " c.ps\n\"open.fo c.pdf\nd.fo d.pdf\n");
            Type program = Programs.Type("ULoad.NET", "ULoad.NET.Program");
            // parseLoadFile is a private instance method, and CreateInstance with true allows a
            // non-public constructor; the arguments after the file are a server and a port.
            ArrayList ops = (ArrayList)program.GetMethod("parseLoadFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Activator.CreateInstance(program, true), new object[] { load, "127.0.0.1", 1099 });

            // The unterminated quote ends the parsing: d.fo is not read.
            Assert.Equal(3, ops.Count);
            string[] expected = { "a.fo", "out/a.pdf", "my b.fo", "my b.afp", "c.fo", "c.ps" };
            for (int i = 0; i < ops.Count; i++)
            {
                Type t = ops[i].GetType();
                // Relative names resolve against the load file's directory; for c.fo, the absolute
                // path in the file equals Path.Combine(d, "c.fo"), and ordinals count from 1.
                Assert.Equal(Path.Combine(d, expected[2 * i]), t.GetField("inputFile").GetValue(ops[i]));
                Assert.Equal(Path.Combine(d, expected[2 * i + 1]), t.GetField("outputFile").GetValue(ops[i]));
                Assert.Equal(i + 1, t.GetField("ordinal").GetValue(ops[i]));
            }
        }
    }
}
