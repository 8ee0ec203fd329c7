namespace Yandex.App.Information.ViewModels
{
    /// <summary>
    /// The page of the maker's other apps, opened from an app's About page.
    /// </summary>
    public class AppListViewModel
    {
        public AppListViewModel(AboutViewModelBaseWp about)
        {
            About = about;
        }

        public AboutViewModelBaseWp About { get; private set; }
    }
}
