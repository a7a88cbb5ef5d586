/*
 * Hardware view that adds Clear and binding to its HardwareController.
 */
using Controllers.DataControllers;

namespace Controllers.Interfaces
{
    public interface IHardwareView : IAppView
    {
        void Clear();
        void SetController(HardwareController controller);
    }
}
