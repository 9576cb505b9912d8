/*
 * Turns HTML that a browser would accept into XML nodes. On the first call to any XmlReader
 * member, the Reader property scans all of InputStream one character at a time through an Entity
 * and builds an XmlDocument; from then on an XmlNodeReader over that document answers every
 * member. While scanning, the field current is where new content goes: start tags open elements
 * under it, end tags climb back to a matching ancestor, and cell, row, section and paragraph tags
 * close those still open. Text waits in a buffer that is flushed before each piece of markup.
 * DocType, CaseFolding, WhitespaceHandling and InputStream count only if set before that first
 * call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// How the SgmlReader folds element and attribute names
    /// </summary>
    public enum CaseFolding
    {
        None,
        /// <summary>
        /// Applied in ScanName to element and attribute names alike, so TD and td become one name.
        /// Under None, an end tag closes an element only when both are written in the same case,
        /// since ParseMarkup compares names ordinally.
        /// </summary>
        ToLower
    }

    /// <summary>
    /// Reads HTML as a browser tolerates it (tags left open, unquoted or bare attributes, HTML entities)
    /// and presents it as well-formed XML nodes
    /// </summary>
    public class SgmlReader : XmlReader
    {
        // Elements that never have an end tag when the DocType is HTML
        private static readonly string[] emptyTags = { "area", "base", "br", "col", "hr", "img", "input", "link", "meta", "param" };
        /// <summary>
        /// These groups are lowercase, and IsOneOf lowers the name it checks, so they match under
        /// any CaseFolding. ParseStartTag uses each group both as tags to close and as the boundary
        /// where closing stops.
        /// </summary>
        private static readonly string[] cellTags = { "td", "th" };
        private static readonly string[] rowTags = { "tr" };
        private static readonly string[] sectionTags = { "thead", "tbody", "tfoot" };
        private static readonly string[] paragraphTags = { "p" };
        private static readonly string[] tableTags = { "table" };

        /// <summary>
        /// Null until the first parse, then the XmlNodeReader that every XmlReader member forwards
        /// to.
        /// </summary>
        private XmlReader reader;
        private XmlDocument doc;
        /// <summary>
        /// The node that new elements and text are appended to: the document itself until a root
        /// element exists, otherwise the innermost element still open.
        /// </summary>
        private XmlNode current;
        private Entity entity;
        private StringBuilder text = new StringBuilder();

        public SgmlReader()
        {
            // With All, FlushText keeps whitespace-only runs of text as whitespace nodes; with any
            // other value they are dropped.
            this.WhitespaceHandling = WhitespaceHandling.All;
        }

        /// <summary>
        /// Used as the Entity name shown in parse errors. When it equals HTML in any case, the tags
        /// in emptyTags become void.
        /// </summary>
        public string DocType { get; set; }
        public WhitespaceHandling WhitespaceHandling { get; set; }
        public CaseFolding CaseFolding { get; set; }
        /// <summary>
        /// Read once, at the first parse; setting it later has no effect on what the reader
        /// reports.
        /// </summary>
        public TextReader InputStream { get; set; }
        public bool ResolveDtds { get; set; }

        #region Parsing

        /// <summary>
        /// Parses the whole input, on first use, into the nodes that this reader then reports
        /// </summary>
        private XmlReader Reader
        {
            get
            {
                // The parse runs once; later calls return the same reader.
                if (reader == null)
                {
                    doc = new XmlDocument();
                    current = doc;
                    entity = new Entity(DocType, InputStream);
                    char ch = entity.ReadChar();
                    // At the top of each pass, ch equals entity.Lastchar. Every branch leaves
                    // Lastchar on the first character not yet handled, and the last statement of
                    // the loop picks it up.
                    while (ch != Entity.EOF)
                    {
                        if (ch == '<')
                        {
                            ch = entity.ReadChar();
                            // Only a slash, bang, question mark or letter after '<' starts markup.
                            // Otherwise, as in "a < b", the '<' is kept as text, and the character
                            // after it, read but not yet handled, is taken by the next pass.
                            if (ch == '/' || ch == '!' || ch == '?' || char.IsLetter(ch))
                            {
                                // Pending text is appended first, so it lands under the element
                                // that was open before this tag.
                                FlushText();
                                ParseMarkup();
                            }
                            else
                            {
                                text.Append('<');
                            }
                        }
                        else
                        {
                            text.Append(ch);
                            entity.ReadChar();
                        }
                        ch = entity.Lastchar;
                    }
                    FlushText();
                    reader = new XmlNodeReader(doc);
                }
                return reader;
            }
        }

        private void ParseMarkup()
        {
            // On entry Lastchar is the character right after '<'; on return it is the first
            // character after the construct.
            char ch = entity.Lastchar;
            if (ch == '/')
            {
                entity.ReadChar();
                string name = ScanName();
                ScanTo(">", "end tag");
                // Walks up from the innermost open element to the nearest one with the same name
                // and closes it with everything opened inside it, so <a><b></a> closes both. An
                // end tag that matches no open element changes nothing.
                for (XmlNode node = current; node is XmlElement; node = node.ParentNode)
                {
                    if (node.Name == name)
                    {
                        current = node.ParentNode;
                        break;
                    }
                }
            }
            else if (ch == '!')
            {
                entity.ReadChar();
                if (entity.Lastchar == '-')
                {
                    // Comments are read past; the script needs none of them
                    ScanTo("-->", "comment");
                }
                else if (entity.Lastchar == '[')
                {
                    // ScanTo starts at the '[' already read, so a CDATA section comes back as
                    // "[CDATA[" plus its content, and Substring(7) drops those seven characters.
                    // The content is added without entity decoding, and only inside an element.
                    string cdata = ScanTo("]]>", "CDATA section");
                    if (current is XmlElement && cdata.StartsWith("[CDATA["))
                    {
                        current.AppendChild(doc.CreateTextNode(cdata.Substring(7)));
                    }
                }
                else
                {
                    // DOCTYPE and other declarations: no DTD is read
                    ScanTo(">", "declaration");
                }
            }
            else if (ch == '?')
            {
                // Covers the XML declaration too: everything up to the first '>' is dropped.
                ScanTo(">", "processing instruction");
            }
            else
            {
                ParseStartTag();
            }
        }

        private void ParseStartTag()
        {
            string name = ScanName();
            // Attributes are first gathered on an element of a separate document. This lets
            // HasAttribute find a repeated name and lets NamespaceOf read this tag's xmlns
            // declarations before the real element exists.
            XmlDocument attributes = new XmlDocument();
            XmlElement holder = attributes.CreateElement("attributes");
            bool empty = false;
            SkipWhitespace();
            while (entity.Lastchar != '>' && entity.Lastchar != Entity.EOF)
            {
                string attributeName = ScanName();
                // A '/' with no name before it makes the element self-closing only when '>'
                // follows at once; a '/' followed by anything else is skipped.
                if (attributeName.Length == 0 && entity.Lastchar == '/')
                {
                    entity.ReadChar();
                    empty = entity.Lastchar == '>';
                }
                else if (attributeName.Length == 0)
                {
                    // Not a name: skipped, as a browser does
                    entity.ReadChar();
                }
                else
                {
                    // A bare attribute such as checked takes its own name as its value, giving
                    // checked="checked", so the XML stays well formed.
                    string value = attributeName;
                    SkipWhitespace();
                    if (entity.Lastchar == '=')
                    {
                        entity.ReadChar();
                        SkipWhitespace();
                        // Entities in the value are decoded, so &amp; becomes &. An unquoted value
                        // runs to whitespace or '>', so in href=x/> the slash belongs to the
                        // value.
                        value = WebUtility.HtmlDecode(ScanValue());
                    }
                    // The first of repeated attributes wins, since XML allows a name only once per
                    // element.
                    if (!holder.HasAttribute(attributeName))
                    {
                        holder.SetAttribute(attributeName, value);
                    }
                }
                SkipWhitespace();
            }
            // The loop ended either on '>' or at the end of input; only the end of input throws,
            // with the entity's line and position.
            if (entity.Lastchar != '>')
            {
                throw new SgmlParseException("Unexpected end of input inside the start tag of " + name, entity);
            }
            entity.ReadChar();
            // current is the document again only after the root's end tag. For example, a <p>
            // after </html> becomes the last child of html, and text read before that <p> is
            // dropped by FlushText.
            if (current == doc && doc.DocumentElement != null)
            {
                // Content after the root element is kept inside it
                current = doc.DocumentElement;
            }

            // Tags that close what is still open, as in HTML
            if (IsOneOf(name, cellTags))
            {
                // For example, in <TR><TD>open<TD>/start the second TD closes the first and leaves
                // the row as current. The search stops at a row, so in a nested table the cell
                // holding the inner table stays open.
                CloseOpen(cellTags, rowTags);
            }
            else if (IsOneOf(name, rowTags))
            {
                // A row closes the open row, stopping at a thead, tbody or tfoot. In a table with
                // no section element, as in <TABLE><TR>..<TR>, the first row closes and the new
                // one goes under the table.
                CloseOpen(rowTags, sectionTags);
            }
            else if (IsOneOf(name, sectionTags))
            {
                CloseOpen(sectionTags, tableTags);
            }
            else if (IsOneOf(name, paragraphTags))
            {
                // A paragraph closes an open paragraph, but the search stops at a table cell.
                CloseOpen(paragraphTags, cellTags);
            }

            XmlElement element = doc.CreateElement(name, NamespaceOf(name, holder));
            foreach (XmlAttribute attribute in holder.Attributes)
            {
                // An attribute without a prefix gets no namespace, because XML does not apply the
                // default namespace to attributes. A prefixed one, such as xml:lang, is resolved
                // like an element name.
                XmlAttribute copy = attribute.Prefix.Length == 0 ?
                    doc.CreateAttribute(attribute.Name) : doc.CreateAttribute(attribute.Name, NamespaceOf(attribute.Name, holder));
                copy.Value = attribute.Value;
                element.Attributes.Append(copy);
            }
            current.AppendChild(element);
            // The new element stays open for content unless it was written self-closing or, with
            // DocType HTML, it is void like br or img, so text after <BR> is not put inside it.
            if (!empty && !(string.Equals(DocType, "HTML", StringComparison.OrdinalIgnoreCase) && IsOneOf(name, emptyTags)))
            {
                current = element;
            }
        }

        /// <summary>
        /// The namespace of a qualified name, from the xmlns declarations on the element or the elements around it
        /// </summary>
        private string NamespaceOf(string name, XmlElement holder)
        {
            // Only the part before the first colon is the prefix: xml:lang gives xml and looks for
            // xmlns:xml, while a name without a colon looks for xmlns.
            int colon = name.IndexOf(':');
            string prefix = colon < 0 ? "" : name.Substring(0, colon);
            string declaration = prefix.Length == 0 ? "xmlns" : "xmlns:" + prefix;
            if (holder.HasAttribute(declaration))
            {
                return holder.GetAttribute(declaration);
            }
            return current.GetNamespaceOfPrefix(prefix);
        }

        private void CloseOpen(string[] names, string[] stops)
        {
            // Walks up from current until it meets an element named in stops, or the document. The
            // first element found in names is closed with everything inside it; if none is found,
            // nothing changes.
            for (XmlNode node = current; node is XmlElement && !IsOneOf(node.Name, stops); node = node.ParentNode)
            {
                if (IsOneOf(node.Name, names))
                {
                    current = node.ParentNode;
                    return;
                }
            }
        }

        private static bool IsOneOf(string name, string[] names)
        {
            // The name is lowered before the lookup, so TD under CaseFolding None still counts as
            // a cell.
            return Array.IndexOf(names, name.ToLowerInvariant()) >= 0;
        }

        private void FlushText()
        {
            string value = text.ToString();
            text.Length = 0;
            // Text outside any element, whether before the root or after it has closed, is
            // dropped, because the document itself cannot hold text.
            if (!(current is XmlElement) || value.Length == 0)
            {
                return;
            }
            if (value.Trim().Length > 0)
            {
                // Only text with some non-whitespace is decoded; for example, caf&eacute; &#38;
                // &#x41; becomes café & A.
                current.AppendChild(doc.CreateTextNode(WebUtility.HtmlDecode(value)));
            }
            else if (WhitespaceHandling == WhitespaceHandling.All)
            {
                current.AppendChild(doc.CreateWhitespace(value));
            }
        }

        private string ScanName()
        {
            StringBuilder name = new StringBuilder();
            char ch = entity.Lastchar;
            // The first character gets no separate check, so a name may begin with a digit or '-'.
            // An empty result tells callers that Lastchar starts no name, and Lastchar is left on
            // the first character outside the name.
            while (char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == ':' || ch == '.')
            {
                name.Append(ch);
                ch = entity.ReadChar();
            }
            return CaseFolding == CaseFolding.ToLower ? name.ToString().ToLowerInvariant() : name.ToString();
        }

        private string ScanValue()
        {
            StringBuilder value = new StringBuilder();
            char quote = entity.Lastchar;
            if (quote == '"' || quote == '\'')
            {
                // Inside quotes anything goes, including '>' and the other kind of quote, until
                // the same quote comes back.
                for (char ch = entity.ReadChar(); ch != quote; ch = entity.ReadChar())
                {
                    if (ch == Entity.EOF)
                    {
                        throw new SgmlParseException("Unexpected end of input inside an attribute value", entity);
                    }
                    value.Append(ch);
                }
                entity.ReadChar();
            }
            else
            {
                // Starts from the character already read and leaves the terminator as Lastchar, so
                // a '>' still ends the tag.
                for (char ch = quote; ch != '>' && ch != Entity.EOF && !char.IsWhiteSpace(ch); ch = entity.ReadChar())
                {
                    value.Append(ch);
                }
            }
            return value.ToString();
        }

        private void SkipWhitespace()
        {
            while (char.IsWhiteSpace(entity.Lastchar))
            {
                entity.ReadChar();
            }
        }

        /// <summary>
        /// Reads up to and past the terminator, returning what came before it
        /// </summary>
        private string ScanTo(string terminator, string what)
        {
            StringBuilder value = new StringBuilder();
            // Lastchar is taken first, so the character current at the call is part of the text.
            // For example, <!-- a --> enters with '-', collects -- a --> and returns "-- a "; on
            // return Lastchar is the character after the terminator.
            while (!value.ToString().EndsWith(terminator))
            {
                if (entity.Lastchar == Entity.EOF)
                {
                    throw new SgmlParseException("Unexpected end of input inside a " + what, entity);
                }
                value.Append(entity.Lastchar);
                entity.ReadChar();
            }
            return value.ToString(0, value.Length - terminator.Length);
        }

        #endregion

        #region XmlReader Members

        /// <summary>
        /// Every member goes through Reader, so the first one called, whichever it is, triggers the
        /// whole parse.
        /// </summary>
        public override int AttributeCount { get { return Reader.AttributeCount; } }
        public override string BaseURI { get { return Reader.BaseURI; } }
        public override int Depth { get { return Reader.Depth; } }
        public override bool EOF { get { return Reader.EOF; } }
        public override bool IsEmptyElement { get { return Reader.IsEmptyElement; } }
        public override string LocalName { get { return Reader.LocalName; } }
        public override string NamespaceURI { get { return Reader.NamespaceURI; } }
        public override XmlNameTable NameTable { get { return Reader.NameTable; } }
        public override XmlNodeType NodeType { get { return Reader.NodeType; } }
        public override string Prefix { get { return Reader.Prefix; } }
        public override ReadState ReadState { get { return Reader.ReadState; } }
        public override string Value { get { return Reader.Value; } }
        public override string GetAttribute(int i) { return Reader.GetAttribute(i); }
        public override string GetAttribute(string name) { return Reader.GetAttribute(name); }
        public override string GetAttribute(string name, string namespaceURI) { return Reader.GetAttribute(name, namespaceURI); }
        public override string LookupNamespace(string prefix) { return Reader.LookupNamespace(prefix); }
        public override bool MoveToAttribute(string name) { return Reader.MoveToAttribute(name); }
        public override bool MoveToAttribute(string name, string ns) { return Reader.MoveToAttribute(name, ns); }
        public override bool MoveToElement() { return Reader.MoveToElement(); }
        public override bool MoveToFirstAttribute() { return Reader.MoveToFirstAttribute(); }
        public override bool MoveToNextAttribute() { return Reader.MoveToNextAttribute(); }
        public override bool Read() { return Reader.Read(); }
        public override bool ReadAttributeValue() { return Reader.ReadAttributeValue(); }
        public override void ResolveEntity() { Reader.ResolveEntity(); }

        #endregion
    }
}
