/*
 * Escape route view that adds Clear and binding to its EscapeRoutesController.
 */
namespace Controllers.Interfaces
{
    public interface IEscapeRouteView : IAppView
    {
        void Clear();
        void SetController(EscapeRoutesController controller);
    }
}
