using Controllers.Interfaces;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controllers
{
    /// <summary>
    /// Set the Events of a view of Company and their behaviors
    /// </summary>
    public class CompaniesController : DataController
    {
        /// <summary>
        /// The view linked to this controller
        /// </summary>
        private ICompanyView _View;
        /// <summary>
        /// The data Company list created by query from the database
        /// </summary>
        private List<Models.TB_EMPRESA> _DataList;
        /// <summary>
        /// Selected Data
        /// </summary>
        private TB_EMPRESA _SelectedData;
        /// <summary>
        /// Index of selected data at DataList
        /// </summary>
        private int _SelectedIndex = -1;

        /// <summary>
        /// Constructor of CompaniesController, initializates CompaniesController with Active User ID and the view.
        /// </summary>
        /// <param name="view">Selected View</param>
        /// <param name="cO_PESSOA">Active User ID</param>
        public CompaniesController(ICompanyView view, decimal cO_PESSOA) : base(cO_PESSOA)
        {
            _View = view;
            _DataList = new List<Models.TB_EMPRESA>();
            // The view receives this controller before any data is loaded, so it must not read
            // SelectedData during SetController; it is still null here.
            _View.SetController(this);
        }

        /// <summary>
        /// Get a list of companies
        /// </summary>
        public List<Models.TB_EMPRESA> DataList
        {
            get
            {
                return _DataList;
            }
        }

        /// <summary>
        /// Get Selected Company
        /// </summary>
        public TB_EMPRESA SelectedData
        {
            get
            {
                return _SelectedData;
            }

            internal set
            {
                _SelectedData = value;
            }
        }
        
        /// <summary>
        /// Add a new Data to database using Entity Framework
        /// </summary>
        /// <param name="newData">New Data</param>
        public void AddData(TB_EMPRESA newData)
        {
            db.TB_EMPRESA.Add(newData);
            db.SaveChanges();

            // Refresh selected data: the company just added, with the key the database gave it
            SelectedData = newData;
        }

        /// <summary>
        /// Remove selected data
        /// </summary>
        public void DeleteData()
        {
        }

        /// <summary>
        /// Edit the selected data
        /// </summary>
        /// <param name="data">Selected Data</param>
        public void UpdateData(TB_EMPRESA data)
        {
            try
            {
                // First() throws when no active row matches, so an inactive or missing company
                // ends in the catch below and nothing is saved; the null check never sees a null.
                var sData = db.Execute(db.TB_EMPRESA.Where(x => x.CO_SEQ_EMPRESA == data.CO_SEQ_EMPRESA && x.ST_ATIVO.Equals("1"))).First();

                if (sData != null)
                {
                    sData.CO_PESSOA_CADASTRO = data.CO_PESSOA_CADASTRO;
                    sData.CO_PESSOA_RESPONSAVEL = data.CO_PESSOA_RESPONSAVEL;
                    sData.DT_CADASTRO = data.DT_CADASTRO;
                    sData.NO_EMPRESA = data.NO_EMPRESA;
                    sData.NU_TELEFONE = data.NU_TELEFONE;
                    sData.DS_EMAIL = data.DS_EMAIL;
                    sData.DS_EMPRESA = data.DS_EMPRESA;
                    sData.ST_ATIVO = data.ST_ATIVO;
                }

                // Saving happens even when no field changed; pending changes of other tracked
                // entities in this context are written too.
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                // Failures are written to the console and passed on, so callers know that the
                // update did not reach the database.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Set the index of Company List to next value. If the value is great then count, index receives 0.
        /// </summary>
        public void NextData()
        {
            // Wraps around: with 3 companies the index goes 0, 1, 2, 0. An empty list has no next
            // company, so the selection stays as it is.
            if (DataList.Count == 0) return;
            _SelectedIndex++;

            if (_SelectedIndex >= DataList.Count)
                _SelectedIndex = 0;

            // Setting the title of this form the next value
            SelectedData = DataList[_SelectedIndex];
        }

        /// <summary>
        /// Change the SelectedData and the index
        /// </summary>
        /// <param name="data">New SelectedData</param>
        public void SelectData(TB_EMPRESA data)
        {
            // A fresh context drops every tracked entity, so the Reload below reads current
            // database values instead of cached ones.
            db.Dispose();
            db = new DataBase();

            // If id == 0 it will say that it is a new data
            if (data.CO_SEQ_EMPRESA == 0)
            {
                _SelectedData = db.TB_EMPRESA.Create();
            }
            else
            {
                try
                {
                    // Entities from the old context are detached here, so the row is fetched
                    // again; Find returns null for an unknown key and Reload then throws into the
                    // catch, which passes the failure on and leaves the selection unchanged.
                    if (db.Entry(data).State == System.Data.Entity.EntityState.Detached)
                        data = db.TB_EMPRESA.Find(data.CO_SEQ_EMPRESA);

                    db.Entry(data).Reload();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Uma exceção oucorreu: " + ex.Message);
                    throw;
                }

                // Set selected data with reference of Data on the Data List
                _SelectedData = data;
            }

            // Load data on view
            _View.LoadToView(SelectedData);
        }

        /// <summary>
        /// Makes a search checking if the company is on the list, and if it is not, it verifies on the database
        /// </summary>
        /// <param name="id">The Id of the data on the database</param>
        public override void SelectData(decimal id)
        {
            SelectData(DataList.Find(c => c.CO_SEQ_EMPRESA.Equals(id)) ?? db.TB_EMPRESA.Find(id));
        }

        /// <summary>
        ///  Verify all fields of selected data in database and updates the vliue in SelectedData
        /// </summary>
        public void ReloadData()
        {
            SelectData(SelectedData);
        }

        /// <summary>
        /// Check if a specific company match with a text
        /// </summary>
        /// <param name="company">Specific company to test</param>
        /// <param name="text">Text to be tested on a specific company</param>
        /// <returns>True if the company matchs with the text, False if not matchs with the text.</returns>
        public bool SearchText(TB_EMPRESA company, string text)
        {
            // Return false if company object is null
            if (company == null)
                return false;

            // Convert to upper all strings
            text = text.ToUpper();

            // Matching is a case-insensitive substring test on name and description; a company
            // without description is matched by its name alone.
            if (company.NO_EMPRESA.ToUpper().Contains(text))
                return true;

            if (company.DS_EMPRESA != null && company.DS_EMPRESA.ToUpper().Contains(text))
                return true;

            return false;
        }

        /// <summary>
        /// Get data up to a specific max quantity
        /// </summary>
        /// <param name="text">Input text</param>
        /// <param name="dataLimit">Max quantity</param>
        /// <returns></returns>
        public override int GetData(string text, int dataLimit)
        {
            // Clearing first means a search whose count reaches the limit leaves the list empty
            // while still returning the count.
            _DataList.Clear();

            text = text.ToUpper();

            // Every word must appear in the name, or every word must appear in the phone, in any
            // order: "ACME SUL" matches "SUL ACME LTDA".
            List<string> splitedText = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var query = text.Equals("") ? db.Execute(db.TB_EMPRESA.Where(x => x.ST_ATIVO.Equals("1")))
                                        : db.Execute(db.TB_EMPRESA.Where(x => (splitedText.All(s => x.NO_EMPRESA.ToUpper().Contains(s)) ||
                                                                               splitedText.All(s => x.NU_TELEFONE.ToUpper().Contains(s))) &&
                                                                               x.ST_ATIVO.Equals("1")));

            // Count runs the query once and ToList runs it again, so rows may change between the
            // two.
            var count = query.Count();

            // The list is filled only when strictly fewer rows than dataLimit exist; with a limit
            // of 50 and exactly 50 matches it stays empty.
            if (count < dataLimit)
            {
                _DataList = query.ToList();
            }

            return count;
        }

        /// <summary>
        /// Verify if the selected data contains the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool SearchText(string text)
        {
            return SearchText(SelectedData, text);
        }

        /// <summary>
        /// Get removed Selected data from database
        /// </summary>
        public override void RemoveSelectedData()
        {
            // Loads the whole company table into memory before searching it by key.
            var data = db.TB_EMPRESA.ToList().Find(x => x.CO_SEQ_EMPRESA == SelectedData.CO_SEQ_EMPRESA);

            // Removing Link about Person and Companies
            if (data.TB_PESSOA != null)
            {
                // People are unlinked rather than deleted, and their audit fields record the
                // logged-in user and the time.
                foreach (var p in data.TB_PESSOA)
                {
                    p.CO_EMPRESA = null;
                    p.CO_DEPARTAMENTO = null;
                    p.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    p.DT_CADASTRO = DateTime.Now;
                }
            }

            // Removing linked
            if(data.TB_DEPARTAMENTO != null)
            {
                foreach (var d in data.TB_DEPARTAMENTO)
                {
                    // Departments are deactivated, not removed, so their rows stay in the
                    // database.
                    d.ST_ATIVO = "0";
                    d.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    d.DT_CADASTRO = DateTime.Now;
                }
            }

            // The company is only marked inactive; all changes are saved together in one
            // SaveChanges.
            data.ST_ATIVO = "0";
            data.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            data.DT_CADASTRO = DateTime.Now;
            db.SaveChanges();
        }

        /// <summary>
        /// Get a list of employees from the current selected data
        /// </summary>
        /// <returns></returns>
        public List<string> GET_EMPLOYEES()
        {
            try
            {
                // Returns null, not an empty list, when the query fails; callers must check for
                // null.
                return db.Execute(db.TB_PESSOA.Where(x => x.ST_ATIVO == "1" && x.CO_EMPRESA == SelectedData.CO_SEQ_EMPRESA).Select(x => x.NO_PESSOA)).ToList();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Search for contacts int database
        /// </summary>
        /// <param name="CO_PESSOA_RESPONSAVEL">Employee ID</param>
        /// <param name="phone">Employee phone</param>
        /// <param name="mail">Employee mail</param>
        /// <param name="name">Employee name</param>
        public void GET_PHONE_AND_MAIL(decimal? CO_PESSOA_RESPONSAVEL, out String phone, out String mail, out string name)
        {
            phone = "";
            mail = "";
            name = "";

            if (CO_PESSOA_RESPONSAVEL.HasValue)
            {
                // An inactive or missing responsible person leaves the out values as the empty
                // strings set above.
                var data = db.Execute(db.TB_PESSOA.Where(x => x.ST_ATIVO == "1" && x.CO_SEQ_PESSOA == CO_PESSOA_RESPONSAVEL.Value)).FirstOrDefault();

                if (data != null)
                {
                    phone = data.NU_TELEFONE_CELULAR;
                    mail = data.DS_EMAIL_PROFISSIONAL;
                    name = data.NO_PESSOA;
                }
            }
        }

        /// <summary>
        /// Verify if the name is still free on the database
        /// </summary>
        /// <param name="text">Company name</param>
        /// <returns>True if the name does not exist, False if it exists; a failed check is passed on.</returns>
        public bool VerifyCompanyName(String text)
        {
            try
            {  
                int result = db.TB_EMPRESA.Where(x => x.ST_ATIVO == "1" && x.NO_EMPRESA == text).Count();

                // The comparison is exact at database level, so spacing differences count as a
                // different name.
                return result <= 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
    }
}
