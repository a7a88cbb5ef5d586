/*
 * Gives visit reports their row type, ReportInfo, and the lookup tables they need, read through
 * the db context inherited from DataController. ReportInfo turns a row into the report's text
 * lines. The two lookup methods map each description to its id, so a chosen text can be turned
 * back into an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Models;
using Controllers.Interfaces;
using System.Data.SqlTypes;

namespace Controllers
{
    /// <summary>
    /// Controller that supplies reference lists for visit reports; the view is optional and is not
    /// set by the single-argument constructor. Given a view, it registers itself with it.
    /// </summary>
    public class ReportsController: DataController
    {
        /// <summary>
        /// One visit report row: ToString gives a "; "-separated line, and the ToReport methods
        /// give the header lines and a tab-separated line for each record.
        /// </summary>
        public class ReportInfo
        {
            public int ANO_REGISTRO { get; set; }
            public int MES_REGISTRO { get; set; }
            public int DIA_REGISTRO { get; set; }
            public DateTime? DT_REGISTRO { get; set; }
            public decimal? CO_PESSOA { get; set; }
            public string NO_PESSOA { get; set; }
            public string NO_PESSOA_VISITADA { get; set; }
            public string DS_TIPO_PESSOA { get; set; }
            public string NU_RG { get; set; }
            public string DS_ORGAO_EMISSOR { get; set; }
            public string NU_CPF { get; set; }
            public string NO_EMPRESA { get; set; }
            public string NO_CARGO { get; set; }
            public string NU_IDENTIDICADOR { get; set; }
            public string TIPO_IDENTIFICADOR { get; set; }

            public string SOLICITADO { get; set; }


            public string RESPOSTA { get; set; }
            public string REGISTRO { get; set; }
            public string NO_EQUIPAMENTO { get; set; }
            public string NO_LOCALIDADE { get; set; }
            public string NO_PERIMETRO { get; set; }

            public string NO_PESSOA_CADASTRO { get; set; }
            public DateTime? DT_CADASTRO { get; set; }

            public override string ToString()
            {
                // A null string field adds nothing, and a null DT_REGISTRO or CO_PESSOA adds an
                // empty string. The date parts, visited person, person type and registration
                // fields are not included.
                return DT_REGISTRO.ToString() + "; " + CO_PESSOA.ToString() + "; " + NO_PESSOA + "; " + NU_RG + "; " + DS_ORGAO_EMISSOR + "; " + NU_CPF + "; " + NO_EMPRESA + "; " + NO_CARGO + "; " + NU_IDENTIDICADOR + "; " + TIPO_IDENTIFICADOR + "; " + SOLICITADO + "; " + RESPOSTA + "; " + REGISTRO + "; " + NO_EQUIPAMENTO + "; " + NO_LOCALIDADE + "; " + NO_PERIMETRO;
            }
            public string ToReportHeader()
            {
                return NO_PESSOA;
            }
            public string ToReportHeaderInfo1()
            {
                return "RG:\t" + NU_RG + " " + DS_ORGAO_EMISSOR + "\t\t\tEmpresa:\t" + NO_EMPRESA;
            }
            public string ToReportHeaderInfo2()
            {
                return "CPF:\t" + NU_CPF + "\t\t\tCargo:\t" + NO_CARGO;
            }
            public string ToReportString()
            {
                // DT_REGISTRO must be set, because .Value throws when it is null. Only the time of
                // day is printed.
                return DT_REGISTRO.Value.ToLongTimeString() + "\t" + REGISTRO + "\t" + NO_EQUIPAMENTO + "\t" + NO_LOCALIDADE;
            }

        }
        private IReportsView _View;

        public ReportsController(decimal cO_PESSOA, IReportsView view) : base(cO_PESSOA)
        {
            _View = view;
            // The view must not be null, since it is called here to register this controller.
            _View.SetController(this);
        }
        public ReportsController(decimal cO_PESSOA) : base(cO_PESSOA) { }

        public override int GetData(string text, int dataLimit)
        {
            return 1;
        }

        public Dictionary<string, decimal> Get_TIPO_IDENTIFICADOR()
        {
            try
            {
                // Only active types are listed. A failed query, or two types with the same
                // DS_TIPO, is caught and logged and returns null, so callers must check for null.
                return db.TB_TIPO_IDENTIFICADOR.Where(x => x.ST_ATIVO == "1").ToDictionary(x => x.DS_TIPO, x => x.CO_SEQ_TIPO_IDENTIFICADOR);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro de conexao: " + ex.Message);
                return null;
            }
        }
        public Dictionary<string, decimal> GET_TIPO_PESSOA()
        {
            // Lists every person type, active or not, and fetches only the two columns. There is
            // no catch here, so connection errors and duplicate DS_TIPO values reach the caller.
            var query = db.Execute(
                from x in db.TB_TIPO_PESSOA
                select new
                {
                    CO_SEQ_TIPO_PESSOA = x.CO_SEQ_TIPO_PESSOA,
                    DS_TIPO = x.DS_TIPO
                });
            return query.ToDictionary(a => a.DS_TIPO, a => a.CO_SEQ_TIPO_PESSOA);
        }
    }
}
