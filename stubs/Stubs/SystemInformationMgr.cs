// Stand-in for the host toolbox program's system information manager, which this
// library does not ship: a singleton holding the settings the library reads.
namespace DrewTech.Toolbox.Core.Managers
{
    public class SystemInformationMgr
    {
        private static readonly SystemInformationMgr instance = new SystemInformationMgr();

        public static SystemInformationMgr Instance
        {
            get { return instance; }
        }

        public string ReportingServer { get; set; }
    }
}
