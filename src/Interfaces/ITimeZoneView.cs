/*
 * Time zone view that adds Clear and binding to its TimeZonesController.
 */
namespace Controllers.Interfaces
{
    public interface ITimeZoneView : IAppView
    {
        void Clear();
        void SetController(TimeZonesController controller);
    }
}
