/*
 * Checks that the application controller wires its views and controllers together, and that the
 * report lookups read the reference rows Db seeds. The first test builds an AppController over two
 * Front views with logged person 5, then follows view selection by name, refresh and database
 * setup. The second reads the type and reason lists. Db.Open must come before any call that reads
 * the database, because it asserts that the schema and seed rows are in place.
 */
using System.Collections.Generic;
using Controllers;
using Controllers.DataControllers;
using Controllers.Interfaces;
using Xunit;

public class AppTests
{
    [Fact]
    public void App_start_gives_each_view_its_controller_and_loads_views_by_name()
    {
        var other = new Front { Name = "other" };
        var front = new Front();
        // The last argument is the logged person, and each of the fourteen controllers checked
        // below is expected to carry it as CO_PESSOA_LOGADA.
        var app = new AppController(front, new List<IAppView> { front, other }, 5);

        Assert.Same(app, front.App);
        Assert.Same(app, other.App);
        foreach (var type in new[] { typeof(PeopleController), typeof(IdentifiersController), typeof(PlacesController), typeof(PerimeterController),
            typeof(TimeZonesController), typeof(AccessProfilesController), typeof(SettingsController), typeof(CompaniesController),
            typeof(JobPositionsController), typeof(OperatorsController), typeof(OperatorProfilesController), typeof(HardwareController),
            typeof(EscapeRoutesController), typeof(ReportsController) })
            Assert.Equal(5m, ((DataController)other.Controllers[type]).CO_PESSOA_LOGADA);

        app.SelectViewByName("other");
        Assert.Same(other, front.Loaded);
        // An unknown name leaves the loaded view as it was.
        app.SelectViewByName("missing");
        Assert.Same(other, front.Loaded);
        app.SetView(front);
        Assert.Same(front, front.Loaded);

        app.RefreshData();
        Assert.Equal(1, front.Refreshed);
        Assert.Equal(1, other.Refreshed);

        Db.Open();
        Assert.True(app.InitializeDataBase());
    }

    [Fact]
    public void Reports_lists_of_types()
    {
        ReportsController reports = Front.Start().Get<ReportsController>();
        Db.Open();
        Dictionary<string, decimal> cards = reports.Get_TIPO_IDENTIFICADOR();
        Assert.Equal(4m, cards["Visitante"]);
        // Seed row 9 'Antigo' has '0' in its third column and is left out, while row 4 with '1' is
        // listed under its name.
        Assert.False(cards.ContainsKey("Antigo"));
        Assert.Equal(2m, reports.GET_TIPO_PESSOA()["Visitante"]);
        Assert.Equal(1, reports.GetData("anything", 0));
        Assert.Equal(1m, reports.GetMotivoBloqueioList()["Perda"]);
        Assert.False(reports.GetMotivoBloqueioList().ContainsKey("Demissão"));
    }
}
