// Stand-in for the MatriX XMPP library (its stream parser): cuts an XMPP stream read from a socket into the stream
// header and whole top-level stanzas. The cloud stand-in (stubs/CloudServer) builds this same source.
namespace Matrix.Net
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Linq;

    internal sealed class XmppStreamReader
    {
        private const string Wrapper = "<w xmlns=\"jabber:client\" xmlns:stream=\"http://etherx.jabber.org/streams\">";
        private readonly Stream stream;
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder text = new StringBuilder();
        private int depth;
        private int start;

        public XmppStreamReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>Returns the next stanza; a stream header comes back as an empty element named stream:stream;
        /// null when the stream ends.</summary>
        public XElement Next()
        {
            var pos = 0;
            while (true)
            {
                while (pos < this.text.Length)
                {
                    if (this.text[pos] != '<')
                    {
                        pos++;
                        continue;
                    }

                    var end = this.TagEnd(pos);
                    if (end < 0)
                    {
                        break;
                    }

                    var tag = this.text.ToString(pos, end - pos + 1);
                    var next = end + 1;
                    XElement found = null;
                    if (tag.StartsWith("<?") || tag.StartsWith("<!"))
                    {
                    }
                    else if (tag.StartsWith("</"))
                    {
                        if (tag.StartsWith("</stream:stream"))
                        {
                            this.text.Clear();
                            return null;
                        }

                        this.depth--;
                        if (this.depth == 1)
                        {
                            found = Parse(this.text.ToString(this.start, next - this.start));
                        }
                    }
                    else if (tag.StartsWith("<stream:stream"))
                    {
                        this.depth = 1;
                        found = Parse(tag.Substring(0, tag.Length - 1) + "/>");
                    }
                    else
                    {
                        if (this.depth == 1)
                        {
                            this.start = pos;
                        }

                        if (tag.EndsWith("/>"))
                        {
                            if (this.depth == 1)
                            {
                                found = Parse(tag);
                            }
                        }
                        else
                        {
                            this.depth++;
                        }
                    }

                    pos = next;
                    if (found != null)
                    {
                        this.text.Remove(0, pos);
                        this.start = 0;
                        return found;
                    }
                }

                if (this.depth <= 1)
                {
                    this.text.Remove(0, pos);
                    pos = 0;
                }

                var buffer = new byte[8192];
                var read = this.stream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return null;
                }

                var chars = new char[this.decoder.GetCharCount(buffer, 0, read)];
                this.decoder.GetChars(buffer, 0, read, chars, 0);
                this.text.Append(chars);
            }
        }

        private int TagEnd(int pos)
        {
            char quote = '\0';
            for (var i = pos + 1; i < this.text.Length; i++)
            {
                var c = this.text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '>')
                {
                    return i;
                }
            }

            return -1;
        }

        private static XElement Parse(string xml)
        {
            return (XElement)XElement.Parse(Wrapper + xml + "</w>").FirstNode;
        }
    }
}
