/*
 * Identifier view that adds Clear and binding to its IdentifiersController.
 */
namespace Controllers.Interfaces
{
    public interface IIdentifierView : IAppView
    {
        void Clear();
        void SetController(IdentifiersController controller);
    }
}
