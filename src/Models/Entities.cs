/*
 * Declares the entity classes the controllers read and write, each a set of properties with no
 * behavior of its own. Each opens with a non-nullable decimal CO_SEQ_ key. Other CO_ columns are
 * mostly nullable decimals holding another table's key, as when Main copies a company's
 * CO_SEQ_EMPRESA into a person's CO_EMPRESA. ST_ flags are strings and dates are nullable
 * DateTime, so null there means not set.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    // One class per table, holding the columns and relationships that the controllers use.
    // Navigation properties are virtual so that they load lazily; the relationships are mapped
    // in GAEntities.OnModelCreating.

    public class TB_PESSOA
    {
        /// <summary>
        /// Non-nullable, so a new TB_PESSOA carries 0 here until a stored key is given to it; Main
        /// reads it back after AddData to find the person again.
        /// </summary>
        public decimal CO_SEQ_PESSOA { get; set; }
        public string NO_PESSOA { get; set; }
        public decimal? CO_TIPO_PESSOA { get; set; }
        public string ST_PNE { get; set; }
        public string ID_RISCO { get; set; }
        /// <summary>
        /// Holds a TB_EMPRESA key; Main sets it from CO_SEQ_EMPRESA and then reads the company
        /// through the TB_EMPRESA reference below.
        /// </summary>
        public decimal? CO_EMPRESA { get; set; }
        public decimal? CO_DEPARTAMENTO { get; set; }
        public decimal? CO_CARGO { get; set; }
        public string NU_ANDAR { get; set; }
        public decimal? CO_ZONA_TEMPO { get; set; }
        /// <summary>
        /// Kept as a string, so the digits stay exactly as written, leading zeros included.
        /// </summary>
        public string NU_CPF { get; set; }
        public string NU_RG { get; set; }
        public string DS_ORGAO_EMISSOR { get; set; }
        public string DS_LINK_FOTO { get; set; }
        public string NU_PASSAPORTE { get; set; }
        public string NU_CNH { get; set; }
        public string NU_TELEFONE_PRINCIPAL { get; set; }
        public string NU_TELEFONE_CELULAR { get; set; }
        public string DS_EMAIL_PARTICULAR { get; set; }
        public string DS_EMAIL_PROFISSIONAL { get; set; }
        public DateTime? DT_NASCIMENTO { get; set; }
        public string DS_OBSERVACAO { get; set; }
        public decimal? CO_MOTIVO_BLOQUEIO { get; set; }
        public DateTime? DT_INICIO_BLOQUEIO { get; set; }
        public DateTime? DT_FIM_BLOQUEIO { get; set; }
        public decimal? CO_PESSOA_VISITADA { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual TB_TIPO_PESSOA TB_TIPO_PESSOA { get; set; }
        /// <summary>
        /// Null when no company is loaded for the person; Main dereferences it after reselecting,
        /// so CO_EMPRESA must point at a stored company.
        /// </summary>
        public virtual TB_EMPRESA TB_EMPRESA { get; set; }
        /// <summary>
        /// A second relationship with TB_EMPRESA, separate from the single reference above; the
        /// column that joins them is not declared in this class.
        /// </summary>
        public virtual ICollection<TB_EMPRESA> TB_EMPRESA1 { get; set; } = new HashSet<TB_EMPRESA>();
        /// <summary>
        /// Each collection starts as an empty HashSet, so a new entity can be added to without a
        /// null check. HashSet compares these classes by reference, so two instances with the same
        /// key are both kept.
        /// </summary>
        public virtual ICollection<TB_OPERADOR> TB_OPERADOR { get; set; } = new HashSet<TB_OPERADOR>();
        public virtual ICollection<TB_PERFIL_ACESSO> TB_PERFIL_ACESSO { get; set; } = new HashSet<TB_PERFIL_ACESSO>();
        public virtual ICollection<TB_PERMISSAO_ACESSO> TB_PERMISSAO_ACESSO { get; set; } = new HashSet<TB_PERMISSAO_ACESSO>();
        public virtual ICollection<TB_PESSOA_IDENTIFICADOR> TB_PESSOA_IDENTIFICADOR { get; set; } = new HashSet<TB_PESSOA_IDENTIFICADOR>();
    }

    public class TB_TIPO_PESSOA
    {
        public decimal CO_SEQ_TIPO_PESSOA { get; set; }
        public string DS_TIPO { get; set; }
    }

    public class TB_EMPRESA
    {
        public decimal CO_SEQ_EMPRESA { get; set; }
        public string NO_EMPRESA { get; set; }
        public string DS_EMPRESA { get; set; }
        public string NU_TELEFONE { get; set; }
        public string DS_EMAIL { get; set; }
        public decimal? CO_PESSOA_RESPONSAVEL { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual ICollection<TB_PESSOA> TB_PESSOA { get; set; } = new HashSet<TB_PESSOA>();
        public virtual ICollection<TB_DEPARTAMENTO> TB_DEPARTAMENTO { get; set; } = new HashSet<TB_DEPARTAMENTO>();
    }

    public class TB_DEPARTAMENTO
    {
        public decimal CO_SEQ_DEPARTAMENTO { get; set; }
        public string NO_DEPARTAMENTO { get; set; }
        /// <summary>
        /// This class has no reference back to TB_EMPRESA, whose TB_DEPARTAMENTO collection is the
        /// only navigation between the two.
        /// </summary>
        public decimal? CO_EMPRESA { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_CARGO
    {
        public decimal CO_SEQ_CARGO { get; set; }
        public string NO_CARGO { get; set; }
        public string DS_CARGO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        /// <summary>
        /// TB_PESSOA has CO_CARGO but no TB_CARGO reference, so this collection is the only
        /// navigation between the two classes.
        /// </summary>
        public virtual ICollection<TB_PESSOA> TB_PESSOA { get; set; } = new HashSet<TB_PESSOA>();
    }

    public class TB_OPERADOR
    {
        public decimal CO_SEQ_OPERADOR { get; set; }
        public string NO_LOGIN { get; set; }
        public string DS_SENHA { get; set; }
        /// <summary>
        /// Main fills it with a person's CO_SEQ_PESSOA when adding an operator.
        /// </summary>
        public decimal? CO_PESSOA { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual TB_PESSOA TB_PESSOA { get; set; }
    }

    public class TB_PERFIL_ACESSO
    {
        public decimal CO_SEQ_PERFIL_ACESSO { get; set; }
        /// <summary>
        /// Neither CO_PESSOA nor CO_TIPO_PERFIL has a reference here; TB_PESSOA and
        /// TB_TIPO_PERFIL_ACESSO each hold a collection of this class instead.
        /// </summary>
        public decimal? CO_PESSOA { get; set; }
        public decimal? CO_TIPO_PERFIL { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_PERMISSAO_ACESSO
    {
        public decimal CO_SEQ_PERMISSAO_ACESSO { get; set; }
        public decimal? CO_PESSOA { get; set; }
        public decimal? CO_LOCALIDADE { get; set; }
        public decimal? CO_MOTIVO_BLOQUEIO { get; set; }
        public string DS_OBSERVACAO { get; set; }
        public DateTime? DT_INICIO_BLOQUEIO { get; set; }
        public DateTime? DT_FIM_BLOQUEIO { get; set; }
        public DateTime? DT_INICIO_VIGENCIA { get; set; }
        public DateTime? DT_TERMINO_VIGENCIA { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_PESSOA_IDENTIFICADOR
    {
        public decimal CO_SEQ_PESSOA_IDENTIFICADOR { get; set; }
        /// <summary>
        /// Both keys are nullable, and both TB_PESSOA and TB_IDENTIFICADOR hold a collection of
        /// this class.
        /// </summary>
        public decimal? CO_PESSOA { get; set; }
        public decimal? CO_IDENTIFICADOR { get; set; }
        public DateTime? DT_INICIO_VIGENCIA { get; set; }
        public DateTime? DT_TERMINO_VIGENCIA { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        /// <summary>
        /// The only reference in this class; CO_IDENTIFICADOR has none, so that side is reached by
        /// key.
        /// </summary>
        public virtual TB_PESSOA TB_PESSOA { get; set; }
    }

    public class TB_IDENTIFICADOR
    {
        public decimal CO_SEQ_IDENTIFICADOR { get; set; }
        public string NU_IDENTIFICADOR { get; set; }
        public decimal? CO_MODELO_IDENTIFICADOR { get; set; }
        public decimal? CO_TIPO_IDENTIFICADOR { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual TB_MODELO_IDENTIFICADOR TB_MODELO_IDENTIFICADOR { get; set; }
        public virtual TB_TIPO_IDENTIFICADOR TB_TIPO_IDENTIFICADOR { get; set; }
        public virtual ICollection<TB_PESSOA_IDENTIFICADOR> TB_PESSOA_IDENTIFICADOR { get; set; } = new HashSet<TB_PESSOA_IDENTIFICADOR>();
    }

    public class TB_MODELO_IDENTIFICADOR
    {
        public decimal CO_SEQ_MODELO_IDENTIFICADOR { get; set; }
        public string NO_MODELO { get; set; }
    }

    public class TB_TIPO_IDENTIFICADOR
    {
        public decimal CO_SEQ_TIPO_IDENTIFICADOR { get; set; }
        public string DS_TIPO { get; set; }
        public string ST_ATIVO { get; set; }
    }

    public class TB_MOTIVO_BLOQUEIO
    {
        public decimal CO_SEQ_MOTIVO_BLOQUEIO { get; set; }
        public string DS_MOTIVO { get; set; }
        public string ST_ATIVO { get; set; }
    }

    public class TB_REGISTRO_ACESSO
    {
        public decimal CO_SEQ_REGISTRO_ACESSO { get; set; }
        /// <summary>
        /// Holds nothing but its key and one nullable code column.
        /// </summary>
        public decimal? CO_TIPO_ACESSO { get; set; }
    }

    public class TB_ULTIMO_ACESSO
    {
        public decimal CO_SEQ_ULTIMO_ACESSO { get; set; }
        public decimal? CO_PESSOA { get; set; }
        public decimal? CO_PERIMETRO { get; set; }
        public decimal? CO_REGISTRO_ACESSO { get; set; }
    }

    public class TB_LOCALIDADE
    {
        public decimal CO_SEQ_LOCALIDADE { get; set; }
        public string NO_LOCALIDADE { get; set; }
        public string DS_LOCALIDADE { get; set; }
        public decimal? CO_LOCALIDADE_PAI { get; set; }
        public decimal? CO_PERIMETRO { get; set; }
        public string ST_ATUALIZADO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        /// <summary>
        /// A collection of this same class, so rows of the table relate to other rows of it.
        /// </summary>
        public virtual ICollection<TB_LOCALIDADE> TB_LOCALIDADE1 { get; set; } = new HashSet<TB_LOCALIDADE>();
        public virtual ICollection<TB_PERFIL_ACESSO_LOCALIDADE> TB_PERFIL_ACESSO_LOCALIDADE { get; set; } = new HashSet<TB_PERFIL_ACESSO_LOCALIDADE>();
        public virtual ICollection<TB_PERFIL_LOCALIDADE> TB_PERFIL_LOCALIDADE { get; set; } = new HashSet<TB_PERFIL_LOCALIDADE>();
        public virtual ICollection<TB_PERMISSAO_ACESSO> TB_PERMISSAO_ACESSO { get; set; } = new HashSet<TB_PERMISSAO_ACESSO>();
    }

    public class TB_PERIMETRO
    {
        public decimal CO_SEQ_PERIMETRO { get; set; }
        public string NO_PERIMETRO { get; set; }
        public string DS_PERIMETRO { get; set; }
        public decimal? CO_IMPORTACAO { get; set; }
        public string ST_ANTI_PASSBACK { get; set; }
        public string ST_RECOLHER_CARTAO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_EQUIPAMENTO
    {
        public decimal CO_SEQ_EQUIPAMENTO { get; set; }
        public string NO_EQUIPAMENTO { get; set; }
        public decimal? CO_LOCALIDADE_EQP { get; set; }
        public decimal? CO_MODELO_EQUIPAMENTO { get; set; }
        public decimal? CO_PERIMETRO { get; set; }
        public decimal? CO_MOTIVO_BLOQUEIO { get; set; }
        public DateTime? DT_INICIO_BLOQUEIO { get; set; }
        public DateTime? DT_FIM_BLOQUEIO { get; set; }
        public string ST_ATUALIZADO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual TB_MODELO_EQUIPAMENTO TB_MODELO_EQUIPAMENTO { get; set; }
        public virtual TB_PERIMETRO TB_PERIMETRO { get; set; }
        public virtual ICollection<TB_PARAMETRO_EQUIPAMENTO> TB_PARAMETRO_EQUIPAMENTO { get; set; } = new HashSet<TB_PARAMETRO_EQUIPAMENTO>();
    }

    public class TB_MODELO_EQUIPAMENTO
    {
        public decimal CO_SEQ_MODELO_EQUIPAMENTO { get; set; }
        public string NO_MODELO { get; set; }
        public string ST_ATIVO { get; set; }
    }

    public class TB_PARAMETRO
    {
        public decimal CO_SEQ_PARAMETRO { get; set; }
        public string NO_PARAMETRO { get; set; }
    }

    public class TB_MODELO_EQP_PARAM
    {
        public decimal CO_SEQ_MODELO_EQP_PARAM { get; set; }
        public decimal? CO_MODELO_EQUIPAMENTO { get; set; }
        public decimal? CO_PARAMETRO { get; set; }
        public string ST_ATIVO { get; set; }
    }

    public class TB_PARAMETRO_EQUIPAMENTO
    {
        public decimal CO_SEQ_PARAMETRO_EQUIPAMENTO { get; set; }
        public decimal? CO_EQUIPAMENTO { get; set; }
        public decimal? CO_PARAMETRO { get; set; }
        /// <summary>
        /// The value is kept as text whatever its kind; turning it into a number or date is left to
        /// the code that reads it.
        /// </summary>
        public string VL_PARAMETRO { get; set; }
        public string ST_ATUALIZADO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_PARAMETRO_MIDDLEWARE
    {
        /// <summary>
        /// The key is CO_SEQ_PARAMETRO_MD, not the table name after CO_SEQ_.
        /// </summary>
        public decimal CO_SEQ_PARAMETRO_MD { get; set; }
        public decimal? CO_PARAMETRO { get; set; }
        public string VL_PARAMETRO { get; set; }
        public string ST_ATUALIZADO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        /// <summary>
        /// A reference to TB_PARAMETRO with no collection on the other side; TB_PARAMETRO has only
        /// a key and a name.
        /// </summary>
        public virtual TB_PARAMETRO TB_PARAMETRO { get; set; }
    }

    public class TB_ROTA_FUGA
    {
        public decimal CO_SEQ_ROTA_FUGA { get; set; }
        public string DS_ROTA_FUGA { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual ICollection<TB_ROTA_EQUIPAMENTO> TB_ROTA_EQUIPAMENTO { get; set; } = new HashSet<TB_ROTA_EQUIPAMENTO>();
    }

    public class TB_ROTA_EQUIPAMENTO
    {
        public decimal CO_SEQ_ROTA_EQUIPAMENTO { get; set; }
        public decimal? CO_ROTA_FUGA { get; set; }
        public decimal? CO_EQUIPAMENTO { get; set; }
        public string ST_MODO_OPERACAO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        /// <summary>
        /// The only reference here; CO_ROTA_FUGA has none, and TB_ROTA_FUGA reaches these rows
        /// through its collection.
        /// </summary>
        public virtual TB_EQUIPAMENTO TB_EQUIPAMENTO { get; set; }
    }

    public class TB_TIPO_PERFIL_ACESSO
    {
        /// <summary>
        /// This key is CO_SEQ_TIPO_PERFIL, while TB_PERFIL_ACESSO calls its column CO_TIPO_PERFIL
        /// and TB_PERFIL_ACESSO_LOCALIDADE calls its column CO_TIPO_PERFIL_ACESSO, so the names do
        /// not line up.
        /// </summary>
        public decimal CO_SEQ_TIPO_PERFIL { get; set; }
        public string DS_TIPO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        public virtual ICollection<TB_PERFIL_ACESSO> TB_PERFIL_ACESSO { get; set; } = new HashSet<TB_PERFIL_ACESSO>();
        public virtual ICollection<TB_PERFIL_ACESSO_LOCALIDADE> TB_PERFIL_ACESSO_LOCALIDADE { get; set; } = new HashSet<TB_PERFIL_ACESSO_LOCALIDADE>();
    }

    public class TB_PERFIL_ACESSO_LOCALIDADE
    {
        public decimal CO_SEQ_PERFIL_ACESSO_LOCALIDADE { get; set; }
        public decimal? CO_TIPO_PERFIL_ACESSO { get; set; }
        public decimal? CO_LOCALIDADE { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_PERFIL
    {
        public decimal CO_SEQ_PERFIL { get; set; }
        public string NO_PERFIL { get; set; }
        public string DS_PERFIL { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
        /// <summary>
        /// TB_PERFIL holds collections of its three link classes, none of which has a reference
        /// back to it.
        /// </summary>
        public virtual ICollection<TB_PERFIL_ACAO> TB_PERFIL_ACAO { get; set; } = new HashSet<TB_PERFIL_ACAO>();
        public virtual ICollection<TB_PERFIL_LOCALIDADE> TB_PERFIL_LOCALIDADE { get; set; } = new HashSet<TB_PERFIL_LOCALIDADE>();
        public virtual ICollection<TB_PERFIL_OPERADOR> TB_PERFIL_OPERADOR { get; set; } = new HashSet<TB_PERFIL_OPERADOR>();
    }

    public class TB_ACAO
    {
        public decimal CO_SEQ_ACAO { get; set; }
        public string DS_ACAO { get; set; }
    }

    public class TB_PERFIL_ACAO
    {
        public decimal CO_SEQ_PERFIL_ACAO { get; set; }
        public decimal? CO_PERFIL { get; set; }
        public decimal? CO_ACAO { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_PERFIL_LOCALIDADE
    {
        public decimal CO_SEQ_PERFIL_LOCALIDADE { get; set; }
        public decimal? CO_PERFIL { get; set; }
        public decimal? CO_LOCALIDADE { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }

    public class TB_PERFIL_OPERADOR
    {
        public decimal CO_SEQ_PERFIL_OPERADOR { get; set; }
        public decimal? CO_OPERADOR { get; set; }
        /// <summary>
        /// Apart from the keys, this is the only CO_ column that is not nullable, so a new row
        /// carries 0 here unless it is set.
        /// </summary>
        public decimal CO_PERFIL { get; set; }
        public string ST_ATIVO { get; set; }
        public decimal? CO_PESSOA_CADASTRO { get; set; }
        public DateTime? DT_CADASTRO { get; set; }
    }
}
