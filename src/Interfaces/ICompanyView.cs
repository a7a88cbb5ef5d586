/*
 * Company view that adds Clear and binding to its CompaniesController.
 */
namespace Controllers.Interfaces
{
    public interface ICompanyView : IAppView
    {
        void Clear();
        void SetController(CompaniesController controller);
    }
}
