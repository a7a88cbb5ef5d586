/*
 * Manages identifier card records through the `db` context inherited from `DataController` and
 * keeps an `IIdentifierView` in step with them. Selecting a record opens a new context, reloads
 * the card and its person links, and passes the result to the view through `LoadToView`.
 * `UpdateData` calls `RefreshData` on the view after saving. Removal is soft: the card and its
 * person links get `ST_ATIVO` "0" along with a timestamp and the logged-in person. `SelectedData`
 * is shared state that the search, duplicate check, removal and activation methods all read.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using Controllers.Interfaces;
using System.Windows.Forms;


namespace Controllers
{
    /// <summary>
    /// `db` and `CO_PESSOA_LOGADA` come from `DataController`, whose constructor receives the
    /// person id passed in here.
    /// </summary>
    public class IdentifiersController : DataController
    {
        private IIdentifierView _View;

        /// <summary>
        /// `DataList` exposes this list by reference, so callers can fill it, and `SelectData(int)`
        /// searches it before going to the database.
        /// </summary>
        private List<TB_IDENTIFICADOR> _DataList;
        private TB_IDENTIFICADOR _SelectedData;
        /// <summary>
        /// Starts at -1, so the first `NextData` call lands on index 0.
        /// </summary>
        private int _SelectedIndex = -1;

        public IdentifiersController(IIdentifierView view, decimal cO_PESSOA)
            : base(cO_PESSOA)
        {
            _View = view;
            _DataList = new List<TB_IDENTIFICADOR>();
            // Registration comes after the list is created, so a view that reads `DataList` while
            // registering gets an empty list rather than null.
            _View.SetController(this);
        }

        public List<TB_IDENTIFICADOR> DataList
        {
            get { return _DataList; }
        }

        public TB_IDENTIFICADOR SelectedData
        {
            get { return _SelectedData; }
            // Only code in the same assembly can replace the selection.
            internal set { _SelectedData = value; }
        }

        public void LoadView()
        {
        }
        public void DeleteData()
        {
            ;
        }

        /// <summary>
        /// Copies six fields onto the tracked entity with the same key and leaves the key itself
        /// unchanged. If no row matches, the method returns without saving or refreshing the view.
        /// </summary>
        public void UpdateData(TB_IDENTIFICADOR updated)
        {
            TB_IDENTIFICADOR data = db.TB_IDENTIFICADOR.Find(updated.CO_SEQ_IDENTIFICADOR);
            if (data == null) return;

             // Atualiza as propriedades de data
            data.ST_ATIVO = updated.ST_ATIVO ;
            data.NU_IDENTIFICADOR = updated.NU_IDENTIFICADOR ;
            data.DT_CADASTRO = updated.DT_CADASTRO ;
            data.CO_MODELO_IDENTIFICADOR = updated.CO_MODELO_IDENTIFICADOR ;
            data.CO_PESSOA_CADASTRO = updated.CO_PESSOA_CADASTRO ;
            data.CO_TIPO_IDENTIFICADOR = updated.CO_TIPO_IDENTIFICADOR ;

            db.SaveChanges();
            // The view is refreshed only after the save succeeds, so it does not show values that
            // were not stored.
            _View.RefreshData(false);
        }

        public void NextData()
        {
            // Moves through DataList in a loop: after the last item it goes back to index 0. An
            // empty list keeps the selection.
            if (DataList.Count == 0) return;
            // With 3 items and index 2, the pre-increment gives 3, which is not below the count,
            // so the index wraps to 0.
            if (++_SelectedIndex >= DataList.Count)
                _SelectedIndex = 0;

            SelectedData = DataList[_SelectedIndex];
        }

        public override void SelectData(decimal id)
        {
            // Looks up the key in the current context and then lets the entity overload reload it
            // in a new one.
            SelectData(db.TB_IDENTIFICADOR.Find(id));
        }
        public void SelectData(TB_IDENTIFICADOR data)
        {
            // Replacing the context drops every entity it tracked, including the previous
            // `SelectedData`. The reads below then come from the database instead of from cached
            // values.
            db.Dispose();
            db = new DataBase();
            // A key of zero marks an unsaved record, so a blank entity is created by the context
            // without being added to it.
            if (data.CO_SEQ_IDENTIFICADOR == decimal.Zero)
            {
                SelectedData = db.TB_IDENTIFICADOR.Create();
            }
            else
            {
                try
                {
                    data = db.TB_IDENTIFICADOR.Find(data.CO_SEQ_IDENTIFICADOR);
                    // `Reload` overwrites the in-memory values with the database row. Person links
                    // are reloaded only while attached, because `Reload` needs a tracked entry.
                    db.Entry<TB_IDENTIFICADOR>(data).Reload();
                    foreach(var pid in data.TB_PESSOA_IDENTIFICADOR)
                    {
                        if (!db.Entry(pid).State.Equals(EntityState.Detached))
                            db.Entry(pid).Reload();
                    }
                }
                catch (Exception ex)
                {
                    // After logging, the exception is rethrown, so `SelectedData` and the view
                    // stay as they were.
                    Console.WriteLine("Uma exceção oucorreu: " + ex.Message);
                    throw;
                }

                SelectedData = data;
            }
            // Both branches end here, so the view always receives the new selection.
            _View.LoadToView(SelectedData);
        }

        public void SelectData(int id)
        {
            // An item already in `DataList` wins over a database lookup. For example, id 5 is
            // compared as 5m against `CO_SEQ_IDENTIFICADOR`.
            SelectData(DataList.Find(c => c.CO_SEQ_IDENTIFICADOR.Equals((decimal)id)) ?? db.TB_IDENTIFICADOR.Find((decimal)id));
        }


        /// <summary>
        ///     Obtêm o cátaloogo de TB_MODELO_IDENTIFICADOR contendo os campos: CO_SEQ_MODELO_IDENTIFICADOR e NO_MODELO.
        /// </summary>
        public Dictionary<string, decimal> Get_TB_MODELO_IDENTIFICADOR()
        {
            // Keyed by model name, so two models sharing a `NO_MODELO` make `ToDictionary` throw
            // `ArgumentException`.
            return db.TB_MODELO_IDENTIFICADOR.Select(x => new { CO_SEQ_MODELO_IDENTIFICADOR = x.CO_SEQ_MODELO_IDENTIFICADOR, NO_MODELO = x.NO_MODELO }).ToDictionary(a => a.NO_MODELO, a => a.CO_SEQ_MODELO_IDENTIFICADOR);
        }

        /// <summary>
        ///     Faz uma pesquisa usando a propridade 'data' sob os os campos String.
        /// </summary>
        public bool SearchText(TB_IDENTIFICADOR data, string text)
        {
            // A null record returns false before `text` is touched.
            if (data == null)
                return false;

            // Faz a busca comparando todos os parâmetros e campos String.
            text = text.ToUpper();

            // The comparison ignores case because both sides are upper-cased. A card without a
            // model is matched by its number alone.
            if (data.NU_IDENTIFICADOR.ToUpper().Contains(text))
                return true;

            // The model name is checked only when a model is loaded.
            if (data.TB_MODELO_IDENTIFICADOR != null && data.TB_MODELO_IDENTIFICADOR.NO_MODELO.ToUpper().Contains(text))
                return true;

            return false;
        }

        /// <summary>
        ///     Faz uma pesquisa usando a propridade 'SelectedData' sob os os campos String.
        /// </summary>
        public bool SearchText(string text)
        {
            // With nothing selected this returns false.
            return SearchText(SelectedData, text);
        }


        /// <summary>
        ///     Obtêm o cátaloogo de TB_TIPO_IDENTIFICADOR contendo os campos: CO_SEQ_TIPO_IDENTIFICADOR e DS_TIPO.
        /// </summary>
        public Dictionary<string, decimal> Get_TB_TIPO_IDENTIFICADOR()
        {
            // Keyed by `DS_TIPO`, so a repeated description makes `ToDictionary` throw.
            return db.TB_TIPO_IDENTIFICADOR.Select(x => new { CO_SEQ_TIPO_IDENTIFICADOR = x.CO_SEQ_TIPO_IDENTIFICADOR, DS_TIPO = x.DS_TIPO }).ToDictionary(a => a.DS_TIPO, a => a.CO_SEQ_TIPO_IDENTIFICADOR);
        }
        public override void RemoveSelectedData()
        {
            //Faz a busca novamente, pois na memória da instancia de TB_IDENTIFICADOR(SelectedData) ainda existem as referencias de toda a hierarquia. Fazendo com que o save de atualização de deleção não funcione.
            TB_IDENTIFICADOR source = db.TB_IDENTIFICADOR.ToList().Find(x => x.CO_SEQ_IDENTIFICADOR == SelectedData.CO_SEQ_IDENTIFICADOR);

            if (source.TB_PESSOA_IDENTIFICADOR != null)
            {
                foreach(TB_PESSOA_IDENTIFICADOR pid in source.TB_PESSOA_IDENTIFICADOR)
                {
                    // Every person link of the card is deactivated with the same timestamp and the
                    // same person.
                    pid.ST_ATIVO = "0";
                    pid.DT_CADASTRO = DateTime.Now;
                    pid.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
                }
            }


            // The card is deactivated too, and one `SaveChanges` stores the card and its links
            // together.
            source.ST_ATIVO = "0";
            source.CO_PESSOA_CADASTRO = CO_PESSOA_LOGADA;
            source.DT_CADASTRO = DateTime.Now;


            //Salva a mudança no bando de dados.
            db.SaveChanges();
        }

        /// <summary>
        /// `Add` returns the instance it attached, which becomes the selection. The return value is
        /// the count of rows `SaveChanges` wrote, for example 1 for a single new card with no new
        /// related rows.
        /// </summary>
        public int AddData(TB_IDENTIFICADOR newData)
        {

            SelectedData = db.TB_IDENTIFICADOR.Add(newData);
            var ret = db.SaveChanges();
            return ret;
        }

        public TB_IDENTIFICADOR Verify_NU_IDENTIFICADOR(string text)
        {
            try
            {
                // Finds another card with the same number and excludes the selected card itself,
                // so a record being edited does not match itself; with no card selected, every
                // card counts. An error is passed on, never taken for "no duplicate".
                decimal selected = SelectedData == null ? 0 : SelectedData.CO_SEQ_IDENTIFICADOR;
                // For example, with text "123" and card 10 selected, card 10 itself is skipped and
                // a card 11 numbered "123" is returned.
                var searched = db.TB_IDENTIFICADOR.Where(x => x.NU_IDENTIFICADOR == text && x.CO_SEQ_IDENTIFICADOR != selected).FirstOrDefault();
                return searched;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Uma exceção oucorreu: " + ex.Message);
                throw;
            }

        }
        
        /// <summary>
        ///     Faz a baixa manual do identificador. Devera ser passado o 'CO_SEQ_IDENTIFICADOR'.
        /// </summary>
        public bool BaixaManual(decimal _SelectedID, out string msgout, out decimal? co_pessoa)
        {
            // Every path sets both out values: success gives an empty message and the person id,
            // and failure gives a message and null.
            try
            {
                // If no row has this key, `_T` is null, and the type check throws into the catch
                // below, which returns false.
                TB_IDENTIFICADOR _T = db.TB_IDENTIFICADOR.Find(_SelectedID);
                
                
                co_pessoa = null;

                //checa se o tipo de cartão é 'Visitante' ou 'Provisório'.
                if (_T.TB_TIPO_IDENTIFICADOR?.DS_TIPO != "Visitante" && _T.TB_TIPO_IDENTIFICADOR?.DS_TIPO != "Provisório")
                {
                    msgout = "Não é possível dar baixa nesse tipo de cartão.\n"
                        + "Apenas cartões do tipo 'Visitante' ou 'Provisório' são permitidos.";
                    return false;
                }

                // Takes the first person link whose `ST_ATIVO` is not "0". If there is none,
                // `_PID` is null and the assignment below throws into the catch.
                TB_PESSOA_IDENTIFICADOR _PID = _T.TB_PESSOA_IDENTIFICADOR
                                            .Where(x => x.ST_ATIVO != "0")
                                            .FirstOrDefault();

                // Only the link is deactivated here; the card's own `ST_ATIVO` is left unchanged,
                // and the released link's person is passed back to the caller.
                _PID.ST_ATIVO = "0";
                co_pessoa = _PID.CO_PESSOA;
                db.SaveChanges();
                msgout = "";
                return true;
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Exceptioin: " + ex.Message);
                msgout = "Ocorreu um erro ao processar o pedido.\n"
                    + "Confira se o identificador já não está baixado.";
                co_pessoa = null;
                return false;
            }
        }

        /// <summary>
        /// Requires `co_pessoa` to have a value and `SelectedData` to be set, because both are read
        /// inside the queries. The method looks at the person's links that are not "0" on cards of
        /// the selected card's model, excluding type codes 4 and 7.
        /// </summary>
        public void Get_Identifiers_ToActivate(decimal? co_pessoa)
        {
            int _CheckIfFindProvisional = db.TB_IDENTIFICADOR.Join(db.TB_PESSOA_IDENTIFICADOR,
                                            id => id.CO_SEQ_IDENTIFICADOR,
                                            pid => pid.CO_IDENTIFICADOR,
                                            (id, pid) => new { id, pid })
                                            .Where(x => x.pid.CO_PESSOA == co_pessoa.Value
                                            && x.pid.ST_ATIVO != "0"
                                            && x.id.CO_MODELO_IDENTIFICADOR == SelectedData.CO_MODELO_IDENTIFICADOR
                                            && x.id.CO_TIPO_IDENTIFICADOR != (decimal)4
                                            && x.id.CO_TIPO_IDENTIFICADOR != (decimal)7 )
                                            .Select(x => x.pid).Count();
            
            // The count repeats the filters of the next query; with no match, the method returns
            // without saving.
            if (_CheckIfFindProvisional == 0)
                return;

            TB_PESSOA_IDENTIFICADOR _Temp_PID_To_Activate = db.TB_IDENTIFICADOR.Join(db.TB_PESSOA_IDENTIFICADOR,
                                                id => id.CO_SEQ_IDENTIFICADOR,
                                                pid => pid.CO_IDENTIFICADOR,
                                                (id, pid) => new { id, pid })
                                                .Where(x => x.pid.CO_PESSOA == co_pessoa.Value
                                                && x.pid.ST_ATIVO != "0"
                                                && x.id.CO_MODELO_IDENTIFICADOR == SelectedData.CO_MODELO_IDENTIFICADOR
                                                && x.id.CO_TIPO_IDENTIFICADOR != (decimal)4
                                                && x.id.CO_TIPO_IDENTIFICADOR != (decimal)7 )
                                                .OrderByDescending(x => x.pid.DT_INICIO_VIGENCIA)
                                                .Select(x => x.pid).FirstOrDefault();
                // Only the link with the latest `DT_INICIO_VIGENCIA` is examined. For example, if
                // an older link is "2" and a newer one is "1", the newer link is chosen and
                // nothing changes.
                if (_Temp_PID_To_Activate != null)
                    if (_Temp_PID_To_Activate.ST_ATIVO == "2")
                    {
                        _Temp_PID_To_Activate.ST_ATIVO = "1";
                    }

            // Runs whenever a match was found, even when no value changed, in which case nothing
            // is written.
            db.SaveChanges();
        }

        /// <summary>
        /// A key with no row sets `SelectedData` to null, while a null argument leaves the
        /// selection as it was.
        /// </summary>
        public TB_IDENTIFICADOR Find(decimal? CO_IDENTIFICADOR)
        {
            if (CO_IDENTIFICADOR.HasValue)
            {
                SelectedData = db.TB_IDENTIFICADOR.Find(CO_IDENTIFICADOR.Value);
                return SelectedData;
            }
            else
            {
                return null;
            }
        }

        public void UpdateGaragem()
        {
            // Selects active cards whose number is shorter than 5 characters.
            var iList = db.TB_IDENTIFICADOR.Where(i => (i.NU_IDENTIFICADOR.Length < 5) && (i.ST_ATIVO == "1"));

            foreach(var id in iList)
            {
                // Left-pads with zeros to 24 characters; for example, "123" gains 21 leading
                // zeros.
                while(id.NU_IDENTIFICADOR.Length < 24)
                {
                    id.NU_IDENTIFICADOR = "0"+id.NU_IDENTIFICADOR;
                }

                id.CO_MODELO_IDENTIFICADOR = 2;
                // Marking the entry `Modified` makes the save write every column of the card, not
                // only the changed ones.
                db.Entry(id).State = EntityState.Modified;
            }
            // One save stores every padded card at once.
            db.SaveChanges();

        }
    }
}
