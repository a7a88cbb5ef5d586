/*
 * Holds the state behind an IOperatorView: a searched list, a selected operator and a cursor into
 * that list. GetData fills the list, NextData and SelectData move the selection, and SelectData
 * pushes the chosen record to the view. AddData and UpdateData store the password as a hex MD5
 * digest, and RemoveSelectedData deactivates the row rather than deleting it. RemoveSelectedData,
 * Update_TB_PERFIL_OPERADOR and SearchText(string) all read SelectedData, so a selection must
 * exist before they run.
 */
using Controllers.Interfaces;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Controllers.DataControllers
{
    public class OperatorsController : DataController
    {

        private IOperatorView _View;
        private List<TB_OPERADOR> _DataList;
        private TB_OPERADOR _SelectedData;
        /// <summary>
        /// Cursor for NextData; -1 means nothing has been stepped to yet, so the first call lands
        /// on index 0.
        /// </summary>
        private int _SelectedIndex = -1;

        public OperatorsController(IOperatorView view, decimal CO_PESSOA) : base(CO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_OPERADOR>();
            _View.SetController(this);
        }

        public List<TB_OPERADOR> DataList
        {
            get { return _DataList; }
        }

        public TB_OPERADOR SelectedData
        {
            get { return _SelectedData; }
            internal set { _SelectedData = value; }
        }

        public void AddData(TB_OPERADOR newData)
        {
            // The plain password on the caller's object is replaced by its hex MD5, so
            // VerifyMd5Hash at login compares digests.
            newData.DS_SENHA = HASH_MD5.GetMd5Hash(newData.DS_SENHA);
            SelectedData = ((GAEntities)db).TB_OPERADOR.Add(newData);
            db.SaveChanges();
        }

        public void DeleteData()
        {

        }

        /// <summary>
        /// Copies the editable fields onto the stored row with the same CO_SEQ_OPERADOR; the
        /// password is re-hashed only when updatePassword is true, otherwise the stored digest
        /// stays.
        /// </summary>
        public void UpdateData(TB_OPERADOR data, bool updatePassword = false)
        {
            var query = db.Execute(((GAEntities)db).TB_OPERADOR.Where(x => x.CO_SEQ_OPERADOR == data.CO_SEQ_OPERADOR));
            TB_OPERADOR changeData = query.First();
            changeData.CO_PESSOA = data.CO_PESSOA;
            changeData.CO_PESSOA_CADASTRO = data.CO_PESSOA_CADASTRO;
            if (updatePassword)
                changeData.DS_SENHA = HASH_MD5.GetMd5Hash(data.DS_SENHA);
            changeData.DT_CADASTRO = data.DT_CADASTRO;
            changeData.NO_LOGIN = data.NO_LOGIN;
            changeData.ST_ATIVO = data.ST_ATIVO;
            db.SaveChanges();
            SelectedData = changeData;
        }

        /// <summary>
        /// Steps forward with wrap-around: with three items and the cursor at 2, it goes to 3, then
        /// back to 0.
        /// </summary>
        public void NextData()
        {
            if (DataList.Count == 0) return;
            _SelectedIndex++;
            if (_SelectedIndex >= DataList.Count)
                _SelectedIndex = 0;
            SelectedData = DataList[_SelectedIndex];
        }

        public void SelectData(TB_OPERADOR data)
        {
            // A fresh DataBase makes the reload below read current rows instead of earlier tracked
            // state.
            db.Dispose();
            db = new DataBase();

            // An id of 0 marks an unsaved operator, so a new blank entity is shown.
            if (data.CO_SEQ_OPERADOR == 0)
            {
                this._SelectedData = ((GAEntities)db).TB_OPERADOR.Create();
            }
            else
            {
                try
                {
                    // An object the new context does not track is swapped for the row found by key
                    // before Reload refreshes it.
                    if (db.Entry(data).State == System.Data.Entity.EntityState.Detached)
                    {
                        Console.WriteLine(db.ChangeTracker.Entries().ToString());
                        data = ((GAEntities)db).TB_OPERADOR.Find(data.CO_SEQ_OPERADOR);
                    }
                    db.Entry(data).Reload();
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Uma exceção oucorreu: " + exception.Message);
                    throw;
                }
                this._SelectedData = data;
            }
            _View.LoadToView(SelectedData);
        }

        public override void SelectData(decimal id)
        {
            // Tries the cached DataList first, then falls back to a key lookup.
            SelectData(DataList.Find(c => c.CO_SEQ_OPERADOR.Equals(id)) ?? ((GAEntities)db).TB_OPERADOR.Find(id));
        }

        public void ReloadData()
        {
            SelectData(SelectedData);
        }

        /// <summary>
        /// Case-insensitive match on the login or the linked person's name; a null operator never
        /// matches.
        /// </summary>
        public bool SearchText(TB_OPERADOR data, string text)
        {
            if (data == null)
                return false;
            text = text.ToUpper();
            if (data.NO_LOGIN.ToUpper().Contains(text)) return true;
            if (data.TB_PESSOA.NO_PESSOA.ToUpper().Contains(text)) return true;
            return false;
        }

        /// <summary>
        /// Counts active operators whose login or person name contains the text, and loads them
        /// only when the count is below dataLimit; otherwise DataList stays empty. For example, a
        /// limit of 50 with 120 matches returns 120 and an empty list.
        /// </summary>
        public override int GetData(string text, int dataLimit)
        {
            DataList.Clear();
            text = text.ToUpper();
            GAEntities context = new GAEntities();
            var query = db.Execute(context.TB_OPERADOR.Where(x => (x.NO_LOGIN.ToUpper().Contains(text) || x.TB_PESSOA.NO_PESSOA.ToUpper().Contains(text)) && x.ST_ATIVO == "1"));
            int count = query.Count();
            if (count < dataLimit)
            {
                _DataList = db.Execute(context.TB_OPERADOR.Where(x => (x.NO_LOGIN.ToUpper().Contains(text) || x.TB_PESSOA.NO_PESSOA.ToUpper().Contains(text)) && x.ST_ATIVO == "1")).ToList();
            }
            return count;
        }

        public bool SearchText(string text)
        {
            return SearchText(SelectedData, text);
        }
        /// <summary>
        /// Soft delete: ST_ATIVO becomes "0", the linked person loses CO_CARGO, and both rows get
        /// the logged-in person and the current time.
        /// </summary>
        public override void RemoveSelectedData()
        {
            TB_OPERADOR data = ((GAEntities)db).TB_OPERADOR.ToList().Find(x => x.CO_SEQ_OPERADOR == SelectedData.CO_SEQ_OPERADOR);
            if(data.TB_PESSOA != null)
            {
                TB_PESSOA row = data.TB_PESSOA;
                row.CO_CARGO = null;
                row.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                row.DT_CADASTRO = DateTime.Now;
            }
            data.ST_ATIVO = "0";
            data.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            data.DT_CADASTRO = DateTime.Now;
            db.SaveChanges();
        }

        /// <summary>
        /// Makes the active profiles equal IDList. For example, rows for profiles 1 and 2 with
        /// IDList {2, 3} leave 1 inactive and 2 active, and add a row for 3.
        /// </summary>
        public void Update_TB_PERFIL_OPERADOR(List<decimal> IDList)
        {
            List<TB_PERFIL_OPERADOR> list =  ((GAEntities)db).TB_PERFIL_OPERADOR.ToList().Where(x => x.CO_OPERADOR == SelectedData.CO_SEQ_OPERADOR).ToList();
            foreach (TB_PERFIL_OPERADOR row in list)
            {
                row.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                row.DT_CADASTRO = DateTime.Now;
                if (IDList.Contains(row.CO_PERFIL))
                {
                    // This removal edits the caller's list, and whatever is left in it gets new
                    // rows below.
                    IDList.Remove(row.CO_PERFIL);
                    row.ST_ATIVO = "1";
                }
                else
                {
                    row.ST_ATIVO = "0";
                }
            }
            if (IDList.Count > 0)
            {
                foreach(decimal ID_PERFIL in IDList)
                {
                    TB_PERFIL_OPERADOR row = ((GAEntities)db).TB_PERFIL_OPERADOR.Create();
                    row.CO_OPERADOR = SelectedData.CO_SEQ_OPERADOR;
                    row.CO_PERFIL = ID_PERFIL;
                    row.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    row.DT_CADASTRO = DateTime.Now;
                    row.ST_ATIVO = "1";
                    ((GAEntities)db).TB_PERFIL_OPERADOR.Add(row);
                }
            }
            db.SaveChanges();
        }
    }
}
