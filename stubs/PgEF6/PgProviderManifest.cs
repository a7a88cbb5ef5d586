// Stand-in for an Entity Framework 6 provider for PostgreSQL (none can be had here): the provider
// manifest, mapping EF's primitive types onto the PostgreSQL types that the schema uses.
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace PgEF6
{
    internal sealed class PgProviderManifest : DbXmlEnabledProviderManifest
    {
        const string Manifest = @"<?xml version='1.0' encoding='utf-8'?>
<ProviderManifest Namespace='PostgreSQL' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
  <Types>
    <Type Name='numeric' PrimitiveTypeKind='Decimal'>
      <FacetDescriptions>
        <Precision Minimum='1' Maximum='1000' DefaultValue='38' Constant='false' />
        <Scale Minimum='0' Maximum='1000' DefaultValue='0' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='text' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='1073741823' DefaultValue='1073741823' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='timestamp' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions>
        <Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='bool' PrimitiveTypeKind='Boolean' />
    <Type Name='int2' PrimitiveTypeKind='Int16' />
    <Type Name='int4' PrimitiveTypeKind='Int32' />
    <Type Name='int8' PrimitiveTypeKind='Int64' />
    <Type Name='float8' PrimitiveTypeKind='Double' />
    <Type Name='uuid' PrimitiveTypeKind='Guid' />
  </Types>
</ProviderManifest>";

        public PgProviderManifest() : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        /// <summary>The PostgreSQL type name for an EF primitive type.</summary>
        internal static string StoreTypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Guid: return "uuid";
                // Kinds outside this list, such as Binary, Single, Time or DateTimeOffset, become
                // text in this stub, whereas Npgsql's provider gives them their own PostgreSQL
                // types.
                default: return "text";
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            PrimitiveType edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String: return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case PrimitiveTypeKind.Decimal: return TypeUsage.CreateDecimalTypeUsage(edm);
                default: return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        /// <summary>
        /// In this stub every string gets unbounded text whatever its MaxLength or FixedLength
        /// facets, unlike Npgsql's provider, which honours them with varchar or fixed-length
        /// character types.
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            PrimitiveTypeKind kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            PrimitiveType store = StoreTypes[StoreTypeName(kind)];
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return TypeUsage.CreateStringTypeUsage(store, true, false);
                case PrimitiveTypeKind.Decimal:
                    Facet precision, scale;
                    if (edmType.Facets.TryGetValue("Precision", false, out precision) && !precision.IsUnbounded && precision.Value != null
                        && edmType.Facets.TryGetValue("Scale", false, out scale) && !scale.IsUnbounded && scale.Value != null)
                        return TypeUsage.CreateDecimalTypeUsage(store, (byte)precision.Value, (byte)scale.Value);
                    return TypeUsage.CreateDecimalTypeUsage(store);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(store);
            }
        }

        System.Collections.Generic.Dictionary<string, PrimitiveType> storeTypes;

        System.Collections.Generic.Dictionary<string, PrimitiveType> StoreTypes
        {
            get
            {
                if (storeTypes == null)
                {
                    storeTypes = new System.Collections.Generic.Dictionary<string, PrimitiveType>();
                    foreach (PrimitiveType type in GetStoreTypes())
                        storeTypes[type.Name] = type;
                }
                return storeTypes;
            }
        }

        /// <summary>
        /// This stub always throws, so EF gets no store schema definition or mapping from it,
        /// whereas Npgsql's provider returns them for those information types.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }
    }
}
