/*
 * Operator view that adds Clear and binding to its OperatorsController.
 */
using Controllers.DataControllers;

namespace Controllers.Interfaces
{
    public interface IOperatorView : IAppView
    {
        void Clear();
        void SetController(OperatorsController controller);
    }
}
