/*
 * Tests the site controllers started with Front.Start(4): places, perimeters, devices with model
 * parameters, and escape routes that switch their devices' ST_ATIVO to a mode and back. Each test
 * puts a unique token in its names, so GetData and the name-keyed item lists find only its own
 * rows. Rows in other tables are inserted directly to show what removal cascades to, and results
 * are read from the stored rows. AddData leaves the new row selected, and the update, remove and
 * route calls act on that selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Controllers.DataControllers;
using Models;
using Xunit;

public class SiteTests
{
    static Front Start()
    {
        Db.Open();
        return Front.Start(4);
    }

    [Fact]
    public void Places_are_added_with_the_default_profile_edited_searched_and_removed()
    {
        Front front = Start();
        var places = front.Get<PlacesController>();
        string token = Unique.Token();
        // Another program's place, with a key above those the database gives: the place added is still the one selected.
        Db.Sql(@"INSERT INTO ""TB_LOCALIDADE"" (""CO_SEQ_LOCALIDADE"", ""NO_LOCALIDADE"", ""ST_ATIVO"") VALUES ({0}, {1}, '1')", DateTime.Now.Ticks, Unique.Name("Imported"));
        places.AddData(new TB_LOCALIDADE { NO_LOCALIDADE = "Hall " + token });
        decimal hall = places.SelectedData.CO_SEQ_LOCALIDADE;
        Assert.Equal("Hall " + token, places.SelectedData.NO_LOCALIDADE);
        // Room is a child of Hall through CO_LOCALIDADE_PAI, and removing Hall later detaches it.
        places.AddData(new TB_LOCALIDADE { NO_LOCALIDADE = "Room " + token, CO_LOCALIDADE_PAI = hall });
        decimal room = places.SelectedData.CO_SEQ_LOCALIDADE;
        places.UpdateData(new TB_LOCALIDADE { CO_SEQ_LOCALIDADE = hall, NO_LOCALIDADE = "Hall " + token, DS_LOCALIDADE = "Main entrance", ST_ATIVO = "1", CO_PERIMETRO = 3 });
        // Here only the update refreshes the front: two adds and one update give 1, unlike the 3
        // seen for the profile controllers.
        Assert.Equal(1, front.Refreshed);
        Db.Sql(@"INSERT INTO ""TB_PERMISSAO_ACESSO"" (""CO_LOCALIDADE"", ""ST_ATIVO"") VALUES ({0}, '1');
                 INSERT INTO ""TB_PERFIL_ACESSO_LOCALIDADE"" (""CO_LOCALIDADE"", ""ST_ATIVO"") VALUES ({0}, '1')", hall);

        Assert.Equal(2, places.GetData(token, 2));
        Assert.Empty(places.DataList);
        // The lower-cased token still finds both places, so GetData ignores case.
        Assert.Equal(2, places.GetData(token.ToLower(), 3));
        places.NextData();
        places.SelectData(hall);
        Assert.Same(places.SelectedData, front.Shown);
        // The update left ST_ATUALIZADO at "0", and CO_PESSOA_CADASTRO is 4, the number given to
        // Front.Start.
        Assert.Equal("0", places.SelectedData.ST_ATUALIZADO);
        Assert.Equal(4m, places.SelectedData.CO_PESSOA_CADASTRO);
        Assert.True(places.SearchText("ENTRANCE"));
        // Other controllers' place lists are keyed by name and include the new places.
        Assert.Equal(hall, front.Get<PerimeterController>().Get_TB_LOCALIDADE_ITEMS()["Hall " + token]);
        Assert.Equal(room, front.Get<HardwareController>().Get_TB_LOCALIDADE_ITEMS()["Room " + token]);
        // This is false although a place named Room exists, so SearchText is not matched across
        // every place.
        Assert.False(places.SearchText("room"));

        // Removing Hall switches Hall and its links off and clears Room's parent. Room stays
        // active with the single TB_PERFIL_LOCALIDADE row for profile 1 that AddData created.
        places.RemoveSelectedData();
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_LOCALIDADE.Find(hall).ST_ATIVO);
            Assert.Null(db.TB_LOCALIDADE.Find(room).CO_LOCALIDADE_PAI);
            Assert.Equal("1", db.TB_LOCALIDADE.Find(room).ST_ATIVO);
            Assert.Equal("0", db.TB_PERFIL_LOCALIDADE.Single(x => x.CO_LOCALIDADE == hall).ST_ATIVO);
            Assert.Equal("1:1", db.TB_PERFIL_LOCALIDADE.Where(x => x.CO_LOCALIDADE == room).ToList().Select(x => x.CO_PERFIL + ":" + x.ST_ATIVO).Single());
            Assert.Equal("0", db.TB_PERFIL_ACESSO_LOCALIDADE.Single(x => x.CO_LOCALIDADE == hall).ST_ATIVO);
            Assert.Equal("0", db.TB_PERMISSAO_ACESSO.Single(x => x.CO_LOCALIDADE == hall).ST_ATIVO);
        }
        Assert.Equal(1, places.GetData(token, 3));
    }

    [Fact]
    public void Perimeters_are_added_edited_searched_named_once_and_removed()
    {
        Front front = Start();
        var perimeters = front.Get<PerimeterController>();
        string token = Unique.Token();
        perimeters.AddData(new TB_PERIMETRO { NO_PERIMETRO = "North " + token });
        decimal north = perimeters.SelectedData.CO_SEQ_PERIMETRO;
        perimeters.AddData(new TB_PERIMETRO { NO_PERIMETRO = "South " + token });
        // CO_IMPORTACAO is set outside the controller, and the entity overload of SelectData sees
        // it.
        Db.Sql(@"UPDATE ""TB_PERIMETRO"" SET ""CO_IMPORTACAO"" = 5 WHERE ""CO_SEQ_PERIMETRO"" = {0}", north);
        perimeters.SelectData(new TB_PERIMETRO { CO_SEQ_PERIMETRO = north });
        Assert.Equal(5m, perimeters.SelectedData.CO_IMPORTACAO);
        perimeters.UpdateData(new TB_PERIMETRO { CO_SEQ_PERIMETRO = north, NO_PERIMETRO = "North " + token, DS_PERIMETRO = "Gate", ST_ATIVO = "1", ST_ANTI_PASSBACK = "1" });
        Assert.Equal(1, front.Refreshed);

        Assert.Equal(2, perimeters.GetData(token, 2));
        Assert.Empty(perimeters.DataList);
        Assert.Equal(2, perimeters.GetData(token, 3));
        perimeters.NextData();
        perimeters.SelectData(north);
        // The update passed no CO_IMPORTACAO, and the stored value is now null.
        Assert.Null(perimeters.SelectedData.CO_IMPORTACAO);
        Assert.Equal("1", perimeters.SelectedData.ST_ANTI_PASSBACK);
        Assert.True(perimeters.SearchText("north"));
        Assert.Equal(north, perimeters.Get_TB_PERIMETRO_ITEMS()["North " + token]);
        Assert.Equal(north, front.Get<PlacesController>().Get_TB_PERIMETRO()["North " + token]);
        // With North selected, its own name passes Verify_NO_PERIMETRO, while South's name, held
        // by another perimeter, fails.
        Assert.True(perimeters.Verify_NO_PERIMETRO("North " + token));
        Assert.False(perimeters.Verify_NO_PERIMETRO("South " + token));

        perimeters.RemoveSelectedData();
        // The removed perimeter drops out of the name list, and its own name still passes.
        Assert.False(perimeters.Get_TB_PERIMETRO_ITEMS().ContainsKey("North " + token));
        Assert.True(perimeters.Verify_NO_PERIMETRO("North " + token));
        Assert.Equal(1, perimeters.GetData(token, 3));
    }

    [Fact]
    public void Devices_are_added_with_parameters_searched_and_removed()
    {
        Front front = Start();
        var devices = front.Get<HardwareController>();
        string token = Unique.Token();
        // The model and the first parameter are keyed -n, and the second parameter -n - 1.
        long n = DateTime.Now.Ticks % 1000000000;
        // The model has two parameters, but only the link to the "IP" parameter is active.
        Db.Sql(@"INSERT INTO ""TB_MODELO_EQUIPAMENTO"" VALUES (-{0}, {1}, '1');
                 INSERT INTO ""TB_PARAMETRO"" VALUES (-{0}, {2}), (-{0} - 1, {3});
                 INSERT INTO ""TB_MODELO_EQP_PARAM"" (""CO_MODELO_EQUIPAMENTO"", ""CO_PARAMETRO"", ""ST_ATIVO"") VALUES (-{0}, -{0}, '1'), (-{0}, -{0} - 1, '0')",
            n, "Model " + token, "IP " + token, "OLD " + token);
        var perimeters = front.Get<PerimeterController>();
        perimeters.AddData(new TB_PERIMETRO { NO_PERIMETRO = "ZONE " + token.ToUpper() });

        devices.AddData(new TB_EQUIPAMENTO { NO_EQUIPAMENTO = "Turnstile " + token, CO_MODELO_EQUIPAMENTO = -n, CO_PERIMETRO = perimeters.SelectedData.CO_SEQ_PERIMETRO });
        decimal turnstile = devices.SelectedData.CO_SEQ_EQUIPAMENTO;
        // Values are given by parameter name, and the spare device gets none.
        devices.AddTo_TB_PARAMETRO_EQUIPAMENTO(new Dictionary<string, string> { { "IP " + token, "10.0.0.1" } });
        devices.AddData(new TB_EQUIPAMENTO { NO_EQUIPAMENTO = "Spare " + token, CO_MODELO_EQUIPAMENTO = -n });
        // The inactive link to "OLD" is left out of the model's parameter list.
        Assert.Equal(new[] { "IP " + token }, devices.Get_TB_MODELO_EQP_PARAM(-n).Select(p => p.NO_PARAMETRO));
        Assert.Equal(-n, devices.Get_TB_MODELO_EQUIPAMENTO_ITEMS()["Model " + token]);
        Assert.Equal(perimeters.SelectedData.CO_SEQ_PERIMETRO, devices.Get_TB_PERIMETRO_ITEMS()["ZONE " + token.ToUpper()]);

        // A device is found through its model, name, parameter values or perimeter, and only with parameters.
        Assert.Equal(1, devices.GetData("model " + token, 10));
        Assert.Equal(1, devices.GetData("10.0.0.1", 10));
        Assert.Equal(1, devices.GetData("zone " + token, 10));
        // Only the turnstile is counted, because the spare has the same model and token but no
        // parameters.
        Assert.Equal(1, devices.GetData(token, 1));
        Assert.Empty(devices.DataList);
        Assert.Equal(1, devices.GetData(token, 2));
        devices.NextData();
        devices.SelectData(turnstile);
        Assert.Same(devices.SelectedData, front.Shown);
        Assert.True(devices.SearchText("turnstile"));
        devices.Update_TB_PARAMETRO_EQUIPAMENTO(new Dictionary<string, string> { { "IP " + token, "10.0.0.2" } });
        // After the update, the new value finds the device.
        Assert.Equal(1, devices.GetData("10.0.0.2", 10));
        Assert.True(devices.Verify_NO_EQUIPAMENTO("Turnstile " + token));
        Assert.False(devices.Verify_NO_EQUIPAMENTO("Spare " + token));

        TB_EQUIPAMENTO edit = devices.SelectedData;
        // Renames the turnstile and passes ST_ATUALIZADO "1". After removal, the stored row shows
        // "0" for both ST_ATIVO and ST_ATUALIZADO.
        devices.UpdateData(new TB_EQUIPAMENTO { CO_SEQ_EQUIPAMENTO = turnstile, NO_EQUIPAMENTO = "Gate " + token, ST_ATIVO = "1", ST_ATUALIZADO = "1", CO_MODELO_EQUIPAMENTO = -n, CO_PERIMETRO = edit.CO_PERIMETRO });
        Assert.Equal(1, front.Refreshed);
        Db.Sql(@"INSERT INTO ""TB_ROTA_EQUIPAMENTO"" (""CO_EQUIPAMENTO"", ""ST_ATIVO"") VALUES ({0}, '1'), ({0}, '1')", turnstile);
        // Both route rows for the device end up at "0", as checked below.
        devices.RemoveEquipmentFromAllEscapeRoutes(turnstile);
        devices.RemoveSelectedData();
        using (var db = Db.Open())
        {
            TB_EQUIPAMENTO stored = db.TB_EQUIPAMENTO.Find(turnstile);
            Assert.Equal("Gate " + token + ":0:0", stored.NO_EQUIPAMENTO + ":" + stored.ST_ATIVO + ":" + stored.ST_ATUALIZADO);
            // Its one parameter row is marked ST_ATUALIZADO "0".
            Assert.Equal("0", stored.TB_PARAMETRO_EQUIPAMENTO.Single().ST_ATUALIZADO);
            Assert.All(db.TB_ROTA_EQUIPAMENTO.Where(x => x.CO_EQUIPAMENTO == turnstile).ToList(), x => Assert.Equal("0", x.ST_ATIVO));
        }
        // Neither device matches any more: the turnstile was removed and the spare has no
        // parameters.
        Assert.Equal(0, devices.GetData(token, 10));
    }

    [Fact]
    public void A_route_just_added_is_given_its_devices()
    {
        Front front = Start();
        var devices = front.Get<HardwareController>();
        var routes = front.Get<EscapeRoutesController>();
        string token = Unique.Token();
        devices.AddData(new TB_EQUIPAMENTO { NO_EQUIPAMENTO = "Door " + token });
        decimal door = devices.SelectedData.CO_SEQ_EQUIPAMENTO;
        devices.AddData(new TB_EQUIPAMENTO { NO_EQUIPAMENTO = "Gate " + token });
        decimal gate = devices.SelectedData.CO_SEQ_EQUIPAMENTO;

        routes.AddData(new TB_ROTA_FUGA { DS_ROTA_FUGA = "Fire " + token, ST_ATIVO = "1" });
        decimal fire = routes.SelectedData.CO_SEQ_ROTA_FUGA;
        // The route just added is still selected, so its devices are set without SelectData.
        routes.Update_TB_ROTA_EQUIPAMENTO(new List<TB_ROTA_EQUIPAMENTO> {
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = door, ST_MODO_OPERACAO = "3", ST_ATIVO = "1" },
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = gate, ST_MODO_OPERACAO = "4", ST_ATIVO = "1" } });
        // A device just added, with no parameters, can be retired at once.
        devices.RemoveSelectedData();
        using (var db = Db.Open())
        {
            // Both route rows remain after the gate is removed.
            Assert.Equal(new decimal?[] { door, gate }, db.TB_ROTA_EQUIPAMENTO.Where(x => x.CO_ROTA_FUGA == fire).Select(x => x.CO_EQUIPAMENTO).OrderBy(x => x));
            Assert.Equal("0", db.TB_EQUIPAMENTO.Find(gate).ST_ATIVO);
        }
    }

    [Fact]
    public void Escape_routes_switch_their_devices_to_the_route_mode_and_back()
    {
        Front front = Start();
        var devices = front.Get<HardwareController>();
        var routes = front.Get<EscapeRoutesController>();
        string token = Unique.Token();
        var ids = new List<decimal>();
        foreach (string name in new[] { "Door", "Gate", "Retired", "Extra" })
        {
            devices.AddData(new TB_EQUIPAMENTO { NO_EQUIPAMENTO = name + " " + token });
            ids.Add(devices.SelectedData.CO_SEQ_EQUIPAMENTO);
        }
        // The third device is retired outside the controller before the route is built.
        Db.Sql(@"UPDATE ""TB_EQUIPAMENTO"" SET ""ST_ATIVO"" = '0' WHERE ""CO_SEQ_EQUIPAMENTO"" = {0}", ids[2]);

        routes.AddData(new TB_ROTA_FUGA { DS_ROTA_FUGA = "Fire " + token, ST_ATIVO = "1", CO_PESSOA_CADASTRO = 4 });
        decimal fire = routes.SelectedData.CO_SEQ_ROTA_FUGA;
        routes.AddData(new TB_ROTA_FUGA { DS_ROTA_FUGA = "Flood " + token, ST_ATIVO = "1" });
        routes.UpdateData(new TB_ROTA_FUGA { CO_SEQ_ROTA_FUGA = fire, DS_ROTA_FUGA = "Fire exit " + token, ST_ATIVO = "1" });
        Assert.Equal(2, routes.GetData(token, 2));
        Assert.Empty(routes.DataList);
        Assert.Equal(2, routes.GetData(token, 3));
        routes.NextData();
        routes.SelectData(fire);
        routes.Update_TB_ROTA_EQUIPAMENTO(new List<TB_ROTA_EQUIPAMENTO> {
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = ids[0], ST_MODO_OPERACAO = "3", ST_ATIVO = "1" },
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = ids[1], ST_MODO_OPERACAO = "4", ST_ATIVO = "1" },
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = ids[2], ST_MODO_OPERACAO = "4", ST_ATIVO = "1" } });
        // The second update traces the rule. Door changes to mode 5, Gate is left out and goes to
        // "0", the retired device stays linked, and Extra is added.
        routes.SelectData(fire);
        routes.Update_TB_ROTA_EQUIPAMENTO(new List<TB_ROTA_EQUIPAMENTO> {
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = ids[0], ST_MODO_OPERACAO = "5", ST_ATIVO = "1" },
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = ids[2], ST_MODO_OPERACAO = "4", ST_ATIVO = "1" },
            new TB_ROTA_EQUIPAMENTO { CO_ROTA_FUGA = fire, CO_EQUIPAMENTO = ids[3], ST_MODO_OPERACAO = "6", ST_ATIVO = "1" } });
        // The links are read from the route as selected after the update. Ordering by
        // CO_EQUIPAMENTO follows the order in which the devices were added.
        routes.SelectData(fire);
        Assert.Equal("Fire exit " + token, ((TB_ROTA_FUGA)front.Shown).DS_ROTA_FUGA);
        Assert.True(routes.SearchText("EXIT"));
        Assert.Equal(new[] { "5:1", "4:0", "4:1", "6:1" }, routes.SelectedData.TB_ROTA_EQUIPAMENTO.OrderBy(x => x.CO_EQUIPAMENTO).Select(x => x.ST_MODO_OPERACAO + ":" + x.ST_ATIVO));

        Func<string> states = () =>
        {
            using (var db = Db.Open())
                return string.Join(" ", ids.Select(id => db.TB_EQUIPAMENTO.Find(id).ST_ATIVO));
        };
        // Each device with an active link takes its ST_MODO_OPERACAO as ST_ATIVO: Door 5, Extra 6.
        // Gate's link is off, so Gate stays 1, and the retired device stays 0.
        routes.ExecuteRoute();
        Assert.Equal("5 1 0 6", states());
        // Disabling puts the route's devices back to "1" and leaves the retired one at "0".
        routes.DisableRoute();
        Assert.Equal("1 1 0 1", states());

        // Removing the route switches the route and all its links off, so only Flood still
        // matches.
        routes.RemoveSelectedData();
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_ROTA_FUGA.Find(fire).ST_ATIVO);
            Assert.All(db.TB_ROTA_EQUIPAMENTO.Where(x => x.CO_ROTA_FUGA == fire).ToList(), x => Assert.Equal("0", x.ST_ATIVO));
        }
        Assert.Equal(1, routes.GetData(token, 3));
    }
}
