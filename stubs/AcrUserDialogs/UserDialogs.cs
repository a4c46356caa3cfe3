// Stand-in for the Acr.UserDialogs package (not served): the loading indicator the app's pages show.
// There is no screen here, so showing and hiding do nothing.
namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new NoUserDialogs();

        class NoUserDialogs : IUserDialogs
        {
            public void ShowLoading(string title = null) { }
            public void HideLoading() { }
        }
    }
}
