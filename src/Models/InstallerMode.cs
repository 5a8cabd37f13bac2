namespace DraleRen.Models
{
    public enum InstallerMode
    {
        DefaultInstallation,
        AutoUpdateDisabled,
        OfflineInstallation,
        CreatingDistribution
    }
}
