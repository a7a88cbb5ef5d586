/*
 * Connects a settings view to the database context `db` for TB_PARAMETRO_MIDDLEWARE parameter
 * rows, following the same pattern as the place controller. GetData searches by parameter name or
 * value into DataList, and SelectData reloads a row in a fresh context and shows it. NextData
 * steps through the list, and UpdateData saves edits and then reselects the saved row. Removal is
 * refused with a message and nothing changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using Controllers.Interfaces;
using Models;

namespace Controllers
{
    public class SettingsController : DataController
    {
        private ISettingsView _View;
        private List<TB_PARAMETRO_MIDDLEWARE> _DataList;
        private TB_PARAMETRO_MIDDLEWARE _SelectedData;
        /// <summary>
        /// Step position for NextData; starting at -1 makes the first step select item 0.
        /// </summary>
        private int _SelectedIndex = -1;

        public List<TB_PARAMETRO_MIDDLEWARE> DataList
        {
            get
            {
                return _DataList;
            }
        }

        public TB_PARAMETRO_MIDDLEWARE SelectedData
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

        public SettingsController(ISettingsView view, decimal CO_PESSOA) : base(CO_PESSOA)
        {
            _View = view;
            // The list exists before SetController, so the view never reads a null DataList.
            _DataList = new List<TB_PARAMETRO_MIDDLEWARE>();
            _View.SetController(this);
        }

        public void LoadView()
        {
        }

        public void AddNewData()
        {
        }

        public void DeleteData()
        {
        }

        /// <summary>
        /// Copies the value, update flag, date and editor from data, all as given, onto the row
        /// loaded by key; First throws if the key is missing. Reselecting afterwards recreates the
        /// context and reloads the row, so the view shows what was stored.
        /// </summary>
        public void UpdateData(TB_PARAMETRO_MIDDLEWARE data)
        {
            var data_ = data;

            var loadedData = db
            .Execute(from x in db.TB_PARAMETRO_MIDDLEWARE
                     where x.CO_SEQ_PARAMETRO_MD == data_.CO_SEQ_PARAMETRO_MD
                     select x).First();

            loadedData.VL_PARAMETRO = data_.VL_PARAMETRO;
            loadedData.ST_ATUALIZADO = data_.ST_ATUALIZADO;
            loadedData.DT_CADASTRO = data_.DT_CADASTRO;
            loadedData.CO_PESSOA_CADASTRO = data_.CO_PESSOA_CADASTRO;

            db.SaveChanges();
            SelectData(loadedData);
        }

        public void NextData()
        {
            // Wraps to 0 after the last item; an empty list keeps the selection.
            if (DataList.Count == 0) return;
            if (++_SelectedIndex >= DataList.Count) _SelectedIndex = 0;
            SelectedData = DataList[_SelectedIndex];
        }

        public override int GetData(string text, int dataLimit)
        {
            // Matches the related parameter's name or the value, case-insensitively and with no
            // active filter. DataList is filled only below dataLimit; for example, 5 matches with
            // a limit of 5 leave it empty and return 5.
            _DataList.Clear();
            text = text.ToUpper();

            var list = db
            .Execute(from x in db.TB_PARAMETRO_MIDDLEWARE
                     where x.TB_PARAMETRO.NO_PARAMETRO.ToUpper().Contains(text) ||
                           x.VL_PARAMETRO.ToString().ToUpper().Contains(text)
                     select x);

            if (list.Count() < dataLimit)
            {
                _DataList = list.ToList();
            }
            return list.Count();
        }
                
        public void SelectData(TB_PARAMETRO_MIDDLEWARE data)
        {
            // A fresh context is used for each selection. Key zero selects a new empty entity. Any
            // other key has a detached object swapped for the row in the new context, which is
            // then reloaded from the database.
            db.Dispose();
            db = new DataBase();

            if (data.CO_SEQ_PARAMETRO_MD == decimal.Zero)
            {
                SelectedData = db.TB_PARAMETRO_MIDDLEWARE.Create();
            }
            else
            {
                try
                {
                    if (db.Entry(data).State == EntityState.Detached) { data = db.TB_PARAMETRO_MIDDLEWARE.Find(data.CO_SEQ_PARAMETRO_MD); }
                    db.Entry(data).Reload();
                }
                catch (Exception ex)
                {
                    // Failures are logged and passed on; the selection stays as it was.
                    Console.WriteLine("Uma exceção oucorreu: " + ex.Message);
                    throw;
                }
                SelectedData = data;
            }
            _View.LoadToView(SelectedData);
        }

        public override void SelectData(decimal id)
        {
            // An id not in the current list is looked up in the database.
            SelectData(DataList.Find(c => c.CO_SEQ_PARAMETRO_MD.Equals(id)) ?? db.TB_PARAMETRO_MIDDLEWARE.Find(id));
        }

        public bool SearchText(TB_PARAMETRO_MIDDLEWARE data, string text)
        {
            // The null check comes before any use of data. The name is read through the related
            // TB_PARAMETRO row and then the value is checked, both upper-cased.
            if (data == null) return false;

            text = text.ToUpper();
            if (data.TB_PARAMETRO.NO_PARAMETRO.ToUpper().Contains(text))
                return true;
            if (data.VL_PARAMETRO.ToUpper().Contains(text))
                return true;
            return false;
        }

        public bool SearchText(string text)
        {
            return SearchText(SelectedData, text);
        }

        public override void RemoveSelectedData()
        {
            // System parameters cannot be removed, so the user only gets this warning and no data
            // changes.
            MessageBox.Show("Não se pode remover parâmetros do sistema.", "Aviso", MessageBoxButtons.OK);
        }
    }
}
