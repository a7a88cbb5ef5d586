/*
 * Drives IdentifiersController through card maintenance, manual release, reactivation of a
 * holder's kept card and the padding of short numbers, on the database Db prepares. Cards opens
 * the database first and takes the controller from the given front or from a new one with logged
 * person 3. Add stores a card through the controller and returns the id it selected. Holder adds a
 * person and links the card to it with raw SQL. Asserts then read rows back through a new DataBase
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using Controllers;
using Models;
using Xunit;

public class IdentifierTests
{
    static IdentifiersController Cards(Front front = null)
    {
        Db.Open();
        return (front ?? Front.Start(3)).Get<IdentifiersController>();
    }

    static decimal Add(IdentifiersController cards, string number, decimal type, decimal model = 1, string status = "1")
    {
        Assert.Equal(1, cards.AddData(new TB_IDENTIFICADOR { NU_IDENTIFICADOR = number, CO_TIPO_IDENTIFICADOR = type, CO_MODELO_IDENTIFICADOR = model, ST_ATIVO = status }));
        // AddData selects the card it stored, so the generated key is read from SelectedData.
        return cards.SelectedData.CO_SEQ_IDENTIFICADOR;
    }

    static decimal Holder(decimal card, string status)
    {
        PeopleController people = Front.Start().Get<PeopleController>();
        people.AddData(Unique.Name("holder"));
        // ExecuteSqlCommand passes the {0} {1} {2} markers as parameters rather than pasting them
        // into the text. The link starts now with the given status.
        Db.Sql(@"INSERT INTO ""TB_PESSOA_IDENTIFICADOR"" (""CO_PESSOA"", ""CO_IDENTIFICADOR"", ""ST_ATIVO"", ""DT_INICIO_VIGENCIA"") VALUES ({0}, {1}, {2}, now())",
            people.SelectedData.CO_SEQ_PESSOA, card, status);
        return people.SelectedData.CO_SEQ_PESSOA;
    }

    [Fact]
    public void A_card_is_added_edited_selected_stepped_through_and_removed()
    {
        var front = Front.Start(3);
        IdentifiersController cards = Cards(front);
        string number = Unique.Name("N");
        decimal id = Add(cards, number, 1);
        decimal second = Add(cards, Unique.Name("N"), 1);

        cards.UpdateData(new TB_IDENTIFICADOR { CO_SEQ_IDENTIFICADOR = id, NU_IDENTIFICADOR = number + "X", CO_TIPO_IDENTIFICADOR = 1, CO_MODELO_IDENTIFICADOR = 2, ST_ATIVO = "1" });
        Assert.Equal(1, front.Refreshed);
        cards.SelectData(id);
        Assert.Same(cards.SelectedData, front.Shown);
        Assert.Equal(number + "X", cards.SelectedData.NU_IDENTIFICADOR);
        // After the update the card has model 2, seeded as 'Garagem'. The search therefore matches
        // the model name in any case and no longer matches 'Proximidade'.
        Assert.True(cards.SearchText("garagem"));
        Assert.True(cards.SearchText(number.ToLower()));
        Assert.False(cards.SearchText("proximidade"));
        Assert.Equal(new[] { "Garagem", "Proximidade" }, cards.Get_TB_MODELO_IDENTIFICADOR().Keys.OrderBy(k => k));
        Assert.Equal(4m, cards.Get_TB_TIPO_IDENTIFICADOR()["Visitante"]);

        // Two found cards are put in the list by hand, and the third step comes back to the first
        // card.
        cards.DataList.AddRange(new[] { cards.Find(id), cards.Find(second) });
        cards.NextData();
        cards.NextData();
        Assert.Equal(second, cards.SelectedData.CO_SEQ_IDENTIFICADOR);
        cards.NextData();
        Assert.Equal(id, cards.SelectedData.CO_SEQ_IDENTIFICADOR);
        Assert.Null(cards.Find(null));

        // Another card with the same number is found; the selected card itself is not.
        Assert.Null(cards.Verify_NU_IDENTIFICADOR(number + "X"));
        decimal person = Holder(second, "1");
        cards.SelectData(second);
        Assert.Equal(id, cards.Verify_NU_IDENTIFICADOR(number + "X").CO_SEQ_IDENTIFICADOR);

        // Removing marks the card and its holder link with ST_ATIVO '0'; the rows are still found
        // afterwards.
        cards.RemoveSelectedData();
        using (var db = Db.Open())
        {
            Assert.Equal("0", db.TB_IDENTIFICADOR.Find(second).ST_ATIVO);
            Assert.Equal("0", db.TB_PESSOA_IDENTIFICADOR.Single(x => x.CO_PESSOA == person).ST_ATIVO);
        }
    }

    [Fact]
    public void Manual_release_only_for_visitor_and_provisional_cards()
    {
        IdentifiersController cards = Cards();
        // Seed types are 1 'Crachá', 4 'Visitante' and 7 'Provisório', and the type-7 spare card
        // gets no holder.
        decimal badge = Add(cards, Unique.Name("B"), 1), visitor = Add(cards, Unique.Name("V"), 4), spare = Add(cards, Unique.Name("P"), 7);
        Holder(badge, "1");
        decimal guest = Holder(visitor, "1");
        cards = Cards();
        string message;
        decimal? person;

        // Type 1 is refused with a message. The visitor card is released: its link is set to '0'
        // and its holder is returned with an empty message.
        Assert.False(cards.BaixaManual(badge, out message, out person));
        Assert.StartsWith("Não é possível dar baixa nesse tipo de cartão.", message);
        Assert.True(cards.BaixaManual(visitor, out message, out person));
        Assert.Equal(guest, person);
        Assert.Equal("", message);
        using (var db = Db.Open())
            Assert.Equal("0", db.TB_PESSOA_IDENTIFICADOR.Single(x => x.CO_IDENTIFICADOR == visitor).ST_ATIVO);
        // Released already, or never given out.
        Assert.False(cards.BaixaManual(visitor, out message, out person));
        Assert.Null(person);
        // Type 7 is not refused for its type, but with no holder link the call fails with a
        // different message.
        Assert.False(cards.BaixaManual(spare, out message, out person));
        Assert.StartsWith("Ocorreu um erro ao processar o pedido.", message);
    }

    [Fact]
    public void The_holders_kept_card_of_the_same_model_is_activated_again()
    {
        IdentifiersController cards = Cards();
        decimal own = Add(cards, Unique.Name("O"), 1, 1);
        decimal person = Holder(own, "2");
        decimal other = Add(cards, Unique.Name("O"), 1, 2);
        Db.Sql(@"INSERT INTO ""TB_PESSOA_IDENTIFICADOR"" (""CO_PESSOA"", ""CO_IDENTIFICADOR"", ""ST_ATIVO"") VALUES ({0}, {1}, '2')", person, other);
        // The provisional card, model 1, is added last and so stays selected. Only the kept link
        // whose card shares model 1 goes from '2' to '1'; the model-2 link stays '2'.
        decimal provisional = Add(cards, Unique.Name("T"), 7, 1);

        cards.Get_Identifiers_ToActivate(person);
        using (var db = Db.Open())
        {
            Assert.Equal("1", db.TB_PESSOA_IDENTIFICADOR.Single(x => x.CO_IDENTIFICADOR == own).ST_ATIVO);
            Assert.Equal("2", db.TB_PESSOA_IDENTIFICADOR.Single(x => x.CO_IDENTIFICADOR == other).ST_ATIVO);
        }
    }

    [Fact]
    public void Short_active_numbers_are_padded_to_24_digits_as_garage_cards()
    {
        IdentifiersController cards = Cards();
        // Ticks modulo 10000 formatted D4 always gives four digits, e.g. 637 becomes "0637".
        string digits = (System.DateTime.Now.Ticks % 10000).ToString("D4");
        decimal shortCard = Add(cards, digits, 1), inactive = Add(cards, digits, 1, 1, "0"), longCard = Add(cards, "12345", 1);

        // Only the active four-digit card changes: 20 zeros make it 24 characters and its model
        // becomes 2. The inactive copy and the five-digit "12345" stay as they were.
        cards.UpdateGaragem();
        using (var db = Db.Open())
        {
            Assert.Equal(new string('0', 20) + digits, db.TB_IDENTIFICADOR.Find(shortCard).NU_IDENTIFICADOR);
            Assert.Equal(2m, db.TB_IDENTIFICADOR.Find(shortCard).CO_MODELO_IDENTIFICADOR);
            Assert.Equal(digits, db.TB_IDENTIFICADOR.Find(inactive).NU_IDENTIFICADOR);
            Assert.Equal("12345", db.TB_IDENTIFICADOR.Find(longCard).NU_IDENTIFICADOR);
        }
    }
}
