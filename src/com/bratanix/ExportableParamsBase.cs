/*
 * Keeps a settings object's values under one registry subkey, in HKEY_LOCAL_MACHINE or
 * HKEY_CURRENT_USER, and lets a derived class export and import them through XML. The derived
 * class supplies Save, Load, Export, Import and the XML primitives. The base turns stored strings
 * into ints, booleans and serial ports, and falls back to a default when a value is absent or
 * unparsable. Port and printer names are checked against the machine, and the callbacks are asked
 * before a missing one is kept.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using Microsoft.Win32;

namespace com.bratanix
{
    /// <summary>
    /// Base class for params kept in the registry and exported / imported to a file
    /// </summary>
    public abstract class ExportableParamsBase : ICloneable, IDisposable
    {
        /// <summary>
        /// Both values are fixed for the object's life, and every registry read and write below
        /// goes to this subkey of the chosen hive.
        /// </summary>
        protected ExportableParamsBase(bool localmachine, string key)
        {
            UsesLocalMachine = localmachine;
            RegistryString = key;
        }

        /// <summary>
        /// Runs Dispose(false) only when Dispose() was not called, since that call suppresses
        /// finalization.
        /// </summary>
        ~ExportableParamsBase() => Dispose(false);

        /// <summary>
        /// Οι τιμές βρίσκονται στο HKEY_LOCAL_MACHINE αντί του HKEY_CURRENT_USER
        /// </summary>
        [Browsable(false)]
        public bool UsesLocalMachine { get; }

        /// <summary>
        /// Το registry key των τιμών
        /// </summary>
        [Browsable(false)]
        public string RegistryString { get; }

        /// <summary>
        /// Ερώτηση για θύρα που δεν υπάρχει: true την κρατά (null: πάντα)
        /// </summary>
        [Browsable(false)]
        public Func<string, bool> NoPortFunc { get; set; }

        /// <summary>
        /// Ερώτηση για εκτυπωτή που δεν υπάρχει: true τον κρατά (null: πάντα)
        /// </summary>
        [Browsable(false)]
        public Func<string, bool> NoPrinterFunc { get; set; }

        public abstract bool Export(string file);
        public abstract bool Import(string file);
        public abstract void Save();
        public abstract void Load();
        public abstract object Clone();

        /// <summary>
        /// These primitives are what the Load*Xml and SavePortXml helpers below are built on. The
        /// helpers pass null as the default, so an absent value falls through to the typed default.
        /// </summary>
        protected abstract void PrepareXml();
        protected abstract void SaveValueXml(string valname, object o);
        protected abstract string LoadStringXml(string val_name, object def);
        protected abstract bool LoadXml(string xmlfile);
        protected abstract bool FlushXml(string xmlfile);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        #region Registry

        private RegistryKey Root => UsesLocalMachine ? Registry.LocalMachine : Registry.CurrentUser;

        protected void SaveValue(string name, object o)
        {
            // CreateSubKey opens the key writable and creates the path if it is missing. A null
            // value deletes the entry, with no error if it is already absent, so a later load
            // returns the default.
            using (RegistryKey key = Root.CreateSubKey(RegistryString))
            {
                if (o == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, o);
            }
        }

        /// <summary>
        /// A missing key (OpenSubKey returns null) or a missing value gives def. Any stored value
        /// comes back through ToString, so a DWORD 5 reads as "5".
        /// </summary>
        protected string LoadString(string name, string def)
        {
            //μόνο για ανάγνωση: χωρίς δικαιώματα εγγραφής στο HKEY_LOCAL_MACHINE
            using (RegistryKey key = Root.OpenSubKey(RegistryString))
                return key?.GetValue(name)?.ToString() ?? def;
        }

        protected int LoadInt(string name, int def) => ToInt(LoadString(name, null), def);

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", ignoring case, so a stored "1" yields def.
        /// </summary>
        protected bool LoadBoolean(string name, bool def) => ToBoolean(LoadString(name, null), def);

        protected void SavePort(string name, SerialPort port) => SaveValue(name, PortString(port));

        protected SerialPort LoadPort(string name, SerialPort port) => ParsePort(LoadString(name, null), port);

        #endregion

        #region XML

        protected int LoadIntXml(string name, int def) => ToInt(LoadStringXml(name, null), def);

        protected bool LoadBooleanXml(string name, bool def) => ToBoolean(LoadStringXml(name, null), def);

        protected void SavePortXml(string name, SerialPort port) => SaveValueXml(name, PortString(port));

        protected SerialPort LoadPortXml(string name, SerialPort port) => ParsePort(LoadStringXml(name, null), port);

        #endregion

        #region Έλεγχος θυρών και εκτυπωτών

        protected void CheckAndReturnPort(string name, SerialPort port)
        {
            // The name is taken when the port exists, when no callback is set, or when the
            // callback agrees; otherwise the port keeps its current name.
            if (SerialPort.GetPortNames().Contains(name) || NoPortFunc == null || NoPortFunc(name))
                port.PortName = name;
        }

        protected void CheckAndReturnPrinter(string name, ref string field, bool allowEmpty)
        {
            // With allowEmpty, a null or empty name is taken without asking. Without it, an empty
            // name is not an installed printer and goes to the callback.
            if ((allowEmpty && string.IsNullOrEmpty(name)) || PrinterSettings.InstalledPrinters.Cast<string>().Contains(name)
                || NoPrinterFunc == null || NoPrinterFunc(name))
                field = name;
        }

        #endregion

        private static int ToInt(string s, int def) => int.TryParse(s, out int i) ? i : def;

        private static bool ToBoolean(string s, bool def) => bool.TryParse(s, out bool b) ? b : def;

        //μία τιμή ανά θύρα: PortName,BaudRate,Parity,DataBits,StopBits,Handshake,DtrEnable,RtsEnable
        private static string PortString(SerialPort p)
            => string.Join(",", p.PortName, p.BaudRate, p.Parity, p.DataBits, p.StopBits, p.Handshake, p.DtrEnable, p.RtsEnable);

        private static SerialPort ParsePort(string s, SerialPort port)
        {
            // With no stored value, the given port's own settings are reparsed, so the result is a
            // new SerialPort that copies it. Fewer than eight fields, or an unknown enum name,
            // throws instead of falling back.
            string[] v = (s ?? PortString(port)).Split(',');
            return new SerialPort(v[0], int.Parse(v[1]), (Parity)Enum.Parse(typeof(Parity), v[2]), int.Parse(v[3]), (StopBits)Enum.Parse(typeof(StopBits), v[4])) {
                Handshake = (Handshake)Enum.Parse(typeof(Handshake), v[5]),
                DtrEnable = bool.Parse(v[6]),
                RtsEnable = bool.Parse(v[7])
            };
        }
    }
}
