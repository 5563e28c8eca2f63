/*
 * Reads the application manifest from the package resources and loads each assembly it names in a
 * Source attribute, apart from a fixed list of excluded file names. An XmlReader walks the
 * manifest element by element. Each Source value that is not excluded, ends in .dll and resolves
 * to a package resource is loaded through a new AssemblyPart and added to the result. The reader
 * and the manifest stream are both closed before the list of loaded assemblies is returned for
 * reflection.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Resources;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;


namespace Galvavio.Silverlight
{
	public class AppManifestParser
	{
        /// <summary>
        /// Returns an empty list when the manifest lists nothing beyond the excluded names. An
        /// entry for which GetResourceStream returns null is skipped rather than failing the whole
        /// scan.
        /// </summary>
        public static List<Assembly> Parser()
        {
            StreamResourceInfo streamInfo = Application.GetResourceStream(new Uri("AppManifest.xaml", UriKind.Relative));
            Stream stream = streamInfo.Stream;
            List<string> excludedAssemblies = new List<string>();
            // Names are matched exactly as written in the Source attribute, case included, because
            // List.Contains uses default string equality.
            excludedAssemblies.AddRange(new string[]{ "Galvavio.Silverlight.dll", "SLMitsuControls.dll", "System.Windows.Controls.dll",
                "System.Xml.Linq.dll", "System.Windows.Controls.Toolkit.dll"});

            List<Assembly> reflectionAssemblies = new List<Assembly>();
            stream.Seek(0, SeekOrigin.Begin);
            XmlReader reader = XmlReader.Create(stream);

            while (!reader.EOF)
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // MoveToAttribute puts the reader on the attribute and ReadAttributeValue on
                    // its text, so reader.Value here and on the next line is the attribute text.
                    if (reader.MoveToAttribute("Source") && reader.ReadAttributeValue() && !excludedAssemblies.Contains(reader.Value))
                    {
                        string assemblyName = reader.Value;
                        // EndsWith is case sensitive, so a Source ending in .DLL is not loaded.
                        if (assemblyName.EndsWith(".dll"))
                        {
                            StreamResourceInfo assemblyStreamInfo = Application.GetResourceStream(new Uri(assemblyName, UriKind.Relative));
                            if (assemblyStreamInfo != null)
                            {
                                AssemblyPart currentAssembly = new AssemblyPart();
                                Assembly assemly = currentAssembly.Load(assemblyStreamInfo.Stream);
                                reflectionAssemblies.Add(assemly);
                            }
                        }
                    }
                }
            }
            reader.Close();
            stream.Close();

            return reflectionAssemblies;
        }
    }
}
