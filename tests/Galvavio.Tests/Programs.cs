using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Galvavio.Tests
{
    // Runs the console programs' own code: Main, or one of their private static methods.
    static class Programs
    {
        public static Type Type(string assembly, string type)
        {
            return Assembly.Load(assembly).GetType(type, true);
        }

        public static object Call(string assembly, string type, string method, params object[] args)
        {
            MethodInfo m = Type(assembly, type).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static);
            try { return m.Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        // Console output (out and error together) of Main(args), run in dir.
        public static string Run(string assembly, string type, string dir, params string[] args)
        {
            lock (typeof(Programs))
            {
                TextWriter o = Console.Out, e = Console.Error;
                string cwd = Environment.CurrentDirectory;
                StringWriter w = new StringWriter();
                Console.SetOut(w);
                Console.SetError(w);
                Environment.CurrentDirectory = dir;
                try { Call(assembly, type, "Main", new object[] { args }); }
                finally
                {
                    Console.SetOut(o);
                    Console.SetError(e);
                    Environment.CurrentDirectory = cwd;
                }
                return w.ToString();
            }
        }

        // Console output of a program of the test's folder run under Mono in dir, as a user runs it.
        public static string RunMono(string exe, string dir, params string[] args)
        {
            Process p = Mono(exe, "\"" + string.Join("\" \"", args) + "\"", dir);
            string o = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            return o;
        }

        // Starts a program of the test's folder under Mono, its output redirected.
        public static Process Mono(string exe, string args, string dir)
        {
            ProcessStartInfo i = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args);
            i.UseShellExecute = false;
            i.WorkingDirectory = dir;
            i.RedirectStandardOutput = true;
            i.RedirectStandardError = true;
            i.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(i);
        }

        public static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "galvavio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }
    }
}
