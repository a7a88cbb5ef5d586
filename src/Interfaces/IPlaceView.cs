/*
 * Place view that adds Clear and binding to its PlacesController.
 */
namespace Controllers.Interfaces
{
    public interface IPlaceView : IAppView
    {
        void Clear();
        void SetController(PlacesController controller);
    }
}
