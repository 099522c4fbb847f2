using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO.Ports;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;

namespace com.bratanix
{
	/// <summary>
	/// Configurable parameters to be exported / imported
	/// </summary>
	public class GlobalParams : XDOMExportableParamsBase
	{

		#region Constants

		//Περιοχές στο Property Grid (Έλληνες για το χρήστη)
		private const string CTG_PDF = "Αρχεία PDF";
		private const string CTG_SERIAL = "Παράμετροι εκτυπωτή";
		private const string CTG_TAXSPOOLER = "Παράμετροι TaxSpooler";
		private const string CTG_WORDING = "Λεκτικό φορολογικών στοιχείων";
		private const string CTG_NONTAX_WORDING = "Λεκτικό μη φορολογικών στοιχείων";
		private const string CTG_XML = "Ανίχνευση XML αρχείων";
		private const string CTG_MISC = "Διάφορα";
		private const string CTG_POS = "Παράμετροι POS";

		//Default values
		private const string DEFAULT_WORDING = "ΑΠΟΔΕΙΞΗ ΛΙΑΝΙΚΩΝ ΣΥΝΑΛΛΑΓΩΝ";
		/// <summary>
		/// These defaults are also the DefaultValue attributes of the properties. The PropertyGrid
		/// uses those for Reset and for showing values as non-default, so a constant and its
		/// attribute must stay equal.
		/// </summary>
		private const string DEFAULT_ERRORTEXT = "ΧΩΡΙΣ ΣΗΜΑΝΣΗ ΛΟΓΩ ΒΛΑΒΗΣ ΤΗΣ ΕΑΦΔΣΣ ΜΕ ΑΡΙΘΜΟ ΜΗΤΡΩΟΥ ΧΧΧΧΧΧΧΧΧΧΧ";
		private const string DEFAULT_STRINGID = "ALPHA";
		private const string DEFAULT_HOST = "127.0.0.1";
		private const string DEFAULT_PORT = "COM3";
		private const string DEFAULT_XML_FOLDER = @"c:\abxml";
		private const string DEFAULT_XML_STORAGE = @"c:\abxml\save";
		private const string DEFAULT_PDF_FOLDER = @"c:\abpdf";
		private const string DEFAULT_PDF_STORAGE = @"c:\abpdf\merge";
		private const int DEF_HRES = 200;				//εξ ορισμού οριζόντια ανάλυση (dpi)
		private const int DEF_VRES = 200;				//εξ ορισμού κάθετη ανάλυση (dpi)
		private const int MIN_RES = 100;				//ελάχιστη ανάλυση (dpi)
		private const int DEF_XMLDELAY = 1000;			//εξ ορισμού καθυστέρηση πολλαπλών κλήσεων (msec)
		private const int DEF_XMLDAYS = 10;				//εξ ορισμού ημέρες διατήρησης αρχείου XML
		private const int DEF_CHUNK_SIZE = 2048;		//εξ ορισμού πακέτο αποστολής
		private const int DEF_TIME_GAP = 0;				//εξ ορισμού χρόνος αναμονής μεταξύ διαδοχικών overlapped αποστολών (msec)
		private const int DEF_AUTO_FEED_PAPER = 6;		//εξ ορισμού empty lines
		private const int DEF_BAUD = 115200;			//default baud
		private const int DEF_DATABITS = 8;				//default 8 data bits
		private const int DEF_TIMEOUT = 120;			//default service timeout (sec)
		private const int DEF_PDFTIMEOUT = 15;			//default PDF timeout (sec)
		private const int MIN_PDFTIMEOUT = 3;			//minimum PDF timeout (sec)
		private const bool DEF_KEEP_OUTPUT = false;		//default keep output
		private const bool DEF_ALT_LOAD = true;			//default alternative load
		private const bool DEF_PDFTAXONLY = true;		//default μόνο φορ. τμημ.
		private const bool DEF_PROXY = false;			//default taxapi proxy
		private const ModeQrEnum DEF_MODEQR = ModeQrEnum.Bitmap;	//default εκτύπωση QR (bitmap ή DJ command)
		private const InvertedEnum DEF_INVERTED = InvertedEnum.Hidden;	//default χειρισμός αντεστραμμένου κειμένου

		//Σταθερές file locking
		private const int LOCK_SIZE = 8;				//bytes προς lock
		private const int LOCK_RETRIES = 5;				//δοκιμές lock
		/// <summary>
		/// This constant is also the lower bound of XMLDelay.
		/// </summary>
		private const int LOCK_SLEEP_TIME = 100;			//χρόνος αναμονής σε msec σε χειρισμούς αρχείου

		#endregion

		#region Custom data

		private string m_PDF = string.Empty;
		/// <summary>
		/// Προσωρινή αποθήκευση του SplitErrorText
		/// </summary>
		private string m_Split = null;
		private string m_ErrorText = string.Empty;
		private readonly string m_EscFile = string.Empty;

		#endregion

		/// <summary>
		/// ESC sequences
		/// </summary>
		[Browsable(false)]
		public Dictionary<string, string> EscSequences { get; }

		#region Εξ ορισμού constructors (παρουσίαση στην ουσία)

		protected GlobalParams() : this(false, null) { }

		//Εναλλακτικό constructor, δίνεται το key στο οποίο αποθηκεύονται οι τιμές
		public GlobalParams(string key) : this(false, key) { }

		//ολοκληρωμένος constructor
		public GlobalParams(bool localmachine, string key) : base(localmachine, key)
		{
			//αρχικοποιήσεις
			StringId = DEFAULT_STRINGID;
			Host = DEFAULT_HOST;
			ErrorText = DEFAULT_ERRORTEXT;
			Timeout = DEF_TIMEOUT;			//default service timeout (sec)
			ModeQR = DEF_MODEQR;			//default εκτύπωση QR (bitmap ή DJ command)
			Proxy = DEF_PROXY;				//default taxapi proxy
			ChunkSize = DEF_CHUNK_SIZE;		//εξ ορισμού πακέτο αποστολής
			TimeGap = DEF_TIME_GAP;			//εξ ορισμού χρόνος αναμονής μεταξύ διαδοχικών overlapped αποστολών (msec)
			HorzResolution = DEF_HRES;
			VertResolution = DEF_VRES;
			XMLFolder = DEFAULT_XML_FOLDER;
			XMLStorage = DEFAULT_XML_STORAGE;
			PDFFolder = DEFAULT_PDF_FOLDER;
			PDFStorage = DEFAULT_PDF_STORAGE;
			PDFTaxOnly = DEF_PDFTAXONLY;

			//lexika
			Wording = DEFAULT_WORDING;
			// The setters of these flags rerun RefreshProcWording, so Wording has to be assigned
			// before them. Each assignment then recomputes ProcWording.
			NoWhitespace = true;
			CaseSensitive = false;
			NTWording = string.Empty;
			NTNoWhitespace = true;
			NTCaseSensitive = false;

			TimeGap = DEF_TIME_GAP;
			AutoFeedPaper = DEF_AUTO_FEED_PAPER;
			KeepOutput = DEF_KEEP_OUTPUT;
			AltLoad = DEF_ALT_LOAD;
			Inverted = DEF_INVERTED;

			//πρέπει να γίνει μετά όλα τα Defaults για να χρησιμοποιηθούν
			Serial = new SerialPort(DEFAULT_PORT, DEF_BAUD, Parity.Odd, DEF_DATABITS, StopBits.One) { Handshake = Handshake.XOnXOff, DtrEnable = false, RtsEnable = false };
			// Serial, created just above, backs all the Serial* wrapper properties. Any of them
			// used before that point, or after Dispose sets Serial to null, would dereference
			// null.
			POSSerial = new SerialPort { PortName = "COM7" };
			EscFile = string.Empty;
			EscSequences = new Dictionary<string, string>();
		}

		#endregion

		/// <summary>
		/// Πρώτη εκτέλεση
		/// </summary>
		[Browsable(false), DefaultValue(false)]
		public bool FirstTime { get; private set; }

		//Τρέχουσα σειριακή θύρα

		#region CATEGORY CTG_SERIAL

		/// <summary>
		/// Η σειριακή θύρα στην οποία είναι συνδεδεμένος ο εκτυπωτής
		/// </summary>
		[Browsable(false)]
		public SerialPort Serial { get; set; }

		/// <summary>
		/// Η σειριακή θύρα στην οποία είναι συνδεδεμένος ο εκτυπωτής
		/// </summary>
		[Category(CTG_SERIAL), DisplayName("Θύρα εκτυπωτή"), DefaultValue(DEFAULT_PORT), Description("Η σειριακή θύρα στην οποία είναι συνδεδεμένος ο εκτυπωτής"), Editor(typeof(PortNameEditor), typeof(UITypeEditor))]
		public string SerialPort
		{
			// The port name lives in the SerialPort object itself. Replacing Serial in Load or
			// Import also changes what this property returns.
			get => Serial.PortName;
			set => CheckAndReturnPort(value, Serial);
		}

		/// <summary>
		/// Ελέγχος ροής
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(Handshake.XOnXOff), DisplayName("Flow Control")]
		public Handshake SerialHandshake {
			get => Serial.Handshake;
			set => Serial.Handshake = value;
		}

		/// <summary>
		/// Ισοτιμία
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(Parity.Odd), DisplayName("Ισοτιμία")]
		public Parity SerialParity {
			get => Serial.Parity;
			set => Serial.Parity = value;
		}

		/// <summary>
		/// Stop bits
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(StopBits.One), DisplayName("Stop Bits")]
		public StopBits SerialStopBits {
			get => Serial.StopBits;
			set => Serial.StopBits = value;
		}

		/// <summary>
		/// Data Bits
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(DEF_DATABITS), DisplayName("Data Bits")]
		public int SerialDataBits {
			get => Serial.DataBits;
			set => Serial.DataBits = value;
		}

		/// <summary>
		/// Baud Rate
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(DEF_BAUD), DisplayName("Baud Rate")]
		public int SerialBaud {
			get => Serial.BaudRate;
			set => Serial.BaudRate = value;
		}

		/// <summary>
		/// DTR
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(false), DisplayName("DTR")]
		public bool DTR {
			get => Serial.DtrEnable;
			set => Serial.DtrEnable = value;
		}

		/// <summary>
		/// RTS
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(false), DisplayName("RTS")]
		public bool RTS {
			get => Serial.RtsEnable;
			set => Serial.RtsEnable = value;
		}

		/// <summary>
		/// Οριζόντια ανάλυση (dpi)
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(DEF_HRES), DisplayName("Οριζόντια ανάλυση (dpi)")]
		public int HorzResolution {
			get => m_hRes;
			// Values below MIN_RES (100 dpi) are raised to 100. This also applies to values loaded
			// or imported.
			set => m_hRes = value < MIN_RES ? MIN_RES : value;
		}
		private int m_hRes = DEF_HRES;

		/// <summary>
		/// Κάθετη ανάλυση (dpi)
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(DEF_VRES), DisplayName("Κάθετη ανάλυση (dpi)")]
		public int VertResolution {
			get => m_vRes;
			set => m_vRes = value < MIN_RES ? MIN_RES : value;
		}
		private int m_vRes = DEF_VRES;

		/// <summary>
		/// Μέγεθος πακέτου (bytes)
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(DEF_CHUNK_SIZE), DisplayName("Μέγεθος πακέτου (bytes)")]
		public int ChunkSize {
			get => m_Chunk;
			set {
				// The chunk is clamped to 64..65535. For example, 10 becomes 64 and 70000 becomes
				// 65535.
				if (value < 64)
					m_Chunk = 64;       //ελάχιστο το 64 (1 line)
				else if (value > 65535)
					m_Chunk = 65535;
				else
					m_Chunk = value;
			}
		}
		private int m_Chunk = DEF_CHUNK_SIZE;

		/// <summary>
		/// Χρόνος αναμονής μεταξύ διαδοχικών μεταδόσεων (msec)
		/// </summary>
		[Category(CTG_SERIAL), DefaultValue(DEF_TIME_GAP), DisplayName("Χρόνος μεταξύ μεταδόσεων (msec)")]
		public int TimeGap { get; set; }
        /// <summary>
        /// Escape commands file for custom printers
        /// </summary>
        [Category(CTG_SERIAL), DefaultValue(""), DisplayName("Αρχείο εντολών"), Description("Αρχείο εντολών ESC για ιδιαίτερους εκτυπωτές"), Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
        public string EscFile { get; set; }

		#endregion

		#region CATEGORY CTG_MISC
		
		/// <summary>
		/// Κενές γραμμές πριν την αυτόματη κοπή
		/// </summary>
		[Category(CTG_MISC), DefaultValue(DEF_AUTO_FEED_PAPER), DisplayName("Κενές γραμμές πριν τις αυτόματες κοπές")]
		public int AutoFeedPaper { get; set; }

		/// <summary>
		/// Διατήρηση συλλεχθέντων αποτελεσμάτων αποστολής
		/// </summary>
		[Category(CTG_MISC), DefaultValue(DEF_KEEP_OUTPUT), DisplayName("Διατήρηση προσωρινών αρχείων")]
		public bool KeepOutput { get; set; }

		/// <summary>
		/// Τρόπος εκτύπωσης QR Code: Bitmap ή ESC command
		/// </summary>
		[Category(CTG_TAXSPOOLER), DefaultValue(DEF_MODEQR), DisplayName("Τρόπος εκτύπωσης QR Codes")]
		public ModeQrEnum ModeQR { get; set; }

		/// <summary>
		/// Εναλλακτικό loading εικόνων bitmap στις καρτέλες
		/// </summary>
		[Category(CTG_MISC), DefaultValue(DEF_ALT_LOAD), DisplayName("Εναλλακτική μέθοδος φόρτωσης εικόνας")]
		public bool AltLoad { get; set; }

		/// <summary>
		/// Χειρισμός αντεστραμμένου κειμένου
		/// </summary>
		[Category(CTG_MISC), DefaultValue(DEF_INVERTED), DisplayName("Χειρισμός αντεστραμμένου κειμένου"), Description("Τρόπος αντιμετώπισης όποιου κειμένου στο πηγαίο XML είναι χαρακτηρισμένο ως Inverted. Αφορά μόνο σε μη φορολογικά στοιχεία"), Browsable(false)]
		public InvertedEnum Inverted { get; set; }
		
		#endregion

		#region CATEGORY CTG_TAXSPOOLER

		/// <summary>
		/// Station Id
		/// </summary>
		[Category(CTG_TAXSPOOLER), DisplayName("Ταυτότητα σταθμού εργασίας"), ReadOnly(true)]
		public int StationId { get; private set; }

		/// <summary>
		/// Request Id
		/// </summary>
		[Category(CTG_TAXSPOOLER), DisplayName("Ταυτότητα αιτήματος"), ReadOnly(true)]
		public int RequestId { get; private set; }

		/// <summary>
		/// Host
		/// </summary>
		[Category(CTG_TAXSPOOLER), DefaultValue(DEFAULT_HOST), DisplayName("Διεύθυνση IP ή δικτυακό όνομα")]
		public string Host { get; set; }

		/// <summary>
		/// StringId
		/// </summary>
		[Category(CTG_TAXSPOOLER), DefaultValue(DEFAULT_STRINGID), DisplayName("Αντιστοίχιση εκτυπωτή Windows/Virtual")]
		public string StringId { get; set; }

		/// <summary>
		/// Error compensation text
		/// </summary>
		[Category(CTG_TAXSPOOLER), DefaultValue(DEFAULT_ERRORTEXT), DisplayName("Κείμενο αδυναμίας λήψης υπογραφής")]
		public string ErrorText {
			get => m_ErrorText;
			set {
				if (m_ErrorText != value) {
					m_ErrorText = value;
					// Dropping the cache makes SplitErrorText rebuild from the new text on its
					// next read.
					m_Split = null;
				}
			}
		}

		/// <summary>
		/// Service Time-out
		/// </summary>
		[Category(CTG_TAXSPOOLER), DefaultValue(DEF_TIMEOUT), DisplayName("Timeout επικοινωνίας (sec)")]
		public int Timeout { get; set; }

		/// <summary>
		/// PROXY
		/// </summary>
		[Category(CTG_TAXSPOOLER), DefaultValue(DEF_PROXY), DisplayName("TaxAPI μέσω proxy")]
		public bool Proxy { get; set; }

		#endregion

		#region CATEGORY CTG_PDF

		/// <summary>
		/// Εκτυπωτής που παρίσταται ως PDF
		/// </summary>
		[Category(CTG_PDF), DefaultValue(""), DisplayName("Eκτυπωτής PDF"), Description("O εκτυπωτής που θα χρησιμοποιηθεί για την παραγωγή αρχείου PDF"), Editor(typeof(PrinterSelectionEditor), typeof(UITypeEditor))]
		public string PDFPrinter {
			get => m_PDF;
			set => CheckAndReturnPrinter(value, ref m_PDF, true);
		}

		/// <summary>
		/// PDF Path
		/// </summary>
		[Category(CTG_PDF), DefaultValue(DEFAULT_PDF_FOLDER), DisplayName("Φάκελος PDF"), Description("Ο φάκελος όπου αποθηκεύονται τα παραγόμενα PDF. Αν είναι κενός χρησιμοποιείται ο τρέχον κατάλογος."), Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		public string PDFFolder { get; set; }

		/// <summary>
		/// PDF Path
		/// </summary>
		[Category(CTG_PDF), DefaultValue(DEFAULT_PDF_STORAGE), DisplayName("Τελική θέση PDF"), Description("Ο φάκελος όπου μεταφέρονται τα παραγόμενα PDF. Αν είναι κενός δε γίνεται μεταφορά."), Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		public string PDFStorage { get; set; }

		/// <summary>
		/// Χρόνος που διατίθεται για την παραγωγή PDF
		/// </summary>
		[Category(CTG_PDF), DefaultValue(DEF_PDFTIMEOUT), DisplayName("Timeout δημιουργίας PDF (sec)"), Description("Ο χρόνος που διατίθεται για τη δημιουργία του PDF. Αν δεν έχει ολοκληρωθεί, διακόπτεται. Ελάχιστη επιτρεπόμενη αξία, 3 δευτερόλεπτα.")]
		public int PDFTimeout {
			get => m_PDFTimeout;
			// Any value below 3 seconds, including 0 or a negative number, is stored as 3.
			set => m_PDFTimeout = value < MIN_PDFTIMEOUT ? MIN_PDFTIMEOUT : value;
		}
		private int m_PDFTimeout = DEF_PDFTIMEOUT;

		/// <summary>
		/// Στο PDF τυπώνονται μόνο τα φορολογικά τμήματα
		/// </summary>
		[Category(CTG_PDF), DefaultValue(DEF_PDFTAXONLY), DisplayName("Εκτύπωση μόνο φορολογικών τμημάτων"), Description("Κάθε νόμιμη απόδειξη περιέχει ένα ή περισσότερα τμήματα που είναι ψηφιακά υπογεγραμμένα και άλλα που δεν είναι. Η παράμετρος καθορίζει αν θα τα τυπωθούν μόνο τα πρώτα.")]
		public bool PDFTaxOnly { get; set; }
		#endregion

		#region CATEGORY CTG_WORDING

		/// <summary>
		/// Λεκτικό φορολογικών στοιχείων
		/// </summary>
		[Category(CTG_WORDING), DefaultValue(DEFAULT_WORDING), DisplayName("Λεκτικό φορολογικών στοιχείων")]
		public string Wording { get => wording; set => RefreshProcWording(value); }

		private string wording = DEFAULT_WORDING;

		/// <summary>
		/// This stores the trimmed text in wording and derives procwording from it. Null, empty or
		/// all-whitespace input leaves both as string.Empty.
		/// </summary>
		private void RefreshProcWording(string value)
		{
			// procwording is cleared first, so every early exit leaves no stale match text.
			procwording = string.Empty;
			if (string.IsNullOrEmpty(value))
				wording = string.Empty;
			else {

				// Only the trimmed text is kept. For example, "  abc " is stored as "abc", and
				// with CaseSensitive false it is processed from "ABC".
				string val = value.Trim();
				wording = val;

				if (!string.IsNullOrEmpty(val)) {
					//μόνο κεφαλαία
					if (!CaseSensitive)
						val = val.ToUpper();
					//χωρίς κενά και χαρακτήρες ελέγχου
					if (NoWhitespace)
						val = Static.ClearWhitespace(val);
					procwording = val;
				}
			}
		}

		/// <summary>
		/// Preprocessed text
		/// </summary>
		[Category(CTG_WORDING), Browsable(false)]
		public string ProcWording => procwording;

		private string procwording = string.Empty;

		/// <summary>
		/// Έλεγχος χωρίς κενά
		/// </summary>
		[Category(CTG_WORDING), DefaultValue(true), DisplayName("Έλεγχος χωρίς κενά")]
		public bool NoWhitespace { get => nows; set { nows = value; RefreshProcWording(Wording); } }

		private bool nows = true;
		private bool cs = false;

		/// <summary>
		/// Ανεξαρτησία από πεζά/κεφαλαία
		/// </summary>
		[Category(CTG_WORDING), DefaultValue(false), DisplayName("Διάκριση μικρών/κεφαλαίων")]
		public bool CaseSensitive { get => cs; set { cs = value; RefreshProcWording(Wording); } }

		string _ntwording = null;
		/// <summary>
		/// Λεκτικό μη-φορολογικών αποδείξεων προς αποσύνθεση
		/// </summary>
		[Category(CTG_NONTAX_WORDING), DefaultValue(""), DisplayName("Λεκτικά προς αποκοπή"), Description("Λεκτικά προς αποκοπή από μη φορολογικά στοιχεία"), Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
		public string NTWording { get => _ntwording; set => RefreshNTProcWording(value); }
		/// <summary>
		/// This rebuilds _ntprocwording from scratch on every change of NTWording, NTNoWhitespace
		/// or NTCaseSensitive.
		/// </summary>
		private void RefreshNTProcWording(string value)
		{
			_ntprocwording.Clear();
			//ταυτόχρονο γέμισμα του _ntprocwording
			if (string.IsNullOrWhiteSpace(value))
				_ntwording = string.Empty;
			else {
				// Only '\n' is a separator. A '\r' left from "\r\n" is removed by Trim below.
				string[] proctexts = value.Split(lf, StringSplitOptions.RemoveEmptyEntries);
				StringBuilder nowhite = new StringBuilder();
				foreach (string s in proctexts) {
					string t = s.Trim();
					if (!string.IsNullOrEmpty(t)) {
						nowhite.AppendFormat("{0}\n", t);
						//μόνο κεφαλαία
						if (!NTCaseSensitive)
							t = t.ToUpper();
						//χωρίς κενά και χαρακτήρες ελέγχου
						if (NTNoWhitespace)
							t = Static.ClearWhitespace(t);
						_ntprocwording.Add(t);
					}
				}
				// The stored text is normalised to trimmed lines joined by '\n', with blank lines
				// dropped. Example: "  foo \r\n\r\nbar" is stored as "foo\nbar" and yields the
				// entries "FOO" and "BAR" before whitespace clearing.
				_ntwording = nowhite.ToString().Trim();
			}
		}
		private readonly char[] lf = new char[] { '\n' };
		/// <summary>
		/// NTProcWording exposes this same list, and it is cleared and refilled in place on every
		/// change.
		/// </summary>
		private readonly List<string> _ntprocwording = new List<string>();
		/// <summary>
		/// Preprocessed text - η ανάγνωση μόνο από IEnumerable<string>
		/// </summary>
		[Category(CTG_NONTAX_WORDING), Browsable(false)]
		public IEnumerable<string> NTProcWording => _ntprocwording;

		private bool _ntnows = true;
		/// <summary>
		/// Έλεγχος χωρίς κενά
		/// </summary>
		[Category(CTG_NONTAX_WORDING), DefaultValue(true), DisplayName("Έλεγχος χωρίς κενά")]
		public bool NTNoWhitespace { get => _ntnows; set { _ntnows = value; RefreshNTProcWording(NTWording); } }

		private bool ntcs = false;
		/// <summary>
		/// Ανεξαρτησία από πεζά/κεφαλαία
		/// </summary>
		[Category(CTG_NONTAX_WORDING), DefaultValue(false), DisplayName("Διάκριση μικρών/κεφαλαίων")]
		public bool NTCaseSensitive { get => ntcs; set { ntcs = value; RefreshNTProcWording(NTWording); } }

		#endregion

		#region CATEGORY CTG_XML

		/// <summary>
		/// XML input path
		/// </summary>
		[Category(CTG_XML), DefaultValue(DEFAULT_XML_FOLDER), DisplayName("Κατάλογος ανίχνευσης XML αρχείων"), Description("O φάκελος από τον οποίο θα παραλαμβάνονται τα αρχεία προς εκτύπωση"), Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		public string XMLFolder { get; set; }

		/// <summary>
		/// XML storage path
		/// </summary>
		[Category(CTG_XML), DefaultValue(DEFAULT_XML_STORAGE), DisplayName("Κατάλογος αποθήκευσης XML αρχείων"), Description("O φάκελος στον οποίο θα αποθηκεύονται τα αρχεία προς εκτύπωση"), Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		public string XMLStorage { get; set; }

		/// <summary>
		/// Χρόνος επεξεργασίας ενός XML
		/// </summary>
		[Category(CTG_XML), DefaultValue(DEF_XMLDELAY), DisplayName("Χρόνος επεξεργασίας XML αρχείων (msec)")]
		public int XMLDelay { get => m_XMLDelay; set => m_XMLDelay = value < LOCK_SLEEP_TIME ? LOCK_SLEEP_TIME : value; }
		/// <summary>
		/// The XMLDelay setter above never stores less than LOCK_SLEEP_TIME (100 ms). XMLDays below
		/// stores negatives as 0.
		/// </summary>
		private int m_XMLDelay = DEF_XMLDELAY;

		/// <summary>
		/// Ημέρες διατήρησης ενός XML
		/// </summary>
		[Category(CTG_XML), DefaultValue(DEF_XMLDAYS), DisplayName("Χρόνος αποθήκευσης XML αρχείων (ημέρες)")]
		public int XMLDays { get => m_XMLDays; set => m_XMLDays = value < 0 ? 0 : value; }
		private int m_XMLDays = DEF_XMLDAYS;

		#endregion

		#region CATEGORY CTG_POS

		/// <summary>
		/// Τρέχον POS
		/// </summary>
		[Browsable(false)]
		public SerialPort POSSerial { get; set; }

		/// <summary>
		/// Η σειριακή θύρα στην οποία είναι συνδεδεμένος το POS
		/// </summary>
		[Category(CTG_POS), DisplayName("Θύρα POS"), DefaultValue("COM7"), Description("Η σειριακή θύρα στην οποία είναι συνδεδεμένος το POS"), Editor(typeof(PortNameEditor), typeof(UITypeEditor))]
		public string POSPort
		{
			get => POSSerial.PortName;
			set => CheckAndReturnPort(value, POSSerial);
		}

		#endregion

		#region Export / Import

		/// <summary>
		/// Εξαγωγή παραμέτρων
		/// </summary>
		/// <param name="xml">XML raw settings</param>
		public override bool Export(string xml)
		{
			//προετοιμασία XmlDocument
			PrepareXml();

			//TaxSpooler
			SaveValueXml("FirstTime", false);
			// FirstTime was written as false just above. An exported file therefore never marks
			// the target as a first run.
			SaveValueXml("StringId", StringId);
			SaveValueXml("Host", Host);
			SaveValueXml("ErrorText", ErrorText);
			SaveValueXml("Timeout", Timeout);
			SaveValueXml("ModeQR", (int)ModeQR);
			SaveValueXml("Proxy", Proxy);

			//Printer data
			SavePortXml("Serial", Serial);
			SaveValueXml("ChunkSize", ChunkSize);
			SaveValueXml("TimeGap", TimeGap);
			SaveValueXml("HorizontalResolution", HorzResolution);
			SaveValueXml("VerticalResolution", VertResolution);

			//PDF data
			SaveValueXml("PDFPrinter", PDFPrinter);
			SaveValueXml("PDFFolder", PDFFolder);
			SaveValueXml("PDFStorage", PDFStorage);
			SaveValueXml("PDFTimeout", PDFTimeout);
			SaveValueXml("PDFTaxOnly", PDFTaxOnly);

			//Wording data
			SaveValueXml("Wording", Wording);
			SaveValueXml("NoWhitespace", NoWhitespace);
			SaveValueXml("CaseSensitive", CaseSensitive);
			SaveValueXml("NTWording", NTWording);
			SaveValueXml("NTNoWhitespace", NTNoWhitespace);
			SaveValueXml("NTCaseSensitive", NTCaseSensitive);

			//Misc
			SaveValueXml("AutoFeedPaper", AutoFeedPaper);
			SaveValueXml("KeepOutput", KeepOutput);
			SaveValueXml("AltLoad", AltLoad);
			SaveValueXml("Inverted", (int)Inverted);
            
			//XML input data
			SaveValueXml("XMLFolder", XMLFolder);
			SaveValueXml("XMLStorage", XMLStorage);
			SaveValueXml("XMLDelay", XMLDelay);
			SaveValueXml("XMLDays", XMLDays);
            SaveValueXml("Executable", Application.ExecutablePath);

            //POS data
            SavePortXml("POSSerial", POSSerial);

            //Escape commands
            SaveValueXml("EscFile", EscFile);

			//χρειάζεται να γίνει flush, just in case
			return FlushXml(xml);
		}

		/// <summary>
		/// Εισαγωγή παραμέτρων
		/// </summary>
		/// <param name="xml">XML raw settings</param>
		public override bool Import(string xml)
		{
			bool retval = LoadXml(xml);
			// On success the imported values are written to the regular store through Save(). That
			// also rewrites ID.dat with the current ids and creates the folders. Import itself
			// does not reload the ids.
			if (retval) {
				//TaxSpooler
				FirstTime = LoadBooleanXml("FirstTime", true);
				StringId = LoadStringXml("StringId", DEFAULT_STRINGID);
				Host = LoadStringXml("Host", DEFAULT_HOST);
				ErrorText = LoadStringXml("ErrorText", DEFAULT_ERRORTEXT);
				Timeout = LoadIntXml("Timeout", DEF_TIMEOUT);
				ModeQR = (ModeQrEnum)LoadIntXml("ModeQR", (int)DEF_MODEQR);
				Proxy = LoadBooleanXml("Proxy", DEF_PROXY);

				//Printer data
				Serial = LoadPortXml("Serial", Serial);
				ChunkSize = LoadIntXml("ChunkSize", DEF_CHUNK_SIZE);
				TimeGap = LoadIntXml("TimeGap", DEF_TIME_GAP);
				HorzResolution = LoadIntXml("HorizontalResolution", DEF_HRES);
				VertResolution = LoadIntXml("VerticalResolution", DEF_VRES);

				//PDF data
				PDFPrinter = LoadStringXml("PDFPrinter", string.Empty);
				PDFFolder = LoadStringXml("PDFFolder", DEFAULT_PDF_FOLDER);
				PDFStorage = LoadStringXml("PDFStorage", DEFAULT_PDF_STORAGE);
				PDFTimeout = LoadIntXml("PDFTimeout", DEF_PDFTIMEOUT);
				PDFTaxOnly = LoadBooleanXml("PDFTaxOnly", DEF_PDFTAXONLY);

				//Wording data
				Wording = LoadStringXml("Wording", DEFAULT_WORDING);
				NoWhitespace = LoadBooleanXml("NoWhitespace", true);
				CaseSensitive = LoadBooleanXml("CaseSensitive", false);
				NTWording = LoadStringXml("NTWording", string.Empty);
				NTNoWhitespace = LoadBooleanXml("NTNoWhitespace", true);
				NTCaseSensitive = LoadBooleanXml("NTCaseSensitive", false);
				
				//Misc
				AutoFeedPaper = LoadIntXml("AutoFeedPaper", DEF_AUTO_FEED_PAPER);
				KeepOutput = LoadBooleanXml("KeepOutput", DEF_KEEP_OUTPUT);
				AltLoad = LoadBooleanXml("AltLoad", DEF_ALT_LOAD);
				Inverted = (InvertedEnum)LoadIntXml("Inverted", (int)DEF_INVERTED);

				//XML input data
				XMLFolder = LoadStringXml("XMLFolder", string.Empty);
				// XMLFolder must be loaded first, because the default storage folder is derived
				// from it. For example, XMLFolder "d:\in" gives XMLStorage "d:\in\save", and an
				// empty folder gives an empty storage path.
				XMLStorage = LoadStringXml("XMLStorage", string.IsNullOrEmpty(XMLFolder) ? string.Empty : Path.Combine(XMLFolder, "save"));
				XMLDelay = LoadIntXml("XMLDelay", DEF_XMLDELAY);
				XMLDays = LoadIntXml("XMLDays", DEF_XMLDAYS);

                //POS data
                POSSerial = LoadPortXml("POSSerial", POSSerial);

                //escape file
                EscFile = LoadStringXml("EscFile", EscFile);

				//χρειάζεται να γίνει flush, just in case
				Save();
			}
			return retval;
		}

		/// <summary>
		/// Αποθήκευση παραμέτρων
		/// </summary>
		public override void Save()
		{
			//TaxSpooler
			SaveValue("FirstTime", false);
			// FirstTime is always stored as false, so only a store without the key makes Load
			// report a first run.
			SaveValue("StringId", StringId);
			SaveValue("Host", Host);
			SaveValue("ErrorText", ErrorText);
			SaveValue("Timeout", Timeout);
			SaveValue("ModeQR", (int)ModeQR);
			SaveValue("Proxy", Proxy);
			// Each Save also persists the current RequestId, keeping ID.dat in step with what Load
			// consumed.
			SaveIDs();

			//Printer data
			SavePort("Serial", Serial);
			SaveValue("ChunkSize", ChunkSize);
			SaveValue("TimeGap", TimeGap);
			SaveValue("HorizontalResolution", HorzResolution);
			SaveValue("VerticalResolution", VertResolution);

			//PDF data
			SaveValue("PDFPrinter", PDFPrinter);
			SaveValue("PDFFolder", PDFFolder);
			SaveValue("PDFStorage", PDFStorage);
			SaveValue("PDFTimeout", PDFTimeout);
			SaveValue("PDFTaxOnly", PDFTaxOnly);

			//Wording data
			SaveValue("Wording", Wording);
			SaveValue("NoWhitespace", NoWhitespace);
			SaveValue("CaseSensitive", CaseSensitive);
			SaveValue("NTWording", NTWording);
			SaveValue("NTNoWhitespace", NTNoWhitespace);
			SaveValue("NTCaseSensitive", NTCaseSensitive);

			//Misc
			SaveValue("AutoFeedPaper", AutoFeedPaper);
			SaveValue("KeepOutput", KeepOutput);
			SaveValue("AltLoad", AltLoad);
			SaveValue("Inverted", (int)Inverted);
            
			//XML input data
			SaveValue("XMLFolder", XMLFolder);
			SaveValue("XMLStorage", XMLStorage);
			SaveValue("XMLDelay", XMLDelay);
			SaveValue("XMLDays", XMLDays);
            SaveValue("Executable", Application.ExecutablePath);

            //POS data
            SavePort("POSSerial", POSSerial);

            //escape file
            SaveValue("EscFile", EscFile);

            CreateFolders();
		}

		/// <summary>
		/// Ανάγνωση παραμέτρων
		/// </summary>
		public override void Load()
		{
			//TaxSpooler
			FirstTime = LoadBoolean("FirstTime", true);
			// FirstTime defaults to true only when the key is absent.
			StringId = LoadString("StringId", DEFAULT_STRINGID);
			Host = LoadString("Host", DEFAULT_HOST);
			ErrorText = LoadString("ErrorText", DEFAULT_ERRORTEXT);
			Timeout = LoadInt("Timeout", DEF_TIMEOUT);
			ModeQR = (ModeQrEnum)LoadInt("ModeQR", (int)DEF_MODEQR);
			Proxy = LoadBoolean("Proxy", DEF_PROXY);

			// LoadIDs reads and then rewrites ID.dat, so every Load increments the stored request
			// id.
			LoadIDs();

			//Printer data
			Serial = LoadPort("Serial", Serial);
			ChunkSize = LoadInt("ChunkSize", DEF_CHUNK_SIZE);
			TimeGap = LoadInt("TimeGap", DEF_TIME_GAP);
			HorzResolution = LoadInt("HorizontalResolution", DEF_HRES);
			VertResolution = LoadInt("VerticalResolution", DEF_VRES);

			//PDF data
			PDFPrinter = LoadString("PDFPrinter", string.Empty);
			PDFFolder = LoadString("PDFFolder", DEFAULT_PDF_FOLDER);
			PDFStorage = LoadString("PDFStorage", DEFAULT_PDF_STORAGE);
			PDFTimeout = LoadInt("PDFTimeout", DEF_PDFTIMEOUT);
			PDFTaxOnly = LoadBoolean("PDFTaxOnly", DEF_PDFTAXONLY);

			//Wording data
			Wording = LoadString("Wording", DEFAULT_WORDING);
			// The wording is loaded before its flags. Each flag setter recomputes ProcWording from
			// the stored Wording, so the final ProcWording reflects the flags as loaded.
			NoWhitespace = LoadBoolean("NoWhitespace", true);
			CaseSensitive = LoadBoolean("CaseSensitive", false);
			NTWording = LoadString("NTWording", string.Empty);
			NTNoWhitespace = LoadBoolean("NTNoWhitespace", true);
			NTCaseSensitive = LoadBoolean("NTCaseSensitive", false);
			
			//Misc
			AutoFeedPaper = LoadInt("AutoFeedPaper", DEF_AUTO_FEED_PAPER);
			KeepOutput = LoadBoolean("KeepOutput", DEF_KEEP_OUTPUT);
			AltLoad = LoadBoolean("AltLoad", DEF_ALT_LOAD);
			Inverted = (InvertedEnum)LoadInt("Inverted", (int)DEF_INVERTED);

			//XML input data
			XMLFolder = LoadString("XMLFolder", DEFAULT_XML_FOLDER);
			XMLStorage = LoadString("XMLStorage", DEFAULT_XML_STORAGE);
			XMLDelay = LoadInt("XMLDelay", DEF_XMLDELAY);
			XMLDays = LoadInt("XMLDays", DEF_XMLDAYS);

            //POS data
            POSSerial = LoadPort("POSSerial", POSSerial);

            //escape file
            EscFile = LoadString("EscFile", string.Empty);

            CreateFolders();
        }

		private void CreateFolders()
		{
            // A failure is swallowed per folder, so one bad path does not stop the rest. An empty
            // path makes CreateDirectory throw, and that throw is swallowed the same way.
            string[] folders = new string[] { PDFFolder, XMLFolder, XMLStorage };
            foreach (string path in folders) {
                try {
                    if (!Directory.Exists(path)) {
                        Log.WriteEntry($"Will create folder {path}");
                        Directory.CreateDirectory(path);
                    }
                } catch {
                }
            }
        }

		/// <summary>
		/// Διαβάζει το μοναδικό station id και την επόμενη ταυτότητα αιτήματος
		/// </summary>
		private void LoadIDs()
		{
			Log.WriteEntry("LoadIDs() start");
			FileStream fs = null;
			byte[] buffer = new byte[LOCK_SIZE];
			bool locked = false;
			bool failed = false;
			int cnt = 0;
			//οριστικοποίηση διαδρομής αρχείου
			string file = GetIdFile();
			//τελικές αξίες
			StationId = 0;
			try {
				//αρχείο υπαρκτό, προς άνοιγμα
				if (File.Exists(file)) {
					// The read waits at most LOCK_RETRIES × LOCK_SLEEP_TIME, 5 × 100 ms, about
					// half a second, for another holder to release the first 8 bytes.
					fs = File.OpenRead(file);
					//προς lock, με διαδοχικές δοκιμές
					do {
						// Only an IOException (range already locked) is retried. Any other
						// exception ends the loop at once.
						try {
							//lock, σε περίπτωση επιτυχίας αλλαγή σε locked == true
							fs.Lock(0, LOCK_SIZE);
							locked = true;
						} catch (IOException ex) {
							//σύνηθες, ήδη η εφαρμογή έχει lock τμήμα ή ολόκληρο το αρχείο
							cnt += 1;
							Log.WriteEntry($"LoadIDs() #{cnt}: {ex.Message}");
							Thread.Sleep(LOCK_SLEEP_TIME);
						} catch (Exception ex) {
							//ανώμαλο
							Log.WriteEntry($"LoadIDs(): {ex.Message}");
							break;
						}
					} while (!locked && cnt < LOCK_RETRIES);
					//διαβασμα
					if (fs.Read(buffer, 0, LOCK_SIZE) == LOCK_SIZE) {
						// Bytes 0-3 hold the station id and bytes 4-7 the last used request id,
						// both in BitConverter (machine) byte order. A file shorter than LOCK_SIZE
						// leaves StationId at 0, and a new one is generated below.
						StationId = BitConverter.ToInt32(buffer, 0);
						// Each load takes the next request id. SaveIDs at the end writes it back,
						// so every Load uses up one id.
						RequestId = BitConverter.ToInt32(buffer, 4) + 1;
					}
				}
			} catch (Exception ex) {
				failed = true;
				Log.WriteEntry($"LoadIDs(): {ex.Message}");
			}
			finally {
				//κλείσιμο στοιχείων
				if (fs != null) {
					try {
						// Unlock can throw when the lock was never taken. That is ignored so that
						// Close still runs.
						fs.Unlock(0, LOCK_SIZE);
					} catch { }
					fs.Close();
				}
			}

			//αν έχει μηδενική αξία αυτό, το επαναπροσδιορίζω μέσω Random, εκτός αν το αρχείο δεν διαβάστηκε
			if (StationId == 0 && !failed) {
				// This runs when the file is missing or too short. The seed is the process id, so
				// two processes that happen to share a pid would draw the same station id. When
				// the read threw, failed stays true and StationId stays 0, so SaveIDs skips the
				// write and the existing file is left untouched.
				StationId = new Random(Process.GetCurrentProcess().Id).Next();
				RequestId = 1;
			}
			// This writes back the station id together with the incremented request id.
			SaveIDs();
			Log.WriteEntry("LoadIDs() end");
		}

		/// <summary>
		/// Επιστρέφει το όνομα του αρχείου LOCK
		/// </summary>
		private static string GetIdFile()
		{
			// CommonApplicationData is shared by all users, so the station and request ids are per
			// machine rather than per user.
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "INCA Hellas\\TaxSpooler");
			try {
				if (!Directory.Exists(folder))
					Directory.CreateDirectory(folder);
			} catch { }
			return Path.Combine(folder, "ID.dat");
		}

		/// <summary>
		/// Save global IDs
		/// </summary>
		private void SaveIDs()
		{
			string path = GetIdFile();
			FileStream fs = null;
			bool locked = false;
			int cnt = 0;
			//χωρίς station id (δεν διαβάστηκε) δεν σβήνεται το αποθηκευμένο
			if (StationId == 0)
				return;
			// StationId 0 means no id was read or generated. Returning early keeps an existing
			// ID.dat from being truncated.
			try {
				// File.Create truncates the file to zero length before the lock is attempted. The
				// 8 bytes written below match LOCK_SIZE.
				fs = File.Create(path);
				do {
					try {
						//lock, σε περίπτωση επιτυχίας αλλαγή σε locked == true
						fs.Lock(0, LOCK_SIZE);
						locked = true;
					} catch (IOException ex) {
						//σύνηθες, ήδη η εφαρμογή έχει lock τμήμα ή ολόκληρο το αρχείο
						cnt += 1;
						Log.WriteEntry($"SaveIDs() #{cnt}: {ex.Message}");
						Thread.Sleep(LOCK_SLEEP_TIME);
					} catch (Exception ex) {
						//ανώμαλο
						Log.WriteEntry($"SaveIDs(): {ex.Message}");
						break;
					}
				} while (!locked && cnt < LOCK_RETRIES);
				//εγγραφή
				fs.Write(BitConverter.GetBytes(StationId), 0, 4);
				fs.Write(BitConverter.GetBytes(RequestId), 0, 4);
			} catch {
				Log.ErrMsg($"Απέτυχε το σώσιμο του αρχείου {path}");
			}
			finally {
				//κλείσιμο στοιχείων
				if (fs != null) {
					try {
						fs.Unlock(0, LOCK_SIZE);
					} catch { }
					fs.Close();
				}
			}
		}

		#endregion

		#region Clonation

		/// <summary>
		/// Αντίγραφο
		/// </summary>
		public override object Clone()
		{
			// The constructor already creates default ports. These are replaced below, so the
			// clone never shares a SerialPort instance with this object.
			GlobalParams g = new GlobalParams(UsesLocalMachine, RegistryString) {
				//TaxSpooler
				FirstTime = this.FirstTime,
				StationId = this.StationId,
				RequestId = this.RequestId,
				StringId = this.StringId,
				ErrorText = this.ErrorText,
				Timeout = this.Timeout,
				ModeQR = this.ModeQR,
				Proxy = this.Proxy,

				//Printer data
				ChunkSize = this.ChunkSize,
				TimeGap = this.TimeGap,

				//PDF data
				Host = this.Host,
				PDFPrinter = this.PDFPrinter,
				PDFFolder = this.PDFFolder,
				PDFStorage = this.PDFStorage,
				PDFTimeout = this.PDFTimeout,
				PDFTaxOnly = this.PDFTaxOnly,

				//Wording data
				Wording = this.Wording,
				NoWhitespace = this.NoWhitespace,
				CaseSensitive = this.CaseSensitive,
				NTWording = this.NTWording,
				NTNoWhitespace = this.NTNoWhitespace,
				NTCaseSensitive = this.NTCaseSensitive,
				
				//Misc
				AutoFeedPaper = this.AutoFeedPaper,
				KeepOutput = this.KeepOutput,
				AltLoad = this.AltLoad,
				Inverted = this.Inverted,

				//XML input data
				XMLFolder = this.XMLFolder,
				XMLDelay = this.XMLDelay,
				XMLStorage = this.XMLStorage,
				XMLDays = this.XMLDays,
				HorzResolution = this.HorzResolution,
				VertResolution = this.VertResolution,
				NoPrinterFunc = this.NoPrinterFunc,
				NoPortFunc = this.NoPortFunc,

				//escape file
				EscFile = this.EscFile				
			};

			// The copy carries name, baud, parity, data bits, stop bits, handshake, DTR and RTS.
			// It is a fresh, unopened port.
			if (Serial != null)
				g.Serial = new SerialPort(Serial.PortName, Serial.BaudRate, Serial.Parity, Serial.DataBits, Serial.StopBits) { Handshake = Serial.Handshake, DtrEnable = Serial.DtrEnable, RtsEnable = Serial.RtsEnable };

            // Only the port name of POSSerial carries over. Other settings take the SerialPort
            // defaults.
            if (POSSerial != null)
                g.POSSerial = new SerialPort { PortName = POSSerial.PortName };

			return g;
		}

		#endregion

		/// <summary>
		/// Dispose
		/// </summary>
		[Browsable(false)]
		public bool IsDisposed { get; private set; } = false;

		/// <summary>
		/// Clean resources
		/// </summary>
		/// <param name="disposing">True when called from Dispose(), false from the finalizer</param>
		protected override void Dispose(bool disposing)
		{
			// The check and the flag run under one lock. Concurrent or repeated calls dispose
			// Serial only once and reach base.Dispose only once.
			lock (_disposeLocker) {
				if (IsDisposed)
					return;
				else {
					//Εδώ γίνεται καθαρισμός
					if (disposing) {
						//αντικείμενα διεπαφής προς καθαρισμό
						Serial.Dispose();
						// After this, Serial is null, so the Serial* properties must not be used
						// on a disposed instance.
						Serial = null;
					}
					IsDisposed = true;
				}
			}
			//καλεί την αντίστοιχη μέθοδο της βασικής κλάσης
			base.Dispose(disposing);
		}

		// one object at a time, ok?
		private readonly object _disposeLocker = new object();

		/// <summary>
		/// Spaces, tabs and line breaks all count as token boundaries. Original line breaks are
		/// therefore not kept in SplitErrorText.
		/// </summary>
		private readonly char[] delim = new char[] { ' ', '\t', '\r', '\n' };

		/// <summary>
		/// Κείμενο με ομαδοποίηση ανά 40 χαρακτήρες
		/// </summary>
		[Browsable(false)]
		public string SplitErrorText {
			get {
				// The split text is cached. Only the ErrorText setter resets it to null, and only
				// when the text actually changes.
				if (m_Split == null) {
					//Ψευδοκώδικας:
					//1) σπάσιμο σε tokens
					//2) κάθε token πρέπει να χωρέσει στα 40 χαρακτήρες
					//3) διαδοχικά χειρίζομαι τα tokens μέχρι να το γεμίσω και επανέρχομαι
					//4) μην ξεχάσεις να γεμίσεις και το τελευταίο τημάχι αν χρειαστεί
					StringBuilder[] sbs = null;
					StringBuilder sb = new StringBuilder();
					string[] stokens = ErrorText.Split(delim);
					// Capacity is one row per token plus one per full 40 characters of the whole
					// text. A token of up to 40 characters needs at most one row, and a longer one
					// needs ceil(len/40). Example: a single 90-character token gives r = 1 + 90/40
					// = 3, and it fills rows of 40, 40 and 10.
					int r = stokens.Length + ErrorText.Length / 40, k = 0;
					int len1 = stokens.Length;
					sbs = new StringBuilder[r];
					for (int i = 0; i < len1; i++) {
						string tok = stokens[i];
						int len2 = tok.Length;
						// Every pass either appends and breaks, or advances k, or shortens the
						// token by 40. So the loop ends for every token.
						do {
							if (sbs[k] == null)
								sbs[k] = new StringBuilder();
							if (sbs[k].Length == 0) {
								//κενό το sb
								if (len2 > 40) {
									sbs[k].Append(tok.Substring(0, 40));
									// After a 40-character slice the row is full. The next pass
									// goes to the "row has data" branch, where 40 + 1 + len2 > 40
									// always holds, so the rest moves on through k++.
									tok = tok.Substring(40, tok.Length - 40);
									len2 -= 40;
								} else {
									sbs[k].Append(tok);
									break;
								}
							} else {
								//sb με κάποια δεδομένα
								if (sbs[k].Length + 1 + len2 > 40) {
									// The token does not fit after a space, so it starts a new
									// row. The same token is tried again on the next pass.
									k++;
								} else {
									sbs[k].AppendFormat(" {0}", tok);
									break;
								}
							}
						} while (true);
					}
					// Consecutive delimiters produce empty tokens. An empty token on an empty row
					// leaves the row empty, so null and empty rows are skipped here. Every kept
					// row ends in "\r\n", including the last.
					foreach (var v in sbs)
						if (v != null && v.Length > 0)
							sb.AppendFormat("{0}\r\n", v.ToString());
					m_Split = sb.ToString();
				}
				return m_Split;
			}
		}

		/// <summary>
		/// Πώς αντιμετωπίζεται το Inverted
		/// </summary>
		public enum InvertedEnum { Hidden = 0, Inverted, Normal };
		/// <summary>
		/// What printing QR Code uses: Bitmap or ESC command
		/// </summary>
		public enum ModeQrEnum { Bitmap, Command };
	}
}
