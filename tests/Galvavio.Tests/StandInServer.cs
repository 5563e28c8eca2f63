using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galvavio.Tests
{
    // The stand-in rendering server (stubs/UltrascaleServer), started once on a free port with
    // one user, a spool folder and a templates folder.
    public class StandInServer : IDisposable
    {
        public readonly int Port;
        public readonly string Spool = Programs.TempDir();
        public readonly string Templates = Programs.TempDir();
        private readonly Process process;

        public StandInServer()
        {
            // Port 0 lets the system pick a free port; stopping the listener frees it for the
            // server.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            File.WriteAllText(Path.Combine(Templates, "items.xsl"), Files.Template);
            process = Programs.Mono("UltrascaleServer.exe", "--port " + Port + " --user alice:secret1 --spool " + Spool + " --templates " + Templates, Spool);
            // ReadLine waits for the server's first line; if the server exits silently it returns
            // null and the assertion fails.
            Assert.StartsWith("Listening", process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandInServer> { }

    // Sample inputs.
    static class Files
    {
        public const string FO = "<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\">"
            + "<fo:page-sequence><fo:flow><fo:block>Hello first</fo:block></fo:flow></fo:page-sequence>"
            + "<fo:page-sequence><fo:flow><fo:block>Hello second</fo:block></fo:flow></fo:page-sequence></fo:root>";
        public const string Data = "<items><item>Apples</item><item>Pears</item></items>";
        public const string Template = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
            + "<xsl:template match=\"/\"><doc><xsl:for-each select=\"items/item\"><page>Item: <xsl:value-of select=\".\"/></page></xsl:for-each></doc></xsl:template></xsl:stylesheet>";

        /// <summary>
        /// Returns the full path, built from dir and name.
        /// </summary>
        public static string Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
