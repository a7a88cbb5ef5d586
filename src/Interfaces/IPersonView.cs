/*
 * Person view that adds Clear, LoadBaseView and binding to its PeopleController.
 */
namespace Controllers.Interfaces
{
    public interface IPersonView : IAppView
    {
        void Clear();
        void SetController(PeopleController controller);
        void LoadBaseView();
    }
}
