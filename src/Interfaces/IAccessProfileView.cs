/*
 * Access profile view that adds Clear and binding to its AccessProfilesController.
 */
namespace Controllers.Interfaces
{
    public interface IAccessProfileView : IAppView
    {
        void Clear();
        void SetController(AccessProfilesController controller);
    }
}
