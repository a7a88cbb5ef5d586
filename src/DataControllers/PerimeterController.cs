/*
 * Manages perimeter records for a view: it searches non-removed rows into a cached list, steps
 * through that list, loads a chosen row into the view, and adds, updates or marks rows as removed
 * through the inherited db context. The methods share three fields: _DataList holds the last
 * search results, and _SelectedData and _SelectedIndex hold the current choice. GetData fills the
 * list that NextData and SelectData(decimal) then read. A removal only sets ST_ATIVO to "0", and
 * the searches and item lists filter on that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Models;
using Controllers.Interfaces;
using System.Windows.Forms;

namespace Controllers.DataControllers
{
    public class PerimeterController : DataController
    {
        private IPerimeterView _View;
        private List<TB_PERIMETRO> _DataList;
        private TB_PERIMETRO _SelectedData;
        /// <summary>
        /// -1 means nothing is picked yet, so the first NextData moves to index 0.
        /// </summary>
        int _SelectedIndex = -1;

        public PerimeterController(IPerimeterView view,decimal cO_PESSOA) : base(cO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_PERIMETRO>();
            // The view receives this controller before any data is loaded, so its later calls
            // reach it.
            _View.SetController(this);
        }

        public TB_PERIMETRO SelectedData { get => _SelectedData; set => _SelectedData = value; }
        public List<TB_PERIMETRO> DataList { get => _DataList; }

        public void LoadView()
        {
            

        }
        /// <summary>
        /// Adiciona o valor na base de dados 
        /// </summary>
        /// <param name="data"></param>
        public void AddData(TB_PERIMETRO data)
        {

            // New rows start active ("1"), which is the value the item lists filter on.
            data.ST_ATIVO = "1";
            db.TB_PERIMETRO.Add(data);
            db.SaveChanges();
            
            // The row just added, with the key the database gave it, becomes the selection.
            SelectedData = data;

        }

        public void DeleteData()
        {


        }

        /// <summary>
        /// Atualiza o valor na base de dados 
        /// </summary>
        /// <param name="updated"></param>
        public void UpdateData(TB_PERIMETRO updated)
        {
            // The key must exist. Only the fields assigned below are copied onto the tracked
            // entity, so any other change on updated is not saved.
            var data = db.TB_PERIMETRO.Find(updated.CO_SEQ_PERIMETRO);

            data.CO_IMPORTACAO = null;

            data.NO_PERIMETRO = updated.NO_PERIMETRO;
            data.DS_PERIMETRO = updated.DS_PERIMETRO;
            data.ST_ANTI_PASSBACK = updated.ST_ANTI_PASSBACK;
            data.ST_ATIVO         = updated.ST_ATIVO;

            data.CO_PESSOA_CADASTRO = updated.CO_PESSOA_CADASTRO;
            data.DT_CADASTRO = updated.DT_CADASTRO;

            data.ST_RECOLHER_CARTAO = updated.ST_RECOLHER_CARTAO;

            db.SaveChanges();

            // The view is refreshed after the save, so it shows the stored values.
            _View.RefreshData(false);
        }

        public Dictionary<string, decimal> Get_TB_LOCALIDADE_ITEMS()
        {
            // Names become keys and ids become values, and ToDictionary throws if two active
            // localities share a name.
            return db.Execute(db.TB_LOCALIDADE.Where(x => x.ST_ATIVO == "1").Select(x => new { CO_SEQ_LOCALIDADE = x.CO_SEQ_LOCALIDADE, NO_LOCALIDADE = x.NO_LOCALIDADE })).ToDictionary(a => a.NO_LOCALIDADE, a => a.CO_SEQ_LOCALIDADE);
        }

        public override int GetData(string text, int dataLimit)
        {
            _DataList.Clear();
            // Upper-casing both sides makes the match ignore case, so "ala" finds "SALA 2".
            text = text.ToUpper();

            var filtered = db.Execute(db.TB_PERIMETRO.Where(x => x.NO_PERIMETRO.ToUpper().Contains(text) && x.ST_ATIVO != "0")).Distinct();

            // When the matches reach dataLimit, the list stays empty and only the count is
            // returned. For example, a limit of 50 with 50 matches leaves _DataList empty and
            // returns 50.
            if (filtered.Count() < dataLimit)
            {
                _DataList = filtered.ToList();
            }

            return filtered.Count();
        }

        public Dictionary<string, decimal> Get_TB_PERIMETRO_ITEMS()
        {
            return db.Execute(db.TB_PERIMETRO.Where(x => x.ST_ATIVO == "1").Select(x => new { CO_SEQ_PERIMETRO = x.CO_SEQ_PERIMETRO, NO_PERIMETRO = x.NO_PERIMETRO })).ToDictionary(a => a.NO_PERIMETRO, a => a.CO_SEQ_PERIMETRO);
        }

        public void NextData()
        {
            // Wraps back to the first item after the last one. An empty list keeps the selection.
            if (DataList.Count == 0) return;
            // With 3 items and the index at 2, the increment gives 3, which resets to 0.
            if (++_SelectedIndex >= DataList.Count())
                _SelectedIndex = 0;

            SelectedData = DataList[_SelectedIndex];
        }

        public void SelectData(TB_PERIMETRO data)
        {
            // A fresh context drops every entity the old one tracked, so the row loaded below
            // comes from the database.
            db.Dispose();
            db = new DataBase();

            // Key 0 marks an unsaved row, so a blank entity is created for the view without being
            // added to the set.
            if (data.CO_SEQ_PERIMETRO == 0)
            {
                _SelectedData = db.TB_PERIMETRO.Create();
            }
            else
            {
                try
                {
                    // An entity from an older context is swapped for the copy tracked by the new
                    // one. Reload then overwrites its values with the stored ones.
                    if (db.Entry(data).State == System.Data.Entity.EntityState.Detached)
                        data = db.TB_PERIMETRO.Find(data.CO_SEQ_PERIMETRO);

                    db.Entry(data).Reload();
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown, and _SelectedData keeps its old value.
                    Console.WriteLine("Uma exceção oucorreu: " + ex.Message);
                    throw;
                }

                _SelectedData = data;
            }

            _View.LoadToView(SelectedData);
        }
        public override void SelectData(decimal id)
        {
            // Looks in the results of the last search, then in the database.
            SelectData(_DataList.Find(c => c.CO_SEQ_PERIMETRO.Equals(id)) ?? db.TB_PERIMETRO.Find(id));
        }

        public bool SearchText(TB_PERIMETRO data, String text)
        {
            // With no selection, the search text never matches. An empty text matches any named
            // row, because every string contains "".
            if (data == null)
                return false;

            text = text.ToUpper();

            if (data.NO_PERIMETRO.ToUpper().Contains(text))
                return true;
            
            return false;
        }

        public bool SearchText( String text)
        {
            return SearchText(SelectedData,text);
        }

        public override void RemoveSelectedData()
        {
            try
            {
                // All rows are loaded and the selected key is found in memory, so SelectedData
                // must be set.
                TB_PERIMETRO tempData = db.TB_PERIMETRO.ToList().Find(x => x.CO_SEQ_PERIMETRO == SelectedData.CO_SEQ_PERIMETRO);

                // The row stays in the table and is marked removed, together with who removed it
                // and when.
                tempData.ST_ATIVO = "0";
                tempData.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                tempData.DT_CADASTRO = DateTime.Now;

                db.SaveChanges();
            }
            catch (Exception ex)
            {
                // A failed removal is logged and passed on, so the caller knows nothing was saved.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        public bool Verify_NO_PERIMETRO(string text)
        {
            // Returns true when no other non-removed row has exactly this name. The selected row
            // is left out, so saving it under its own name passes.
            var count = db.Execute(db.TB_PERIMETRO.Where(x => x.ST_ATIVO != "0" && x.NO_PERIMETRO == text && x.CO_SEQ_PERIMETRO != SelectedData.CO_SEQ_PERIMETRO)).Count();

            return count == 0;
        }

    }
}
