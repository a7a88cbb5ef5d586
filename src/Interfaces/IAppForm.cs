/*
 * Main form contract that hosts module views and saves, clears or resets the current one.
 */
namespace Controllers.Interfaces
{
    public interface IAppForm
    {
        void LoadView(IAppView view);
        void ClearView();
        void HomeView();
        void SaveChanges();
        void SetController(AppController controller);
    }
}
