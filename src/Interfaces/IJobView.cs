/*
 * Job position view that adds Clear and binding to its JobPositionsController.
 */
namespace Controllers.Interfaces
{
    public interface IJobView : IAppView
    {
        void Clear();
        void SetController(JobPositionsController controller);
    }
}
