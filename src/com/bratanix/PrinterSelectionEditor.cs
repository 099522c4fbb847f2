using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace com.bratanix
{
    /// <summary>
    /// Επιλογή εγκατεστημένου εκτυπωτή στο Property Grid
    /// </summary>
    public class PrinterSelectionEditor : ListSelectionEditor
    {
        protected override IEnumerable<string> Names => PrinterSettings.InstalledPrinters.Cast<string>();
    }
}
