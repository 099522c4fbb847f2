/*
 * Exercises GlobalParams against a per-test registry subkey under HKEY_CURRENT_USER and a per-test
 * temp folder, and removes both in Dispose. Two settings objects are compared by the full text of
 * their exported XML, so any value lost in a Save/Load or Export/Import round trip shows up as a
 * difference. Other tests cover the ids kept in the shared ID.dat file, cloning, error-text
 * wrapping and wording normalisation.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Xml.Linq;
using com.bratanix;
using Microsoft.Win32;
using Xunit;

namespace CalteRel.Tests
{
    public class GlobalParamsTests : IDisposable
    {
        private const string TEST_KEY = @"Software\CalteRel.Tests";

        /// <summary>
        /// A fresh GUID for each test instance keeps tests from reading each other's values,
        /// because xUnit builds one instance per test.
        /// </summary>
        private readonly string key = TEST_KEY + "\\" + Guid.NewGuid().ToString("N");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CalteRel.Tests." + Guid.NewGuid().ToString("N"));

        public GlobalParamsTests() => Directory.CreateDirectory(folder);

        public void Dispose()
        {
            // Deleting the whole parent key also removes the "imported" subkey that one test
            // writes; false means no error if the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(TEST_KEY, false);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SaveThenLoadGivesBackEveryValueAndTheNextRequestId()
        {
            GlobalParams saved = Changed(key);
            saved.Save();

            // These are two separate loads of the same key. The asserts below show that each Load
            // hands out the next request id, while the station id stays the same and nonzero.
            var first = new GlobalParams(key);
            first.Load();
            var second = new GlobalParams(key);
            second.Load();

            Assert.Equal(Exported(saved), Exported(first));
            Assert.NotEqual(0, first.StationId);
            Assert.Equal(first.StationId, second.StationId);
            Assert.Equal(first.RequestId + 1, second.RequestId);
        }

        [Fact]
        public void ExportThenImportGivesBackEveryValueAndTheDefaultForAMissingOne()
        {
            GlobalParams exported = Changed(key);
            string file = Path.Combine(folder, "params.xml");
            Assert.True(exported.Export(file));

            var imported = new GlobalParams(key + @"\imported");
            Assert.True(imported.Import(file));

            Assert.Equal(GlobalParams.InvertedEnum.Normal, imported.Inverted);
            Assert.Equal(Exported(exported), Exported(imported));

            // τιμή που λείπει: η εξ ορισμού
            XDocument xml = XDocument.Load(file);
            // The earlier import set StringId to BETA. Getting ALPHA back shows that Import resets
            // an absent element to its default instead of keeping the previous value.
            xml.Root.Element("StringId").Remove();
            xml.Save(file);
            Assert.True(imported.Import(file));
            Assert.Equal("ALPHA", imported.StringId);
        }

        [Fact]
        public void TheStationIdIsKeptWhenTheIdFileIsBusyOrWasNeverLoaded()
        {
            // station id 12345, τελευταίο αίτημα 7
            string idFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "INCA Hellas\\TaxSpooler", "ID.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(idFile));
            byte[] machine = File.Exists(idFile) ? File.ReadAllBytes(idFile) : null;
            // The first four bytes are 12345 as a little-endian int (0x3039), and the next four
            // are 7.
            File.WriteAllBytes(idFile, new byte[] { 0x39, 0x30, 0, 0, 7, 0, 0, 0 });
            try
            {
                // FileShare.None keeps ID.dat locked while Load runs. The Save that follows comes
                // from an object that never loaded, and the stored station id must survive both.
                using (File.Open(idFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    new GlobalParams(key).Load();
                new GlobalParams(key).Save();

                var reloaded = new GlobalParams(key);
                reloaded.Load();
                Assert.Equal(12345, reloaded.StationId);
            }
            finally
            {
                // Puts back the machine's own ID.dat when there was one.
                if (machine != null)
                    File.WriteAllBytes(idFile, machine);
            }
        }

        [Fact]
        public void CloneIsAnIndependentCopyWithTheSameValues()
        {
            GlobalParams original = Changed(key);
            var copy = (GlobalParams)original.Clone();

            Assert.Equal(Exported(original), Exported(copy));
            // Changing the copy leaves the original at 9600, so the two share no state for this
            // value.
            copy.SerialBaud = 19200;
            Assert.Equal(9600, original.SerialBaud);
        }

        [Fact]
        public void SplitErrorTextWrapsAt40CharactersAndCutsALongerWord()
        {
            var g = new GlobalParams(key) { ErrorText = "ΧΩΡΙΣ ΣΗΜΑΝΣΗ ΛΟΓΩ ΒΛΑΒΗΣ ΤΗΣ ΕΑΦΔΣΣ ΜΕ ΑΡΙΘΜΟ ΜΗΤΡΩΟΥ " + new string('Χ', 45) };
            // The first line breaks after "ΜΕ" at 39 characters, because adding " ΑΡΙΘΜΟ" would
            // reach 46. The 45-letter word is cut at 40, and its last 5 letters go on a line of
            // their own; every line, the last included, ends in CRLF.
            Assert.Equal("ΧΩΡΙΣ ΣΗΜΑΝΣΗ ΛΟΓΩ ΒΛΑΒΗΣ ΤΗΣ ΕΑΦΔΣΣ ΜΕ\r\nΑΡΙΘΜΟ ΜΗΤΡΩΟΥ\r\n" + new string('Χ', 40) + "\r\nΧΧΧΧΧ\r\n", g.SplitErrorText);

            g.ErrorText = "ΒΛΑΒΗ";
            Assert.Equal("ΒΛΑΒΗ\r\n", g.SplitErrorText);
        }

        [Fact]
        public void WordingsFollowTheirCaseAndWhitespaceSettings()
        {
            var g = new GlobalParams(key) { Wording = " Receipt  of sale\t", NTWording = " first line \n\n Second\tline\n" };
            // By default all whitespace is dropped and the text is uppercased. In the NT wording
            // each line is handled on its own, and blank lines disappear.
            Assert.Equal("RECEIPTOFSALE", g.ProcWording);
            Assert.Equal(new[] { "FIRSTLINE", "SECONDLINE" }, g.NTProcWording);

            g.CaseSensitive = true;
            g.NTCaseSensitive = true;
            Assert.Equal("Receiptofsale", g.ProcWording);
            Assert.Equal(new[] { "firstline", "Secondline" }, g.NTProcWording);

            g.NoWhitespace = false;
            g.NTNoWhitespace = false;
            // Keeping whitespace still trims both ends, so the leading space and trailing tab are
            // gone, but inner runs such as the double space stay.
            Assert.Equal("Receipt  of sale", g.ProcWording);
            Assert.Equal(new[] { "first line", "Second\tline" }, g.NTProcWording);
        }

        // τιμές διαφορετικές από τις εξ ορισμού σε κάθε περιοχή
        private GlobalParams Changed(string registryKey) => new GlobalParams(registryKey) {
            StringId = "BETA", Host = "taxapi.local", ErrorText = "ΒΛΑΒΗ", Timeout = 30, ModeQR = GlobalParams.ModeQrEnum.Command, Proxy = true,
            SerialPort = "COM9", SerialBaud = 9600, SerialParity = Parity.Even, SerialDataBits = 7, SerialStopBits = StopBits.Two,
            SerialHandshake = Handshake.RequestToSend, DTR = true, RTS = true,
            ChunkSize = 4096, TimeGap = 5, HorzResolution = 300, VertResolution = 400,
            PDFPrinter = "PDF", PDFFolder = Path.Combine(folder, "pdf"), PDFStorage = Path.Combine(folder, "merge"), PDFTimeout = 30, PDFTaxOnly = false,
            Wording = "Receipt", NoWhitespace = false, CaseSensitive = true,
            NTWording = "first\nsecond", NTNoWhitespace = false, NTCaseSensitive = true,
            AutoFeedPaper = 3, KeepOutput = true, AltLoad = false, Inverted = GlobalParams.InvertedEnum.Normal,
            XMLFolder = Path.Combine(folder, "xml"), XMLStorage = Path.Combine(folder, "xml", "save"), XMLDelay = 2000, XMLDays = 3,
            POSPort = "COM8", EscFile = "esc.txt"
        };

        /// <summary>
        /// Export writes the file and it is read back as text; the file stays in the test folder
        /// until Dispose.
        /// </summary>
        private string Exported(GlobalParams g)
        {
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xml");
            g.Export(file);
            return File.ReadAllText(file);
        }
    }
}
