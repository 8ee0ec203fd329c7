using System.Windows.Input;
using Yandex.MVVM;

namespace Yandex.App.Information.ViewModels
{
    /// <summary>
    /// The About page of an app: what the app gives about itself, and the way to the maker's other
    /// apps.
    /// </summary>
    public abstract class AboutViewModelBaseWp
    {
        protected AboutViewModelBaseWp()
        {
            ApplicationsCommand = new RelayCommand(ApplicationsAction);
        }

        public abstract string ApplicationName { get; }
        public abstract string FeedbackEmail { get; }
        public abstract int PublishYear { get; }
        public abstract string ApplicationId { get; }
        public abstract string Platform { get; }
        public abstract string Uuid { get; }
        public abstract string LicenseAgreementUri { get; }

        public ICommand ApplicationsCommand { get; private set; }

        protected virtual void ApplicationsAction()
        {
        }
    }
}
