/*
 * Settings view that adds Clear and binding to its SettingsController.
 */
namespace Controllers.Interfaces
{
    public interface ISettingsView : IAppView
    {
        void Clear();
        void SetController(SettingsController controller);
    }
}
