using DrewTech.Toolbox.Core.Managers;
using J2534TBAuth_CLIENT;
using Xunit;

public class PermissionsTests
{
    [Fact]
    public void NoReportingServerGivesMinusOne()
    {
        SystemInformationMgr.Instance.ReportingServer = "http://localhost:8799/ToolboxService";
        long permissions;
        Assert.False(new J2534TBAuthSvcClientRest().syncGetDevicePermissions(1, "1234", out permissions));
        Assert.Equal(-1, permissions);
    }
}
