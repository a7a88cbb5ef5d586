/*
 * Checks a login in two calls. ValidateUser finds the active operator with that login and returns
 * its id, name and person id. ValidatePassword then compares the MD5 digest of the password with
 * the one stored for that id.
 */
using Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Controllers.DataControllers
{
    public class LogInController : DataController
    {
        public LogInController(decimal CO_PESSOA) : base(CO_PESSOA)
        {
            
        }

        public decimal? ValidateUser(string userName, out string name, out decimal? CO_PESSOA)
        {
            var query = db.Execute(((GAEntities)db).TB_OPERADOR.Where(x => x.NO_LOGIN == userName && x.ST_ATIVO == "1"));
            List<TB_OPERADOR> data = query.ToList();
            TB_OPERADOR operador = data.FirstOrDefault();
            name = null;
            CO_PESSOA = null;
            // No active operator has that login, so both outs and the result stay null.
            if (operador == null) return null;
            name = operador.TB_PESSOA.NO_PESSOA;

            decimal? CO_OPERADOR = operador.CO_SEQ_OPERADOR;
            CO_PESSOA = operador.TB_PESSOA.CO_SEQ_PESSOA;
            return CO_OPERADOR;
        }

        public bool ValidatePassword(decimal CO_OPERADOR, string password)
        {
            var query = db.Execute(((GAEntities)db).TB_OPERADOR.Where(operador => operador.CO_SEQ_OPERADOR == CO_OPERADOR).Select(operador=> operador.DS_SENHA));
            string DS_SENHA = query.First();
            // The two hex digests are compared ignoring case.
            return HASH_MD5.VerifyMd5Hash(password, DS_SENHA);
        }
    }
}
