/*
 * Describes the back office's tables to Entity Framework 6: one entity set per table, each
 * entity's key, and how the tables refer to one another. The static constructor turns database
 * initialization off, and the instance constructor takes its connection string from the
 * configuration file. OnModelCreating runs when EF first builds the model for this context type,
 * and that model is then reused by later instances. EF never creates or alters the schema here, so
 * the conventions and foreign keys configured below must match the existing columns, or queries
 * and saves fail at run time.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Models
{
    /// <summary>
    /// The back office's Entity Framework context; its connection string is the one named
    /// GAEntities in the configuration file.
    /// </summary>
    public class GAEntities : DbContext
    {
        /// <summary>
        /// A static constructor runs once, before the first instance is built, so the null
        /// initializer covers every context. Without it, EF6 would use its default initializer,
        /// which creates the database when it does not exist.
        /// </summary>
        static GAEntities()
        {
            // The schema is created by DataBase.Initialize, never by Entity Framework.
            Database.SetInitializer<GAEntities>(null);
        }

        /// <summary>
        /// With the name= form, EF throws when the configuration has no connection string of that
        /// name, rather than falling back to a database named by convention.
        /// </summary>
        public GAEntities() : base("name=GAEntities")
        {
        }

        /// <summary>
        /// EF fills these public settable sets when a context is constructed. Pluralizing is
        /// removed below, so by default each set maps to a table named exactly like its entity
        /// class, e.g. TB_ACAO to public.TB_ACAO.
        /// </summary>
        public DbSet<TB_ACAO> TB_ACAO { get; set; }
        public DbSet<TB_CARGO> TB_CARGO { get; set; }
        public DbSet<TB_DEPARTAMENTO> TB_DEPARTAMENTO { get; set; }
        public DbSet<TB_EMPRESA> TB_EMPRESA { get; set; }
        public DbSet<TB_EQUIPAMENTO> TB_EQUIPAMENTO { get; set; }
        public DbSet<TB_IDENTIFICADOR> TB_IDENTIFICADOR { get; set; }
        public DbSet<TB_LOCALIDADE> TB_LOCALIDADE { get; set; }
        public DbSet<TB_MODELO_EQP_PARAM> TB_MODELO_EQP_PARAM { get; set; }
        public DbSet<TB_MODELO_EQUIPAMENTO> TB_MODELO_EQUIPAMENTO { get; set; }
        public DbSet<TB_MODELO_IDENTIFICADOR> TB_MODELO_IDENTIFICADOR { get; set; }
        public DbSet<TB_MOTIVO_BLOQUEIO> TB_MOTIVO_BLOQUEIO { get; set; }
        public DbSet<TB_OPERADOR> TB_OPERADOR { get; set; }
        public DbSet<TB_PARAMETRO> TB_PARAMETRO { get; set; }
        public DbSet<TB_PARAMETRO_EQUIPAMENTO> TB_PARAMETRO_EQUIPAMENTO { get; set; }
        public DbSet<TB_PARAMETRO_MIDDLEWARE> TB_PARAMETRO_MIDDLEWARE { get; set; }
        public DbSet<TB_PERFIL> TB_PERFIL { get; set; }
        public DbSet<TB_PERFIL_ACAO> TB_PERFIL_ACAO { get; set; }
        public DbSet<TB_PERFIL_ACESSO> TB_PERFIL_ACESSO { get; set; }
        public DbSet<TB_PERFIL_ACESSO_LOCALIDADE> TB_PERFIL_ACESSO_LOCALIDADE { get; set; }
        public DbSet<TB_PERFIL_LOCALIDADE> TB_PERFIL_LOCALIDADE { get; set; }
        public DbSet<TB_PERFIL_OPERADOR> TB_PERFIL_OPERADOR { get; set; }
        public DbSet<TB_PERIMETRO> TB_PERIMETRO { get; set; }
        public DbSet<TB_PERMISSAO_ACESSO> TB_PERMISSAO_ACESSO { get; set; }
        public DbSet<TB_PESSOA> TB_PESSOA { get; set; }
        public DbSet<TB_PESSOA_IDENTIFICADOR> TB_PESSOA_IDENTIFICADOR { get; set; }
        public DbSet<TB_REGISTRO_ACESSO> TB_REGISTRO_ACESSO { get; set; }
        public DbSet<TB_ROTA_EQUIPAMENTO> TB_ROTA_EQUIPAMENTO { get; set; }
        public DbSet<TB_ROTA_FUGA> TB_ROTA_FUGA { get; set; }
        public DbSet<TB_TIPO_IDENTIFICADOR> TB_TIPO_IDENTIFICADOR { get; set; }
        public DbSet<TB_TIPO_PERFIL_ACESSO> TB_TIPO_PERFIL_ACESSO { get; set; }
        public DbSet<TB_TIPO_PESSOA> TB_TIPO_PESSOA { get; set; }
        public DbSet<TB_ULTIMO_ACESSO> TB_ULTIMO_ACESSO { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Tables keep their own names, and each key CO_SEQ_* is filled by a sequence.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Without this, EF6 would put tables that name no schema under dbo.
            modelBuilder.HasDefaultSchema("public");
            // Runs over every decimal property of every entity. A property whose name starts with
            // CO_SEQ_ becomes a key column marked store-generated, so EF leaves it out of the
            // INSERT and asks for it back, which PgSqlGenerator emits as a RETURNING clause.
            modelBuilder.Properties<decimal>().Where(p => p.Name.StartsWith("CO_SEQ_"))
                .Configure(c => c.IsKey().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity));

            // Each relationship names its foreign key property, so EF uses that existing column
            // instead of inventing one. HasOptional and WithOptional need a nullable key property,
            // and an empty WithMany() or WithOptional() means the other end has no navigation
            // back.
            modelBuilder.Entity<TB_PESSOA>().HasOptional(x => x.TB_TIPO_PESSOA).WithMany().HasForeignKey(x => x.CO_TIPO_PESSOA);
            modelBuilder.Entity<TB_PESSOA>().HasOptional(x => x.TB_EMPRESA).WithMany(x => x.TB_PESSOA).HasForeignKey(x => x.CO_EMPRESA);
            modelBuilder.Entity<TB_PESSOA>().HasMany(x => x.TB_EMPRESA1).WithOptional().HasForeignKey(x => x.CO_PESSOA_RESPONSAVEL);
            modelBuilder.Entity<TB_PESSOA>().HasMany(x => x.TB_OPERADOR).WithOptional(x => x.TB_PESSOA).HasForeignKey(x => x.CO_PESSOA);
            modelBuilder.Entity<TB_PESSOA>().HasMany(x => x.TB_PERFIL_ACESSO).WithOptional().HasForeignKey(x => x.CO_PESSOA);
            modelBuilder.Entity<TB_PESSOA>().HasMany(x => x.TB_PERMISSAO_ACESSO).WithOptional().HasForeignKey(x => x.CO_PESSOA);
            modelBuilder.Entity<TB_PESSOA>().HasMany(x => x.TB_PESSOA_IDENTIFICADOR).WithOptional(x => x.TB_PESSOA).HasForeignKey(x => x.CO_PESSOA);
            modelBuilder.Entity<TB_EMPRESA>().HasMany(x => x.TB_DEPARTAMENTO).WithOptional().HasForeignKey(x => x.CO_EMPRESA);
            modelBuilder.Entity<TB_CARGO>().HasMany(x => x.TB_PESSOA).WithOptional().HasForeignKey(x => x.CO_CARGO);
            modelBuilder.Entity<TB_IDENTIFICADOR>().HasOptional(x => x.TB_MODELO_IDENTIFICADOR).WithMany().HasForeignKey(x => x.CO_MODELO_IDENTIFICADOR);
            modelBuilder.Entity<TB_IDENTIFICADOR>().HasOptional(x => x.TB_TIPO_IDENTIFICADOR).WithMany().HasForeignKey(x => x.CO_TIPO_IDENTIFICADOR);
            modelBuilder.Entity<TB_IDENTIFICADOR>().HasMany(x => x.TB_PESSOA_IDENTIFICADOR).WithOptional().HasForeignKey(x => x.CO_IDENTIFICADOR);
            // The foreign key CO_LOCALIDADE_PAI of the TB_LOCALIDADE1 elements refers back to the
            // TB_LOCALIDADE that holds them; being optional, it may be null.
            modelBuilder.Entity<TB_LOCALIDADE>().HasMany(x => x.TB_LOCALIDADE1).WithOptional().HasForeignKey(x => x.CO_LOCALIDADE_PAI);
            modelBuilder.Entity<TB_LOCALIDADE>().HasMany(x => x.TB_PERFIL_ACESSO_LOCALIDADE).WithOptional().HasForeignKey(x => x.CO_LOCALIDADE);
            modelBuilder.Entity<TB_LOCALIDADE>().HasMany(x => x.TB_PERFIL_LOCALIDADE).WithOptional().HasForeignKey(x => x.CO_LOCALIDADE);
            modelBuilder.Entity<TB_LOCALIDADE>().HasMany(x => x.TB_PERMISSAO_ACESSO).WithOptional().HasForeignKey(x => x.CO_LOCALIDADE);
            modelBuilder.Entity<TB_EQUIPAMENTO>().HasOptional(x => x.TB_MODELO_EQUIPAMENTO).WithMany().HasForeignKey(x => x.CO_MODELO_EQUIPAMENTO);
            modelBuilder.Entity<TB_EQUIPAMENTO>().HasOptional(x => x.TB_PERIMETRO).WithMany().HasForeignKey(x => x.CO_PERIMETRO);
            modelBuilder.Entity<TB_EQUIPAMENTO>().HasMany(x => x.TB_PARAMETRO_EQUIPAMENTO).WithOptional().HasForeignKey(x => x.CO_EQUIPAMENTO);
            modelBuilder.Entity<TB_PARAMETRO_MIDDLEWARE>().HasOptional(x => x.TB_PARAMETRO).WithMany().HasForeignKey(x => x.CO_PARAMETRO);
            modelBuilder.Entity<TB_ROTA_FUGA>().HasMany(x => x.TB_ROTA_EQUIPAMENTO).WithOptional().HasForeignKey(x => x.CO_ROTA_FUGA);
            modelBuilder.Entity<TB_ROTA_EQUIPAMENTO>().HasOptional(x => x.TB_EQUIPAMENTO).WithMany().HasForeignKey(x => x.CO_EQUIPAMENTO);
            modelBuilder.Entity<TB_TIPO_PERFIL_ACESSO>().HasMany(x => x.TB_PERFIL_ACESSO).WithOptional().HasForeignKey(x => x.CO_TIPO_PERFIL);
            modelBuilder.Entity<TB_TIPO_PERFIL_ACESSO>().HasMany(x => x.TB_PERFIL_ACESSO_LOCALIDADE).WithOptional().HasForeignKey(x => x.CO_TIPO_PERFIL_ACESSO);
            modelBuilder.Entity<TB_PERFIL>().HasMany(x => x.TB_PERFIL_ACAO).WithOptional().HasForeignKey(x => x.CO_PERFIL);
            modelBuilder.Entity<TB_PERFIL>().HasMany(x => x.TB_PERFIL_LOCALIDADE).WithOptional().HasForeignKey(x => x.CO_PERFIL);
            // This is the only required relationship in this model, so CO_PERFIL must be a
            // non-nullable property. Under EF6's cascade-delete convention for required
            // relationships, deleting a tracked TB_PERFIL also deletes the loaded elements of its
            // TB_PERFIL_OPERADOR collection in the same context.
            modelBuilder.Entity<TB_PERFIL>().HasMany(x => x.TB_PERFIL_OPERADOR).WithRequired().HasForeignKey(x => x.CO_PERFIL);
        }
    }
}
