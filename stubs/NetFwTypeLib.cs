// Stand-in for the Windows Firewall COM type library (NetFwTypeLib): only the interfaces and
// members that Installer1 calls. There is no COM here, so nothing implements them.
namespace NetFwTypeLib
{
    public interface INetFwAuthorizedApplications
    {
        void Remove(string imageFileName);
    }

    public interface INetFwProfile
    {
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }
}
