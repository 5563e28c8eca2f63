using System;
using System.Collections.Generic;
using System.IO;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Font of the document: &lt;fr id ff src fw="bold" fst="italic" fa emSquare/&gt; (read by
    /// SaxParser), widths from &lt;fm id cNNN="width"/&gt; go into charWidth. src is the embedded
    /// font file (TrueType or a zip of fonts) as base64; fontBytes is that file as a stream for
    /// FontSource, null when src is empty.
    /// </summary>
    public class FontResource
    {
        public string familyName;
        public bool bold;
        public bool italic;
        public double ascent;
        public double emSquare;
        public Stream fontBytes;
        public Dictionary<char, double> charWidth = new Dictionary<char, double>();

        public FontResource(string familyName, string src, bool bold, bool italic, double ascent, double emSquare)
        {
            this.familyName = familyName;
            this.bold = bold;
            this.italic = italic;
            this.ascent = ascent;
            this.emSquare = emSquare;
            if (!string.IsNullOrEmpty(src))
            {
                fontBytes = new MemoryStream(Convert.FromBase64String(src));
            }
        }
    }
}
