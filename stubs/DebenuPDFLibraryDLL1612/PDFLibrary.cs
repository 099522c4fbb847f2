// STAND-IN: the Debenu PDF Library 16.12 is a commercial native DLL that no registry serves.
// This class keeps only what PDFMerge.ProcList calls and hands the PDF work to PdfPig.
// UnlockKey accepts no key and always returns 0.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DebenuPDFLibraryDLL1612
{
    public class PDFLibrary
    {
        private const double A4_WIDTH = 595, A4_HEIGHT = 842, TEXT_SIZE = 10;
        private const int ERR_FILE = 1, ERR_RANGE = 2, ERR_SAVE = 3;

        private class Text
        {
            public double X, Y;
            public string Value;
        }

        private class Page
        {
            public PdfDocument Source;      //null: κενή σελίδα
            public int Number;
            public double Width = A4_WIDTH, Height = A4_HEIGHT;
            public List<Text> Drawn = new List<Text>();

            public Page Copy() => new Page { Source = Source, Number = Number, Width = Width, Height = Height, Drawn = new List<Text>(Drawn) };
        }

        private readonly Dictionary<int, List<Page>> documents = new Dictionary<int, List<Page>>();
        private int nextId = 1, selected, page, origin, lastError;

        public PDFLibrary(string dllFileName) { }

        /// <summary>
        /// The real library returns 1 for a valid key and 0 otherwise.
        /// </summary>
        public int UnlockKey(string licenseKey) => 0;

        public int LastErrorCode() => lastError;

        public int NewDocument() => Add(new List<Page> { new Page() });

        /// <summary>
        /// This returns the new document's ID and ignores the password, while the real call returns
        /// 1 on success and leaves the ID to SelectedDocument.
        /// </summary>
        public int LoadFromFile(string fileName, string password)
        {
            try
            {
                PdfDocument pdf = PdfDocument.Open(File.ReadAllBytes(fileName));
                return Add(pdf.GetPages().Select(p => new Page { Source = pdf, Number = p.Number, Width = p.Width, Height = p.Height }).ToList());
            }
            catch
            {
                lastError = ERR_FILE;
                return 0;
            }
        }

        public int SelectedDocument() => selected;

        public void SelectDocument(int documentId) => selected = documentId;

        public void SelectPage(int pageNumber) => page = pageNumber;

        public int PageCount() => documents[selected].Count;

        /// <summary>
        /// Only origin 1 flips Y here, and every other value acts as bottom-left, whereas the real
        /// library also supports the right-hand corners.
        /// </summary>
        public void SetOrigin(int newOrigin) => origin = newOrigin;

        public void DrawText(double x, double y, string text)
        {
            Page p = documents[selected][page - 1];
            p.Drawn.Add(new Text { X = x, Y = origin == 1 ? p.Height - y : y, Value = text });
        }

        /// <summary>
        /// Options are ignored here, while the real library uses them to choose the output text
        /// format.
        /// </summary>
        public string GetPageText(int options)
        {
            Page p = documents[selected][page - 1];
            return (p.Source == null ? string.Empty : p.Source.GetPage(p.Number).Text) + string.Concat(p.Drawn.Select(t => t.Value));
        }

        public int CopyPageRanges(int sourceDocumentId, string rangeList)
        {
            string[] range = rangeList.Split('-');
            int first = int.Parse(range[0]), last = int.Parse(range[range.Length - 1]);
            if (!documents.TryGetValue(sourceDocumentId, out List<Page> source) || first < 1 || last > source.Count)
            {
                lastError = ERR_RANGE;
                return 0;
            }
            documents[selected].AddRange(source.Skip(first - 1).Take(last - first + 1).Select(p => p.Copy()));
            return 1;
        }

        public void DeletePages(int startPage, int pageCount) => documents[selected].RemoveRange(startPage - 1, pageCount);

        public int SaveToFile(string fileName)
        {
            try
            {
                var builder = new PdfDocumentBuilder();
                PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
                foreach (Page p in documents[selected])
                {
                    PdfPageBuilder pb = p.Source == null ? builder.AddPage(p.Width, p.Height) : builder.AddPage(p.Source, p.Number);
                    foreach (Text t in p.Drawn)
                        pb.AddText(t.Value, TEXT_SIZE, new PdfPoint(t.X, t.Y), font);
                }
                File.WriteAllBytes(fileName, builder.Build());
                return 1;
            }
            catch
            {
                lastError = ERR_SAVE;
                return 0;
            }
        }

        private int Add(List<Page> pages)
        {
            documents.Add(nextId, pages);
            return selected = nextId++;
        }
    }
}
