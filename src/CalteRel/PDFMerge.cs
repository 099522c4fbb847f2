/*
 * Groups PDF files by a record that a tax service returns for each file name, then merges each
 * group into one output PDF. PDFMergeFunc scans the input folder and asks the service about each
 * file through CallTaxapi, which wraps cTAXCLIENT via _maicomm4. It writes each group's paths, one
 * per line, to a temporary list file and launches the current executable with /PDFMERGEWORK, the
 * output folder and that list file. It then waits on the static eventHandled flag, which
 * Process_Exited sets. ProcList reads such a list, appends the files' pages to the group's output
 * PDF with the Debenu library, saves it and deletes the inputs it merged. The standalone flag, set
 * by PDFMergeFunc, sends errors to the console or to Log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using com.bratanix;
using DebenuPDFLibraryDLL1612;

namespace CalteRel
{
    public static class PDFMerge
    {
        private const string TAXAPI_FILE = "itaxapi.dll";
        /// <summary>
        /// Windows code page 1253 (Greek), used to decode the service's reply bytes.
        /// </summary>
        private static readonly Encoding GRK = Encoding.GetEncoding(1253);
        private static bool standalone = false;
        /// <summary>
        /// Fixed wait for each child merge process; the timeout argument only applies to the
        /// service call.
        /// </summary>
        private static TimeSpan TS_20SEC = new TimeSpan(0, 0, 20);
        /// <summary>
        /// Set by Process_Exited and polled by PDFMergeFunc; being a single static flag, it tracks
        /// one child process at a time.
        /// </summary>
        private static bool eventHandled = false;
        private const int SLEEP_AMOUNT = 100;

        public static int PDFMergeFunc(string[] args, bool standalone)
        {
            PDFMerge.standalone = standalone;

            string pdf_folder = (args != null && args.Length >= 1) ? args[0] : null;
            if (pdf_folder == null)
            {
                if (standalone)
                    Console.WriteLine("Syntax: " + Environment.GetCommandLineArgs()[0] + " PDF_folder [PDF_output_folder] [Host]\r\n");
                return -1;
            }
            if (!Directory.Exists(pdf_folder))
            {
                string errMsg = "Folder \"" + pdf_folder + "\" does not exist\r\n";
                if (standalone)
                    Console.WriteLine("Error: " + errMsg);
                else Log.WriteEntry(errMsg, EventLogEntryType.Error);
                return -2;
            }
            int timeout = 0;
            // A non-numeric, zero or negative fourth argument leaves timeout at 0 or below, so
            // "abc" or "-5" both end up as 120.
            if ((args != null) && (args.Length >= 4)) Int32.TryParse(args[3], out timeout);
            if (timeout <= 0) timeout = 120;
            string host = (args != null && args.Length >= 3) ? args[2] : "127.0.0.1";

            // An empty second argument also selects the default "out" subfolder of the input
            // folder.
            string out_folder = (args != null && args.Length >= 2 && !string.IsNullOrEmpty(args[1])) ? args[1] : Path.Combine(pdf_folder, "out");
            if (!Directory.Exists(out_folder))
            {
                try
                {
                    Directory.CreateDirectory(out_folder);
                }
                catch
                {
                    string errMsg = "Could not create output folder \"" + out_folder + "\"\r\n";
                    if (standalone)
                        Console.WriteLine("Error: " + errMsg);
                    else
                        Log.WriteEntry(errMsg, EventLogEntryType.Error);
                    return -3;
                }
            }

            string[] files = Directory.GetFiles(pdf_folder, "*.pdf", SearchOption.TopDirectoryOnly);

            var data = new Dictionary<string, List<string>>();

            if (files != null && files.Length > 0)
            {
                Data d;
                foreach (string f in files)
                {
                    // On Windows a three-letter pattern such as *.pdf also matches longer
                    // extensions such as .pdfx, so this keeps only exact .pdf files, in any letter
                    // case.
                    if (Path.GetExtension(f).ToLower() != ".pdf")
                    {
                        continue;
                    }
                    // Files last written at or after local midnight today are skipped, so only
                    // files from earlier days are grouped and merged.
                    if (File.GetLastWriteTime(f) >= DateTime.Today)
                    {
                        continue;
                    }

                    // Files the service cannot describe stay in the folder untouched: any nonzero
                    // code, including -998 for a short reply and -999 for an exception.
                    if (CallTaxapi(f, host, timeout, out d) != 0 || d == null)
                        continue;

                    bool KeyExists;
                    // The padded 23-character key names both the list file and the output PDF, so
                    // files with the same record from different runs end up in the same output.
                    string dataKey = d.ToString();
                    List<string> filesPerKey = null;
                    if (KeyExists = data.ContainsKey(dataKey)) filesPerKey = data[dataKey];
                    if (filesPerKey == null) filesPerKey = new List<string>();

                    filesPerKey.Add(f);
                    if (!KeyExists) data.Add(dataKey, filesPerKey);
                }
            }

            string tempdir = Path.GetTempPath();
            string progname = Environment.GetCommandLineArgs()[0];

            foreach (KeyValuePair<string, List<string>> kvp in data)
            {
                var l = kvp.Value;
                if (l == null || l.Count == 0)
                {
                    continue;
                }
                string listfile = Path.Combine(tempdir, kvp.Key + ".lst");
                Log.InfMsg("Listfile " + listfile);

                StreamWriter streamWriter = null;
                try
                {
                    streamWriter = new StreamWriter(listfile);
                    foreach (string f in l)
                        streamWriter.WriteLine(f);
                    // Closed before the child starts so the child reads the complete list; the
                    // Close in finally only matters on the failure paths.
                    streamWriter.Close();

                    Process process = new Process();
                    process.StartInfo.FileName = progname;
                    // Both paths are quoted because the temp folder and the padded key can contain
                    // spaces.
                    process.StartInfo.Arguments = "/PDFMERGEWORK \"" + out_folder + "\" \"" + listfile + "\"";

                    process.EnableRaisingEvents = true;
                    process.Exited += new EventHandler(Process_Exited);

                    // Reset before Start; otherwise the true left by the previous group's child
                    // would end this wait at once.
                    eventHandled = false;
                    process.Start();

                    // Wait for the exit event, giving up after 20 seconds

                    DateTime t0 = DateTime.Now;
                    // Polls every 100 ms and pumps Windows messages with DoEvents. After 20
                    // seconds it detaches the handler and moves on to the next group without
                    // stopping the child, which may still be merging.
                    while (!eventHandled)
                    {
                        if ((DateTime.Now - t0) > TS_20SEC)
                        {
                            process.Exited -= new EventHandler(Process_Exited);
                            process.EnableRaisingEvents = false;
                            break;
                        }
                        System.Threading.Thread.Sleep(SLEEP_AMOUNT);
                        Application.DoEvents();
                    }
                }
                catch
                {
                    // Any exception in the block, including a failed Process.Start, is logged with
                    // this message, and the loop continues with the next key.
                    Log.WriteEntry("Could not save list file for key " + kvp.Key, EventLogEntryType.Error);
                }
                finally
                {
                    if (streamWriter != null)
                    {
                        try
                        {
                            streamWriter.Close();
                        }
                        catch { }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Raised on a thread-pool thread, since no SynchronizingObject is set; the polling loop
        /// sees the flag on its next pass.
        /// </summary>
        private static void Process_Exited(object sender, EventArgs e)
        {
            eventHandled = true;
        }

        /// <summary>
        /// Merges the files named in listfile, one path per line, into outdir under the list file's
        /// base name with a .pdf extension. If that output already exists, its pages come first, so
        /// each call appends. keepOutput is only passed on to Static.DeleteTempFile.
        /// </summary>
        internal static void ProcList(string outdir, string listfile, bool keepOutput)
        {
            var flist = new List<string>();
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(listfile);
                while (true)
                {
                    string line = streamReader.ReadLine();
                    if (line != null)
                        flist.Add(line);
                    else
                        break;
                }
                streamReader.Close();
                // An empty list ends here, before any output is created.
                if (flist.Count == 0)
                {
                    Log.WriteEntry("Empty list '" + listfile + "'");
                    return;
                }
            }
            catch
            {
                Log.WriteEntry("Could not read list '" + listfile + "'", EventLogEntryType.Error);
            }
            finally
            {
                if (streamReader != null)
                {
                    try
                    {
                        streamReader.Close();
                    }
                    catch { }
                }
            }

            var inList = new List<string>();

            // Example: the list file K.lst in the temp folder gives K.pdf in outdir.
            string outfile = Path.Combine(outdir, string.Format("{0}.pdf", Path.GetFileNameWithoutExtension(listfile)));

            PDFLibrary DebenuLib = new PDFLibrary("DebenuPDFLibraryDLL1612.dll");
            Log.InfMsg(string.Format("Debenu Unlock = {0}", DebenuLib.UnlockKey("YOUR-DEBENU-LICENSE-KEY")));

            int newid = DebenuLib.NewDocument();

            int id;
            // The previous output is loaded and copied first, so newly merged files follow its
            // pages.
            if (File.Exists(outfile))
            {
                id = LoadPdf(DebenuLib, outfile);
                CopyPages(DebenuLib, id, newid);
            }

            foreach (string f in flist)
            {
                id = LoadPdf(DebenuLib, f);
                if (id != 0)
                {
                    // Stamps ^^^ at (0, 9) on the first page of each input, using origin mode 1.
                    DebenuLib.SelectPage(1);
                    DebenuLib.SetOrigin(1);
                    DebenuLib.DrawText(0d, 9d, "^^^");
                    int npages = DebenuLib.PageCount();
                    // Walks back from the last page past pages whose text (GetPageText option 8)
                    // is empty, stopping at page 1. Example: 5 pages where pages 4 and 5 have no
                    // text leaves npages = 3, so only pages 1-3 are stamped and copied.
                    for (; ; )
                    {
                        DebenuLib.SelectPage(npages);
                        if (npages > 1)
                        {
                            string s = DebenuLib.GetPageText(8);
                            if (string.IsNullOrEmpty(s))
                                npages--;
                            else
                                break;
                        }
                        else break;
                    }
                    DebenuLib.SetOrigin(1);
                    // The page selected last, page npages, gets the ~~~ mark, so each merged input
                    // carries a start marker and an end marker.
                    DebenuLib.DrawText(570, 840, "~~~");
                    // Only inputs whose pages were copied are queued for deletion; failed ones
                    // stay in the input folder.
                    if (!CopyPages(DebenuLib, id, newid, npages))
                    {
                        string errMsg = "Failed processing \"" + f + "\"\r\n";
                        if (standalone)
                            Console.WriteLine("Error: " + errMsg);
                        else Log.WriteEntry(errMsg, EventLogEntryType.Error);
                    }
                    else inList.Add(f);
                }
                else
                {
                    string errMsg = string.Format("Failed opening \"{0}\" with error code {1}\r\n", f, DebenuLib.LastErrorCode());
                    if (standalone)
                        Console.WriteLine("Error: " + errMsg);
                    else Log.WriteEntry(errMsg, EventLogEntryType.Error);
                }
                GC.Collect();
            }

            // Reselects the merge target, since the loop may have left a loaded input selected.
            DebenuLib.SelectDocument(newid);
            // Drops the page the new document started with; the copied pages were all appended
            // after it.
            DebenuLib.DeletePages(1, 1);
            // SaveToFile returns 0 on failure. In that case inList is cleared, so no input is
            // deleted and the list file is not handed to DeleteTempFile.
            if (DebenuLib.SaveToFile(outfile) == 0)
            {
                Log.WriteEntry("Απέτυχε το σώσιμο του '" + outfile + "'", EventLogEntryType.Error);
                inList = null;
            }
            else Static.DeleteTempFile(listfile, keepOutput);
            // Inputs are deleted only after the output holding their pages has been saved; a
            // failed delete is reported and the remaining deletes continue.
            if (inList != null && inList.Count > 0)
            {
                foreach (string s in inList)
                {
                    try
                    {
                        File.Delete(s);
                    }
                    catch
                    {
                        string errMsg = "Failed deleting \"" + s + "\"\r\n";
                        if (standalone)
                            Console.WriteLine("Error: " + errMsg);
                        else Log.WriteEntry(errMsg, EventLogEntryType.Error);
                    }
                }
            }
        }


        /// <summary>
        /// Copies pages 1 to pagecount of document id into newid. With the default -1 it uses
        /// PageCount of the document selected on entry, which after LoadPdf is id. Returns false
        /// when CopyPageRanges reports 0.
        /// </summary>
        private static bool CopyPages(PDFLibrary lib, int id, int newid, int pagecount = -1)
        {
            if (pagecount < 0)
                pagecount = lib.PageCount();

            lib.SelectDocument(newid);//make sure object to copy/move/append pages to is currently selected
            return lib.CopyPageRanges(id, pagecount > 1 ? string.Format("1-{0}", pagecount) : "1") != 0;
        }

        /// <summary>
        /// Returns the loaded document's id, or 0 when LoadFromFile fails; callers treat 0 as
        /// failure.
        /// </summary>
        private static int LoadPdf(PDFLibrary lib, string file)
        {
            if (lib.LoadFromFile(file, null) != 0)
                return lib.SelectedDocument();
            else
                return 0;
        }

        /// <summary>
        /// Runs one request through cTAXCLIENT: instr is the body, stringid goes into the header
        /// and IP may include :port. Returns GetSign's code along with its outBufBytes; exceptions
        /// propagate to the caller.
        /// </summary>
        private static int _maicomm4(int stationId, int requestId, string stringid, string IP,
            string instr, int inLen, out byte[] outp, out int bufsize, int timeout, int cmd)
        {
            cTAXCLIENT client = new cTAXCLIENT()
            {
                StationID = 0,
                RequestID = 0,
                StrId = stringid,
                CompleteHost = IP,
                TimeOut = timeout,
                Command = cmd
            };
            int rc = client.GetSign(instr);
            outp = client.outBufBytes;
            bufsize = client.outBufBytes.Length;
            return rc;
        }

        /// <summary>
        /// Asks the service for the record of file s, using command 14, an empty body and the file
        /// name as string id. On code 0 the reply, decoded as code page 1253, must hold at least 23
        /// characters: characters 0-10, 11-14, 15-16 and 17-22 become the four Data fields, and any
        /// after 22 are ignored. A shorter reply gives -998 and an exception from the call gives
        /// -999; data stays null unless 0 is returned.
        /// </summary>
        private static int CallTaxapi(string s, string host, int timeout, out Data data)
        {
            // The initial 64 only shows in the log when the call throws, because _maicomm4 sets it
            // otherwise.
            int bufsize = 64;
            int rc;
            byte[] reply = null;
            string filename = null;
            data = null;
            try
            {
                filename = Path.GetFileName(s);
                Log.InfMsg(string.Format("Πριν την κλήση _maicomm4(...,{0},{1},\"QUERY_SEIRA\",...,{2},2", filename, host, timeout));
                rc = _maicomm4(0, 0, filename, host, string.Empty, 0, out reply, out bufsize, timeout, 14);
            }
            catch
            {
                rc = -999;
            }

            Log.InfMsg(string.Format("Επιστροφή _maicomm4 = {0}, bufsize={1}", rc, bufsize));
            if (rc == 0)
            {
                try
                {
                    string record = GRK.GetString(reply, 0, bufsize);
                    if (record.Length < 23)
                        throw new Exception();

                    data = new Data(record.Substring(0, 11), record.Substring(11, 4), record.Substring(15, 2), record.Substring(17, 6));
                }
                catch
                {
                    rc = -998;
                }
            }
            return rc;
        }

    }
}
