/*
 * Manages equipment records for a view, using the db context and logged-in person from its base.
 * GetData fills DataList from a text search, and SelectData or NextData set the selected record,
 * which the view receives through LoadToView. Verify_NO_EQUIPAMENTO, RemoveSelectedData and the
 * two parameter methods act on SelectedData, so a record must be selected first; AddData selects
 * the record it saves. Nothing is deleted: equipment and route links get ST_ATIVO "0", and
 * parameter rows get ST_ATUALIZADO "0" when written. SelectData replaces db, so entities loaded
 * earlier no longer belong to the current context.
 */
using Controllers.Interfaces;
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Collections;


namespace Controllers.DataControllers
{
    public class HardwareController : DataController
    {
        //Interface
        //Model
        private IHardwareView _View;
        /// <summary>
        /// Filled by GetData only when the match count is under the caller's limit; otherwise it is
        /// left empty.
        /// </summary>
        private List<TB_EQUIPAMENTO> _DataList;
        private TB_EQUIPAMENTO _SelectedData;
        /// <summary>
        /// Position used only by NextData; SelectData and AddData change the selection without
        /// moving it.
        /// </summary>
        private int _SelectedIndex = -1;



        /// <summary>
        /// Registering with the view lets the view call back into this controller from then on.
        /// </summary>
        public HardwareController(IHardwareView view, decimal CO_PESSOA) : base(CO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_EQUIPAMENTO>();
            _View.SetController(this);

        }
        public List<TB_EQUIPAMENTO> DataList
        {
            get { return _DataList; }
        }

        public TB_EQUIPAMENTO SelectedData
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

        public void AddData(TB_EQUIPAMENTO data)
        {
            // Marking it active keeps it visible to GetData and Verify_NO_EQUIPAMENTO, which skip
            // ST_ATIVO "0".
            data.ST_ATIVO = "1";
            db.TB_EQUIPAMENTO.Add(data);
            db.SaveChanges();
            // The device just added, with the key the database gave it, becomes the selection.
            SelectedData = data;


        }

        public void DeleteData()
        {
        }

        public void UpdateData(TB_EQUIPAMENTO updated)
        {

            TB_EQUIPAMENTO original;
            // Changes are copied onto the context's tracked copy so that SaveChanges sees them as
            // modifications; fields not listed below keep their stored values.
            original = db.TB_EQUIPAMENTO.Find(updated.CO_SEQ_EQUIPAMENTO);
            original.NO_EQUIPAMENTO = updated.NO_EQUIPAMENTO;
            original.ST_ATIVO = updated.ST_ATIVO;
            original.ST_ATUALIZADO = updated.ST_ATUALIZADO;
            original.CO_LOCALIDADE_EQP = updated.CO_LOCALIDADE_EQP;
            original.CO_MODELO_EQUIPAMENTO = updated.CO_MODELO_EQUIPAMENTO;
            original.CO_MOTIVO_BLOQUEIO = updated.CO_MOTIVO_BLOQUEIO;
            original.CO_PERIMETRO = updated.CO_PERIMETRO;
            original.CO_PESSOA_CADASTRO = updated.CO_PESSOA_CADASTRO;
            original.DT_CADASTRO = updated.DT_CADASTRO;
            original.DT_FIM_BLOQUEIO = updated.DT_FIM_BLOQUEIO;
            original.DT_INICIO_BLOQUEIO = updated.DT_INICIO_BLOQUEIO;
            db.SaveChanges();
            _View.RefreshData(false);
        }

        public Dictionary<string, decimal> Get_TB_LOCALIDADE_ITEMS() {

            // Maps active locality names to keys; two active localities with the same name make
            // ToDictionary throw.
            var items = db.TB_LOCALIDADE
                .Where(x => x.ST_ATIVO == "1")
                .Select(x => new { x.CO_SEQ_LOCALIDADE, x.NO_LOCALIDADE  }).ToList();

            return items.ToDictionary(a => a.NO_LOCALIDADE, a => a.CO_SEQ_LOCALIDADE);

        }

        public override int GetData(string text, int dataLimit)
        {
            _DataList.Clear();
            // Only the model and equipment names are uppercased in the query, so the match is
            // case-insensitive for those two; parameter values and perimeter names are compared
            // against the uppercased text as they are.
            text = text.ToUpper();
            // The inner join drops equipment that has no parameter rows, and Distinct removes the
            // repeats that arise when several of its parameter rows match.
            var query = (
                        from x in db.TB_EQUIPAMENTO
                        join pe in db.TB_PARAMETRO_EQUIPAMENTO on x.CO_SEQ_EQUIPAMENTO equals pe.CO_EQUIPAMENTO

                        where ((x.TB_MODELO_EQUIPAMENTO.NO_MODELO.ToUpper().Contains(text)
                        || x.NO_EQUIPAMENTO.ToUpper().Contains(text)
                        || pe.VL_PARAMETRO.Contains(text)
                        || x.TB_PERIMETRO.NO_PERIMETRO.Contains(text))
                        && x.ST_ATIVO != "0")

                        select x).Distinct();
                        


            // With dataLimit 100, 99 matches fill DataList, but 100 leave it empty while 100 is
            // still returned, so the caller can ask for a narrower search.
            if (query.Count() < dataLimit)
            {
                _DataList = query.ToList();
              
            }

            return query.Count();
        }

        public Dictionary<string, decimal> Get_TB_PERIMETRO_ITEMS()
        {
            // Same shape as the locality map: active perimeters, name to key, throwing on a
            // repeated name.
            var items = db.TB_PERIMETRO
                .Where(x => x.ST_ATIVO == "1")
                .Select(x => new { x.CO_SEQ_PERIMETRO, x.NO_PERIMETRO }).ToList();

            return items.ToDictionary(a => a.NO_PERIMETRO, a => a.CO_SEQ_PERIMETRO);
        }

        public Dictionary<string, decimal> Get_TB_MODELO_EQUIPAMENTO_ITEMS()
        {
            // Active equipment models, name to key, throwing on a repeated name.
            var items = db.TB_MODELO_EQUIPAMENTO
                .Where(x => x.ST_ATIVO == "1")
                .Select(x => new { x.CO_SEQ_MODELO_EQUIPAMENTO, x.NO_MODELO }).ToList();

            return items.ToDictionary(a => a.NO_MODELO, a => a.CO_SEQ_MODELO_EQUIPAMENTO);
        }

        /// <summary>
        /// _SelectedIndex starts at -1, so the first call selects item 0, and the index wraps to 0
        /// after the last item. An empty DataList keeps the selection.
        /// </summary>
        public void NextData()
        {
            if (DataList.Count == 0) return;
            if (++_SelectedIndex >= DataList.Count)
                _SelectedIndex = 0;

            SelectedData = DataList[_SelectedIndex];
        }

        public void SelectData(TB_EQUIPAMENTO data)
        {
            //Dispose and reconstruct data base context. Force data resync.
            db.Dispose();
            // A new context has nothing cached, so the lookup and Reload below read current
            // database values.
            db = new DataBase();

        
            // Key 0 marks an unsaved record; Create gives an empty entity that is not added to the
            // context.
            if (data.CO_SEQ_EQUIPAMENTO == 0)
            {
                //The entity is "Detached"
                _SelectedData = db.TB_EQUIPAMENTO.Create();
            }
            else
            {
                try
                {
                    // Entities from DataList or an earlier context are detached from the new one,
                    // so they are swapped for a copy fetched by key.
                    if (db.Entry(data).State == EntityState.Detached)
                        data = db.TB_EQUIPAMENTO.Find(data.CO_SEQ_EQUIPAMENTO);

                    db.Entry(data).Reload();
                }
                catch(Exception e)
                {
                    // A failed load is logged and passed on; the selection and the view stay as
                    // they were.
                    Console.WriteLine("Uma exceção oucorreu: "+e.Message);
                    throw;
                }
                _SelectedData = data;
            }

            _View.LoadToView(SelectedData);

        }

        public override void SelectData(decimal id)
        {
            // DataList is checked first, then the database; either way SelectData fetches the
            // record again through the new context.
            SelectData(DataList.Find(c => c.CO_SEQ_EQUIPAMENTO.Equals(id)) ?? db.TB_EQUIPAMENTO.Find(id));

        }

        
        public IEnumerable<TB_PARAMETRO> Get_TB_MODELO_EQP_PARAM(decimal CO_MODELO_EQUIPAMENTO)
        {
            // Gives the parameter definitions linked to a model through its active model-parameter
            // rows, materialized before returning.
            var query = from x in db.TB_MODELO_EQP_PARAM join
                        param in db.TB_PARAMETRO on x.CO_PARAMETRO equals param.CO_SEQ_PARAMETRO
                        where x.CO_MODELO_EQUIPAMENTO == CO_MODELO_EQUIPAMENTO && x.ST_ATIVO != "0"
                        select param;

            return query.ToList();
                        
        }

        //##################################################################
        #region SEARCH APIs
        //##################################################################
        public bool SearchText(TB_EQUIPAMENTO data, string text)
        {
            if (data is null)
                return false;
            text = text.ToUpper();

            // Case-insensitive substring match on the equipment name only; an empty text matches
            // any record.
            if (data.NO_EQUIPAMENTO.ToUpper().Contains(text))
                return true;
            else
                return false;
        }

        public bool SearchText(string text)
        {
            // Checks the current selection, so it returns false when nothing is selected.
            return SearchText(SelectedData, text);
        }

        #endregion

        //##################################################################

        public override void RemoveSelectedData()
        {
            //When deleting data from TB_EQUIPAMENTO
            //The "ST_ATUALIZADO" field of all related TB_PARAMETRO_EQUIPAMENTO records must be set to "0".
            try
            {
                //The equipment record is not removed from the data base.
                //Instead, its ST_ATIVO is set to "0".
                var equipment = db.TB_EQUIPAMENTO.ToList().Find(x => x.CO_SEQ_EQUIPAMENTO == SelectedData.CO_SEQ_EQUIPAMENTO);
                // Each parameter row of the equipment is flagged and stamped with the current
                // person and time.
                foreach(TB_PARAMETRO_EQUIPAMENTO param in equipment.TB_PARAMETRO_EQUIPAMENTO)
                {
                    param.ST_ATUALIZADO = "0";
                    param.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                    param.DT_CADASTRO = DateTime.Now;
                }
                // The equipment itself is retired the same way instead of being removed, and one
                // SaveChanges writes it together with its parameter rows.
                equipment.ST_ATUALIZADO = "0";
                equipment.ST_ATIVO = "0";
                equipment.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                equipment.DT_CADASTRO = DateTime.Now;
                db.SaveChanges();
               
            }
            catch(Exception e)
            {
                // A failed retirement is logged and passed on, so the caller knows nothing was saved.
                Console.WriteLine(e.Message);
                throw;
            }
        }

        public void RemoveEquipmentFromAllEscapeRoutes(decimal CO_EQUIPAMENTO)
        {

            //Remover equipamento deletado de todas as relações de rota.
            //Como o delete de uma entidade é feita setando o "ST_ATIVO" de um elemento para 0 no banco de dados da aplicação,
            //Apenas necessitamos deletar as entidades da tabela TB_ROTA_EQUIPAMENTO que estão associadas o equipamento passado como parâmetro
            
            var query = from x in db.TB_ROTA_EQUIPAMENTO
                        where x.CO_EQUIPAMENTO == CO_EQUIPAMENTO && x.ST_ATIVO != "0"
                        select x;

            // Each active route link for the given equipment key is set inactive; nothing is
            // written until SaveChanges.
            foreach(TB_ROTA_EQUIPAMENTO EQ in query)
            {
                EQ.ST_ATIVO = "0";
            }

            db.SaveChanges();

        }
        
        //INSERT OPERATION
        public void AddTo_TB_PARAMETRO_EQUIPAMENTO(Dictionary<string,string> pList)
        {
            foreach(string key in pList.Keys)
            {
                
                string VALUE = ""; 
                // The key comes from Keys, so TryGetValue always finds it and VALUE takes the
                // stored value.
                pList.TryGetValue(key, out VALUE);
             

                // First throws when no parameter has this name, so each key must be an existing
                // parameter name.
                var CO_PARAM = (from x in db.TB_PARAMETRO
                               where x.NO_PARAMETRO == key
                               select x.CO_SEQ_PARAMETRO).First();


                // Rows point at SelectedData's key, so the equipment must be saved first, as
                // AddData does before setting the selection.
                db.TB_PARAMETRO_EQUIPAMENTO.Add(new TB_PARAMETRO_EQUIPAMENTO { CO_PARAMETRO = CO_PARAM, CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA, CO_EQUIPAMENTO = SelectedData.CO_SEQ_EQUIPAMENTO, DT_CADASTRO = DateTime.Now, ST_ATUALIZADO="0", VL_PARAMETRO = VALUE});
                
            }
            // All the new rows are saved in one call after the loop.
            db.SaveChanges();


        }

        //UPDATE OPERATION
        public bool Verify_NO_EQUIPAMENTO(string text)
        {
            // True when no other active equipment has exactly this name. The selected record is
            // left out, so keeping its own name passes; with an unsaved selection (key 0), every
            // active record is compared.
            var parameterList = (from x in db.TB_EQUIPAMENTO
                                 where x.ST_ATIVO != "0"
                                 && x.NO_EQUIPAMENTO == text 
                                 && x.CO_SEQ_EQUIPAMENTO != SelectedData.CO_SEQ_EQUIPAMENTO

                                 select x);
            return parameterList.Count() == 0 ? true : false;
        }
        public void Update_TB_PARAMETRO_EQUIPAMENTO(Dictionary<string, string> pList)
        {
            foreach(string key in pList.Keys)
            {
                string VALUE = "";
                // As in the insert method, the lookup always succeeds because the key comes from
                // the dictionary itself.
                pList.TryGetValue(key, out VALUE);

                //Using CO_EQUIPAMENTO and CO_PARAMETRO select the correct parameter for updating.
            
                var query = (from x in db.TB_PARAMETRO_EQUIPAMENTO
                             join
                             param in db.TB_PARAMETRO on x.CO_PARAMETRO equals param.CO_SEQ_PARAMETRO
                             where param.NO_PARAMETRO == key && x.CO_EQUIPAMENTO == SelectedData.CO_SEQ_EQUIPAMENTO
                             select x).First();

                //Change entry data.
                query.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                query.DT_CADASTRO = DateTime.Now;
                // Each updated row is flagged with ST_ATUALIZADO "0" and stamped with the current
                // person and time, as new rows are; First above throws if the selected equipment
                // has no row for this parameter name.
                query.ST_ATUALIZADO = "0";
                query.VL_PARAMETRO = VALUE;
            }
            db.SaveChanges();
            //Save changes.
        }

    }


}
