/*
 * Reads a load file of input/output file pairs, turns each pair into a rendering job, and runs
 * each job on its own thread through the Engine, keeping at most a chosen number of jobs running
 * at once. Main reads the command-line options and times the whole run. processFile parses the
 * load file and starts the jobs one by one. The limit is kept through availableCount, a counter
 * that processFile and every job share under a lock on the Program instance.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using Galvavio.Ultrascale;


namespace ULoad.NET
{
	class Program
	{
		/// <summary>
		/// Free thread slots. processFile takes one before starting a job, and each job gives it
		/// back when it ends.
		/// </summary>
		internal int availableCount = 0;

		/// <summary>
		/// One input/output pair plus the server settings. ordinal is the job's 1-based place in
		/// the load file and only labels console output.
		/// </summary>
		class RenderingOperation
		{
			private Program program;
			public int serverPort;
			public int ordinal;
			public string remoteServer;
			public string inputFile;
			public string outputFile;

			public RenderingOperation(string inputFile, string outputFile, 
				string remoteServer, int serverPort, int ordinal, Program p)
			{
				this.inputFile = inputFile;
				this.outputFile = outputFile;
				this.remoteServer = remoteServer;
				this.serverPort = serverPort;
				this.ordinal = ordinal;
				this.program = p;
			}

			/// <summary>
			/// An exception, including an unknown output extension, is printed and swallowed, so
			/// one failed job leaves the others running.
			/// </summary>
			public void run()
			{
				Stream inputStream = null;
				Stream outputStream = null;

				try
				{
					Console.Out.WriteLine("Thread {0:D03} - Started to process '{1}' => '{2}'",
						ordinal, inputFile, outputFile);

					inputStream = new FileStream(inputFile, FileMode.Open,
						FileAccess.Read, FileShare.Read, 1024, false);
					outputStream = new FileStream(outputFile, FileMode.Create,
						FileAccess.Write, FileShare.None, 1024, false);

					Engine engine = new Engine();
					RenderingParameters rp = new RenderingParameters();

					// The extension checks are case-sensitive, and any input extension not listed
					// falls back to XML, e.g. "a.FO" or "a.txt".
					if(inputFile.EndsWith(".fo"))
						rp.InputFormat = Engine.InputFormat.XML;
					else if(inputFile.EndsWith(".svg"))
						rp.InputFormat = Engine.InputFormat.SVG;
					else if(inputFile.EndsWith(".docx"))
						rp.InputFormat = Engine.InputFormat.DocX;
					else if(inputFile.EndsWith(".pdf"))
						rp.InputFormat = Engine.InputFormat.PDF;
					else
						rp.InputFormat = Engine.InputFormat.XML;

					if(outputFile.EndsWith(".pdf"))
						rp.OutputFormat = Engine.OutputFormat.PDF;
					else if(outputFile.EndsWith(".afp"))
						rp.OutputFormat = Engine.OutputFormat.AFP;
					else if(outputFile.EndsWith(".ps"))
						rp.OutputFormat = Engine.OutputFormat.POSTSCRIPT;
					else if(outputFile.EndsWith(".xml"))
						rp.OutputFormat = Engine.OutputFormat.WordML;
					else if(outputFile.EndsWith(".xap"))
						rp.OutputFormat = Engine.OutputFormat.Silverlight;
					else if(outputFile.EndsWith(".xps"))
						rp.OutputFormat = Engine.OutputFormat.XPS;
					else
						throw new Exception("Unrecognized output file extension.");

					rp.BaseUrl = Path.GetDirectoryName(inputFile);
					rp.ServerPort = serverPort;
					rp.Server = remoteServer;
					
					rp.InputBytesID = inputFile;
					rp.OutputBytesID = outputFile;

					DateTime t1 = DateTime.Now;
					engine.Render(inputStream, outputStream, rp);
					DateTime t2 = DateTime.Now;
					
					TimeSpan elapsed = t2 - t1;
					Console.Out.WriteLine("Thread {0:D03} - Finished, took {1:F03} sec",
						ordinal, elapsed.TotalSeconds);
				}
				catch (Exception e)
				{
					Console.Out.WriteLine("Thread {0:D03} - Exception occured: {1}",
						ordinal, e.Message);
				}
				finally
				{
					// These steps must run even on failure. Without the increment the slot is
					// never returned, and processFile's wait loops never end.
					if(inputStream != null) inputStream.Close();
					if(outputStream != null) outputStream.Close();

					lock(program) {
						program.availableCount ++;
					}
				}
			}
		}


		/// <summary>
		/// A line holds an input name then an output name, each quoted or ending at the first
		/// space, tab or apostrophe. Both are resolved against the load file's folder, e.g. `in.fo
		/// "my out.pdf"` in /t/load.txt gives /t/in.fo and /t/my out.pdf. A malformed line stops
		/// parsing and returns the jobs read so far.
		/// </summary>
		private ArrayList parseLoadFile(string loadFile, string remoteServer, int serverPort)
		{
			ArrayList loadArray = new ArrayList();
			string loadDir = Path.GetDirectoryName(loadFile);

			using(StreamReader reader = new StreamReader(loadFile))
			{
				while(reader.Peek() >= 0)
				{
					string line = reader.ReadLine().Trim();

					if(line.Length == 0 || line.StartsWith("#"))
						continue;
					
					string inputFile, outputFile;
					int pos;

					if(line[0] == '"')
					{
						pos = line.IndexOf('"', 1);

						if(pos == -1)
						{
							return loadArray;
						}

						inputFile = line.Substring(1, pos-1).Trim();
					}
					else
					{
						// The search starts at 1 because the trimmed line cannot begin with a
						// separator.
						pos = line.IndexOfAny(" \t'".ToCharArray(), 1);

						// A line with no output name ends parsing, as an unterminated quote does.
						if(pos == -1)
							return loadArray;

						inputFile = line.Substring(0, pos).Trim();
					}
					
					line = line.Substring(pos+1).Trim();

					if(line.Length == 0)
						return loadArray;

					if(line[0] == '"')
					{
						pos = line.IndexOf('"', 1);

						if(pos == -1)
							return loadArray;

						outputFile = line.Substring(1, pos-1).Trim();
					}
					else
					{
						pos = line.IndexOfAny(" \t'".ToCharArray(), 1);

						// The output name may run to the end of the line, and any text after it is
						// ignored.
						if(pos == -1)
							pos = line.Length;

						outputFile = line.Substring(0, pos).Trim();
					}

					inputFile = Path.Combine(loadDir, inputFile);
					inputFile = Path.GetFullPath(inputFile);

					outputFile = Path.Combine(loadDir, outputFile);
					outputFile = Path.GetFullPath(outputFile);

					// Count+1 numbers the jobs 1, 2, 3 in file order.
					loadArray.Add(new RenderingOperation(inputFile, outputFile, 
						remoteServer, serverPort, loadArray.Count+1, this));
				}
			}

			return loadArray;
		}


		/// <summary>
		/// The argument count must be 1, 3, 5 or 7: the load file plus up to three option/value
		/// pairs. An unknown option is skipped with its value, and a repeated option keeps its last
		/// value.
		/// </summary>
		static void Main(string[] args)
		{
			if(args.Length != 1 &&
				args.Length != 3 &&
				args.Length != 5 &&
				args.Length != 7)
			{
				Console.Error.WriteLine(
					"Usage: ULoad.NET.exe load_test_file [-r remote_server] [-p port_number] [-t no_threads]");
				return;
			}

			string loadFile = args[0];

			string remoteServer = "127.0.0.1";
			int serverPort = 1099;
			int noThreads = 1;

			Console.Out.WriteLine("Default Remote Server is {0}.",
				remoteServer);
			Console.Out.WriteLine("Default TCP port is {0}.",
				serverPort);

			for(int i=1; i<args.Length; i+=2)
			{
				switch (args[i])
				{
					case "-r" :
						remoteServer = args[i+1];
						Console.Out.WriteLine("Remote Server set to {0}.",
							remoteServer);
						break;
					case "-p" :
						serverPort = int.Parse(args[i+1]);
						Console.Out.WriteLine("TCP port set to {0}.",
							serverPort);
						break;
					case "-t" :
						// A zero or negative thread count becomes 1.
						noThreads = Math.Max(1, int.Parse(args[i+1]));
						Console.Out.WriteLine("Number of threads set to {0}.",
							noThreads);
						break;
				}
			}

			DateTime t1 = DateTime.Now;
			new Program().processFile(loadFile, remoteServer, serverPort, noThreads);
			DateTime t2 = DateTime.Now;

			TimeSpan elapsed = t2 - t1;
			Console.WriteLine("Took {0:0.000} seconds", elapsed.TotalSeconds);
		}

		void processFile(string loadFile, string remoteServer,
			int serverPort, int noThreads)
		{
			ArrayList loadArray = parseLoadFile(loadFile, remoteServer, serverPort);

			availableCount = noThreads;

			// With a limit of 2 and three jobs: the counter goes 2→1 and job 1 starts. It goes 1→0
			// and job 2 starts, then the loop waits for a job to finish (0→1) before job 3 takes
			// the slot again.
			foreach(RenderingOperation ro in loadArray)
			{
				lock(this) {
					availableCount --;
				}

				Thread thread = new Thread(new ThreadStart(ro.run));
				thread.Start();

				while(true)
				{
					lock(this) {
						if(availableCount > 0)
							break;
					}
					Thread.Sleep(200);
				}
			}

			// Every slot is back only when all started jobs have run their finally block, so this
			// waits for the last jobs before returning.
			while(true)
			{
				lock(this) {
					if(availableCount == noThreads)
						break;
				}
				Thread.Sleep(200);
			}
		}
	}
}
