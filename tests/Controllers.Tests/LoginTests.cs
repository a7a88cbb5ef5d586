/*
 * Creates an operator through the controllers and checks LogInController's login lookup and
 * password check against it.
 */
using Controllers.DataControllers;
using Models;
using Xunit;

public class LoginTests
{
    [Fact]
    public void An_operator_logs_in_with_login_and_password()
    {
        Db.Open();
        Front front = Front.Start();
        var people = front.Get<Controllers.PeopleController>();
        people.AddData("Operator person");
        string login = Unique.Name("op");
        front.Get<OperatorsController>().AddData(new TB_OPERADOR { NO_LOGIN = login, DS_SENHA = "secret", ST_ATIVO = "1", CO_PESSOA = people.SelectedData.CO_SEQ_PESSOA });

        var logIn = new LogInController(0);
        string name;
        decimal? person;
        // ValidateUser finds the operator by login and also returns the linked person's name and
        // key.
        decimal? op = logIn.ValidateUser(login, out name, out person);

        Assert.NotNull(op);
        Assert.Equal("Operator person", name);
        Assert.Equal(people.SelectedData.CO_SEQ_PESSOA, person);
        Assert.True(logIn.ValidatePassword(op.Value, "secret"));
        Assert.False(logIn.ValidatePassword(op.Value, "Secret"));
        // The stored hash is compared whatever the case of its hex digits.
        Db.Sql(@"UPDATE ""TB_OPERADOR"" SET ""DS_SENHA"" = upper(""DS_SENHA"") WHERE ""CO_SEQ_OPERADOR"" = {0}", op.Value);
        Assert.True(new LogInController(0).ValidatePassword(op.Value, "secret"));
        Assert.Null(logIn.ValidateUser("nobody " + login, out name, out person));
        Assert.Null(name);
        Assert.Null(person);
    }
}
