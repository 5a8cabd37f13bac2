namespace DraleRen.Models
{
    public enum InstallationStatus
    {
        NotStarted,
        ModulesInstallation,
        ModulesInstallationCanceled,
        InstallationComplete
    }
}
