/*
 * Runs front-end code under a changed configuration. It copies the current config file with one
 * text replaced, loads the copy into a new application domain and calls an Elsewhere instance
 * created there. Only the string the call returns comes back, and the domain and temporary file
 * are removed even when the call throws.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Controllers;
using Models;

/// <summary>The front end in another application domain, whose config has one text replaced.</summary>
public class Elsewhere : MarshalByRefObject
{
    public static string Run(string from, string to, Func<Elsewhere, string> call)
    {
        string config = Path.GetTempFileName();
        // If the from text is not in the config, Replace changes nothing and the new domain reads
        // the same settings.
        File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(from, to));
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
        AppDomain domain = AppDomain.CreateDomain("elsewhere", null, setup);
        try
        {
            // Elsewhere derives from MarshalByRefObject, so this is a proxy and the call runs
            // inside the new domain.
            return call((Elsewhere)domain.CreateInstanceAndUnwrap(typeof(Elsewhere).Assembly.FullName, typeof(Elsewhere).FullName));
        }
        finally
        {
            AppDomain.Unload(domain);
            File.Delete(config);
        }
    }

    public string Initialize()
    {
        Front front = Front.Start();
        bool first = front.App.InitializeDataBase();
        bool again = front.Get<PeopleController>().InitializeDataBase();
        string people = first ? new DataBase().TB_PESSOA.Count().ToString() : "-";
        return first + " " + again + " " + people;
    }

    public string Photo(string stored)
    {
        PeopleController people = Front.Start().Get<PeopleController>();
        people.AddData("No photo");
        using (var image = new Bitmap(10, 10))
            return (people.SaveImage(image) ?? "null") + " " + (people.GetImage(stored) == null ? "null" : "image");
    }
}
