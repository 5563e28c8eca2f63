/*
 * Turns an XFD layout document into an XSL stylesheet by running an embedded, Blowfish-encrypted
 * stylesheet over it, and can then apply that result to an XML input to produce FO output. The
 * generating transform receives the current local and UTC date and time, the language id and
 * locale formats as parameters. It reads its translation table through document() on a fixed name,
 * which CustomUrlResolver answers from an in-memory string. ConvertXMLtoFO first copies the
 * input's prefixed namespace declarations onto the XFD root, generates the stylesheet into memory,
 * and then transforms the input with it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Collections;
using System.Reflection;
using System.Security;

namespace Galvavio.Ultrascale
{
    class CustomUrlResolver : XmlUrlResolver
    {
        private Stream xmlStream;

        /// <summary>
        /// The whole translation string is encoded as UTF-8 once, at construction.
        /// </summary>
        public CustomUrlResolver(string xml)
        {
            xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            // document() names reach the resolver as absolute URIs built against a base, so the
            // fixed name is matched as a substring; any other resource is refused with an
            // XmlException.
            if (absoluteUri.ToString().Contains(MAGIC_TRANS_NAME))
            {
                return xmlStream;
            }
            else
            {
                throw new XmlException("Resolving of external resources is not supported: " + absoluteUri);
            }
        }

        /// <summary>
        /// Must equal the name decodeFile writes into the stylesheet, otherwise the translation
        /// lookup is refused.
        /// </summary>
        static string MAGIC_TRANS_NAME = "transA6A3369F.xsl";
    }

    public class Transform
    {
        //this method constructs the necessary xsl file to be used in scenario 1 (xfd and language)
        public static void ConvertXFDtoXSL(Stream xfdStream, string languageID, Stream languageStream, Stream xslStream)
        {
            xfdStream.Seek(0, SeekOrigin.Begin);
            xslStream.Seek(0, SeekOrigin.Begin);

            XmlDocument xfdDoc = new XmlDocument();
            xfdDoc.PreserveWhitespace = true;
            // A null resolver keeps loading from fetching external DTDs or entities.
            xfdDoc.XmlResolver = null;
            xfdDoc.Load(xfdStream);
            xfd2xsl(xfdDoc, languageID, languageStream, xslStream);
        }

        //this method performs the trasformation directly on the input file, by taking into acount the
        //namespaces found in the input xml. the xml file will be transformed directly in fo
        public static void ConvertXMLtoFO(Stream xmlStream, Stream xfdStream, string languageID, Stream languageStream, Stream foStream, Dictionary<string, string> namespaces)
        {
            xmlStream.Seek(0, SeekOrigin.Begin);
            xfdStream.Seek(0, SeekOrigin.Begin);

            XmlDocument xfdDoc = new XmlDocument();
            xfdDoc.PreserveWhitespace = true;
            xfdDoc.XmlResolver = null;
            xfdDoc.Load(xfdStream);
            XmlElement rootNode = xfdDoc.DocumentElement;

            // Keys are whole attribute names such as "xmlns:a" from collectNamespaces, so
            // SetAttribute adds each declaration to the XFD root before it is turned into XSL.
            if (namespaces != null)
            {
                foreach (KeyValuePair<String, String> pair in namespaces)
                {
                    rootNode.SetAttribute(pair.Key, pair.Value);
                }
            }

            // The generated stylesheet stays in memory and is rewound so the second transform
            // reads it from the start.
            MemoryStream intermediateStream = new MemoryStream();
            xfd2xsl(xfdDoc, languageID, languageStream, intermediateStream);
            intermediateStream.Seek(0, SeekOrigin.Begin);

            transformHelper(xmlStream, foStream, intermediateStream);
        }

        //collects all the namespaces used in the xml before adding them
        public static void ConvertXMLtoFO(Stream xmlStream, Stream xfdStream, string languageID, Stream languageStream, Stream foStream)
        {
            // collectNamespaces reads xmlStream to its end; the overload it calls rewinds the
            // stream again before use.
            Dictionary<String, String> namespaces = collectNamespaces(xmlStream);
            ConvertXMLtoFO(xmlStream, xfdStream, languageID, languageStream, foStream, namespaces);
        }

        /// <summary>
        /// Reads the embedded resource, decrypts it with the key in MAGIC_KEY and returns the
        /// stylesheet as UTF-8 bytes.
        /// </summary>
        private static byte[] decodeFile()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            Stream dataStream = executingAssembly.GetManifestResourceStream(MAGIC_NAME);

            byte[] key = Encoding.ASCII.GetBytes(MAGIC_KEY);
            byte[] encData = new byte[dataStream.Length];
            byte[] decData = new byte[dataStream.Length];

            // Create the Blowfish encryption object using the BlowfishNET library
            BlowfishNET.BlowfishECB blowfish = new BlowfishNET.BlowfishECB(key, 0, key.Length);

            int i = 0, n;
            // Read may return fewer bytes than asked, so the loop continues until the buffer is
            // full or the stream ends.
            while (i < (int)dataStream.Length)
            {
                n = dataStream.Read(encData, i, (int)(dataStream.Length - i));
                if (n == 0)
                    break;

                i += n;
            }
            dataStream.Close();

            // Decrypts the whole buffer in ECB mode into a second buffer of the same length.
            blowfish.Decrypt(encData, 0, decData, 0, decData.Length);

            string xsl = Encoding.UTF8.GetString(decData);
            // Replaces the node-set call on $XFTranslation with document() on the fixed name, so
            // the translation comes from CustomUrlResolver instead of a stylesheet variable.
            xsl = xsl.Replace("msnode:node-set($XFTranslation)", "document('" + MAGIC_TRANS_NAME + "')");

            return Encoding.UTF8.GetBytes(xsl);
        }

        /// <summary>
        /// Returns the translation wrapped in a localization element, e.g.
        /// "&lt;localization&gt;&lt;locale trans-id="a" value="b"/&gt;&lt;/localization&gt;", or
        /// one holding only an empty locale when there is nothing to translate.
        /// </summary>
        private static String getTranslationXml(XmlDocument doc, string langID, Stream langStream)
        {
            string xmlStart = "<localization>";
            string xmlEnd = "</localization>";

            string noTranslationXml = xmlStart + "<locale/>" + xmlEnd;

            //extract language if necessary
            if (langID != "none" && langID.Length > 0 || langStream != null)
            {
                // Because && binds tighter than ||, a supplied stream is read even when langID is
                // "none" or empty.
                string translationXml = "";

                if (langStream == null) // read it from disk, using the path in the XFD
                {
                    //1st, find the path correspoding to the language id
                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
                    namespaceManager.AddNamespace("xfd", "http://www.galvavio.com/xfd/1.0");
                    namespaceManager.AddNamespace("fo", "http://www.w3.org/1999/XSL/Format");
                    namespaceManager.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                    namespaceManager.AddNamespace("xf", "http://www.galvavio.com/xf/1.0");

                    //under lang tag we need to extract language-file and add locales tags (see how to process)
                    XmlNodeList langNodes = doc.SelectNodes("//xfd:locale[@language-id='" + langID + "']", namespaceManager);
                    string path = "";
                    // break leaves only the attribute loop, so when several locales match, the
                    // last one carrying language-file supplies the path.
                    foreach (XmlNode node in langNodes)
                    {
                        XmlAttributeCollection atts = node.Attributes;
                        for (int i = 0; i < atts.Count; ++i)
                        {
                            XmlAttribute att = (XmlAttribute)atts.Item(i);
                            if (att.Name == "language-file")
                            {
                                path = att.Value;
                                break;
                            }
                        }
                    }

                    //if there is no language file we simply exit, but this should not happen
                    if (path == null || path == "")
                    {
                        return noTranslationXml;
                    }

                    //open the file
                    if (File.Exists(path))
                    {
                        using (FileStream stm = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            translationXml += getLanguageXml(stm);
                        }
                    }
                }
                else
                {
                    translationXml += getLanguageXml(langStream);
                }

                if (translationXml.Length == 0)
                {
                    return noTranslationXml;
                }

                return xmlStart + translationXml + xmlEnd;
            }

            return noTranslationXml;
        }

        /// <summary>
        /// Returns four slots in the order number, currency, short-date and long-date; a slot stays
        /// null when no matching locale has that attribute, and for several matches the last one
        /// wins.
        /// </summary>
        private static string[] getLanguageSpecificFormat(XmlDocument doc, string languageID)
        {
            string[] retval = new string[4];

            // The "none" check here ignores case, unlike getTranslationXml, which compares
            // exactly.
            if (languageID.ToLower().Equals("none") || languageID.Length == 0 || languageID == null)
            {
                return retval;
            }

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace("xfd", "http://www.galvavio.com/xfd/1.0");
            namespaceManager.AddNamespace("fo", "http://www.w3.org/1999/XSL/Format");
            namespaceManager.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
            namespaceManager.AddNamespace("xf", "http://www.galvavio.com/xf/1.0");

            XmlNodeList langNodes = doc.SelectNodes("//xfd:locale[@language-id='" + languageID + "']", namespaceManager);
            foreach (XmlNode node in langNodes)
            {
                XmlAttributeCollection atts = node.Attributes;
                for (int i = 0; i < atts.Count; ++i)
                {
                    XmlAttribute att = (XmlAttribute)atts.Item(i);
                    if (att.Name == "number")
                    {
                        retval[0] = att.Value;
                    }
                    else if (att.Name == "currency")
                    {
                        retval[1] = att.Value;
                    }
                    else if (att.Name == "short-date")
                    {
                        retval[2] = att.Value;
                    }
                    else if (att.Name == "long-date")
                    {
                        retval[3] = att.Value;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Builds one locale element per usable line. Lines that start with '#' after leading
        /// whitespace, or lack '-' or '=', are skipped.
        /// </summary>
        private static string getLanguageXml(Stream langStream)
        {
            string retval = "";
            StreamReader reader = new StreamReader(langStream);
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine().TrimStart();
                if (!line.StartsWith("#"))
                {
                    int pos = line.IndexOf('-');
                    if (pos != -1)
                    {
                        // The id is the trimmed text before the first '-'; the value is everything
                        // after the first '=', untrimmed, so "title - x = Hello" gives id "title"
                        // and value " Hello".
                        String transId = line.Substring(0, pos).Trim();

                        pos = line.IndexOf('=');
                        if (pos != -1)
                        {
                            String value = line.Substring(pos + 1, line.Length - pos - 1);
                            // Escaping keeps &, <, > and quotes in ids or values from breaking the
                            // generated XML.
                            retval += "<locale trans-id=\"" + SecurityElement.Escape(transId) + "\" value=\"" + SecurityElement.Escape(value) + "\"/>";
                        }
                    }
                }
            }

            return retval;
        }


        //=============== helpers ===============
        private static void transformHelper(Stream inStream, Stream outStream, Stream xsltStream)
        {
            inStream.Seek(0, SeekOrigin.Begin);
            xsltStream.Seek(0, SeekOrigin.Begin);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(inStream);

            XmlDocument xslDoc = new XmlDocument();
            xslDoc.PreserveWhitespace = true;
            xslDoc.XmlResolver = null;
            xslDoc.Load(xsltStream);

            XslTransform xslTransform = new XslTransform();
            xslTransform.Load(xslDoc);

            XmlTextWriter xmlWr = new XmlTextWriter(outStream, Encoding.UTF8);
            xslTransform.Transform(xmlDoc, null, xmlWr, new CustomUrlResolver(""));
        }

        /// <summary>
        /// xsltStream is not rewound here; xfd2xsl passes a fresh stream that starts at position 0.
        /// </summary>
        private static void transformHelper(XmlDocument xmlDoc, string languageID, Stream languageStream, Stream outStream, Stream xsltStream, bool setParams)
        {
            XmlDocument xslDoc = new XmlDocument();
            xslDoc.PreserveWhitespace = true;
            xslDoc.XmlResolver = null;
            xslDoc.Load(xsltStream);

            XslTransform xslTransform = new XslTransform();
            // The translation and the formats below are both read from the XFD being transformed,
            // using its locale elements.
            string translationFile = getTranslationXml(xmlDoc, languageID, languageStream);
            xslTransform.Load(xslDoc);

            XmlTextWriter xmlWr = new XmlTextWriter(outStream, Encoding.UTF8);

            XsltArgumentList argList = null;
            if (setParams == true)
            {
                argList = new XsltArgumentList();

                //get local date and time
                DateTime now = DateTime.Now;
                string nowYear = "" + now.Year;
                string nowMonth = "" + now.Month;
                // Each part is padded to two digits by prefixing "0" when it has one digit, so a
                // month of 3 gives "03" and dates come out as year-MM-dd.
                if (nowMonth.Length == 1) nowMonth = "0" + nowMonth;
                string nowDay = "" + now.Day;
                if (nowDay.Length == 1) nowDay = "0" + nowDay;
                string nowHours = "" + now.Hour;
                if (nowHours.Length == 1) nowHours = "0" + nowHours;
                string nowMin = "" + now.Minute;
                if (nowMin.Length == 1) nowMin = "0" + nowMin;
                string nowSec = "" + now.Second;
                if (nowSec.Length == 1) nowSec = "0" + nowSec;

                //get utc date and time
                DateTime utc = now.ToUniversalTime();
                string utcYear = "" + utc.Year;
                string utcMonth = "" + utc.Month;
                if (utcMonth.Length == 1) utcMonth = "0" + utcMonth;
                string utcDay = "" + utc.Day;
                if (utcDay.Length == 1) utcDay = "0" + utcDay;
                string utcHours = "" + utc.Hour;
                if (utcHours.Length == 1) utcHours = "0" + utcHours;
                string utcMin = "" + utc.Minute;
                if (utcMin.Length == 1) utcMin = "0" + utcMin;
                string utcSec = "" + utc.Second;
                if (utcSec.Length == 1) utcSec = "0" + utcSec;

                argList.AddParam("XFCrtLocalDate", "", nowYear + "-" + nowMonth + "-" + nowDay);
                argList.AddParam("XFCrtLocalTime", "", nowHours + ":" + nowMin + ":" + nowSec);
                argList.AddParam("XFCrtUTCDate", "", utcYear + "-" + utcMonth + "-" + utcDay);
                argList.AddParam("XFCrtUTCTime", "", utcHours + ":" + utcMin + ":" + utcSec);

                // The language id is always passed, while each format parameter below is added
                // only when its value is not blank.
                argList.AddParam("XFTranslationID", "", languageID);

                //extract language specific format
                string[] formats = getLanguageSpecificFormat(xmlDoc, languageID);
                if (formats.Length == 4)
                {
                    if (formats[0] != null && formats[0].Trim().Length > 0)
                    {
                        // Adds the kind tag unless present, e.g. "#,##0.00" becomes
                        // "number:#,##0.00"; both date formats take the same "date:" tag.
                        if (!formats[0].Trim().StartsWith("number:"))
                        {
                            formats[0] = "number:" + formats[0];
                        }
                        argList.AddParam("XFTranslationNumber", "", formats[0]);
                    }
                    if (formats[1] != null && formats[1].Trim().Length > 0)
                    {
                        if (!formats[1].Trim().StartsWith("currency:"))
                        {
                            formats[1] = "currency:" + formats[1];
                        }
                        argList.AddParam("XFTranslationCurrency", "", formats[1]);
                    }
                    if (formats[2] != null && formats[2].Trim().Length > 0)
                    {
                        if (!formats[2].Trim().StartsWith("date:"))
                        {
                            formats[2] = "date:" + formats[2];
                        }
                        argList.AddParam("XFTranslationShortDate", "", formats[2]);
                    }
                    if (formats[3] != null && formats[3].Trim().Length > 0)
                    {
                        if (!formats[3].Trim().StartsWith("date:"))
                        {
                            formats[3] = "date:" + formats[3];
                        }

                        argList.AddParam("XFTranslationLongDate", "", formats[3]);
                    }
                }
            }

            // Passing the translation to the resolver is what makes the rewritten document() call
            // inside the stylesheet return it.
            xslTransform.Transform(xmlDoc, argList, xmlWr, new CustomUrlResolver(translationFile));
        }

        private static void xfd2xsl(XmlDocument xfdDoc, string languageID, Stream languageStream, Stream xslStream)
        {
            xslStream.Seek(0, SeekOrigin.Begin);

            // The decrypted stylesheet is run over the XFD with parameters on, and its output is
            // the stylesheet written to xslStream.
            Stream inStream = new MemoryStream(decodeFile());
            transformHelper(xfdDoc, languageID, languageStream, xslStream, inStream, true);
        }

        /// <summary>
        /// Visits children before the node's own attributes, so for a prefix declared at several
        /// depths the deepest, earliest one in that order is kept. Only prefixed "xmlns:"
        /// declarations count; a default xmlns is skipped.
        /// </summary>
        private static void domWalk(XmlNode crtNode, Dictionary<String, String> namespaces)
        {
            if (crtNode.HasChildNodes)
            {
                for (int i = 0; i < crtNode.ChildNodes.Count; ++i)
                {
                    domWalk(crtNode.ChildNodes[i], namespaces);
                }
            }

            XmlAttributeCollection atts = crtNode.Attributes;
            // Text and other non-element nodes have no attribute collection.
            if (atts == null)
            {
                return;
            }

            IEnumerator it = atts.GetEnumerator();
            while (it.MoveNext())
            {
                XmlAttribute attr = (XmlAttribute)it.Current;
                if (attr.Name.StartsWith("xmlns:") && !namespaces.ContainsKey(attr.Name))
                {
                    namespaces.Add(attr.Name, attr.Value);
                }
            }
        }

        private static Dictionary<String, String> collectNamespaces(Stream xmlStream)
        {
            xmlStream.Seek(0, SeekOrigin.Begin);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlStream);

            Dictionary<String, String> namespaces = new Dictionary<string, string>();

            domWalk(xmlDoc.DocumentElement, namespaces);

            return namespaces;
        }

        //=====vars ======
        static string MAGIC_KEY = "<blowfish-resource-key>";
        /// <summary>
        /// Name of the encrypted stylesheet embedded as a manifest resource.
        /// </summary>
        static string MAGIC_NAME = "Galvavio.Ultrascale.NET.res.XFD2XSLUltrascale.enc";
        /// <summary>
        /// Must match the copy in CustomUrlResolver, which answers only this name.
        /// </summary>
        static string MAGIC_TRANS_NAME = "transA6A3369F.xsl";
    }
}
