// Stand-in EF6 provider for PostgreSQL, because no EF6 PostgreSQL provider is served by the package registry here.
// The provider services EF resolves through <provider invariantName="Npgsql" type="EF6Npgsql.NpgsqlServices, EF6Npgsql" />;
// all wire work is left to Npgsql.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using Npgsql;

namespace EF6Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        // Constant, so that building the model opens no connection.
        private const string ManifestToken = "15";

        private static readonly Lazy<NpgsqlProviderManifest> Manifest =
            new Lazy<NpgsqlProviderManifest>(() => new NpgsqlProviderManifest());

        private NpgsqlServices()
        {
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return Manifest.Value;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            SqlGenerator.Generate(commandTree, command);
            return CreateCommandDefinition(command);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = value ?? DBNull.Value;
        }
    }
}
