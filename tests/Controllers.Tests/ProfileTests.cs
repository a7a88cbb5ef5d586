/*
 * Tests AccessProfilesController and OperatorProfilesController with controllers from
 * Front.Start(6). Profiles are added, updated, paged, selected, searched, linked to locations or
 * actions, and removed. The link tables keep one row per key, so repeated AddTo calls and later
 * updates change a row's ST_ATIVO instead of adding rows. Update calls take no profile key and act
 * on the selected profile, which is why SelectData comes before them and before
 * RemoveSelectedData. Links are read back as "key:status" strings to compare whole tables at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Models;
using Xunit;

public class ProfileTests
{
    static Front Start()
    {
        Db.Open();
        return Front.Start(6);
    }

    [Fact]
    public void Access_profiles_keep_one_location_row_each_and_are_removed_with_their_links()
    {
        Front front = Start();
        var profiles = front.Get<AccessProfilesController>();
        string token = Unique.Token();
        profiles.AddData(new TB_TIPO_PERFIL_ACESSO { DS_TIPO = "Day " + token, ST_ATIVO = "1" });
        decimal day = profiles.SelectedData.CO_SEQ_TIPO_PERFIL;
        profiles.AddData(new TB_TIPO_PERFIL_ACESSO { DS_TIPO = "Night " + token, ST_ATIVO = "1" });
        profiles.UpdateData(new TB_TIPO_PERFIL_ACESSO { CO_SEQ_TIPO_PERFIL = day, DS_TIPO = "Day shift " + token, ST_ATIVO = "1" });
        // front.Refreshed is 3 after the two adds and the update.
        Assert.Equal(3, front.Refreshed);

        // GetData returns the match count either way. With 2 matches, a second argument of 2
        // leaves DataList empty, while a call with 3 is followed by NextData.
        Assert.Equal(2, profiles.GetData(token, 2));
        Assert.Empty(profiles.DataList);
        Assert.Equal(2, profiles.GetData(token, 3));
        profiles.NextData();
        profiles.SelectData(day);
        // Selecting shows the very same object on the front, not a copy.
        Assert.Same(profiles.SelectedData, front.Shown);
        Assert.True(profiles.SearchText("SHIFT"));

        profiles.AddTo_TB_PERFIL_ACESSO_LOCALIDADE(new TB_PERFIL_ACESSO_LOCALIDADE { CO_TIPO_PERFIL_ACESSO = day, CO_LOCALIDADE = -2, ST_ATIVO = "1" });
        // The second AddTo for location -2 reuses its row, and the update then sets -2 back to "1"
        // and adds -1.
        profiles.AddTo_TB_PERFIL_ACESSO_LOCALIDADE(new TB_PERFIL_ACESSO_LOCALIDADE { CO_TIPO_PERFIL_ACESSO = day, CO_LOCALIDADE = -2, ST_ATIVO = "0" });
        profiles.Update_TB_PERFIL_ACESSO_LOCALIDADE(new Dictionary<decimal, string> { { -2, "1" }, { -1, "1" } });
        Func<string> links = () =>
        {
            using (var db = Db.Open())
                return string.Join(" ", db.TB_PERFIL_ACESSO_LOCALIDADE.Where(x => x.CO_TIPO_PERFIL_ACESSO == day).OrderBy(x => x.CO_LOCALIDADE)
                    .ToList().Select(x => x.CO_LOCALIDADE + ":" + x.ST_ATIVO));
        };
        Assert.Equal("-2:1 -1:1", links());
        profiles.Clear_TB_PERFIL_ACESSO_LOCALIDADE(day);
        Assert.Equal("-2:0 -1:0", links());
        // Keys left out of an update are not touched, so -2 stays "0" after the clear.
        profiles.Update_TB_PERFIL_ACESSO_LOCALIDADE(new Dictionary<decimal, string> { { -1, "1" } });
        Assert.Equal("-2:0 -1:1", links());

        // A profile assignment with no person is inserted, so removal can be seen to switch it off
        // along with the location links.
        Db.Sql(@"INSERT INTO ""TB_PERFIL_ACESSO"" (""CO_TIPO_PERFIL"", ""ST_ATIVO"") VALUES ({0}, '1')", day);
        profiles.SelectData(day);
        profiles.RemoveSelectedData();
        Assert.Equal("-2:0 -1:0", links());
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_TIPO_PERFIL_ACESSO.Find(day).ST_ATIVO);
            Assert.Equal("0", db.TB_PERFIL_ACESSO.Single(x => x.CO_TIPO_PERFIL == day && x.CO_PESSOA == null).ST_ATIVO);
        }
        // The removed profile no longer matches, leaving one.
        Assert.Equal(1, profiles.GetData(token, 3));
    }

    [Fact]
    public void Operator_profiles_keep_one_action_and_location_row_each_and_are_removed_with_their_links()
    {
        Front front = Start();
        var profiles = front.Get<OperatorProfilesController>();
        string token = Unique.Token();
        Db.Sql(@"INSERT INTO ""TB_ACAO"" (""DS_ACAO"") VALUES ({0}), ({1})", "b " + token, "a " + token);
        // Places are given profile 1 by default: the profile under test comes second.
        profiles.AddData(new TB_PERFIL { NO_PERFIL = "Guest", DS_PERFIL = "Some " + token, ST_ATIVO = "1" });
        profiles.AddData(new TB_PERFIL { NO_PERFIL = "Admin " + token, DS_PERFIL = "All", ST_ATIVO = "1" });
        decimal admin = profiles.SelectedData.CO_SEQ_PERFIL;
        profiles.UpdateData(new TB_PERFIL { CO_SEQ_PERFIL = admin, NO_PERFIL = "Administrator " + token, DS_PERFIL = "All", ST_ATIVO = "1" });
        Assert.Equal(3, front.Refreshed);
        List<TB_ACAO> actions = profiles.GetActions();
        // "a" comes before "b" although it was inserted after, so GetActions orders by DS_ACAO.
        Assert.True(actions.FindIndex(a => a.DS_ACAO == "a " + token) < actions.FindIndex(a => a.DS_ACAO == "b " + token));

        Assert.Equal(2, profiles.GetData(token, 2));
        Assert.Empty(profiles.DataList);
        profiles.NextData();
        profiles.SelectData(admin);
        // After the DataList page, the selection already shows the updated NO_PERFIL.
        Assert.Equal("Administrator " + token, ((TB_PERFIL)front.Shown).NO_PERFIL);
        Assert.Equal(2, profiles.GetData(token, 3));
        profiles.NextData();
        profiles.SelectData(admin);
        Assert.Same(profiles.SelectedData, front.Shown);
        Assert.True(profiles.SearchText("administrator"));
        // GetData found Guest through DS_PERFIL alone, yet "all" fails against a DS_PERFIL of
        // "All", so SearchText does not look at that column.
        Assert.False(profiles.SearchText("all"));

        profiles.AddTo_TB_PERFIL_ACAO(new TB_PERFIL_ACAO { CO_PERFIL = admin, CO_ACAO = 1, ST_ATIVO = "1" });
        // The second AddTo for action 1 reuses its row, and the update then sets it back to "1"
        // and adds action 2.
        profiles.AddTo_TB_PERFIL_ACAO(new TB_PERFIL_ACAO { CO_PERFIL = admin, CO_ACAO = 1, ST_ATIVO = "0" });
        profiles.Update_TB_PERFIL_ACAO(new Dictionary<decimal, string> { { 1, "1" }, { 2, "1" } });
        profiles.AddTo_TB_PERFIL_LOCALIDADE(new TB_PERFIL_LOCALIDADE { CO_PERFIL = admin, CO_LOCALIDADE = -2, ST_ATIVO = "0" });
        profiles.Update_TB_PERFIL_LOCALIDADE(new Dictionary<decimal, string> { { -2, "1" }, { -1, "1" } });
        Func<string> links = () =>
        {
            using (var db = Db.Open())
                return string.Join(" ", db.TB_PERFIL_ACAO.Where(x => x.CO_PERFIL == admin).OrderBy(x => x.CO_ACAO).ToList().Select(x => "a" + x.CO_ACAO + ":" + x.ST_ATIVO)
                    .Concat(db.TB_PERFIL_LOCALIDADE.Where(x => x.CO_PERFIL == admin).OrderBy(x => x.CO_LOCALIDADE).ToList().Select(x => "l" + x.CO_LOCALIDADE + ":" + x.ST_ATIVO)));
        };
        Assert.Equal("a1:1 a2:1 l-2:1 l-1:1", links());
        profiles.Clear_TB_PERFIL_ACAO(admin);
        profiles.Clear_TB_PERFIL_LOCALIDADE(admin);
        Assert.Equal("a1:0 a2:0 l-2:0 l-1:0", links());
        profiles.Update_TB_PERFIL_ACAO(new Dictionary<decimal, string> { { 2, "1" } });
        profiles.Update_TB_PERFIL_LOCALIDADE(new Dictionary<decimal, string> { { -2, "1" } });
        // After the clears, updating one key in each table switches only that key back on.
        Assert.Equal("a1:0 a2:1 l-2:1 l-1:0", links());

        // An assignment to operator -1 is inserted, so removal can be seen to switch it off too.
        Db.Sql(@"INSERT INTO ""TB_PERFIL_OPERADOR"" (""CO_PERFIL"", ""CO_OPERADOR"", ""ST_ATIVO"") VALUES ({0}, -1, '1')", admin);
        profiles.SelectData(admin);
        profiles.RemoveSelectedData();
        Assert.Equal("a1:0 a2:0 l-2:0 l-1:0", links());
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_PERFIL.Find(admin).ST_ATIVO);
            Assert.Equal("0", db.TB_PERFIL_OPERADOR.Single(x => x.CO_PERFIL == admin && x.CO_OPERADOR == -1).ST_ATIVO);
        }
        Assert.Equal(1, profiles.GetData(token, 3));
    }
}
