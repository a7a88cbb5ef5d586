/*
 * Pairs an ITimeZoneView with a DataController for cO_PESSOA, handing the view this controller
 * when constructed.
 */
using Controllers.Interfaces;

namespace Controllers
{
    public class TimeZonesController : DataController
    {
        private ITimeZoneView _View;

        public TimeZonesController(ITimeZoneView view, decimal cO_PESSOA) : base(cO_PESSOA)
        {
            _View = view;
            _View.SetController(this);
        }
    }
}
