<%@ WebService Language="C#" Class="GlobalAccessAPI" %>
// Stand-in for the product's image web service, which can't be had here: it keeps the images it is
// sent as files, by name, in App_Data/images beside this file, and gives them back as base64 text.
using System;
using System.IO;
using System.Web.Hosting;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class GlobalAccessAPI : WebService
{
    static string PathOf(string filename)
    {
        string folder = HostingEnvironment.MapPath("~/App_Data/images");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, Path.GetFileName(filename));
    }

    /// <summary>The image stored under this name, as base64 text; null when there is none.</summary>
    [WebMethod]
    public string GetImage(string filename)
    {
        string path = PathOf(filename);
        return File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : null;
    }

    /// <summary>Stores the image under this name; false when it can't.</summary>
    [WebMethod]
    public bool SaveImage(string base64, string filename)
    {
        try
        {
            File.WriteAllBytes(PathOf(filename), Convert.FromBase64String(base64));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
