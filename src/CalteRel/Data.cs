/*
 * Holds the four fields parsed from a tax-service reply and gives them value semantics. ToString
 * right-aligns them to widths 11, 4, 2 and 6, giving a 23-character key that groups files. Equal
 * fields always give equal strings, so hashing that string stays consistent with Equals, which
 * compares all four fields ordinally.
 */
namespace CalteRel
{
    public class Data
    {
        public string Eafdss { get; private set; }
        public string Branch { get; private set; }
        public string Series { get; private set; }
        public string Ddmmyy { get; private set; }

        public Data(string Eafdss, string Branch, string Series, string Ddmmyy)
        {
            this.Eafdss = Eafdss;
            this.Branch = Branch;
            this.Series = Series;
            this.Ddmmyy = Ddmmyy;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (this == obj)
                return true;
            Data _obj = obj as Data;
            if (_obj != null)
                return this.IsEqual(_obj);
            return false;
        }

        private bool IsEqual(Data d) => this.Eafdss == d.Eafdss && this.Branch == d.Branch && this.Series == d.Series && this.Ddmmyy == d.Ddmmyy;

        public override int GetHashCode() => this.ToString().GetHashCode();

        public override string ToString()
            => string.Format("{0,11}{1,4}{2,2}{3,6}", this.Eafdss, this.Branch, this.Series, this.Ddmmyy);
    }
}
