// Stand-in EF6 provider for PostgreSQL, because no EF6 PostgreSQL provider is served by the package registry here.
// The provider manifest: store types come from the embedded NpgsqlProviderManifest.xml.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;

namespace EF6Npgsql
{
    internal sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        private readonly Dictionary<string, PrimitiveType> storeTypes;

        public NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("EF6Npgsql.NpgsqlProviderManifest.xml")))
        {
            storeTypes = GetStoreTypes().ToDictionary(t => t.Name);
        }

        public override bool SupportsInExpression()
        {
            return true;
        }

        /// <summary>
        /// Every information type throws here, whereas the Npgsql EF6 provider returns its embedded
        /// store schema definition and mapping XML for those requests.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new ProviderIncompatibleException("EF6Npgsql provides no " + informationType + ".");
        }

        /// <summary>
        /// Guid, DateTimeOffset, Time and the other kinds not listed throw NotSupportedException
        /// here, whereas the Npgsql EF6 provider maps them, for example Guid to uuid.
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return Default("bool");
                case PrimitiveTypeKind.Int16: return Default("int2");
                case PrimitiveTypeKind.Int32: return Default("int4");
                case PrimitiveTypeKind.Int64: return Default("int8");
                case PrimitiveTypeKind.Single: return Default("float4");
                case PrimitiveTypeKind.Double: return Default("float8");
                case PrimitiveTypeKind.DateTime: return Default("timestamp");
                case PrimitiveTypeKind.Binary: return Default("bytea");
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(storeTypes["numeric"],
                        Facet<byte>(edmType, "Precision", 18), Facet<byte>(edmType, "Scale", 2));
                case PrimitiveTypeKind.String:
                    int maxLength = Facet(edmType, "MaxLength", 0);
                    return maxLength > 0
                        ? TypeUsage.CreateStringTypeUsage(storeTypes["varchar"], true, false, maxLength)
                        : TypeUsage.CreateStringTypeUsage(storeTypes["text"], true, false);
                default:
                    throw new NotSupportedException("EF6Npgsql has no store type for " + kind + ".");
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var type = (PrimitiveType)storeType.EdmType;
            var edm = PrimitiveType.GetEdmPrimitiveType(type.PrimitiveTypeKind);
            switch (type.Name)
            {
                case "numeric":
                    return TypeUsage.CreateDecimalTypeUsage(edm, Facet<byte>(storeType, "Precision", 18), Facet<byte>(storeType, "Scale", 2));
                case "varchar":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false, Facet(storeType, "MaxLength", 10485760));
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        private TypeUsage Default(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(storeTypes[name]);
        }

        private static T Facet<T>(TypeUsage type, string name, T fallback)
        {
            Facet facet;
            return type.Facets.TryGetValue(name, false, out facet) && !facet.IsUnbounded && facet.Value is T
                ? (T)facet.Value
                : fallback;
        }
    }
}
