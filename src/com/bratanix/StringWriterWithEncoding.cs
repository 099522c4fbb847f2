/*
 * StringWriter reporting a caller-supplied Encoding instead of the default UTF-16.
 */
using System.Text;

namespace com.bratanix
{
    public sealed class StringWriterWithEncoding : System.IO.StringWriter
    {
        public StringWriterWithEncoding(Encoding encoding) => Encoding = encoding;
        public override Encoding Encoding { get; }
    }
}
