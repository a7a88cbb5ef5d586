/*
 * Connects the main form and its views to one data controller per area, each built with the
 * logged-in person's id. The constructor gives itself to the form and to every view. For each view
 * interface found in the list, it then creates the matching controller, which registers itself
 * with that view. Later calls load a view into the form, by instance or by name, send RefreshData
 * to every view, or run database initialization.
 */
using System.Collections.Generic;
using System.Linq;
using Controllers.Interfaces;
using Models;

namespace Controllers
{
    public class AppController
    {
        private IAppForm _ActiveForm;

        private List<IAppView> _ViewsList;

        /// <summary>
        /// The class only assigns these controller fields; each controller works with its own view.
        /// </summary>
        private PeopleController personController;

        private IdentifiersController identifierController;

        private PlacesController placeController;

        private DataControllers.PerimeterController perimeterController;

        private TimeZonesController timeZoneController;

        private AccessProfilesController accessProfileController;

        private SettingsController settingsController;

        private CompaniesController companyController;

        private JobPositionsController jobController;

        private DataControllers.OperatorsController operatorController;

        private OperatorProfilesController operatorProfileController;

        private DataControllers.HardwareController hardwareController;

        private EscapeRoutesController escapeRouteController;

        private ReportsController reportsController;

        public AppController(IAppForm form, List<IAppView> views, decimal CO_PESSOA_LOGADA)
        {
            _ActiveForm = form;
            _ViewsList = views;
            _ActiveForm.SetController(this);

            // Every view gets the AppController before any data controller is created.
            for (int i = 0; i < _ViewsList.Count; i++)
            {
                _ViewsList[i].SetAppController(this);
            }

            // If several views implement the same interface, each gets a controller but only the
            // last stays in the field. If no view implements it, the field stays null.
            foreach (IPersonView personView in _ViewsList.OfType<IPersonView>())
            {
                personController = new PeopleController(personView, CO_PESSOA_LOGADA);
            }

            foreach (IIdentifierView identifierView in _ViewsList.OfType<IIdentifierView>())
            {
                identifierController = new IdentifiersController(identifierView, CO_PESSOA_LOGADA);
            }

            foreach (IPlaceView placeView in _ViewsList.OfType<IPlaceView>())
            {
                placeController = new PlacesController(placeView, CO_PESSOA_LOGADA);
            }

            foreach (IPerimeterView perimeterView in _ViewsList.OfType<IPerimeterView>())
            {
                perimeterController = new DataControllers.PerimeterController(perimeterView, CO_PESSOA_LOGADA);
            }

            foreach (ITimeZoneView timeZoneView in _ViewsList.OfType<ITimeZoneView>())
            {
                timeZoneController = new TimeZonesController(timeZoneView, CO_PESSOA_LOGADA);
            }

            foreach (IAccessProfileView accessProfileView in _ViewsList.OfType<IAccessProfileView>())
            {
                accessProfileController = new AccessProfilesController(accessProfileView, CO_PESSOA_LOGADA);
            }

            foreach (ISettingsView settingsView in _ViewsList.OfType<ISettingsView>())
            {
                settingsController = new SettingsController(settingsView, CO_PESSOA_LOGADA);
            }

            foreach (ICompanyView companyView in _ViewsList.OfType<ICompanyView>())
            {
                companyController = new CompaniesController(companyView, CO_PESSOA_LOGADA);
            }

            foreach (IJobView jobView in _ViewsList.OfType<IJobView>())
            {
                jobController = new JobPositionsController(jobView, CO_PESSOA_LOGADA);
            }

            foreach (IOperatorView operatorView in _ViewsList.OfType<IOperatorView>())
            {
                operatorController = new DataControllers.OperatorsController(operatorView, CO_PESSOA_LOGADA);
            }

            foreach (IOperatorProfileView operatorProfileView in _ViewsList.OfType<IOperatorProfileView>())
            {
                operatorProfileController = new OperatorProfilesController(operatorProfileView, CO_PESSOA_LOGADA);
            }

            foreach (IHardwareView hardwareView in _ViewsList.OfType<IHardwareView>())
            {
                hardwareController = new DataControllers.HardwareController(hardwareView, CO_PESSOA_LOGADA);
            }

            foreach (IEscapeRouteView escapeRouteView in _ViewsList.OfType<IEscapeRouteView>())
            {
                escapeRouteController = new EscapeRoutesController(escapeRouteView, CO_PESSOA_LOGADA);
            }

            foreach (IReportsView reportsView in _ViewsList.OfType<IReportsView>())
            {
                // Unlike the others, ReportsController takes the person id first and the view
                // second.
                reportsController = new ReportsController(CO_PESSOA_LOGADA, reportsView);
            }
        }

        /// <summary>
        /// RefreshData - Informa ao usuário que existem dados desatualizados
        /// </summary>
        public void RefreshData()
        {
            // Calls RefreshData on each view in list order, whether or not it is the one shown.
            foreach (IAppView view in _ViewsList)
            {
                view.RefreshData();
            }
        }

        /// <summary>
        /// SetView - Mostra uma nova view na interface
        /// </summary>
        public void SetView(IAppView view)
        {
            _ActiveForm.LoadView(view);
        }

        public bool InitializeDataBase()
        {
            // A separate DataBase instance is used only to run Initialize; it is disposed after.
            using (DataBase data = new DataBase())
                return data.Initialize();
        }

        public void SelectViewByName(string name)
        {
            foreach (IAppView v in _ViewsList)
            {
                // Loads the first view whose GetViewName equals name and stops; if no view
                // matches, the form is left as it was.
                if (v.GetViewName() == name)
                {
                    _ActiveForm.LoadView(v);
                    return;
                }
            }
        }
    }
}
