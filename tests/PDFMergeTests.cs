using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace CalteRel.Tests
{
    public class PDFMergeTests : IClassFixture<TaxApi>
    {
        // ΕΑΦΔΣΣ 11, υποκατάστημα 4, σειρά 2, ddmmyy 6
        private const string KEY = "ABC1234567800010A101226";

        private readonly TaxApi tax;
        private readonly string pdfFolder, outFolder;

        public PDFMergeTests(TaxApi tax)
        {
            this.tax = tax;
            pdfFolder = Path.Combine(tax.Folder, "pdf");
            outFolder = Path.Combine(tax.Folder, "out");
            Directory.CreateDirectory(pdfFolder);
        }

        [Fact]
        public void MergesTheSignedPdfsOfASeriesAndAppendsOnTheNextRun()
        {
            // Only a and b are registered under KEY; b's third page is blank and must be dropped
            // from the output.
            string a = Signed("a.pdf", "A1"), b = Signed("b.pdf", "B1", "B2", ""), unknown = Pdf("unknown.pdf", "U1");

            Assert.Equal(0, RunCalteRel());
            string merged = Path.Combine(outFolder, KEY + ".pdf");
            // ^^^ στην πρώτη σελίδα κάθε PDF, ~~~ στην τελευταία με κείμενο, οι κενές τελευταίες σελίδες φεύγουν
            Assert.Equal(new[] { "A1^^^~~~", "B1^^^", "B2~~~" }, PageTexts(merged));
            // Signed inputs are removed once merged, while the unknown one stays in the PDF
            // folder.
            Assert.False(File.Exists(a) || File.Exists(b));
            Assert.True(File.Exists(unknown));

            Signed("c.pdf", "C1");
            Assert.Equal(0, RunCalteRel());
            // The second run appends c to the existing merged file instead of replacing it.
            Assert.Equal(new[] { "A1^^^~~~", "B1^^^", "B2~~~", "C1^^^~~~" }, PageTexts(merged));
        }

        [Fact]
        public void ScanRefusesNoFolderAndAMissingFolder()
        {
            // No arguments give -1, and a PDF folder that does not exist gives -2.
            Assert.Equal(-1, PDFMerge.PDFMergeFunc(new string[0], true));
            Assert.Equal(-2, PDFMerge.PDFMergeFunc(new[] { Path.Combine(tax.Folder, "missing") }, true));
        }

        private int RunCalteRel()
        {
            using (var process = TaxApi.Start("CalteRel.exe", $"\"{pdfFolder}\" \"{outFolder}\" {tax.Host} 5000", tax.Folder))
            {
                // Standard output is drained before waiting, so the child cannot block on a full
                // pipe; the run gets up to 60 seconds.
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        private string Signed(string name, params string[] pages)
        {
            tax.Add(name, KEY);
            return Pdf(name, pages);
        }

        // ένα PDF με μια σελίδα ανά κείμενο ("" για κενή σελίδα), γραμμένο πριν από σήμερα
        private string Pdf(string name, params string[] pages)
        {
            var builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string text in pages)
                builder.AddPage(595, 842).AddText(text, 12, new PdfPoint(50, 700), font);
            string file = Path.Combine(pdfFolder, name);
            File.WriteAllBytes(file, builder.Build());
            File.SetLastWriteTime(file, DateTime.Today.AddDays(-1));
            return file;
        }

        private static string[] PageTexts(string file)
        {
            using (PdfDocument pdf = PdfDocument.Open(file))
                return pdf.GetPages().Select(p => p.Text).ToArray();
        }
    }
}
