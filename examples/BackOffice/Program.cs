/*
 * Runs the back office once from a console. A View and a Form are handed to AppController, and the
 * database is prepared. Then a company, a person tied to it and an operator for that person are
 * stored, read back and printed, ending with two password checks. Main reads the view's
 * controllers straight from its fields, so the SetController overloads must have filled them
 * before their first use. A timestamp in each name keeps one run's rows apart from earlier runs.
 */
using System;
using System.Collections.Generic;
using Controllers;
using Controllers.DataControllers;
using Controllers.Interfaces;
using Models;

// The caller's part of the back office: a form and views that print what the controllers hand
// them, joined by AppController, and a few jobs run end to end.
class View : IPersonView, ICompanyView, IOperatorView
{
    /// <summary>
    /// Null until the matching SetController call; Main dereferences them without a check.
    /// </summary>
    public PeopleController People;
    public CompaniesController Companies;
    public OperatorsController Operators;

    public void SetController(PeopleController controller) { People = controller; Console.WriteLine("view: got the people controller"); }
    public void SetController(CompaniesController controller) { Companies = controller; Console.WriteLine("view: got the companies controller"); }
    public void SetController(OperatorsController controller) { Operators = controller; Console.WriteLine("view: got the operators controller"); }
    /// <summary>
    /// The app controller is only acknowledged, not kept.
    /// </summary>
    public void SetAppController(AppController controller) { Console.WriteLine("view: got the app controller"); }
    public void LoadToView(object data) { Console.WriteLine("view: shows " + data); }
    public void RefreshData(bool all = false) { Console.WriteLine("view: refresh"); }
    /// <summary>
    /// Must equal the name Main passes to SelectViewByName.
    /// </summary>
    public string GetViewName() { return "main"; }
    public void Clear() { }
    public void LoadBaseView() { }
    public void BuildList() { }
    public void SaveChanges() { }
    public void SetDialogMode(bool mode) { }
    public decimal GetSelectedID() { return 0; }
    public string GetSelectedText() { return ""; }
    public void SetSearchText(string text) { }
    public void SelectSerchText() { }
}

class Form : IAppForm
{
    public void LoadView(IAppView view) { Console.WriteLine("form: loads view " + view.GetViewName()); }
    public void SetController(AppController controller) { Console.WriteLine("form: got the app controller"); }
    public void ClearView() { }
    public void HomeView() { }
    public void SaveChanges() { }
}

static class Program
{
    static int Main()
    {
        var view = new View();
        var app = new AppController(new Form(), new List<IAppView> { view }, 1);
        // Nothing touches the controllers' data until the database is ready; exit code 1 tells a
        // failed start from a normal run, which returns 0.
        if (!app.InitializeDataBase())
        {
            Console.WriteLine("database not ready");
            return 1;
        }
        app.SelectViewByName("main");

        // Hours, minutes and seconds: at 14:05:09 the company becomes "Acme 140509". Two runs
        // within the same second reuse the same names.
        string stamp = DateTime.Now.ToString("HHmmss");
        view.Companies.AddData(new TB_EMPRESA { NO_EMPRESA = "Acme " + stamp, NU_TELEFONE = "61 3333-0000", ST_ATIVO = "1" });
        Console.WriteLine("companies matching 'acme " + stamp + "': " + view.Companies.GetData("acme " + stamp, 50));

        view.People.AddData("Maria Silva " + stamp);
        // Relies on AddData leaving the new person as SelectedData, with its key already set.
        decimal id = view.People.SelectedData.CO_SEQ_PESSOA;
        TB_PESSOA person = view.People.SelectData(view.People.SelectedData);
        person.CO_EMPRESA = view.Companies.SelectedData.CO_SEQ_EMPRESA;
        person.NU_CPF = "52998224725";
        view.People.UpdateData(person);
        // Selecting again by key makes SelectedData reflect the stored update, so the TB_EMPRESA
        // read below follows the CO_EMPRESA just set.
        view.People.SelectData(id);
        Console.WriteLine("person " + id + ": " + view.People.SelectedData.NO_PESSOA + ", CPF " + view.People.SelectedData.NU_CPF
            + ", company " + view.People.SelectedData.TB_EMPRESA.NO_EMPRESA);
        Console.WriteLine("selected person matches 'acme': " + view.People.SearchText("acme"));

        // The login carries the stamp, so each run adds a new operator tied to the person by that
        // person's key.
        view.Operators.AddData(new TB_OPERADOR { NO_LOGIN = "maria" + stamp, DS_SENHA = "secret", CO_PESSOA = id, ST_ATIVO = "1" });
        var logIn = new LogInController(1);
        string name;
        decimal? personOfOperator;
        decimal? op = logIn.ValidateUser("maria" + stamp, out name, out personOfOperator);
        // op.Value throws InvalidOperationException when ValidateUser returns null, so an unknown
        // login ends the run here.
        Console.WriteLine("log in maria" + stamp + ": operator " + op + " (" + name + "), password 'secret' "
            + (logIn.ValidatePassword(op.Value, "secret") ? "accepted" : "refused") + ", 'wrong' "
            + (logIn.ValidatePassword(op.Value, "wrong") ? "accepted" : "refused"));
        return 0;
    }
}
