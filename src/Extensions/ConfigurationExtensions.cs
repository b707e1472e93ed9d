/*
 * Reads platform settings from IConfiguration. It resolves a configured directory to an absolute
 * path and maps the database provider setting to HbmProviderType, throwing when that setting is
 * missing or unknown.
 */
using Briraria.Platform.Metadata;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class ConfigurationExtensions
    {
        public static string GetDynamicMetadataPath(this IConfiguration configuration)
            => GetFullPath(configuration, "Briraria:DynamicMetadataPath");

        /// <summary>
        /// A relative value is joined to the process's current directory: "meta" with current
        /// directory /app gives /app/meta. A missing or blank value yields the current directory
        /// itself, and a fully qualified path is returned unchanged.
        /// </summary>
        public static string GetFullPath(this IConfiguration configuration, string configPath)
        {
            var currentDir = Directory.GetCurrentDirectory();
            var path = configuration.GetValue<string>(configPath);
            if (string.IsNullOrWhiteSpace(path))
                path = currentDir;
            else if (!Path.IsPathFullyQualified(path))
                path = Path.Combine(currentDir, path);

            return path;
        }

        public static HbmProviderType GetDbProvider(this IConfiguration configuration)
        {
            var dbProvider = configuration.GetSection("Briraria:DbProvider")?.Value;
            if (string.IsNullOrWhiteSpace(dbProvider))
                throw new InvalidOperationException("Не указан тип используемой СУБД в конфигурационном параметре Briraria:DbProvider");

            // Matching is ordinal and case-sensitive, so a value such as "sqlserver" falls through
            // to the exception.
            if (dbProvider == "SQLServer")
                return HbmProviderType.SQLServer;
            else if (dbProvider == "PostgreSQL")
                return HbmProviderType.PostgreSQL;
            else if (dbProvider == "Oracle")
                return HbmProviderType.Oracle;
            else
                throw new InvalidOperationException($"В конфигурационном параметре Briraria:DbProvider указано не допустимое значение: {dbProvider}");

        }
    }
}
