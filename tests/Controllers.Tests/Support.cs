/*
 * Front implements the application form interface and a long list of view interfaces, so that
 * AppController can be built against a single object. Each SetController call files its controller
 * by runtime type for Get<T> to return, and the loaded view, shown data and refresh count stay in
 * public fields for tests to read. MessageBoxes runs an action while a WinForms timer closes any
 * open forms, and Unique builds names that keep tests apart on the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Controllers;
using Controllers.DataControllers;
using Controllers.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The front end's part: a form and a view of every kind, recording what they are handed.</summary>
public class Front : IAppForm, IPersonView, IIdentifierView, IPlaceView, IPerimeterView, ITimeZoneView, IAccessProfileView,
    ISettingsView, ICompanyView, IJobView, IOperatorView, IOperatorProfileView, IHardwareView, IEscapeRouteView, IReportsView
{
    /// <summary>
    /// Keyed by each controller's concrete type, so a second controller of the same type replaces
    /// the first.
    /// </summary>
    public readonly Dictionary<Type, object> Controllers = new Dictionary<Type, object>();
    public AppController App;
    public IAppView Loaded;
    public object Shown;
    public int Refreshed;
    public string Name = "front";

    /// <summary>A front end with one view of every kind, joined by AppController as the program does.</summary>
    public static Front Start(decimal person = 1)
    {
        var front = new Front();
        // The same object goes in as the form and as the only entry of the view list, and person
        // is passed through unchanged.
        front.App = new AppController(front, new List<IAppView> { front }, person);
        return front;
    }

    /// <summary>
    /// The lookup uses typeof(T), so T must be the exact controller class and not a base type or
    /// interface; a type never set throws KeyNotFoundException.
    /// </summary>
    public T Get<T>() { return (T)Controllers[typeof(T)]; }

    /// <summary>
    /// GetType() gives the runtime type, so a subclass instance is filed under the subclass.
    /// </summary>
    void Set(object controller) { Controllers[controller.GetType()] = controller; }
    public void SetController(AppController controller) { App = controller; }
    public void SetController(PeopleController controller) { Set(controller); }
    public void SetController(IdentifiersController controller) { Set(controller); }
    public void SetController(PlacesController controller) { Set(controller); }
    public void SetController(PerimeterController controller) { Set(controller); }
    public void SetController(TimeZonesController controller) { Set(controller); }
    public void SetController(AccessProfilesController controller) { Set(controller); }
    public void SetController(SettingsController controller) { Set(controller); }
    public void SetController(CompaniesController controller) { Set(controller); }
    public void SetController(JobPositionsController controller) { Set(controller); }
    public void SetController(OperatorsController controller) { Set(controller); }
    public void SetController(OperatorProfilesController controller) { Set(controller); }
    public void SetController(HardwareController controller) { Set(controller); }
    public void SetController(EscapeRoutesController controller) { Set(controller); }
    public void SetController(ReportsController controller) { Set(controller); }
    /// <summary>
    /// Both this and SetController(AppController) write App, so whichever call comes last wins.
    /// </summary>
    public void SetAppController(AppController controller) { App = controller; }
    public void LoadView(IAppView view) { Loaded = view; }
    public void LoadToView(object data) { Shown = data; }
    /// <summary>
    /// Only counts calls; the all flag is ignored.
    /// </summary>
    public void RefreshData(bool all = false) { Refreshed++; }
    public string GetViewName() { return Name; }
    public void ClearView() { }
    public void HomeView() { }
    public void SaveChanges() { }
    public void Clear() { }
    public void LoadBaseView() { }
    public void LoadToView() { }
    public void BuildList() { }
    public void SetDialogMode(bool mode) { }
    public decimal GetSelectedID() { return 0; }
    public string GetSelectedText() { return ""; }
    public void SetSearchText(string text) { }
    public void SelectSerchText() { }
}

public static class MessageBoxes
{
    /// <summary>Runs an action, closing each message box it shows; returns how many it showed.</summary>
    public static int Closed(Action action)
    {
        int closed = 0;
        // A WinForms timer ticks only while this thread pumps messages, as it does inside the
        // modal loop of a box that action shows; it checks every 50 ms.
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies the collection first, because closing a form removes it from
                // Application.OpenForms. Every open form is closed and counted, not only message
                // boxes.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Close();
                    closed++;
                }
            };
            timer.Start();
            // action runs on this thread; the timer is disposed as soon as it returns, so no tick
            // fires afterwards.
            action();
        }
        return closed;
    }
}

/// <summary>A name no other test uses, so that tests on the shared database don't meet.</summary>
public static class Unique
{
    /// <summary>
    /// Shared by all tests and bumped on each Name call, so a repeated token still yields a new
    /// name.
    /// </summary>
    static int count;
    /// <summary>
    /// The first 8 hex digits of a new Guid in "N" format, which has no hyphens, e.g. "3f2a9c1b".
    /// </summary>
    public static string Token() { return Guid.NewGuid().ToString("N").Substring(0, 8); }
    /// <summary>
    /// For example, the first call Name("role") gives "role 3f2a9c1b1".
    /// </summary>
    public static string Name(string prefix) { return prefix + " " + Token() + (++count); }
}
