/*
 * Runs the operator, company, job position and settings controllers through add, edit, search,
 * stepping, selection and removal on the shared database. Start opens the database and builds a
 * front with logged person 9. Person adds a person through its own front and, when given a setter,
 * saves the changed entity. GetData(text, limit) returns the match count: with two matches, limit
 * 2 leaves DataList empty while limit 3 fills it. Removing an operator, company or job position
 * sets ST_ATIVO to '0' and clears the links to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Controllers.DataControllers;
using Models;
using Xunit;

public class OfficeTests
{
    static Front Start()
    {
        Db.Open();
        return Front.Start(9);
    }

    static decimal Person(string name, Action<TB_PESSOA> set = null)
    {
        PeopleController people = Front.Start().Get<PeopleController>();
        people.AddData(name);
        // Selecting the new person returns its entity, which the setter changes before UpdateData
        // saves it.
        TB_PESSOA p = people.SelectData(people.SelectedData);
        if (set != null)
        {
            set(p);
            people.UpdateData(p);
        }
        return p.CO_SEQ_PESSOA;
    }

    [Fact]
    public void Operators_are_added_edited_searched_stepped_selected_and_removed()
    {
        Front front = Start();
        var operators = front.Get<OperatorsController>();
        string token = Unique.Token();
        // The person holds job position 5, which removing the operator later clears.
        decimal person = Person("Person " + token, p => p.CO_CARGO = 5);
        operators.AddData(new TB_OPERADOR { NO_LOGIN = "a" + token, DS_SENHA = "one", ST_ATIVO = "1", CO_PESSOA = person });
        decimal first = operators.SelectedData.CO_SEQ_OPERADOR;
        operators.AddData(new TB_OPERADOR { NO_LOGIN = "b" + token, DS_SENHA = "two", ST_ATIVO = "1", CO_PESSOA = person });
        // AddData stores the MD5 hash of the password rather than the password itself.
        Assert.Equal(HASH_MD5.GetMd5Hash("two"), operators.SelectedData.DS_SENHA);

        // Without the second argument the password text is ignored and the old hash kept; with
        // true the new text is hashed and stored.
        operators.UpdateData(new TB_OPERADOR { CO_SEQ_OPERADOR = first, NO_LOGIN = "c" + token, DS_SENHA = "ignored", ST_ATIVO = "1", CO_PESSOA = person });
        Assert.Equal(HASH_MD5.GetMd5Hash("one"), operators.SelectedData.DS_SENHA);
        operators.UpdateData(new TB_OPERADOR { CO_SEQ_OPERADOR = first, NO_LOGIN = "c" + token, DS_SENHA = "three", ST_ATIVO = "1", CO_PESSOA = person }, true);
        Assert.Equal(HASH_MD5.GetMd5Hash("three"), operators.SelectedData.DS_SENHA);

        // Found by login or by the person's name; past the limit only the count comes back.
        Assert.Equal(1, operators.GetData("C" + token, 10));
        // Both operators match the person's name. At limit 2 the count reaches the limit, so
        // DataList stays empty.
        Assert.Equal(2, operators.GetData("person " + token, 2));
        Assert.Empty(operators.DataList);
        operators.NextData();
        Assert.Equal(2, operators.GetData("person " + token, 3));
        // Three steps over the two listed operators end on the list's first entry, the same
        // object.
        operators.NextData();
        operators.NextData();
        operators.NextData();
        Assert.Same(operators.DataList[0], operators.SelectedData);
        operators.SelectData(first);
        Assert.Equal("c" + token, ((TB_OPERADOR)front.Shown).NO_LOGIN);
        operators.ReloadData();
        // SearchText checks only the selected operator: its person's name matches in any case, but
        // the other operator's login does not.
        Assert.True(operators.SearchText("PERSON " + token));
        Assert.False(operators.SearchText("b" + token));

        // Replacing profiles {1, 2} by {2, 3} keeps every row: 1 is set to '0', 2 stays '1' and 3
        // is added as '1'.
        operators.Update_TB_PERFIL_OPERADOR(new List<decimal> { 1, 2 });
        operators.Update_TB_PERFIL_OPERADOR(new List<decimal> { 2, 3 });
        operators.RemoveSelectedData();
        using (var db = Db.Open())
        {
            Assert.Equal(new[] { "1:0", "2:1", "3:1" }, db.TB_PERFIL_OPERADOR.Where(x => x.CO_OPERADOR == first).OrderBy(x => x.CO_PERFIL).ToList().Select(x => x.CO_PERFIL + ":" + x.ST_ATIVO));
            Assert.Equal("0", db.TB_OPERADOR.Find(first).ST_ATIVO);
            Assert.Null(db.TB_PESSOA.Find(person).CO_CARGO);
        }
        // The removed operator is no longer counted, so only the other one matches.
        Assert.Equal(1, operators.GetData("person " + token, 3));
    }

    [Fact]
    public void Companies_are_added_edited_searched_word_by_word_and_removed()
    {
        Front front = Start();
        var companies = front.Get<CompaniesController>();
        string token = Unique.Token();
        decimal boss = Person("Boss " + token, p => { p.NU_TELEFONE_CELULAR = "99"; p.DS_EMAIL_PROFISSIONAL = "boss@acme"; });
        companies.AddData(new TB_EMPRESA { NO_EMPRESA = "Sul Acme " + token, NU_TELEFONE = "61 3333", ST_ATIVO = "1" });
        decimal acme = companies.SelectedData.CO_SEQ_EMPRESA;
        companies.AddData(new TB_EMPRESA { NO_EMPRESA = "Norte " + token, DS_EMPRESA = "x", NU_TELEFONE = "61 4444", ST_ATIVO = "1" });
        companies.UpdateData(new TB_EMPRESA { CO_SEQ_EMPRESA = acme, NO_EMPRESA = "Sul Acme Ltda " + token, DS_EMPRESA = "Tools", NU_TELEFONE = "61 3333", CO_PESSOA_RESPONSAVEL = boss, ST_ATIVO = "1" });

        // Search goes word by word: the token and 'acme' must both appear, in any order, so adding
        // 'oeste' finds nothing. The phone number is searched too.
        Assert.Equal(1, companies.GetData(token + " acme", 10));
        Assert.Equal(0, companies.GetData(token + " acme oeste", 10));
        Assert.Equal(1, companies.GetData("4444", 10));
        Assert.Equal(2, companies.GetData(token, 2));
        Assert.Empty(companies.DataList);
        // With an empty list, stepping keeps the selection and an id is found in the database.
        companies.NextData();
        companies.SelectData(acme);
        Assert.Equal("Tools", ((TB_EMPRESA)front.Shown).DS_EMPRESA);
        // This overload tests the given company rather than the selection, and 'Norte' has no
        // 'sul'.
        Assert.False(companies.SearchText(new TB_EMPRESA { NO_EMPRESA = "Norte" }, "sul"));
        Assert.Equal(2, companies.GetData(token, 3));
        companies.NextData();
        companies.SelectData(acme);
        Assert.Same(companies.SelectedData, front.Shown);
        companies.ReloadData();
        Assert.Equal("Tools", companies.SelectedData.DS_EMPRESA);
        Assert.True(companies.SearchText("tools"));
        // The selected company's own current name gives false, and its former name, now held by no
        // company, gives true.
        Assert.False(companies.VerifyCompanyName("Sul Acme Ltda " + token));
        Assert.True(companies.VerifyCompanyName("Sul Acme " + token));

        string phone, mail, name;
        companies.GET_PHONE_AND_MAIL(boss, out phone, out mail, out name);
        Assert.Equal("99 boss@acme Boss " + token, phone + " " + mail + " " + name);
        // No person -1 exists, so all three outputs are empty strings, joined here by two spaces.
        companies.GET_PHONE_AND_MAIL(-1, out phone, out mail, out name);
        Assert.Equal("  ", phone + " " + mail + " " + name);
        decimal worker = Person("Worker " + token, p => { p.CO_EMPRESA = acme; });
        Db.Sql(@"INSERT INTO ""TB_DEPARTAMENTO"" (""NO_DEPARTAMENTO"", ""CO_EMPRESA"", ""ST_ATIVO"") VALUES ('D', {0}, '1')", acme);
        // The worker, whose CO_EMPRESA is the selected company, is the only name listed.
        Assert.Equal(new[] { "Worker " + token }, companies.GET_EMPLOYEES());

        // A company deleted meanwhile can't be selected: the failure reaches the caller, the view keeps its company.
        decimal norte = companies.DataList.Single(c => c.CO_SEQ_EMPRESA != acme).CO_SEQ_EMPRESA;
        Db.Sql(@"DELETE FROM ""TB_EMPRESA"" WHERE ""CO_SEQ_EMPRESA"" = {0}", norte);
        Assert.ThrowsAny<Exception>(() => companies.SelectData(norte));
        Assert.Same(companies.SelectedData, front.Shown);

        // Removing the company sets its ST_ATIVO and its department's to '0' and clears CO_EMPRESA
        // on its people.
        companies.RemoveSelectedData();
        // A removed company is no longer edited, and the caller is told.
        Assert.Throws<InvalidOperationException>(() => companies.UpdateData(new TB_EMPRESA { CO_SEQ_EMPRESA = acme, NO_EMPRESA = "x", ST_ATIVO = "1" }));
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_EMPRESA.Find(acme).ST_ATIVO);
            Assert.Null(db.TB_PESSOA.Find(worker).CO_EMPRESA);
            Assert.Equal("0", db.TB_DEPARTAMENTO.Single(d => d.CO_EMPRESA == acme).ST_ATIVO);
        }
        // Nothing matches now: the other company was deleted and this one is inactive.
        Assert.Equal(0, companies.GetData(token, 3));
    }

    [Fact]
    public void Job_positions_are_added_edited_searched_and_removed()
    {
        Front front = Start();
        var jobs = front.Get<JobPositionsController>();
        string token = Unique.Token();
        jobs.AddData(new TB_CARGO { NO_CARGO = "Guard " + token, DS_CARGO = "Night", ST_ATIVO = "1" });
        decimal guard = jobs.SelectedData.CO_SEQ_CARGO;
        jobs.AddData(new TB_CARGO { NO_CARGO = "Clerk " + token, DS_CARGO = "Day", ST_ATIVO = "1" });
        // The new description holds the token, which the 'shift' search below finds.
        jobs.UpdateData(new TB_CARGO { CO_SEQ_CARGO = guard, NO_CARGO = "Guard " + token, DS_CARGO = "Night shift " + token });

        Assert.Equal(2, jobs.GetData(token, 2));
        Assert.Empty(jobs.DataList);
        Assert.Equal(1, jobs.GetData("shift " + token, 3));
        Assert.Equal(2, jobs.GetData(token.ToUpper(), 3));
        jobs.NextData();
        jobs.SelectData(guard);
        Assert.Same(jobs.SelectedData, front.Shown);
        jobs.ReloadData();
        Assert.Equal("Night shift " + token, jobs.SelectedData.DS_CARGO);
        // The recorded CO_PESSOA_CADASTRO is 9, the logged person the front was started with.
        Assert.Equal(9m, jobs.SelectedData.CO_PESSOA_CADASTRO);
        Assert.True(jobs.SearchText("shift"));
        // VerifyNO_CARGO gives true for the selected position's own name and false for the other
        // position's name.
        Assert.True(jobs.VerifyNO_CARGO("Guard " + token));
        Assert.False(jobs.VerifyNO_CARGO("Clerk " + token));

        decimal person = Person("Guarding " + token, p => p.CO_CARGO = guard);
        Assert.Equal(new[] { "Guarding " + token }, jobs.GET_PERSONS());
        // GetCOUNT_TB_PESSOA returns the count as text: one person holds the position.
        Assert.Equal("1", jobs.GetCOUNT_TB_PESSOA());
        // Removal sets the position's ST_ATIVO to '0' and clears CO_CARGO on the person who held
        // it.
        jobs.RemoveSelectedData();
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_CARGO.Find(guard).ST_ATIVO);
            Assert.Null(db.TB_PESSOA.Find(person).CO_CARGO);
        }
    }

    [Fact]
    public void Settings_are_searched_edited_and_never_removed()
    {
        Front front = Start();
        var settings = front.Get<SettingsController>();
        string token = Unique.Token();
        // Two parameters get negative keys from the clock. With ticks ending in 123456789 they are
        // -123456789 and -123456790, the second being {0} - 1. Their middleware rows hold 'on' and
        // the value text.
        Db.Sql(@"INSERT INTO ""TB_PARAMETRO"" VALUES (-{0}, {1}), (-{0} - 1, {2});
                 INSERT INTO ""TB_PARAMETRO_MIDDLEWARE"" (""CO_PARAMETRO"", ""VL_PARAMETRO"") VALUES (-{0}, 'on'), (-{0} - 1, {3})",
            DateTime.Now.Ticks % 1000000000, "PORT_" + token, "HOST_" + token, "value " + token);

        Assert.Equal(2, settings.GetData(token, 2));
        Assert.Empty(settings.DataList);
        // Values are searched as well as names, in any case, so 'VALUE' plus the token matches one
        // row.
        Assert.Equal(1, settings.GetData("VALUE " + token, 2));
        Assert.Equal(2, settings.GetData(token.ToLower(), 3));
        settings.NextData();
        TB_PARAMETRO_MIDDLEWARE port = settings.DataList.Single(x => x.VL_PARAMETRO == "on");
        settings.SelectData(port.CO_SEQ_PARAMETRO_MD);
        // The selected parameter's name, PORT_ plus the token, matches in lower case.
        Assert.True(settings.SearchText("port_"));

        settings.UpdateData(new TB_PARAMETRO_MIDDLEWARE { CO_SEQ_PARAMETRO_MD = port.CO_SEQ_PARAMETRO_MD, VL_PARAMETRO = "off", ST_ATUALIZADO = "0", CO_PESSOA_CADASTRO = 9 });
        Assert.Equal("off", ((TB_PARAMETRO_MIDDLEWARE)front.Shown).VL_PARAMETRO);
        Assert.True(settings.SearchText("OFF"));

        // Removing shows one message box and deletes nothing, so both rows are still found.
        Assert.Equal(1, MessageBoxes.Closed(settings.RemoveSelectedData));
        Assert.Equal(2, settings.GetData(token, 3));
    }
}
