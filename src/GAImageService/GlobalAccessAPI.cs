/*
 * Calls the GetImage and SaveImage operations of a SOAP web service through
 * SoapHttpClientProtocol. The address is the GAImageService application setting, read when a
 * client is built. Each method sends its arguments as a wrapped document-literal request and casts
 * the first returned value to its result type. The two event-argument classes carry the results of
 * asynchronous calls.
 */
namespace Controllers.GAImageService {
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Reflection;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the image web service; its address is the GAImageService setting of the
    /// configuration file.
    /// </summary>
    [WebServiceBinding(Name = "GlobalAccessAPISoap", Namespace = "http://tempuri.org/")]
    public class GlobalAccessAPI : SoapHttpClientProtocol {

        // Under Mono, the first web service client built outside a web host puts System.Web's
        // configuration in place of the application's own, which is put back here.
        static readonly FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Read once when the type is initialized, before any constructor of this class can have
        /// swapped the configuration. On a runtime without this private field, both values stay
        /// null and the constructor leaves the configuration alone.
        /// </summary>
        static readonly object applicationConfig = configSystem?.GetValue(null);

        public GlobalAccessAPI() {
            // Put back before AppSettings is read on the next line, so the address comes from the
            // application's own file; inside a web host nothing is changed.
            if (applicationConfig != null && !System.Web.Hosting.HostingEnvironment.IsHosted)
                configSystem.SetValue(null, applicationConfig);
            this.Url = ConfigurationManager.AppSettings["GAImageService"];
        }

        [SoapDocumentMethod("http://tempuri.org/GetImage", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetImage(string filename) {
            // Invoke returns the response's values in order, so the return value sits at index 0.
            object[] results = this.Invoke("GetImage", new object[] { filename });
            return (string)results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/SaveImage", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SaveImage(string base64, string filename) {
            object[] results = this.Invoke("SaveImage", new object[] { base64, filename });
            return (bool)results[0];
        }
    }

    public class GetImageCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal GetImageCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                // Throws the stored error if the call failed, or InvalidOperationException if it
                // was cancelled, before results is read.
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }

    public class SaveImageCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        internal SaveImageCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return (bool)this.results[0];
            }
        }
    }
}
