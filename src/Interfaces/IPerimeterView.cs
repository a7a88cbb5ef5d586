/*
 * Perimeter view that adds Clear and binding to its PerimeterController.
 */
using Controllers.DataControllers;

namespace Controllers.Interfaces
{
    public interface IPerimeterView : IAppView
    {
        void Clear();
        void SetController(PerimeterController controller);
    }
}
