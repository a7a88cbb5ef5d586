using System;
using System.IO;
using System.Linq;
using Models;
using Xunit;

public class DatabaseTests
{
    /// <summary>Runs the app start in another application domain, whose config names another database.</summary>
    public class Remote : MarshalByRefObject
    {
        public string Initialize()
        {
            Front front = Front.Start();
            bool first = front.App.InitializeDataBase();
            bool again = front.Get<Controllers.PeopleController>().InitializeDataBase();
            string people = first ? new DataBase().TB_PESSOA.Count().ToString() : "-";
            return first + " " + again + " " + people;
        }
    }

    static string InitializeWith(string database, string port = "5432")
    {
        string config = Path.GetTempFileName();
        File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
            .Replace("Port=5432;Database=ga_test", "Port=" + port + ";Database=" + database));
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
        AppDomain domain = AppDomain.CreateDomain(database, null, setup);
        try
        {
            var remote = (Remote)domain.CreateInstanceAndUnwrap(typeof(Remote).Assembly.FullName, typeof(Remote).FullName);
            return remote.Initialize();
        }
        finally
        {
            AppDomain.Unload(domain);
            File.Delete(config);
        }
    }

    [Fact]
    public void InitializeDataBase_creates_the_schema_on_a_fresh_database_and_may_run_again()
    {
        Assert.Equal("True True 0", InitializeWith("ga_fresh"));
    }

    [Fact]
    public void InitializeDataBase_answers_false_when_the_server_is_unreachable()
    {
        Assert.Equal("False False -", InitializeWith("ga_test", "1"));
    }
}
