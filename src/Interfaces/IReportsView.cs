/*
 * Reports view that adds Clear, a parameterless LoadToView and binding to its ReportsController.
 */
namespace Controllers.Interfaces
{
    public interface IReportsView : IAppView
    {
        void Clear();
        void SetController(ReportsController controller);
        void LoadToView();
    }
}
