using com.bratanix;

namespace CalteRel
{
    public static class Program
    {
        private const string REGISTRY_KEY = @"Software\INCA Hellas\TaxSpooler";

        // CalteRel PDF_folder [out_folder] [host[:port]] [timeout]
        // CalteRel /PDFMERGEWORK out_folder list_file: η συγχώνευση μιας ομάδας, όπως την ξεκινά το PDFMergeFunc
        public static int Main(string[] args)
        {
            if (args.Length >= 3 && args[0] == "/PDFMERGEWORK")
            {
                using (GlobalParams settings = new GlobalParams(REGISTRY_KEY))
                {
                    settings.Load();
                    PDFMerge.ProcList(args[1], args[2], settings.KeepOutput);
                }
                return 0;
            }
            return PDFMerge.PDFMergeFunc(args, true);
        }
    }
}
