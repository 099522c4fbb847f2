using System.Collections.Generic;
using System.IO.Ports;

namespace com.bratanix
{
    /// <summary>
    /// Επιλογή σειριακής θύρας στο Property Grid
    /// </summary>
    public class PortNameEditor : ListSelectionEditor
    {
        protected override IEnumerable<string> Names => SerialPort.GetPortNames();
    }
}
