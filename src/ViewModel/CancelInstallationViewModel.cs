/*
 * Supplies only captions for the cancel-installation dialog; being expression-bodied, these
 * properties read the resources on every access rather than once.
 */
using System.Windows;
using DraleRen.Helpers;
using DraleRen.Properties;
using DraleRen.Views;

namespace DraleRen.ViewModel
{
    public class CancelInstallationViewModel : BaseViewModel
    {
        public string CancelInstallation => Resources.CancelInstallation;
        public string CancelInstallationQuestionText => Resources.CancelInstallationQuestionText;
        public string NoContinueButtonText => Resources.NoContinueButtonText;
        public string YesImSureButtonText => Resources.YesImSureButtonText;
    }
}
