// Stand-in for an Entity Framework 6 provider for PostgreSQL (none can be had here): the provider
// services that EF6 loads by the invariant name "Npgsql". They build Npgsql commands from EF's
// command trees; connections, commands and readers are Npgsql's own.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using Npgsql;

namespace PgEF6
{
    public sealed class PgProviderServices : DbProviderServices
    {
        public static readonly PgProviderServices Instance = new PgProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var parameters = new List<NpgsqlParameter>();
            var command = new NpgsqlCommand(PgSqlGenerator.Generate(commandTree, parameters));
            foreach (KeyValuePair<string, TypeUsage> parameter in commandTree.Parameters)
                command.Parameters.Add(CreateParameter(parameter.Key, parameter.Value, null));
            command.Parameters.AddRange(parameters.ToArray());
            return CreateCommandDefinition(command);
        }

        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            var parameter = new NpgsqlParameter(name, value);
            if (type.EdmType is PrimitiveType primitive)
                parameter.DbType = DbTypeOf(primitive.PrimitiveTypeKind);
            return parameter;
        }

        static DbType DbTypeOf(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte: return DbType.Int16;
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.Guid: return DbType.Guid;
                default: return DbType.String;
            }
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // This stub returns a fixed token; Npgsql's provider reads the server version from the
            // connection.
            return "15";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The token is ignored here, unlike Npgsql's provider, which builds its manifest for
            // that server version.
            return new PgProviderManifest();
        }
    }
}
