/*
 * Manages operator profiles (TB_PERFIL rows) and their links to actions and places for a view that
 * implements IOperatorProfileView, working through the db context inherited from DataController.
 * GetData fills DataList, NextData steps through it, and SelectData loads one profile into the
 * view; SelectedData holds the current one. RemoveSelectedData and the Update_ link methods act on
 * that selection, so a profile must be selected before they are called. Removing and clearing are
 * soft: rows get ST_ATIVO "0", CO_PESSOA_LOGADA and the current time instead of being deleted.
 * Each write method ends with its own SaveChanges, so its changes commit together.
 */
using Controllers.Interfaces;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controllers
{
    public class OperatorProfilesController : DataController
    {
        /// <summary>
        /// The view gets this controller through SetController in the constructor and is later told
        /// to refresh or to show the selected profile.
        /// </summary>
        private IOperatorProfileView _View;


        /// <summary>
        /// Retorna lista de data de TB_PERFIL
        /// </summary>
        public List<TB_PERFIL> DataList { get { return _DataList; } }

        /// <summary>
        /// Result of the last GetData call; it stays empty when a search matches dataLimit or more
        /// profiles.
        /// </summary>
        private List<TB_PERFIL> _DataList;
        private TB_PERFIL _SelectedData;

        /// <summary>
        /// Obtém ou retorna o perfil selecionado atualmente
        /// </summary>
        public TB_PERFIL SelectedData
        {
            get
            {
                return _SelectedData;
            }
            set { _SelectedData = value; }
        }

        /// <summary>
        /// Starts at -1 so that the first NextData call selects index 0.
        /// </summary>
        private int _SelectedIndex = -1;

        public OperatorProfilesController(IOperatorProfileView view, decimal cO_PESSOA) : base(cO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_PERFIL>();
            // Registered last, so any call the view makes back into the controller finds the list
            // already created.
            _View.SetController(this);
        }

        public void LoadView()
        {
            
        }

        public void AddData(TB_PERFIL data)
        {
            // Saved before the view refresh so that the refreshed view can see the new row.
            this.db.TB_PERFIL.Add(data);
            this.db.SaveChanges();
            // The new profile, with the key the database gave it, becomes the selected one.
            this.SelectedData = data;
            _View.RefreshData(false);
        }

        //Has nothing to do here
        public void DeleteData()
        {

        }

        /// <summary>
        /// Atualiza os dados referentes ao perfil
        /// </summary>
        /// <param name="updated"></param>
        public void UpdateData(TB_PERFIL updated)
        {
            // Only the five fields below are copied onto the tracked row, and any other field
            // keeps its stored value. If no row has this key, Find gives null and the first
            // assignment throws.
            TB_PERFIL Profile = this.db.TB_PERFIL.Find(updated.CO_SEQ_PERFIL);
            Profile.CO_PESSOA_CADASTRO = updated.CO_PESSOA_CADASTRO;
            Profile.DS_PERFIL = updated.DS_PERFIL;
            Profile.DT_CADASTRO = updated.DT_CADASTRO;
            Profile.ST_ATIVO = updated.ST_ATIVO;
            Profile.NO_PERFIL = updated.NO_PERFIL;
            this.db.SaveChanges();
           _View.RefreshData(false);
            
        }

        /// <summary>
        /// Returns all the actions from the database ordered by DS_ACAO
        /// </summary>
        /// <returns></returns>
        public List<TB_ACAO> GetActions()
        {
            // Every action in the table, sorted by DS_ACAO after db.Execute returns the rows.
            var order = this.db.Execute(from x in db.TB_ACAO select x).OrderBy(x => x.DS_ACAO);
            return order.ToList();

        }

        /// <summary>
        /// Busca Perfis
        /// </summary>
        /// <param name="text">O termo buscado</param>
        /// <param name="dataLimit">limite de resultados retornados</param>
        /// <returns>o número de resultados, não importando o limitador</returns>
        public override int GetData(String text, int dataLimit)
        {

            // The old results are dropped first, so a search with too many matches leaves an empty
            // list rather than stale rows.
            _DataList.Clear();
            // Both sides are upper-cased, which makes the match ignore case. For example, "adm"
            // matches a NO_PERFIL of "Administrador". Only active profiles (ST_ATIVO "1") are
            // returned.
            text = text.ToUpper();
            var order = this.db.Execute(from x in db.TB_PERFIL
                                        where (x.DS_PERFIL.ToUpper().Contains(text) ||
                                                    x.NO_PERFIL.ToUpper().Contains(text)) &&
                                                    x.ST_ATIVO == "1"
                                 select x);

            // The limit is strict. With dataLimit 50, 12 matches fill the list and return 12.
            // Exactly 50 matches leave the list empty but still return 50, so the caller can tell
            // that the search was too broad.
            if (order.Count() < dataLimit)
            {
                _DataList = order.ToList();
            }

            return order.Count();
        }

        /// <summary>
        /// Seleciona o próximo perfil da lista de resultados
        /// </summary>
        public void NextData()
        {
            // With no results there is no next profile, and the selection stays as it is.
            if (DataList.Count == 0) return;
            _SelectedIndex++;

            // Wraps around. With 3 results, index 2 steps to 0. The index is not reset by GetData,
            // so after a new search with fewer rows, an index of 4 becomes 5 and then 0.
            if (_SelectedIndex >= DataList.Count)
                _SelectedIndex = 0;

            SelectedData = DataList[_SelectedIndex];
        }

        /// <summary>
        /// Seleciona o perfil digitado no form e atualiza os dados exibidos
        /// </summary>
        /// <param name="data"></param>
        public void SelectData(TB_PERFIL data)
        {
            // A fresh context replaces the old one, so Find below starts with an empty cache and
            // reads from the database. The entities in DataList were loaded by the disposed
            // context.
            db.Dispose();
            db = new DataBase();

            if (data.CO_SEQ_PERFIL == 0)
            {
                // A key of 0 means an unsaved profile. A blank entity is created but not added to
                // the set, so the view shows an empty form.
                _SelectedData = this.db.TB_PERFIL.Create();
            }

            else
            {
                try
                {
                    // Find returns null for a key with no row, and Entry(null) then throws inside
                    // this try.
                    if (db.Entry(data).State == System.Data.Entity.EntityState.Detached)
                        data = db.TB_PERFIL.Find(data.CO_SEQ_PERFIL);
                    
                        // Reload reads the row again, discarding any unsaved edits on the
                        // instance.
                        db.Entry(data).Reload();
                    
                }
                catch (Exception e)
                {
                    // Load failures are written to the console and passed on; the selection and
                    // the view keep what they had.
                    Console.WriteLine("Uma exceção oucorreu: " + e.Message);
                    throw;
                }
                _SelectedData = data;
            }
            _View.LoadToView(SelectedData);
        }


        /// <summary>
        /// Looks in the last search result first, then in the database.
        /// </summary>
        public override void SelectData(decimal id)
        {
            // If the id is in neither the list nor the database, null is passed on, and reading
            // its CO_SEQ_PERFIL throws.
            SelectData(DataList.Find(c => c.CO_SEQ_PERFIL.Equals(id)) ?? db.TB_PERFIL.Find(id));

        }

        /// <summary>
        /// Checks if the data provided contains the text provided
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SearchText(TB_PERFIL data, String text)
        {
            // With no profile, for example before anything is selected, there is nothing to match.
            if (data == null) {
                return false;
            }
            text = text.ToUpper();

            // Only NO_PERFIL is checked here, while GetData also matches DS_PERFIL.
            if (data.NO_PERFIL.ToUpper().Contains(text)){
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the current Selected Data contains the text provided.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool SearchText(String text)
        {
            return this.SearchText(this.SelectedData, text);
        }

        //Remove o profile selecionado
        public override void RemoveSelectedData()
        {
            // The whole table is loaded and searched in memory by the selected key. This throws if
            // nothing is selected.
            TB_PERFIL profile = db.TB_PERFIL.ToList().Find(x => x.CO_SEQ_PERFIL == SelectedData.CO_SEQ_PERFIL);
            // Each linked action, place and operator row is deactivated with the same person and
            // timestamp as the profile, and the single SaveChanges below commits them together.
            if (profile.TB_PERFIL_ACAO != null)
            {
                foreach (TB_PERFIL_ACAO pa in profile.TB_PERFIL_ACAO)
                {
                    pa.ST_ATIVO = "0";
                    pa.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    pa.DT_CADASTRO = DateTime.Now;
                }
            }
            if (profile.TB_PERFIL_LOCALIDADE != null)
            {
                foreach (TB_PERFIL_LOCALIDADE pl in profile.TB_PERFIL_LOCALIDADE)
                {
                    pl.ST_ATIVO = "0";
                    pl.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    pl.DT_CADASTRO = DateTime.Now;
                }
            }
            if (profile.TB_PERFIL_OPERADOR != null)
            {
                foreach (TB_PERFIL_OPERADOR po in profile.TB_PERFIL_OPERADOR)
                {
                    po.ST_ATIVO = "0";
                    po.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    po.DT_CADASTRO = DateTime.Now;
                }
            }

            profile.ST_ATIVO = "0";
            profile.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            profile.DT_CADASTRO = DateTime.Now;

            db.SaveChanges();
        }

        //TB_PERFIL_LOCALIDADE METHODS BELOW//

        /// <summary>
        /// Deactivates every TB_PERFIL_LOCALIDADE with the specified CO_PERFIL 
        /// </summary>
        /// <param name="CO_PERFIL"></param>
        public void Clear_TB_PERFIL_LOCALIDADE(decimal CO_PERFIL)
        {
            // Every link of the profile, active or not, is stamped inactive. The rows stay in the
            // table, so AddTo_TB_PERFIL_LOCALIDADE can reactivate them later.
            IEnumerable<TB_PERFIL_LOCALIDADE> tplList = db.Execute(from x in db.TB_PERFIL_LOCALIDADE where x.CO_PERFIL == CO_PERFIL select x).ToList();

            foreach (TB_PERFIL_LOCALIDADE pl in tplList)
            {
                pl.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                pl.DT_CADASTRO = DateTime.Now;
                pl.ST_ATIVO = "0";
            }
            db.SaveChanges();
        }

        public void AddTo_TB_PERFIL_LOCALIDADE(TB_PERFIL_LOCALIDADE pal)
        {
            // Upsert keyed on the pair (CO_LOCALIDADE, CO_PERFIL), searched in memory over the
            // whole table. A new row is built from pal's fields rather than adding pal itself. The
            // two key fields reassigned in the else branch already hold the matched values.
            TB_PERFIL_LOCALIDADE pl = db.TB_PERFIL_LOCALIDADE.ToList().Find(x => x.CO_LOCALIDADE == pal.CO_LOCALIDADE && x.CO_PERFIL == pal.CO_PERFIL);
            if (pl == null)
            {
                db.TB_PERFIL_LOCALIDADE.Add(new TB_PERFIL_LOCALIDADE()
                {
                    CO_PERFIL = pal.CO_PERFIL,
                    CO_LOCALIDADE = pal.CO_LOCALIDADE,
                    CO_PESSOA_CADASTRO = pal.CO_PESSOA_CADASTRO,
                    DT_CADASTRO = pal.DT_CADASTRO,
                    ST_ATIVO = pal.ST_ATIVO
                });
            }
            else
            {
                pl.CO_LOCALIDADE = pal.CO_LOCALIDADE;
                pl.CO_PESSOA_CADASTRO = pal.CO_PESSOA_CADASTRO;
                pl.CO_PERFIL = pal.CO_PERFIL;
                pl.DT_CADASTRO = pal.DT_CADASTRO;
                pl.ST_ATIVO = pal.ST_ATIVO;
            }
            db.SaveChanges();
        }


        //TB_PERFIL_ACAO METHODS BELOW//

        /// <summary>
        /// Deactivates every TB_PERFIL_ACAO with the specified CO_PERFIL 
        /// </summary>
        /// <param name="CO_PERFIL"></param>
        public void Clear_TB_PERFIL_ACAO(decimal CO_PERFIL)
        {
            // Same soft clear as for places: each action link of the profile gets ST_ATIVO "0"
            // with the current person and time.
            IEnumerable<TB_PERFIL_ACAO> tplList = db.Execute(from x in db.TB_PERFIL_ACAO where x.CO_PERFIL == CO_PERFIL select x).ToList();

            foreach (TB_PERFIL_ACAO tpa in tplList)
            {
                tpa.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                tpa.DT_CADASTRO = DateTime.Now;
                tpa.ST_ATIVO = "0";

            }
            db.SaveChanges();
        }

        public void AddTo_TB_PERFIL_ACAO(TB_PERFIL_ACAO pal)
        {
            // Upsert keyed on (CO_ACAO, CO_PERFIL), built the same way as the place version.
            TB_PERFIL_ACAO pl = db.TB_PERFIL_ACAO.ToList().Find(x => x.CO_ACAO == pal.CO_ACAO && x.CO_PERFIL == pal.CO_PERFIL);
            if (pl == null)
            {
                db.TB_PERFIL_ACAO.Add(new TB_PERFIL_ACAO()
                {
                    CO_PERFIL = pal.CO_PERFIL,
                    CO_ACAO = pal.CO_ACAO,
                    CO_PESSOA_CADASTRO = pal.CO_PESSOA_CADASTRO,
                    DT_CADASTRO = pal.DT_CADASTRO,
                    ST_ATIVO = pal.ST_ATIVO
                });
            }
            else
            {
                pl.CO_ACAO = pal.CO_ACAO;
                pl.CO_PESSOA_CADASTRO = pal.CO_PESSOA_CADASTRO;
                pl.CO_PERFIL = pal.CO_PERFIL;
                pl.DT_CADASTRO = pal.DT_CADASTRO;
                pl.ST_ATIVO = pal.ST_ATIVO;
            }
            db.SaveChanges();
        }

        public void Update_TB_PERFIL_LOCALIDADE(Dictionary<decimal, string> updateList)
        {
            foreach (decimal placeID in updateList.Keys)
            {
                TB_PERFIL_LOCALIDADE pl = null;
                try
                {
                    // First throws when the selected profile has no link to this place. The catch
                    // only logs this, so pl stays null and the create branch runs.
                    pl = db.Execute(from x in db.TB_PERFIL_LOCALIDADE where x.CO_LOCALIDADE == placeID && x.CO_PERFIL == SelectedData.CO_SEQ_PERFIL select x).First();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                string action;
                // The key comes from the dictionary itself, so this lookup always finds it; its
                // value is written as ST_ATIVO.
                updateList.TryGetValue(placeID, out action);

                // For example, {5: "1", 9: "0"} with profile 3 selected sets link (3,5) active and
                // (3,9) inactive, creating either one if it is missing. Only the keys, DT_CADASTRO
                // and ST_ATIVO are written here.
                if (pl == null)
                {
                    //Create
                    db.TB_PERFIL_LOCALIDADE.Add(new TB_PERFIL_LOCALIDADE()
                    {
                        CO_PERFIL = SelectedData.CO_SEQ_PERFIL,
                        CO_LOCALIDADE = placeID,
                        DT_CADASTRO = DateTime.Now,
                        ST_ATIVO = action
                    });
                }
                else
                {
                    //Update
                    pl.CO_PERFIL = SelectedData.CO_SEQ_PERFIL;
                    pl.CO_LOCALIDADE = placeID;
                    pl.DT_CADASTRO = DateTime.Now;
                    pl.ST_ATIVO = action;
                }
            }

            // All creates and updates from the loop are saved in one call.
            db.SaveChanges();
        }

        public void Update_TB_PERFIL_ACAO(Dictionary<decimal, string> updateList)
        {
            foreach (decimal actionID in updateList.Keys)
            {
                TB_PERFIL_ACAO pa = null;
                try
                {
                    // A missing link makes First throw. That is logged, and pa stays null, which
                    // leads to the create branch.
                    pa = db.Execute(from x in db.TB_PERFIL_ACAO where x.CO_ACAO == actionID && x.CO_PERFIL == SelectedData.CO_SEQ_PERFIL select x).First();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                string action;
                updateList.TryGetValue(actionID, out action);

                // This mirrors Update_TB_PERFIL_LOCALIDADE, but it also stamps CO_PESSOA_LOGADA on
                // both new and existing rows.
                if (pa == null)
                {
                    //Create
                    db.TB_PERFIL_ACAO.Add(new TB_PERFIL_ACAO()
                    {
                        CO_PERFIL = SelectedData.CO_SEQ_PERFIL,
                        CO_ACAO = actionID,
                        DT_CADASTRO = DateTime.Now,
                        CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA,
                        ST_ATIVO = action
                    });
                }
                else
                {
                    //Update
                    pa.CO_PERFIL = SelectedData.CO_SEQ_PERFIL;
                    pa.CO_ACAO = actionID;
                    pa.DT_CADASTRO = DateTime.Now;
                    pa.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    pa.ST_ATIVO = action;
                }
            }

            // Saved once after the loop, so all entries of the dictionary commit together.
            db.SaveChanges();
        }
    }
}
