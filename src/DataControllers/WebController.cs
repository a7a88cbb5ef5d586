/*
 * Serves as the base for web-facing controllers. The constructor opens a DataBase, which
 * subclasses reach through the protected db field. Two nested classes carry report rows and
 * per-person summaries.
 */
using Models;
using System;

namespace Controllers.DataControllers
{
    public class WebController
    {
        /// <summary>
        /// Each instance gets its own context from the constructor.
        /// </summary>
        protected DataBase db;
        public WebController()
        {
            db = new DataBase();
        }

        /// <summary>
        /// This is a flat report row, and the split year, month and day fields sit beside the full
        /// DT_REGISTRO.
        /// </summary>
        public class ReportInfo
        {
            public Int32 ANO_REGISTRO { set; get; }
            public Int32 MES_REGISTRO { set; get; }
            public Int32 DIA_REGISTRO { set; get; }

            public decimal TIPO_ACESSO { set; get; }
            public DateTime? DT_REGISTRO { set; get; }
            public decimal? CO_PESSOA { set; get; }
            public string NO_PESSOA { set; get; }
            public string DS_TIPO_PESSOA { set; get; }
            public string NU_RG { set; get; }
            public string DS_ORGAO_EMISSOR { set; get; }
            public string NU_CPF { set; get; }
            public string NO_EMPRESA { set; get; }
            public string NO_CARGO { set; get; }
            public string NU_IDENTIDICADOR { set; get; }
            public string TIPO_IDENTIFICADOR { set; get; }
            public string SOLICITADO { set; get; }
            public string RESPOSTA { set; get; }
            public string REGISTRO { set; get; }
            public string NO_EQUIPAMENTO { set; get; }
            public string NO_LOCALIDADE { set; get; }
            public string NO_PERIMETRO { set; get; }
            public string NO_PESSOA_CADASTRO { set; get; }
            public DateTime? DT_CADASTRO { set; get; }
        }


        /// <summary>
        /// Per-person summary holding the first entrance, the last exit and the longest interval as
        /// a TimeSpan.
        /// </summary>
        public class RHOutput
        { 
            public string name { get; set; }
            public string CPF { get; set; }
            public DateTime firstEntrance { get; set; }
            public DateTime lastExit { get; set; }
            public TimeSpan maxInterval { get; set; }

        }

    }
}
