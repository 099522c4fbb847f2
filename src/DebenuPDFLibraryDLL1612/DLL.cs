/*
 * Collects instance IDs in a list held by this partial class.
 */
using System.Collections.Generic;

namespace DebenuPDFLibraryDLL1612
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
