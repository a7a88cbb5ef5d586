/*
 * Exercises PeopleController against the database. People are added, edited and read back through
 * fresh controllers, then removed and checked for documents, cards, visited hosts and presence.
 * Controllers come from Front.Start(7), and the assertions later find that 7 in
 * CO_PESSOA_CADASTRO. Most calls act on the person left in SelectedData, so the order of AddData,
 * SelectData and the update or remove calls decides which row a step touches. Stored state is
 * checked by reading rows back in a separate using block or through another controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Models;
using Xunit;

public class PeopleTests
{
    /// <summary>
    /// Called again wherever a step must read stored state through a controller other than the one
    /// that wrote it.
    /// </summary>
    static PeopleController People()
    {
        Db.Open();
        return Front.Start(7).Get<PeopleController>();
    }

    [Fact]
    public void A_person_is_added_edited_selected_and_searched()
    {
        PeopleController people = People();
        people.AddData("Maria Silva");
        // AddData leaves the new person selected, so its key is read straight from SelectedData,
        // and a new person starts with ST_ATIVO "1".
        decimal id = people.SelectedData.CO_SEQ_PESSOA;
        Assert.Equal("1", people.SelectedData.ST_ATIVO);

        // NU_RG and DS_EMAIL_PARTICULAR are empty strings and CO_EMPRESA is 0, and the assertions
        // below expect all three to come back null.
        var edit = new TB_PESSOA { CO_SEQ_PESSOA = id, NO_PESSOA = "Maria Souza", CO_TIPO_PESSOA = 2, NU_CPF = "52998224725", NU_RG = "", DS_EMAIL_PARTICULAR = "", CO_EMPRESA = 0 };
        people.UpdateData(edit);

        // Read through a fresh controller with the entity overload of SelectData, which returns
        // the stored row. CO_PESSOA_CADASTRO is 7 because that controller was started with 7.
        TB_PESSOA stored = People().SelectData(new TB_PESSOA { CO_SEQ_PESSOA = id });
        Assert.Equal("Maria Souza", stored.NO_PESSOA);
        Assert.Equal("52998224725", stored.NU_CPF);
        Assert.Null(stored.NU_RG);
        Assert.Null(stored.DS_EMAIL_PARTICULAR);
        Assert.Null(stored.CO_EMPRESA);
        Assert.Equal(7m, stored.CO_PESSOA_CADASTRO);

        PeopleController other = People();
        other.SelectData(id);
        Assert.Equal("Maria Souza", other.SelectedData.NO_PESSOA);
        // SearchText ignores case and also matches inside the CPF: "2998" is found within
        // "52998224725", while "Pedro" matches nothing.
        Assert.True(other.SearchText("souza"));
        Assert.True(other.SearchText("2998"));
        Assert.False(other.SearchText("Pedro"));
        Assert.Equal("Maria Souza", other.Get_NO_PESSOA(id));
        Assert.Equal(id, People().SelectData((int)id).CO_SEQ_PESSOA);
        // An id of 0 still gives an entity, whose key is 0 rather than null, and Get_NO_PESSOA(0)
        // gives an empty string.
        Assert.Equal(0m, other.SelectData(0).CO_SEQ_PESSOA);
        Assert.Equal("", other.Get_NO_PESSOA(0));
    }
}

/// <summary>
/// Covers the rules around a person: lookup lists, cascading removal, link tables with one row per
/// key, duplicate documents, card and visited-person checks, and presence.
/// </summary>
public class PeopleRulesTests
{
    static PeopleController People()
    {
        Db.Open();
        return Front.Start(7).Get<PeopleController>();
    }

    /// <summary>
    /// Adds a person, reselects it, optionally edits it through the setter and UpdateData, and
    /// returns its key. The new person stays selected, and later calls such as RemoveSelectedData,
    /// Update_TB_PESSOA_IDENTIFICADOR and Update_CO_PESSOA_VISITADA rely on that.
    /// </summary>
    static decimal NewPerson(PeopleController people, string name, Action<TB_PESSOA> set = null)
    {
        people.AddData(name);
        people.SelectData(people.SelectedData);
        if (set != null)
        {
            TB_PESSOA p = people.SelectedData;
            set(p);
            people.UpdateData(p);
        }
        return people.SelectedData.CO_SEQ_PESSOA;
    }

    /// <summary>
    /// Creates an active card of the given type and model through its own IdentifiersController and
    /// returns the key that AddData left selected.
    /// </summary>
    static decimal NewCard(string number, decimal type, decimal model = 1)
    {
        IdentifiersController cards = Front.Start().Get<IdentifiersController>();
        cards.AddData(new TB_IDENTIFICADOR { NU_IDENTIFICADOR = number, CO_TIPO_IDENTIFICADOR = type, CO_MODELO_IDENTIFICADOR = model, ST_ATIVO = "1" });
        return cards.SelectedData.CO_SEQ_IDENTIFICADOR;
    }

    [Fact]
    public void Lists_of_person_types_companies_and_departments()
    {
        PeopleController people = People();
        string company = Unique.Name("Acme");
        Db.Sql(@"INSERT INTO ""TB_EMPRESA"" (""NO_EMPRESA"", ""ST_ATIVO"") VALUES ({0}, '1')", company);
        // GetCompanysList is keyed by company name, so the unique name finds the row just
        // inserted.
        decimal companyId = people.GetCompanysList()[company];
        Db.Sql(@"INSERT INTO ""TB_DEPARTAMENTO"" (""NO_DEPARTAMENTO"", ""CO_EMPRESA"") VALUES ('Vendas', {0}), ('Compras', {0})", companyId);

        // Only visitors can be registered unless an employee is being edited.
        Assert.Equal(new[] { "Visitante" }, people.Get_TB_TIPO_PERFIL_ITEMS().Keys);
        // With editEmployee set, the list holds every DS_TIPO of TB_TIPO_PESSOA. Both sides are
        // sorted before comparing, so key order is not relied on.
        people.editEmployee = true;
        using (var db = Db.Open())
            Assert.Equal(db.TB_TIPO_PESSOA.Select(x => x.DS_TIPO).OrderBy(x => x).ToList(), people.Get_TB_TIPO_PERFIL_ITEMS().Keys.OrderBy(x => x));
        Assert.Equal(new[] { "Compras", "Vendas" }, people.GetDepartmentList(companyId).Keys.OrderBy(k => k));
        // A company key of 0 or null yields null, not an empty dictionary.
        Assert.Null(people.GetDepartmentList(0));
        Assert.Null(people.GetDepartmentList(null));
    }

    [Fact]
    public void Removing_a_person_switches_off_everything_linked_to_it()
    {
        PeopleController people = People();
        decimal id = NewPerson(people, "To remove");
        // Links of every kind are made to the person. One is an identifier with status "2", which
        // shows that removal also switches off rows that were not "1".
        Db.Sql(@"INSERT INTO ""TB_EMPRESA"" (""NO_EMPRESA"", ""CO_PESSOA_RESPONSAVEL"", ""ST_ATIVO"") VALUES ({0}, {1}, '1');
                 INSERT INTO ""TB_OPERADOR"" (""NO_LOGIN"", ""CO_PESSOA"", ""ST_ATIVO"") VALUES ({0}, {1}, '1');
                 INSERT INTO ""TB_PERFIL_ACESSO"" (""CO_PESSOA"", ""ST_ATIVO"") VALUES ({1}, '1');
                 INSERT INTO ""TB_PERMISSAO_ACESSO"" (""CO_PESSOA"", ""ST_ATIVO"") VALUES ({1}, '1');
                 INSERT INTO ""TB_PESSOA_IDENTIFICADOR"" (""CO_PESSOA"", ""ST_ATIVO"") VALUES ({1}, '2')", Unique.Name("r"), id);

        people.RemoveSelectedData();

        using (var db = Db.Open())
        {
            TB_PESSOA p = db.TB_PESSOA.Find(id);
            Assert.Equal("0", p.ST_ATIVO);
            // Removal keeps CO_PESSOA_CADASTRO at 7, the number given to Front.Start.
            Assert.Equal(7m, p.CO_PESSOA_CADASTRO);
            Assert.All(p.TB_OPERADOR, x => Assert.Equal("0", x.ST_ATIVO));
            Assert.All(p.TB_PERFIL_ACESSO, x => Assert.Equal("0", x.ST_ATIVO));
            Assert.All(p.TB_PERMISSAO_ACESSO, x => Assert.Equal("0", x.ST_ATIVO));
            Assert.All(p.TB_PESSOA_IDENTIFICADOR, x => Assert.Equal("0", x.ST_ATIVO));
            // The identifier link is updated in place, so it stays a single row, now "0".
            Assert.Single(p.TB_PESSOA_IDENTIFICADOR);
            // Companies the person was responsible for are detached, and none keep this
            // CO_PESSOA_RESPONSAVEL.
            Assert.Empty(p.TB_EMPRESA1);
            Assert.Equal(0, db.TB_EMPRESA.Count(e => e.CO_PESSOA_RESPONSAVEL == id));
        }
    }

    [Fact]
    public void Access_permissions_and_profiles_keep_one_row_each()
    {
        PeopleController people = People();
        decimal id = NewPerson(people, "Permissions");

        // Update_TB_PERMISSAO_ACESSO changes only the keys it is given. After the second call -12
        // stays "1", -11 becomes "0" and -10 is added, with one row per location.
        people.Update_TB_PERMISSAO_ACESSO(new Dictionary<decimal, string> { { -12, "1" }, { -11, "1" } });
        people.Update_TB_PERMISSAO_ACESSO(new Dictionary<decimal, string> { { -11, "0" }, { -10, "1" } });
        // Update_TB_PERFIL_ACESSO instead takes the full list. Profile 1, absent from the second
        // list, is switched to "0", 2 stays "1" and 3 is added.
        people.Update_TB_PERFIL_ACESSO(new List<decimal> { 1, 2 });
        people.Update_TB_PERFIL_ACESSO(new List<decimal> { 2, 3 });
        using (var db = Db.Open())
        {
            Assert.Equal(new[] { "-12:1", "-11:0", "-10:1" }, db.TB_PERMISSAO_ACESSO.Where(x => x.CO_PESSOA == id).OrderBy(x => x.CO_LOCALIDADE)
                .ToList().Select(x => x.CO_LOCALIDADE + ":" + x.ST_ATIVO));
            Assert.Equal(new[] { "1:0", "2:1", "3:1" }, db.TB_PERFIL_ACESSO.Where(x => x.CO_PESSOA == id).OrderBy(x => x.CO_TIPO_PERFIL)
                .ToList().Select(x => x.CO_TIPO_PERFIL + ":" + x.ST_ATIVO));
        }

        // Clear_TB_PERMISSAO_ACESSO switches every permission row of the person to "0", whatever
        // its key.
        people.Clear_TB_PERMISSAO_ACESSO(id);
        using (var db = Db.Open())
            Assert.All(db.TB_PERMISSAO_ACESSO.Where(x => x.CO_PESSOA == id).ToList(), x => Assert.Equal("0", x.ST_ATIVO));
    }

    [Fact]
    public void Documents_held_by_another_active_person_are_reported()
    {
        PeopleController people = People();
        string n = Guid.NewGuid().ToString("N").Substring(0, 10);
        // Holder gets a unique CNH, passport, RG and CPF. Gone is then removed with its RG,
        // because NewPerson left Gone selected.
        NewPerson(people, "Holder", p => { p.NU_CNH = "C" + n; p.NU_PASSAPORTE = "P" + n; p.NU_RG = "R" + n; p.NU_CPF = n; });
        NewPerson(people, "Gone", p => p.NU_RG = "G" + n);
        people.RemoveSelectedData();
        NewPerson(people, "Checker");

        Assert.Equal("Holder", people.Verify_CNH("C" + n));
        Assert.Equal("Holder", people.Verify_PASSPORT("P" + n));
        Assert.Equal("Holder", people.Verify_RG("R" + n));
        // Only active people count: Gone's RG is reported free after removal, as are an unknown
        // number and an empty string.
        Assert.Null(people.Verify_RG("G" + n));
        Assert.Null(people.Verify_CNH("free" + n));
        Assert.Null(people.Verify_CNH(""));
        string found = null;
        // When someone else holds the CPF, the holder's name comes back and MessageBoxes.Closed is
        // expected to give 1. When the second argument equals the CPF itself, nothing is reported
        // and it gives 0.
        Assert.Equal(1, MessageBoxes.Closed(() => found = people.Verify_CPF_On_Database(n, null)));
        Assert.Equal("Holder", found);
        Assert.Equal(0, MessageBoxes.Closed(() => found = people.Verify_CPF_On_Database("x" + n, null)));
        Assert.Null(found);
        Assert.Equal(0, MessageBoxes.Closed(() => found = people.Verify_CPF_On_Database(n, n)));
        Assert.Null(found);
    }

    [Fact]
    public void Card_assignment_rules()
    {
        PeopleController people = People();
        // Cards of types 1, 4 and 8; the card type decides which person types may receive each
        // card in the checks below.
        decimal badge = NewCard(Unique.Name("b"), 1), visitorCard = NewCard(Unique.Name("v"), 4), garage = NewCard(Unique.Name("g"), 8);
        NewPerson(people, "Card holder");
        // The badge is linked with false, which stores status "2", yet it still blocks another
        // person, as the error naming Card holder shows.
        people.Update_TB_PESSOA_IDENTIFICADOR(new Dictionary<decimal, bool> { { badge, false } });
        NewPerson(people, "Applicant");
        string error;

        // Key 0 gives "Cartão inválido.", a card linked to someone else gives that holder's name,
        // and an empty person type gives its own message. A passing check sets error to "".
        Assert.False(people.Verify_TB_PESSOA_IDENTIFICADOR(0, out error, "Funcionário"));
        Assert.Equal("Cartão inválido.", error);
        Assert.False(people.Verify_TB_PESSOA_IDENTIFICADOR(badge, out error, "Funcionário"));
        Assert.Equal("Identificador já cadastrado para:\nCard holder", error);
        Assert.False(people.Verify_TB_PESSOA_IDENTIFICADOR(visitorCard, out error, ""));
        Assert.Equal("Selecione primeiro um tipo de pessoa.", error);
        Assert.False(people.Verify_TB_PESSOA_IDENTIFICADOR(visitorCard, out error, "Funcionário"));
        // Among the pairs tried, type 4 passes only with "Visitante" and type 8 only with
        // "Terceiro".
        Assert.False(people.Verify_TB_PESSOA_IDENTIFICADOR(garage, out error, "Visitante"));
        Assert.False(people.Verify_TB_PESSOA_IDENTIFICADOR(garage, out error, "Funcionário"));
        Assert.Equal("Não se pode associar um identificador do tipo Garagem à uma pessoa do tipo Funcionário.", error);
        Assert.True(people.Verify_TB_PESSOA_IDENTIFICADOR(visitorCard, out error, "Visitante"));
        Assert.True(people.Verify_TB_PESSOA_IDENTIFICADOR(garage, out error, "Terceiro"));
        Assert.Equal("", error);

        // A card whose link was removed (status "0") is free again.
        NewPerson(people, "Card holder 2");
        // Linking with true and then updating with an empty dictionary leaves the link at "0",
        // which frees the card.
        people.Update_TB_PESSOA_IDENTIFICADOR(new Dictionary<decimal, bool> { { visitorCard, true } });
        people.Update_TB_PESSOA_IDENTIFICADOR(new Dictionary<decimal, bool>());
        NewPerson(people, "Visitor");
        Assert.True(people.Verify_TB_PESSOA_IDENTIFICADOR(visitorCard, out error, "Visitante"));
        // By default the card type is appended after ": ", while passing false gives the bare
        // model name.
        Assert.Equal("Proximidade: Visitante", people.Get_TB_MODELO_IDENTIFICADOR_NO_MODELO(visitorCard));
        Assert.Equal("Proximidade", people.Get_TB_MODELO_IDENTIFICADOR_NO_MODELO(visitorCard, false));
    }

    [Fact]
    public void Person_cards_update_marks_active_kept_and_removed_links()
    {
        PeopleController people = People();
        decimal a = NewCard(Unique.Name("a"), 1), b = NewCard(Unique.Name("b"), 1), c = NewCard(Unique.Name("c"), 1), d = NewCard(Unique.Name("d"), 1);
        decimal id = NewPerson(people, "Cards");
        // The second call traces the rule. A key mapped to true becomes "1" and one mapped to
        // false becomes "2", whether or not it was linked before. A linked key missing from the
        // dictionary becomes "0".
        people.Update_TB_PESSOA_IDENTIFICADOR(new Dictionary<decimal, bool> { { a, true }, { b, true }, { c, true } });
        people.Update_TB_PESSOA_IDENTIFICADOR(new Dictionary<decimal, bool> { { a, true }, { b, false }, { d, false } });

        using (var db = Db.Open())
            Assert.Equal(new[] { a + ":1", b + ":2", c + ":0", d + ":2" }, db.TB_PESSOA_IDENTIFICADOR.Where(x => x.CO_PESSOA == id)
                .OrderBy(x => x.CO_IDENTIFICADOR).ToList().Select(x => x.CO_IDENTIFICADOR + ":" + x.ST_ATIVO));
    }

    [Fact]
    public void Visited_person_rules_and_update()
    {
        PeopleController people = People();
        // Host gets CO_TIPO_PESSOA 1 and Guest gets 2. Guest, added last, stays selected for
        // Update_CO_PESSOA_VISITADA.
        decimal employee = NewPerson(people, "Host", p => p.CO_TIPO_PESSOA = 1);
        decimal visitor = NewPerson(people, "Guest", p => p.CO_TIPO_PESSOA = 2);
        string error;

        // The third argument is the type of the person being edited. Only a "Visitante" may have a
        // visited person, that host must not be a visitor, and key 0 is refused too.
        Assert.False(people.Verify_TB_PESSOA_VISITADA(employee, out error, "Funcionário"));
        Assert.Equal("Só é possível cadastrar Pessoa Visitada para Visitantes.", error);
        Assert.False(people.Verify_TB_PESSOA_VISITADA(visitor, out error, "Visitante"));
        Assert.Equal("Um visitante não pode receber visitas.", error);
        Assert.False(people.Verify_TB_PESSOA_VISITADA(0, out error, "Visitante"));
        Assert.True(people.Verify_TB_PESSOA_VISITADA(employee, out error, "Visitante"));

        // Writes the host into CO_PESSOA_VISITADA of the selected person, Guest.
        people.Update_CO_PESSOA_VISITADA(employee);
        using (var db = Db.Open())
            Assert.Equal(employee, db.TB_PESSOA.Find(visitor).CO_PESSOA_VISITADA);
    }

    [Fact]
    public void A_person_is_inside_when_the_last_access_in_perimeter_37_was_an_entry()
    {
        PeopleController people = People();
        decimal inside = NewPerson(people, "In"), outside = NewPerson(people, "Out"), elsewhere = NewPerson(people, "Elsewhere");
        // Each last access points to a TB_REGISTRO_ACESSO row keyed by the negated person id. In
        // has value 1 in perimeter 37, Out has value 2 in 37, and Elsewhere has value 1 in 36.
        Db.Sql(@"INSERT INTO ""TB_REGISTRO_ACESSO"" VALUES (-{0}, 1), (-{1}, 2), (-{2}, 1);
                 INSERT INTO ""TB_ULTIMO_ACESSO"" (""CO_PESSOA"", ""CO_PERIMETRO"", ""CO_REGISTRO_ACESSO"") VALUES ({0}, 37, -{0}), ({1}, 37, -{1}), ({2}, 36, -{2})",
            inside, outside, elsewhere);

        // Only In counts as inside. The same value in perimeter 36, value 2 in 37, or a person
        // with no rows all give false.
        Assert.True(people.Verify_PersonInside(inside));
        Assert.False(people.Verify_PersonInside(outside));
        Assert.False(people.Verify_PersonInside(elsewhere));
        Assert.False(people.Verify_PersonInside(-1));
    }
}
