/*
 * Manages access profiles (TB_TIPO_PERFIL_ACESSO) and their locality links
 * (TB_PERFIL_ACESSO_LOCALIDADE) through the inherited db context, and drives an
 * IAccessProfileView. GetData fills DataList from a text search. SelectData and NextData set the
 * selection, and SelectData also pushes it to the view. AddData, UpdateData and RemoveSelectedData
 * write changes and call SaveChanges. Update_TB_PERFIL_ACESSO_LOCALIDADE and RemoveSelectedData
 * read SelectedData, so a profile must be selected before they run. Removal never deletes rows: it
 * sets ST_ATIVO to "0" on the profile and its linked rows and stamps each one with the logged-in
 * person and the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;

namespace Controllers
{
    /// <summary>
    /// AccessProfilesController
    /// </summary>
    public class AccessProfilesController : DataController
    {
        /// <summary>
        /// View that this controller fills and refreshes; the constructor hands it this controller
        /// through SetController.
        /// </summary>
        private Controllers.Interfaces.IAccessProfileView _View;

        /// <summary>
        /// Rows kept from the last GetData; NextData and SelectData(decimal) read from it.
        /// </summary>
        private List<TB_TIPO_PERFIL_ACESSO> _DataList;

        private TB_TIPO_PERFIL_ACESSO _SelectedData;

        /// <summary>
        /// Position of the selection in DataList as NextData tracks it; it starts at -1 so the
        /// first NextData lands on index 0. SelectData does not change it.
        /// </summary>
        private int _SelectedIndex = -1;

        /// <summary>
        /// AccessProfilesController
        /// </summary>
        /// <param name="view"></param>
        /// <param name="cO_PESSOA"></param>
        public AccessProfilesController(Controllers.Interfaces.IAccessProfileView view, decimal cO_PESSOA)
            : base(cO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_TIPO_PERFIL_ACESSO>();
            // Runs after both fields are set, so DataList is already an empty list when the view
            // receives the controller.
            _View.SetController(this);
        }
        /// <summary>
        /// DataList
        /// </summary>
        public List<TB_TIPO_PERFIL_ACESSO> DataList
        {
            get
            {
                return _DataList;
            }
        }
        /// <summary>
        /// SelectedData
        /// </summary>
        public TB_TIPO_PERFIL_ACESSO SelectedData
        {
            get
            {
                return _SelectedData;
            }
            set
            {
                _SelectedData = value;
            }
        }
        /// <summary>
        /// LoadView
        /// </summary>
        public void LoadView()
        {

        }
        /// <summary>
        /// AddData
        /// </summary>
        /// <param name="data"></param>
        public void AddData(TB_TIPO_PERFIL_ACESSO data)
        {
            GAEntities gAEntities = (GAEntities)db;
            // A new entity is built and added rather than data itself, copying four fields, so the
            // caller's object is not attached to the context.
            TB_TIPO_PERFIL_ACESSO added = gAEntities.TB_TIPO_PERFIL_ACESSO.Add(new TB_TIPO_PERFIL_ACESSO()
            {
                CO_PESSOA_CADASTRO = data.CO_PESSOA_CADASTRO,
                DS_TIPO = data.DS_TIPO,
                DT_CADASTRO = data.DT_CADASTRO,
                ST_ATIVO = data.ST_ATIVO,
            });
            db.SaveChanges();
            _View.RefreshData(false);
            // The profile just added, with the key the database gave it, becomes the selection.
            SelectedData = added;

        }
        /// <summary>
        /// DeleteData
        /// </summary>
        public void DeleteData()
        {

        }
        /// <summary>
        /// UpdateData
        /// </summary>
        /// <param name="updated"></param>
        public void UpdateData(TB_TIPO_PERFIL_ACESSO updated)
        {
            // Find returns the context's tracked row for the key, and the four fields are copied
            // onto it before saving, so the key in updated must belong to an existing row.
            TB_TIPO_PERFIL_ACESSO current = ((GAEntities)db).TB_TIPO_PERFIL_ACESSO.Find(updated.CO_SEQ_TIPO_PERFIL);
            current.CO_PESSOA_CADASTRO = updated.CO_PESSOA_CADASTRO;
            current.DS_TIPO = updated.DS_TIPO;
            current.DT_CADASTRO = updated.DT_CADASTRO;
            current.ST_ATIVO = updated.ST_ATIVO;
            db.SaveChanges();
            _View.RefreshData(false);
        }
        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="text"></param>
        /// <param name="dataLimit"></param>
        /// <returns></returns>
        public override int GetData(string text, int dataLimit)
        {
            // Clears the list, then upper-cases both sides so the DS_TIPO match ignores case, and
            // keeps only rows whose ST_ATIVO is "1"; text must not be null.
            _DataList.Clear();
            text = text.ToUpper();
            IQueryable<TB_TIPO_PERFIL_ACESSO> output =
                db.Execute(((GAEntities)db).TB_TIPO_PERFIL_ACESSO.Where(x => x.DS_TIPO.ToUpper().Contains(text) && x.ST_ATIVO == "1"));

            // DataList is filled only when the match count is below dataLimit, otherwise it stays
            // empty and only the count is returned; with dataLimit 50, 49 matches load 49 rows and
            // 50 matches load none.
            if (output.Count() < dataLimit) {
                _DataList = output.ToList();
            }
            return output.Count();
        }
        /// <summary>
        /// NextData
        /// </summary>
        public void NextData()
        {
            // With 3 rows and index 2, the index becomes 3 and wraps to 0.
            _SelectedIndex++;
            // Wraps to the first item after the last; an empty DataList keeps the selection.
            if (DataList.Count == 0) return;
            if (_SelectedIndex >= DataList.Count)
                _SelectedIndex = 0;

            // Only sets the selection; unlike SelectData, the view is not told.
            SelectedData = DataList[_SelectedIndex];
        }
        /// <summary>
        /// SelectData
        /// </summary>
        /// <param name="data"></param>
        public void SelectData(TB_TIPO_PERFIL_ACESSO data)
        {
            // Each selection starts a new DataBase context, so entities obtained from the old one
            // are detached afterwards, which is why the branch below checks for Detached.
            db.Dispose();
            db = new DataBase();

            // if is new data item
            if (data.CO_SEQ_TIPO_PERFIL == 0 )
            {
                // create new data
                _SelectedData = ((GAEntities)(db)).TB_TIPO_PERFIL_ACESSO.Create();
            }
            else
            { 
                try
                {
                    // A detached entity is swapped for the tracked copy found by key, and Reload
                    // then overwrites it with current database values. If Find returns null,
                    // Reload throws, and the exception is written to the console and passed on
                    // with the selection unchanged.
                    if (((GAEntities)db).Entry(data).State == System.Data.Entity.EntityState.Detached)
                        data = ((GAEntities)db).TB_TIPO_PERFIL_ACESSO.Find((data.CO_SEQ_TIPO_PERFIL));
                    ((GAEntities)db).Entry(data).Reload();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Uma exceção oucorreu: " + e.Message);
                    throw;
                }
                // Reached only when Reload succeeded, so the selection is a fresh copy of the
                // database row.
                _SelectedData = data;
            }

            // Both branches end here, so the view gets either the newly created entity or the
            // reloaded one.
            _View.LoadToView(SelectedData);
        }
        /// <summary>
        /// SelectData
        /// </summary>
        /// <param name="id"></param>
        public override void SelectData(decimal id)
        {
            // Looks the id up among the rows loaded by the last GetData, then in the database.
            SelectData(
                DataList.Find(c => c.CO_SEQ_TIPO_PERFIL.Equals(id)) ?? ((GAEntities)db).TB_TIPO_PERFIL_ACESSO.Find(id));
        }
        /// <summary>
        /// SearchText
        /// </summary>
        /// <param name="data"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool SearchText(TB_TIPO_PERFIL_ACESSO data, string text)
        {
            // Case-insensitive substring test on DS_TIPO: "adm" matches "ADMIN", and a null entity
            // gives false.
            if (data == null)
                return false;

            text = text.ToUpper();

            if (data.DS_TIPO.ToUpper().Contains(text))
                return true;

            return false;
        }
        /// <summary>
        /// SearchText
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool SearchText(string text)
        {
            // Tests the current selection, so it returns false when nothing is selected.
            return SearchText(SelectedData, text);
        }
        /// <summary>
        /// AddTo_TB_PERFIL_ACESSO_LOCALIDADE
        /// </summary>
        /// <param name="pal"></param>
        public void AddTo_TB_PERFIL_ACESSO_LOCALIDADE(TB_PERFIL_ACESSO_LOCALIDADE pal)
        {
            // Loads every link row into memory and looks for the one with this locality and
            // profile pair. If there is none, a row is added with pal's fields; otherwise the
            // found row is overwritten, so a second call with the same pair updates instead of
            // adding again.
            TB_PERFIL_ACESSO_LOCALIDADE temp = ((GAEntities)db).TB_PERFIL_ACESSO_LOCALIDADE.ToList().Find(x => x.CO_LOCALIDADE == pal.CO_LOCALIDADE && x.CO_TIPO_PERFIL_ACESSO == pal.CO_TIPO_PERFIL_ACESSO);
            if (temp == null)
            {
                ((GAEntities)db).TB_PERFIL_ACESSO_LOCALIDADE.Add(new TB_PERFIL_ACESSO_LOCALIDADE()
                {
                    CO_LOCALIDADE = pal.CO_LOCALIDADE,
                    CO_PESSOA_CADASTRO = pal.CO_PESSOA_CADASTRO,
                    CO_TIPO_PERFIL_ACESSO = pal.CO_TIPO_PERFIL_ACESSO,
                    DT_CADASTRO = pal.DT_CADASTRO,
                    ST_ATIVO = pal.ST_ATIVO
                });
            }
            else
            {
                temp.CO_LOCALIDADE = pal.CO_LOCALIDADE;
                temp.CO_PESSOA_CADASTRO = pal.CO_PESSOA_CADASTRO;
                temp.CO_TIPO_PERFIL_ACESSO = pal.CO_TIPO_PERFIL_ACESSO;
                temp.DT_CADASTRO = pal.DT_CADASTRO;
                temp.ST_ATIVO = pal.ST_ATIVO;
            }
            db.SaveChanges();
        }
        /// <summary>
        /// Clear_TB_PERFIL_ACESSO_LOCALIDADE
        /// </summary>
        /// <param name="CO_TIPO_PERFIL"></param>
        public void Clear_TB_PERFIL_ACESSO_LOCALIDADE(decimal CO_TIPO_PERFIL)
        {
            // query all placeID's from selected profile
            foreach (TB_PERFIL_ACESSO_LOCALIDADE temp in db.Execute(((GAEntities)db).TB_PERFIL_ACESSO_LOCALIDADE.Where(x => x.CO_TIPO_PERFIL_ACESSO == CO_TIPO_PERFIL)).ToList())
            {
                // Deactivates each link row of the profile instead of deleting it; the single
                // SaveChanges after the loop writes them all together.
                temp.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                temp.DT_CADASTRO = DateTime.Now;
                temp.ST_ATIVO = "0";
            }
            db.SaveChanges();
        }
        /// <summary>
        /// RemoveSelectedData
        /// </summary>
        public override void RemoveSelectedData()
        {
            // Finds the selected profile by key among all profiles loaded into memory;
            // SelectedData must be set and its row must exist.
            TB_TIPO_PERFIL_ACESSO temp = ((GAEntities)db).TB_TIPO_PERFIL_ACESSO.ToList().Find(x => x.CO_SEQ_TIPO_PERFIL == this.SelectedData.CO_SEQ_TIPO_PERFIL);
            // Both navigation collections are checked for null before their rows are deactivated.
            if (temp.TB_PERFIL_ACESSO != null)
            {
                foreach (TB_PERFIL_ACESSO tpa in temp.TB_PERFIL_ACESSO)
                {
                    tpa.ST_ATIVO = "0";
                    tpa.CO_PESSOA_CADASTRO = this.CO_PESSOA_LOGADA;
                    tpa.DT_CADASTRO = DateTime.Now;
                }
            }
            if (temp.TB_PERFIL_ACESSO_LOCALIDADE != null)
            {
                foreach (TB_PERFIL_ACESSO_LOCALIDADE tpal in temp.TB_PERFIL_ACESSO_LOCALIDADE)
                {
                    tpal.ST_ATIVO = "0";
                    tpal.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    tpal.DT_CADASTRO = DateTime.Now;
                }
            }
            
            // The profile itself is deactivated after its linked rows, and one SaveChanges writes
            // every change.
            temp.ST_ATIVO = "0";
            temp.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            temp.DT_CADASTRO = DateTime.Now;
            db.SaveChanges();
        }
        /// <summary>
        /// Update_TB_PERFIL_ACESSO_LOCALIDADE
        /// </summary>
        /// <param name="updateList"></param>
        public void Update_TB_PERFIL_ACESSO_LOCALIDADE(Dictionary<decimal, string> updateList)
        {
            // Keys are locality ids and values are the ST_ATIVO to store for the selected
            // profile's link to that locality.
            foreach (decimal placeID in updateList.Keys)
            {
                TB_PERFIL_ACESSO_LOCALIDADE temp = null;
                try
                {
                    // First throws when no row matches; the message is printed and temp stays
                    // null, so the insert branch below runs.
                    temp = db.Execute(((GAEntities)db).TB_PERFIL_ACESSO_LOCALIDADE).Where(x => x.CO_LOCALIDADE == placeID && x.CO_TIPO_PERFIL_ACESSO == SelectedData.CO_SEQ_TIPO_PERFIL).First();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                string value;
                // placeID comes from the dictionary's own keys, so the lookup always finds a
                // value.
                updateList.TryGetValue(placeID, out value);
                if (temp == null)
                {
                    ((GAEntities)db).TB_PERFIL_ACESSO_LOCALIDADE.Add(new TB_PERFIL_ACESSO_LOCALIDADE()
                    {
                        CO_TIPO_PERFIL_ACESSO = SelectedData.CO_SEQ_TIPO_PERFIL,
                        CO_LOCALIDADE = placeID,
                        DT_CADASTRO = DateTime.Now,
                        ST_ATIVO = value
                    });
                }
                else
                {
                    temp.CO_TIPO_PERFIL_ACESSO = SelectedData.CO_SEQ_TIPO_PERFIL;
                    temp.CO_LOCALIDADE = placeID;
                    temp.DT_CADASTRO = DateTime.Now;
                    temp.ST_ATIVO = value;
                }
            }
            // All inserts and updates from the loop are saved together here.
            db.SaveChanges();
        }
    }
}
