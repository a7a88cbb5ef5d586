using Controllers.GAImageService;
using Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Controllers
{
    /// <summary>
    /// Contains one data structure of database with your behaviours and events
    /// </summary>
    public class DataController
    {
        #region Variaveis
        /// <summary>
        /// Webserver class
        /// </summary>
        protected GlobalAccessAPI webGA;

        /// <summary>
        /// The database
        /// </summary>
        protected DataBase db;

        /// <summary>
        /// The employee active will be remembered here
        /// </summary>
        private decimal _CO_PESSOA_LOGADA = 1;

        /// <summary>
        /// Get the current active user
        /// </summary>
        public decimal CO_PESSOA_LOGADA
        {
            // Defaults to 1 until the constructor sets the value passed in.
            get { return _CO_PESSOA_LOGADA; }
        }

        #endregion

        /// <summary>
        /// Constructor of DataController class, initiate webserver and database
        /// </summary>
        /// <param name="cO_PESSOA"></param>
        public DataController(decimal cO_PESSOA)
        {
            webGA = new GlobalAccessAPI();
            db = new DataBase();

            SetCO_PESSOA_LOGADA(cO_PESSOA);
        }

        /// <summary>
        /// Setting the active employee
        /// </summary>
        /// <param name="CO_PESSOA">The current active employee id</param>
        public void SetCO_PESSOA_LOGADA(decimal CO_PESSOA)
        {
            _CO_PESSOA_LOGADA = CO_PESSOA;
        }

        /// <summary>
        /// Obtains a name that contains on person table based on a specific id.
        /// </summary>
        /// <param name="CO_PESSOA">The id of the employee in the database</param>
        /// <returns></returns>
        public String Get_NO_PESSOA(decimal? CO_PESSOA)
        {
            // Zero, negative and null ids give an empty name without touching the database.
            if (!CO_PESSOA.HasValue || CO_PESSOA <= 0)
                return "";

            // First() throws when no person has this id.
            return db.Execute(db.TB_PESSOA.Where(x => x.CO_SEQ_PESSOA == CO_PESSOA).Select(x => x.NO_PESSOA)).First();
        }

        /// <summary>
        /// Get data on database with complete data
        /// </summary>
        /// <param name="id">SelectedData object</param>
        public virtual void SelectData(decimal id)
        {
        }

        /// <summary>
        /// Get removed Selected data from database
        /// </summary>
        public virtual void RemoveSelectedData()
        {
        }

        /// <summary>
        /// Searching a list of database for specific text Demand
        /// </summary>
        /// <param name="text">Demand text</param>
        /// <param name="dataLimit">Limit number of records in searching in database</param>
        /// <returns></returns>
        public virtual int GetData(string text, int dataLimit)
        {
            return 0;
        }

        /// <summary>
        /// Load values to TB_BLOQUEIO combo box
        /// </summary>
        /// <returns>Dictionary of pair (string, decimal) = (motivo, id)</returns>
        public Dictionary<string, decimal> GetMotivoBloqueioList()
        {
            var data = db.Execute(db.TB_MOTIVO_BLOQUEIO.Where(x => x.ST_ATIVO == "1").Select(x => new { x.CO_SEQ_MOTIVO_BLOQUEIO, x.DS_MOTIVO }));

            // ToDictionary throws if two active reasons share the same description, since the
            // description is the key.
            return data.ToDictionary(a => a.DS_MOTIVO, a => a.CO_SEQ_MOTIVO_BLOQUEIO);
        }

        /// <summary>
        /// Initialize database
        /// </summary>
        /// <returns>True if the database was initialized and false if not</returns>
        public bool InitializeDataBase()
        {
            return db.Initialize();
        }

        /// <summary>
        /// Compare two strings
        /// </summary>
        /// <param name="a">String 1</param>
        /// <param name="b">String 2</param>
        /// <returns></returns>
        protected virtual bool CompareStrings(string a, string b)
        {
            return false;
        }

        /// <summary>
        /// Reload all fields data from database
        /// </summary>
        public virtual void RefreshData()
        { }

        /// <summary>
        /// Get image as a Bitmap from CO_PESSOA
        /// </summary>
        /// <param name="CO_PESSOA">The employee ID</param>
        /// <returns>Bitmap image if it exists, if not it returns null</returns>
        public Bitmap GetImage(decimal CO_PESSOA)
        {
            // First() throws for an unknown person; a null photo link is passed on and ends in the
            // catch of the overload below.
            string filename = db.Execute(db.TB_PESSOA.Where(person => person.CO_SEQ_PESSOA ==  CO_PESSOA).Select(person => person.DS_LINK_FOTO)).First();

            return GetImage(filename);
        }

        /// <summary>
        /// Get image as a Bitmap from filename
        /// </summary>
        /// <param name="filename">The filename of the image</param>
        /// <returns>Bitmap image if it exists, if not it returns null</returns>
        public Bitmap GetImage(string filename)
        {
            try
            {
                string result = webGA.GetImage(filename);

                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(result)))
                {
                    // Scales the decoded image to 96 by 96; the copy no longer depends on the
                    // stream or the decoded image, so both are disposed and the copy returned.
                    using (Bitmap decoded = new Bitmap(ms))
                    {
                        Bitmap img = new Bitmap(decoded, 96, 96);

                        return img;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Any failure in the web call, Base64 decoding or image parsing gives null instead of
            // an exception.
            return null;
        }
    }
}
