/*
 * Reads localized message strings from XML into a TextResource. parse walks the document forward
 * and hands each start element with its attributes to startElement, which treats them as a flat
 * sequence: a language element whose id equals the requested one starts a new TextResource and
 * turns collection on, one with another id turns it off, and message elements with both id and
 * text are added while it is on. getTextResources then returns the result, or null if no matching
 * language element has been seen.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Resources;
using System.Windows;
using System.Xml;

namespace Galvavio.Silverlight
{
    public class TextResource
    {
        /// <summary>
        /// Maps message id to text; the Add in startElement throws ArgumentException when the same
        /// id occurs twice for one language.
        /// </summary>
        public Dictionary<string, string> textResourceText;
        public string textResourceId;

        public TextResource(string textResourceId)
        {
            textResourceText = new Dictionary<string, string>();
            this.textResourceId = textResourceId;
        }
    }

    public class languageXMLParser
    {
        private TextResource textResource;
        private bool validLanguage;

        public languageXMLParser()
        {
            
        }

        public void parse(Stream stm, string languageId)
        {
            XmlReader rdr = XmlReader.Create(stm);
            // End elements are never passed on, so closing a language element leaves collection on
            // until the next language element.
            while (rdr.EOF == false)
            {
                rdr.Read();
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    string elname = rdr.LocalName;
                    Dictionary<string, string> eldata = new Dictionary<string, string>();
                    if (rdr.HasAttributes)
                    {
                        while (rdr.MoveToNextAttribute())
                        {
                            eldata[rdr.Name] = rdr.Value;
                        }
                    }
                    
                    startElement(elname, eldata, languageId);
                }
            }
        }

        public void startElement(string elementName, Dictionary<string, string> attributes, string languageId)
        {
            switch (elementName)
            {
                case "language":
                    if (attributes.ContainsKey("id"))
                    {
                        if (languageId == attributes["id"])
                        {
                            textResource = new TextResource(languageId);
                            validLanguage = true;
                        }
                        else
                        {
                            validLanguage = false;
                        }
                    }
                    break;
                case "message":
                    if (validLanguage)
                    {
                        if (attributes.ContainsKey("id") && attributes.ContainsKey("text"))
                        {
                            textResource.textResourceText.Add(attributes["id"], attributes["text"]);
                        }
                    }
                    break;
            }
        }

        public TextResource getTextResources()
        {
            return textResource;
        }
    }
}
