/*
 * Connects a place editing view to the database context `db` for TB_LOCALIDADE rows. The
 * constructor registers the controller with the view. GetData fills DataList with matching active
 * places. SelectData reloads one row in a fresh context and hands it to the view, and NextData
 * steps through DataList. UpdateData, AddData and RemoveSelectedData write changes back, with
 * removal only deactivating the place and its linked rows. DataList, the selected place and the
 * step index are the state these methods share.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Controllers.Interfaces;
using Models;

namespace Controllers
{
    public class PlacesController : DataController
    {
        /// <summary>
        /// The view this controller drives; it receives the LoadToView and RefreshData calls.
        /// </summary>
        private IPlaceView _View;
        /// <summary>
        /// Results of the last GetData; left empty when the match count reaches the limit.
        /// </summary>
        private List<TB_LOCALIDADE> _DataList;
        private TB_LOCALIDADE _SelectedData;
        /// <summary>
        /// Position used by NextData; starting at -1 makes the first step land on item 0.
        /// </summary>
        private int _SelectedIndex = -1;

        public PlacesController(IPlaceView view, decimal CO_PESSOA) : base(CO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_LOCALIDADE>();
            // _DataList is already set here, so a view that reads DataList inside SetController
            // does not get null.
            _View.SetController(this);
        }

        public List<TB_LOCALIDADE> DataList
        {
            get
            {
                return _DataList;
            }
        }

        public TB_LOCALIDADE SelectedData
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
        /// Copies the editable fields from data onto the row loaded by its key in the current
        /// context, so the save works even when data itself is not tracked. First throws if no row
        /// has that key. The editor is always set to the logged-in person instead of the value on
        /// data, and ST_ATUALIZADO is reset to "0" on every update.
        /// </summary>
        public void UpdateData(TB_LOCALIDADE data)
        {
            var data_ = data;

            var loadedData = db
            .Execute(from x in db.TB_LOCALIDADE
                     where x.CO_SEQ_LOCALIDADE == data_.CO_SEQ_LOCALIDADE
                     select x).First();

            loadedData.CO_LOCALIDADE_PAI = data_.CO_LOCALIDADE_PAI;
            loadedData.CO_PERIMETRO = data_.CO_PERIMETRO;
            loadedData.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            loadedData.DS_LOCALIDADE = data_.DS_LOCALIDADE;
            loadedData.DT_CADASTRO = data_.DT_CADASTRO;
            loadedData.NO_LOCALIDADE = data_.NO_LOCALIDADE;
            loadedData.ST_ATIVO = data_.ST_ATIVO;
            loadedData.ST_ATUALIZADO = "0";

            db.SaveChanges();
            _View.RefreshData(false);
        }

        public void NextData()
        {
            // Wraps round: with 3 items the index runs 0, 1, 2, 0. An empty list keeps the
            // selection.
            if (DataList.Count == 0) return;
            if (++_SelectedIndex >= DataList.Count) _SelectedIndex = 0;
            SelectedData = DataList[_SelectedIndex];
        }

        // Populate List with text
        public override int GetData(string text, int dataLimit)
        {
            // Matching upper-cases both sides and counts only active places (ST_ATIVO "1").
            // DataList gets the matches only when there are fewer than dataLimit; otherwise it
            // stays empty and only the count comes back. For example, 12 matches with a limit of
            // 10 return 12 and an empty list, and 10 with a limit of 10 also leave the list empty.
            _DataList.Clear();
            text = text.ToUpper();
            var list = GetPlaces().Where(x => x.NO_LOCALIDADE.ToUpper().Contains(text) && x.ST_ATIVO == "1").ToList();
            if (list.Count < dataLimit)
            {
                _DataList = list;
            }
            return list.Count;
        }

        /// <summary>
        /// Base query over all places through db.Execute; GetData composes its filter on top of it.
        /// </summary>
        private IQueryable<TB_LOCALIDADE> GetPlaces()
        {
            return db.Execute(db.TB_LOCALIDADE);
        }

        public void SelectData(TB_LOCALIDADE data)
        {
            // The context is replaced before each selection, so nothing tracked earlier carries
            // over. A key of zero is treated as new, and an empty entity created by the new
            // context is selected. For any other key, an object detached from the new context is
            // swapped for the row found by its key. That row is then reloaded from the database,
            // which discards unsaved edits on it.
            db.Dispose();
            db = new DataBase();

            if (data.CO_SEQ_LOCALIDADE == decimal.Zero)
            {
                _SelectedData = db.TB_LOCALIDADE.Create();
            }
            else
            {
                try
                {
                    if (db.Entry(data).State == EntityState.Detached) { data = db.TB_LOCALIDADE.Find(data.CO_SEQ_LOCALIDADE); }
                    db.Entry(data).Reload();
                }
                catch (Exception ex)
                {
                    // A failed lookup or reload is logged and passed on; the selection stays as it
                    // was.
                    Console.WriteLine("Uma exceção oucorreu: " + ex.Message);
                    throw;
                }
                _SelectedData = data;
            }
            // The view always gets whatever is selected now, including a fresh empty entity.
            _View.LoadToView(SelectedData);
        }

        /// <summary>
        /// Returns active perimeters as a map from name to key; ToDictionary throws if two active
        /// perimeters share a name.
        /// </summary>
        public Dictionary<string, decimal> Get_TB_PERIMETRO()
        {
            var result = db
                .Execute(from x in db.TB_PERIMETRO
                         where x.ST_ATIVO == "1"
                         select new { x.CO_SEQ_PERIMETRO, x.NO_PERIMETRO })
                         .ToDictionary(a => a.NO_PERIMETRO, a => a.CO_SEQ_PERIMETRO);
            return result;
        }

        public override void SelectData(decimal id)
        {
            // An id not in the current list is looked up in the database.
            SelectData(DataList.Find(c => c.CO_SEQ_LOCALIDADE.Equals(id)) ?? db.TB_LOCALIDADE.Find(id));
        }

        /// <summary>
        /// Case-insensitive check of the name first, then the description, which may be null; a
        /// null place or no match gives false.
        /// </summary>
        public bool SearchText(TB_LOCALIDADE data, string text)
        {
            text = text.ToUpper();
            if (data == null) return false;
            if (data.NO_LOCALIDADE.ToUpper().Contains(text))
                return true;
            if (data.DS_LOCALIDADE != null && data.DS_LOCALIDADE.ToUpper().Contains(text))
                return true;
            return false;
        }

        public bool SearchText(string text)
        {
            return SearchText(SelectedData, text);
        }

        public override void RemoveSelectedData() //Locais excluídos não são removidos do banco de dados, apenas desativados
        {
            // Finds the selected place by key among all places loaded from the current context;
            // the related collections below are read from this row.
            var updateData = db.TB_LOCALIDADE.ToList().Find(x => x.CO_SEQ_LOCALIDADE == SelectedData.CO_SEQ_LOCALIDADE);

            //excluindo as localidades filhas da localidade pai
            if (updateData.TB_LOCALIDADE1 != null)
            {
                // Child places are detached by clearing their parent, not deactivated, and each is
                // stamped with the logged-in person and the current time.
                foreach (TB_LOCALIDADE tbl in updateData.TB_LOCALIDADE1)
                {
                    tbl.CO_LOCALIDADE_PAI = null;
                    tbl.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    tbl.DT_CADASTRO = DateTime.Now;
                }
            }

            //excluindo os perfis de localidades passadas
            if (updateData.TB_PERFIL_ACESSO_LOCALIDADE != null)
            {
                foreach (TB_PERFIL_ACESSO_LOCALIDADE tbl in updateData.TB_PERFIL_ACESSO_LOCALIDADE)
                {
                    tbl.ST_ATIVO = "0";
                    tbl.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    tbl.DT_CADASTRO = DateTime.Now;
                }
            }

            //excluindo os perfis de localidades associadas
            if (updateData.TB_PERFIL_LOCALIDADE != null)
            {
                foreach (TB_PERFIL_LOCALIDADE tbl in updateData.TB_PERFIL_LOCALIDADE)
                {
                    tbl.ST_ATIVO = "0";
                    tbl.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    tbl.DT_CADASTRO = DateTime.Now;
                }
            }

            //excluindo as permissões criadas nessa localidade
            if (updateData.TB_PERMISSAO_ACESSO != null)
            {
                foreach (TB_PERMISSAO_ACESSO tbl in updateData.TB_PERMISSAO_ACESSO)
                {
                    tbl.ST_ATIVO = "0";
                    tbl.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    tbl.DT_CADASTRO = DateTime.Now;
                }
            }

            // The place itself is deactivated last, and one SaveChanges writes all of the changes
            // above together.
            updateData.ST_ATIVO = "0";
            updateData.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            updateData.DT_CADASTRO = DateTime.Now;

            db.SaveChanges();
        }

        /// <summary>
        /// The place is saved first because the profile row needs the key the database assigns on
        /// that save. The place is then linked to profile 1 and saved again. If the second save
        /// fails, the place stays stored without the profile.
        /// </summary>
        public void AddData(TB_LOCALIDADE data)
        {
            const int CO_PERFIL = 1;

            //Adiciona Localidade
            data.ST_ATIVO = "1"; //Setando status como ativo
            db.TB_LOCALIDADE.Add(data);
            db.SaveChanges();

            //Seleciona LOCALIDADE: a que acaba de ser adicionada, com a chave dada pelo banco
            SelectedData = data;

            //Perfil da Localidade adicionada em LOCALIDADE com perfis padrões
            db.TB_PERFIL_LOCALIDADE.Add(new TB_PERFIL_LOCALIDADE
            {
                CO_PERFIL = CO_PERFIL,
                CO_LOCALIDADE = SelectedData.CO_SEQ_LOCALIDADE,
                CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA,
                DT_CADASTRO = DateTime.Now,
                ST_ATIVO = "1"
            });

            db.SaveChanges();
        }
    }
}
