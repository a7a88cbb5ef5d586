/*
 * Operator profile view that adds Clear and binding to its OperatorProfilesController.
 */
namespace Controllers.Interfaces
{
    public interface IOperatorProfileView : IAppView
    {
        void Clear();
        void SetController(OperatorProfilesController controller);
    }
}
