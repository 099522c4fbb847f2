/*
 * Collects instance IDs into a list that the DLL class keeps for shutdown.
 */
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;

namespace DebenuPDFLibraryDLL1011 
{
    internal partial class DLL
    {
        private List<int> shutDownList;

        public void RegisterForShutdown(int instanceID)
        {
            // Appends in call order and keeps duplicate IDs.
            shutDownList.Add(instanceID);
        }
    }
}
