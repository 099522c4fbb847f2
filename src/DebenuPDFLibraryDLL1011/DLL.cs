using System.Security;
using System.Windows.Forms;

namespace DebenuPDFLibraryDLL1011 
{
    internal partial class DLL
    {
        public void RegisterForShutdown(int instanceID)
        {
            shutDownList.Add(instanceID);
        }
    }
}
