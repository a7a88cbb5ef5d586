using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Controllers.Interfaces;
using Models;

namespace Controllers
{
    public class JobPositionsController: DataController
    {
        private IJobView _View;

        private List<TB_CARGO> _DataList;
        private TB_CARGO _SelectedData;
        private int _SelectedIndex = -1;

        /// <summary>
        /// Registers itself with the view, so the view must be ready to take the controller at
        /// construction.
        /// </summary>
        public JobPositionsController(IJobView view, decimal cO_PESSOA) : base(cO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_CARGO>();
            _View.SetController(this);
        }
        public List<TB_CARGO> DataList { get => _DataList; }
        public TB_CARGO SelectedData { get => _SelectedData; }

        /// <summary>
        /// Saves the new position, then selects it, with the id the database gave it.
        /// </summary>
        public void AddData(TB_CARGO newData)
        {
            db.TB_CARGO.Add(newData);
            db.SaveChanges();
            _SelectedData = newData;
        }

        public void DeleteData() { }

        /// <summary>
        /// Find returns null for an unknown id, so the assignments below would throw; the editor
        /// and edit time are overwritten with the logged-in person and now.
        /// </summary>
        public void UpdateData(TB_CARGO data)
        {
            // find the existent one in database
            TB_CARGO record = db.TB_CARGO.Find(data.CO_SEQ_CARGO);

            // copy the new data
            record.DS_CARGO = data.DS_CARGO;
            record.NO_CARGO = data.NO_CARGO;
            record.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            record.DT_CADASTRO = DateTime.Now;
            //store
            db.SaveChanges();
        }

        /// <summary>
        /// Moves to the next listed position, wrapping to the first; an empty list keeps the selection.
        /// </summary>
        public void NextData()
        {
            if (DataList.Count == 0) return;
            if (++_SelectedIndex >= DataList.Count) _SelectedIndex = 0;
            _SelectedData = DataList[_SelectedIndex];
        }

        /// <summary>
        /// Swaps in a fresh context so the view shows current database values; entities from the
        /// old context become detached. An id of 0 means a new, unsaved position. A reload failure
        /// is logged and passed on, and the selection stays as it was.
        /// </summary>
        public void SelectData(TB_CARGO data)
        {
            //Refresh data
            db.Dispose();
            db = new DataBase();

            //Get the job position
            if (data.CO_SEQ_CARGO == 0)
            {
                _SelectedData = db.TB_CARGO.Create();
            }
            else
            {
                try
                {
                    if (db.Entry(data).State == System.Data.Entity.EntityState.Detached)
                        data = db.TB_CARGO.Find(data.CO_SEQ_CARGO);
                    db.Entry(data).Reload();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Uma exceção oucorreu: " + e.Message);
                    throw;
                }
                _SelectedData = data;
            }
            _View.LoadToView(SelectedData);
        }

        /// <summary>
        /// Looks in the current DataList first, then in the database.
        /// </summary>
        public override void SelectData(decimal id)
        {
            SelectData(DataList.Find(c => c.CO_SEQ_CARGO.Equals(id)) ?? db.TB_CARGO.Find(id));
        }

        public void ReloadData()
        {
            SelectData(SelectedData);
        }

        /// <summary>
        /// Names of active staff holding the selected position; null on failure.
        /// </summary>
        public List<string> GET_PERSONS()
        {
            try
            {
                return db.Execute(
                 from x in db.TB_PESSOA
                 where x.ST_ATIVO == "1" && x.CO_CARGO == _SelectedData.CO_SEQ_CARGO
                 select x.NO_PESSOA).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Case-insensitive match on name or description; a position without description is matched by its name.
        /// </summary>
        public bool SearchText(TB_CARGO company, string text)
        {
            if (company == null) return false;

            text = text.ToUpper();
            if (company.NO_CARGO.ToUpper().Contains(text)) return true;
            if (company.DS_CARGO != null && company.DS_CARGO.ToUpper().Contains(text)) return true;
            return false;
        }

        /// <summary>
        /// Counts active matches and loads them only when the count is under dataLimit, so the list
        /// stays empty for broad searches; the count is always returned. The list is cleared first.
        /// </summary>
        public override int GetData(string text, int dataLimit)
        {
            _DataList.Clear();
            text = text.ToUpper();

            GAEntities gae = new GAEntities();
            int count =
                db.Execute(
                    from x in gae.TB_CARGO
                    where (x.NO_CARGO.ToUpper().Contains(text)
                    || x.DS_CARGO.ToUpper().Contains(text))
                    && x.ST_ATIVO == "1"
                    select x).Count();
            if (count < dataLimit)
                _DataList = db.Execute(
                    from x in gae.TB_CARGO
                    where (x.NO_CARGO.ToUpper().Contains(text)
                    || x.DS_CARGO.ToUpper().Contains(text))
                    && x.ST_ATIVO == "1"   
                    select x).ToList();
            return count;
        }

        /// <summary>
        /// Count of active staff in the selected position, as text.
        /// </summary>
        public string GetCOUNT_TB_PESSOA()
        {
            var count = db.Execute(
                from x in db.TB_PESSOA
                where x.ST_ATIVO == "1"
                    && x.CO_CARGO == _SelectedData.CO_SEQ_CARGO
                select x.CO_SEQ_PESSOA
                ).Count();
            return count.ToString();
        }
        public bool SearchText(string text)
        {
            return SearchText(SelectedData, text);
        }
        /// <summary>
        /// Soft delete: it loads the whole table to find the row, unlinks every linked person and
        /// marks the position inactive, all in one save.
        /// </summary>
        public override void RemoveSelectedData()
        {
            //Get the data
            TB_CARGO data = db.TB_CARGO.ToList().Find(x => x.CO_SEQ_CARGO == _SelectedData.CO_SEQ_CARGO);

            //Clear this job position from the people that have it
            if (data.TB_PESSOA != null)
                foreach (TB_PESSOA p in data.TB_PESSOA)
                {
                    p.CO_CARGO = null;
                    p.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    p.DT_CADASTRO = DateTime.Now;
                }
            //Set to not active anymore
            data.ST_ATIVO = "0";
            data.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            data.DT_CADASTRO = DateTime.Now;

            //Store
            db.SaveChanges();
        }
        /// <summary>
        /// True when no other active position has this exact name; the selected position is left
        /// out so it can keep its own name.
        /// </summary>
        public bool VerifyNO_CARGO(string text)
        {
            return
                  db.Execute(
                    from x in db.TB_CARGO
                    where x.ST_ATIVO == "1" && x.NO_CARGO == text
                    && x.CO_SEQ_CARGO != _SelectedData.CO_SEQ_CARGO
                    select x.CO_SEQ_CARGO
                    ).Count() <= 0;
        }
    }
}
