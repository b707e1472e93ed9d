/*
 * Reads attribute descriptor rows from the ar_descript table through a database provider factory
 * chosen at run time, and turns them into an XML mapping file and a .resx resource file that
 * describe extra properties for five value entities. Generate loads the rows and drops those whose
 * two-character status ends in D. If a mapping file already exists, it compares that file with the
 * rows and returns without writing when nothing differs. Otherwise it writes the resources and
 * then the mapping, each first to a tmp file that then replaces the target. The writer, resource
 * and comparison code select rows per entity with the same owner filter, so the three stay in
 * step.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Metadata;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Platform.Storage.Helpers;

public static class ArValueXmlMetadataGenerationHelper
{
  #region Constants

  private const string HBM_NAME = "ArValuesAdd.hbm.xml";
  private const string RESOURCES_NAME_RESX = "ResourcesArValuesAdd.resx";
  private const string TMP_HBM_NAME = "tmp_ArValuesAdd.hbm.xml";
  private const string TMP_RESOURCES_NAME_RESX = "tmp_ResourcesArValuesAdd.resx";
  /// <summary>
  /// Appended to the entity name to form the subclass name, which gives the names HasFileDifference
  /// looks up, such as "ArPrjValueAdd".
  /// </summary>
  private const string SUFFIX = "Add";

  #endregion

  /// <summary>
  /// One ar_descript row; MaxLen and ArPrecision are null when the database value is NULL, and
  /// GqlApiName may be null as well.
  /// </summary>
  private class ArDescript
  {
    public string ApiName { get; set; }
    public string UiName { get; set; }
    public string ArType { get; set; }
    public string Owner { get; set; }
    public long? MaxLen { get; set; }
    public long? ArPrecision { get; set; }
    public string GqlApiName { get; set; }
    public string Status { get; set; }
  }

  /// <summary>
  /// Matches the type name case-insensitively; an unknown type gives an empty string, which is then
  /// written as the property type and compared against in HasTableDifference.
  /// </summary>
  private static string GetPropertyType(string type)
  {
    return type.ToLower() switch
    {
      "text" => "String",
      "date" => "Date",
      "datetime" => "DateTime",
      "flag" => "Int32",
      "decimal" => "Decimal",
      _ => ""
    };
  }

  /// <summary>
  /// A lifted comparison with null is false, so null, zero and negative scales all give an empty
  /// string; 2 gives ",2".
  /// </summary>
  private static string GetScale(long? scale)
  {
    return !(scale > 0)
      ? ""
      : "," + scale;
  }

  /// <summary>
  /// With a missing or non-positive precision and maxLen up to 20, the result is "20": (10, null)
  /// gives "20", (30, null) gives "30", and (18, 4) gives "18,4"; a null maxLen with no precision
  /// gives an empty string.
  /// </summary>
  private static string GetOracleSqlTypeScaleForDecimal(long? maxLen, long? precision)
  {
    if (precision is null or <= 0)
    {
      if (maxLen <= 20)
      {
        return "20";
      }
    }

    return $"{maxLen}{GetScale(precision)}";
  }

  /// <summary>
  /// Each call writes a new GUID as the id, so regenerated output differs from run to run even when
  /// the rows are the same.
  /// </summary>
  private static void WriteExtensionSubclass(List<ArDescript> arDescriptsMain, XmlWriter writer, string name, string owner)
  {
    writer.WriteStartElement(null, "extension-subclass", null);
    writer.WriteAttributeString(null, "id", null, System.Guid.NewGuid().ToString());
    writer.WriteAttributeString(null, "name", null, name + SUFFIX);

    writer.WriteStartElement(null, "target", null);
    writer.WriteAttributeString(null, "name", null, "Briraria.Delo.Platform.Storage.Model." + name);
    writer.WriteEndElement();

    // A row belongs to this entity if its owner matches or its status is owner plus "A", unless
    // its status is owner plus "D"; for owner "R", a row with owner "C" and status "RA" is
    // included.
    var arDescripts = arDescriptsMain.Where(p => (p.Owner == owner || p.Status == owner + "A") && p.Status != (owner + "D")).ToList();
    foreach (var descript in arDescripts)
    {
      writer.WriteStartElement(null, "property", null);
      // The same derived name is used for resource keys and for the lookups in HasTableDifference.
      writer.WriteAttributeString(null, "name", null, descript.ApiName.AsPropertyName(descript.GqlApiName));
      writer.WriteAttributeString(null, "type", null, GetPropertyType(descript.ArType));
      writer.WriteAttributeString(null, "id", null, System.Guid.NewGuid().ToString());
      writer.WriteAttributeString(null, "use-provider-naming", null, "false");

      writer.WriteStartElement(null, "column", null);
      writer.WriteAttributeString(null, "name", null, descript.ApiName);

      // Column details depend on the type: text gets a length, decimal gets precision, scale and
      // an SQL type per provider, flag and date get only provider details, and datetime gets a
      // timezone attribute.
      if (descript.ArType.Equals("text", System.StringComparison.OrdinalIgnoreCase))
      {
        // A null MaxLen is written as length 0.
        writer.WriteAttributeString(null, "length", null, descript.MaxLen.GetValueOrDefault().ToString());
        writer.WriteAttributeString(null, "unicode", null, "false");
      }
      else if (descript.ArType.Equals("decimal", System.StringComparison.OrdinalIgnoreCase))
      {
        writer.WriteAttributeString(null, "precision", null, descript.MaxLen.GetValueOrDefault().ToString());
        writer.WriteAttributeString(null, "scale", null, descript.ArPrecision.GetValueOrDefault().ToString());

        writer.WriteStartElement(null, "details", null);
        writer.WriteAttributeString(null, "provider", null, "SQLServer");
        // MaxLen 18 with ArPrecision 4 gives NUMERIC(18,4); with no precision it gives
        // NUMERIC(18), while the scale attribute is written as 0.
        writer.WriteAttributeString(null, "sql-type", null, $"NUMERIC({descript.MaxLen}{GetScale(descript.ArPrecision)})");
        writer.WriteEndElement();

        writer.WriteStartElement(null, "details", null);
        writer.WriteAttributeString(null, "provider", null, "PostgreSQL");
        writer.WriteAttributeString(null, "sql-type", null, $"NUMERIC({descript.MaxLen}{GetScale(descript.ArPrecision)})");
        writer.WriteEndElement();

        writer.WriteStartElement(null, "details", null);
        writer.WriteAttributeString(null, "provider", null, "Oracle");
        writer.WriteAttributeString(null, "sql-type", null, "NUMBER(" + GetOracleSqlTypeScaleForDecimal(descript.MaxLen, descript.ArPrecision) + ")");
        writer.WriteEndElement();
      }
      else if (descript.ArType.Equals("flag", System.StringComparison.OrdinalIgnoreCase))
      {
        writer.WriteStartElement(null, "details", null);
        writer.WriteAttributeString(null, "provider", null, "Oracle");
        writer.WriteAttributeString(null, "sql-type", null, "NUMBER(9)");
        writer.WriteEndElement();
      }
      else if (descript.ArType.Equals("date", System.StringComparison.OrdinalIgnoreCase))
      {
        writer.WriteStartElement(null, "details", null);
        writer.WriteAttributeString(null, "provider", null, "SQLServer");
        writer.WriteAttributeString(null, "sql-type", null, "datetime");
        writer.WriteEndElement();

        writer.WriteStartElement(null, "details", null);
        writer.WriteAttributeString(null, "provider", null, "PostgreSQL");
        writer.WriteAttributeString(null, "sql-type", null, "timestamp");
        writer.WriteEndElement();
      }
      else if (descript.ArType.Equals("datetime", System.StringComparison.OrdinalIgnoreCase))
      {
        writer.WriteAttributeString(null, "timezone", null, "Local");
      }

      // The first end call closes the column and the second closes the property, because XmlWriter
      // always closes the innermost open element.
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    writer.WriteEndElement();
  }

  /// <summary>
  /// Adds two entries per selected row, keyed like "ArPrjValue_Prop_name" and
  /// "ArPrjValue_Prop_description", and both carry UiName.
  /// </summary>
  private static void GenerateResourcesBody(List<ArDescript> arDescriptsMain, System.Resources.IResourceWriter writer, string name, string owner)
  {
    var arDescripts = arDescriptsMain.Where(p => (p.Owner == owner || p.Status == owner + "A") && p.Status != (owner + "D")).ToList();
    foreach (var descript in arDescripts)
    {
      writer.AddResource(name + "_" + descript.ApiName.AsPropertyName(descript.GqlApiName) + "_name", descript.UiName);
      writer.AddResource(name + "_" + descript.ApiName.AsPropertyName(descript.GqlApiName) + "_description", descript.UiName);
    }
  }

  private static void GenerateResources(List<ArDescript> arDescripts, string path)
  {
    var fileName = RESOURCES_NAME_RESX;
    var tmpFileName = TMP_RESOURCES_NAME_RESX;
    var tmpFilePath = Path.Combine(path, tmpFileName);
    var filePath = Path.Combine(path, fileName);

    // Removes a tmp file left behind by an earlier run so that the writer starts from an empty
    // file.
    if (File.Exists(tmpFilePath))
    {
      File.Delete(tmpFilePath);
    }

    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
    {
      Directory.CreateDirectory(Path.GetDirectoryName(filePath));
    }

    var writer = new System.Resources.NetStandard.ResXResourceWriter(tmpFilePath);

    // ArPrjValue and ArRcValue both use owner "R", so the same rows appear under both prefixes.
    GenerateResourcesBody(arDescripts, writer, "ArPrjValue", "R");
    GenerateResourcesBody(arDescripts, writer, "ArRcValue", "R");
    GenerateResourcesBody(arDescripts, writer, "ArCitizenValue", "C");
    GenerateResourcesBody(arDescripts, writer, "ArRubricValue", "T");
    GenerateResourcesBody(arDescripts, writer, "ArOrganizValue", "O");

    // The writer must be closed before the move so that the resource file is complete when it
    // replaces the target.
    writer.Close();
    writer.Dispose();

    if (File.Exists(filePath))
    {
      File.Delete(filePath);
    }

    File.Move(tmpFilePath, filePath);
  }

  /// <summary>
  /// Returns true at the first mismatch: a selected row without a property, a property without a
  /// row, a different type, a column name matching no ApiName, or a different text length or
  /// decimal precision or scale. The mapping is found by name among the root's child elements, and
  /// First throws if it is absent.
  /// </summary>
  private static bool HasTableDifference(List<ArDescript> arDescriptsMain, XDocument xDoc, string name, string owner)
  {
    var arDescripts = arDescriptsMain.Where(p => (p.Owner == owner || p.Status == owner + "A") && p.Status != (owner + "D")).ToList();
    var mapping = xDoc.Elements().First().Elements().Where(p => p.Attribute("name").Value == name).First();

    foreach (var descript in arDescripts)
    {
      if (!mapping.Elements("{urn:briraria-platform-mapping-2.2}property").Any(p => p.Attribute("name").Value == descript.ApiName.AsPropertyName(descript.GqlApiName)))
      {
        return true;
      }
    }

    foreach (var element in mapping.Elements("{urn:briraria-platform-mapping-2.2}property"))
    {
      var descript = arDescripts.FirstOrDefault(p => p.ApiName.AsPropertyName(p.GqlApiName) == element.Attribute("name").Value);
      if (descript == null)
      {
        return true;
      }

      if (element.Attribute("type").Value != GetPropertyType(descript.ArType))
      {
        return true;
      }

      // The first child element is taken as the column, and the row is found again by column name,
      // so the type switch below uses that row.
      var column = element.Elements().First();
      descript = arDescripts.FirstOrDefault(p => p.ApiName == column.Attribute("name").Value);
      if (descript == null)
      {
        return true;
      }

      switch (descript.ArType.ToLower())
      {
        case "text":
          // Compares string forms, so a null MaxLen matches a stored length of "0".
          if (column.Attribute("length").Value != descript.MaxLen.GetValueOrDefault().ToString())
          {
            return true;
          }

          break;
        case "decimal":
          if (column.Attribute("precision").Value != descript.MaxLen.GetValueOrDefault().ToString() || column.Attribute("scale").Value != descript.ArPrecision.GetValueOrDefault().ToString())
          {
            return true;
          }
          break;
      }
    }

    return false;
  }

  /// <summary>
  /// Only names, types, column names, lengths, precisions and scales are compared, so a change only
  /// in provider sql-type details does not cause regeneration; the || stops at the first entity
  /// that differs.
  /// </summary>
  private static bool HasFileDifference(List<ArDescript> arDescripts, string path)
  {
    var xDoc = XDocument.Load(Path.Combine(path, HBM_NAME));

    return
      HasTableDifference(arDescripts, xDoc, "ArPrjValueAdd", "R") ||
      HasTableDifference(arDescripts, xDoc, "ArRcValueAdd", "R") ||
      HasTableDifference(arDescripts, xDoc, "ArCitizenValueAdd", "C") ||
      HasTableDifference(arDescripts, xDoc, "ArRubricValueAdd", "T") ||
      HasTableDifference(arDescripts, xDoc, "ArOrganizValueAdd", "O")
      ;
  }

  private static List<ArDescript> GetData(string connectionString, HbmProviderType providerType)
  {
    var arDescripts = new List<ArDescript>();
    Type dbFactoryType;
    switch (providerType)
    {
      case HbmProviderType.SqlServer:
        // Loads the factory type by assembly-qualified name and reads its static Instance field,
        // so the provider assembly only has to be present at run time.
        dbFactoryType = Type.GetType("Microsoft.Data.SqlClient.SqlClientFactory, Microsoft.Data.SqlClient");
        break;
      case HbmProviderType.Npgsql:
        dbFactoryType = Type.GetType("Npgsql.NpgsqlFactory, Npgsql");
        break;
      case HbmProviderType.OracleManaged:
        dbFactoryType = Type.GetType("Oracle.ManagedDataAccess.Client.OracleClientFactory, Oracle.ManagedDataAccess");
        break;
      // Any other provider value throws before a connection is made.
      default: throw new System.InvalidOperationException($"{providerType} is not supported.");
    }

    var fieldInfo = dbFactoryType.GetField("Instance");
    var dbFactory = (DbProviderFactory)fieldInfo.GetValue(null);
    using (var cnn = dbFactory.CreateConnection())
    {
      cnn.ConnectionString = connectionString;
      using (var command = cnn.CreateCommand())
      {
        // Only max_len, ar_precision and gql_api_name are checked for NULL; the other columns are
        // read with GetString.
        command.CommandText = "SELECT api_name, ui_name, ar_type, owner, max_len, ar_precision, gql_api_name, status FROM ar_descript";
        cnn.Open();
        using (var reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            arDescripts.Add(new ArDescript
            {
              ApiName = reader.GetString(0),
              UiName = reader.GetString(1),
              ArType = reader.GetString(2),
              Owner = reader.GetString(3),
              MaxLen = reader.GetValue(4) == System.DBNull.Value
                ? null
                : System.Convert.ToInt64(reader.GetValue(4)),
              ArPrecision = reader.GetValue(5) == System.DBNull.Value
                ? null
                : System.Convert.ToInt64(reader.GetValue(5)),
              GqlApiName = reader.GetValue(6) == System.DBNull.Value
                ? null
                : reader.GetString(6),
              Status = reader.GetString(7)
            });
          }

          // Returning inside the using blocks disposes the reader, the command and the connection.
          return arDescripts;
        }
      }
    }
  }

  public static void Generate(string path, string connectionString, HbmProviderType providerType)
  {
    var assemblyName = "Briraria.Delo.Platform.Storage.Model";
    var schema = "dbo";
    var contextClassName = @"ArValuesContext";
    var arDescripts = GetData(connectionString, providerType);
    // Removes rows whose status has two characters ending in D, such as "CD"; a status such as
    // "RA" is kept.
    arDescripts = arDescripts.Where(p => !(p.Status.Length == 2 && p.Status.EndsWith('D'))).ToList();

    var tmpFilePath = Path.Combine(path, TMP_HBM_NAME);
    var filePath = Path.Combine(path, HBM_NAME);

    if (File.Exists(tmpFilePath))
    {
      File.Delete(tmpFilePath);
    }

    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
    {
      Directory.CreateDirectory(Path.GetDirectoryName(filePath));
    }

    // The comparison runs only when a mapping exists; without one, the files are always generated.
    if (File.Exists(filePath))
    {
      if (!HasFileDifference(arDescripts, path))
      {
        return;
      }
    }

    // The resources are replaced before the mapping is written, so they are already updated if
    // writing the mapping fails.
    GenerateResources(arDescripts, path);

    var settings = new XmlWriterSettings
    {
      Indent = true
    };

    using (var writer = XmlWriter.Create(tmpFilePath, settings))
    {
      // The root uses the namespace that HasTableDifference uses to find property elements.
      writer.WriteStartElement(null, "hibernate-mapping", "urn:briraria-platform-mapping-2.2");
      writer.WriteAttributeString(null, "schema", null, schema);
      writer.WriteAttributeString(null, "assembly", null, assemblyName + ".ArValuesAdd");
      writer.WriteAttributeString(null, "namespace", null, assemblyName + ".ArValuesAdd");
      writer.WriteAttributeString(null, "id", null, System.Guid.NewGuid().ToString());
      writer.WriteAttributeString(null, "context", null, contextClassName);
      writer.WriteAttributeString(null, "resources", null, assemblyName + ".ArValuesAdd.Properties.ResourcesArValuesAdd");

      WriteExtensionSubclass(arDescripts, writer, "ArPrjValue", "R");
      WriteExtensionSubclass(arDescripts, writer, "ArRcValue", "R");
      WriteExtensionSubclass(arDescripts, writer, "ArCitizenValue", "C");
      WriteExtensionSubclass(arDescripts, writer, "ArRubricValue", "T");
      WriteExtensionSubclass(arDescripts, writer, "ArOrganizValue", "O");

      writer.WriteEndElement();
      writer.Flush();
    }

    // The tmp file replaces the mapping only after the writer has been disposed and the file is
    // complete.
    if (File.Exists(filePath))
    {
      File.Delete(filePath);
    }

    File.Move(tmpFilePath, filePath);
  }

  public static void Generate(IConfiguration configuration)
  {
    // Reads the path, the "Default" connection string and the provider from configuration.
    Generate(configuration.GetDynamicMetadataPath(), configuration.GetConnectionString("Default"), configuration.GetDbProvider());
  }
}
