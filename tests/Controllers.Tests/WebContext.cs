/*
 * Supplies an HttpContextBase whose session, request, response and server utility are small
 * in-memory classes, so MVC handlers run without a web server. Open<T> builds a handler on this
 * context. Session values a test sets, files it adds with Post, and text a handler writes all pass
 * through the same instance. MapPath resolves paths under Root, a new temp directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

/// <summary>The browser's side of a handler call, in process: session, posted files, response and web root.</summary>
public class WebContext : HttpContextBase
{
    /// <summary>
    /// Each instance gets its own randomly named directory under the temp path, so uploads from
    /// different tests land in different folders; it is not deleted here.
    /// </summary>
    public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly SessionState session = new SessionState();
    readonly Posted request = new Posted();
    readonly Written response = new Written();
    readonly ServerUtility server;

    /// <summary>
    /// Root is already set here, because field initializers run before the constructor body.
    /// </summary>
    public WebContext() { server = new ServerUtility(Root); }

    public T Open<T>() where T : Controller, new()
    {
        var handler = new T();
        // With this context in its ControllerContext, the handler's Session, Request, Response and
        // Server resolve to the objects below; the route data is empty.
        handler.ControllerContext = new ControllerContext(this, new RouteData(), handler);
        return handler;
    }

    public override HttpSessionStateBase Session { get { return session; } }
    public override HttpRequestBase Request { get { return request; } }
    public override HttpResponseBase Response { get { return response; } }
    public override HttpServerUtilityBase Server { get { return server; } }
    public string ResponseText { get { return response.Text; } }
    public void Post(string name, byte[] content) { request.List.Add(new PostedFile { Name = name, Content = content }); }

    class SessionState : HttpSessionStateBase
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public override object this[string name]
        {
            // A missing key reads as null rather than throwing, which lets tests assert Null after
            // a logout.
            get { object value; return values.TryGetValue(name, out value) ? value : null; }
            set { values[name] = value; }
        }
        public override void Clear() { values.Clear(); }
    }

    class Posted : HttpRequestBase
    {
        public readonly List<PostedFile> List = new List<PostedFile>();
        /// <summary>
        /// Each read wraps the same live list, so files posted after the handler is opened are
        /// still seen.
        /// </summary>
        public override HttpFileCollectionBase Files { get { return new FileList(List); } }
    }

    class FileList : HttpFileCollectionBase
    {
        readonly List<PostedFile> files;
        public FileList(List<PostedFile> files) { this.files = files; }
        public override int Count { get { return files.Count; } }
        /// <summary>
        /// Only lookup by position is overridden; lookup by name is left to the base class.
        /// </summary>
        public override HttpPostedFileBase this[int index] { get { return files[index]; } }
    }

    class PostedFile : HttpPostedFileBase
    {
        public string Name;
        public byte[] Content;
        public override string FileName { get { return Name; } }
        public override int ContentLength { get { return Content.Length; } }
        /// <summary>
        /// Writes the bytes to the exact path given; the folder must already exist.
        /// </summary>
        public override void SaveAs(string filename) { File.WriteAllBytes(filename, Content); }
    }

    class Written : HttpResponseBase
    {
        public string Text = "";
        /// <summary>
        /// Appends, so several writes join into one reply text.
        /// </summary>
        public override void Write(string s) { Text += s; }
    }

    class ServerUtility : HttpServerUtilityBase
    {
        readonly string root;
        public ServerUtility(string root) { this.root = root; }
        /// <summary>
        /// Leading slashes are trimmed because Path.Combine returns a rooted second path unchanged;
        /// e.g. "/UploadFile/a.pdf" maps to Root joined with "UploadFile/a.pdf".
        /// </summary>
        public override string MapPath(string path) { return Path.Combine(root, path.TrimStart('/')); }
    }
}
