/*
 * Checks the generator that writes an hbm.xml mapping and a resx resource file for extra fields
 * described by ar_descript rows. It seeds three field descriptions and runs the generator twice
 * into a temporary folder. The mapping is compared before and after the second run, so an
 * unchanged set of descriptions must leave the file unchanged.
 */
using System.Xml.Linq;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Metadata;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class MetadataTests(Database database)
{
    [Fact]
    public async Task ExtraFieldsBecomeMappingAndResourcesOnlyWhenTheyChange()
    {
        await database.SeedAsync(db =>
        {
            // Owner R fields are expected under ArRcValueAdd and owner C fields under
            // ArCitizenValueAdd. The field with status RD is expected nowhere. API names such as
            // CONTRACT_NO become property names such as ContractNo.
            Database.Add<IArDescript>(db, p => { p.IsnArDescript = 61; p.ApiName = "CONTRACT_NO"; p.UiName = "Contract"; p.ArType = "text"; p.Owner = "R"; p.MaxLen = 40; p.Status = "R"; });
            Database.Add<IArDescript>(db, p => { p.IsnArDescript = 62; p.ApiName = "AMOUNT"; p.UiName = "Amount"; p.ArType = "decimal"; p.Owner = "R"; p.MaxLen = 15; p.ArPrecision = 2; p.Status = "RD"; });
            Database.Add<IArDescript>(db, p => { p.IsnArDescript = 63; p.ApiName = "NICK"; p.UiName = "Nick"; p.ArType = "text"; p.Owner = "C"; p.MaxLen = 20; p.Status = "C"; });
        });
        var path = Directory.CreateTempSubdirectory().FullName;
        var connectionString = Database.Configuration.GetConnectionString("Default");

        ArValueXmlMetadataGenerationHelper.Generate(path, connectionString, HbmProviderType.Npgsql);
        var mapping = File.ReadAllText(Path.Combine(path, "ArValuesAdd.hbm.xml"));
        // The second run works over unchanged descriptions, and its mapping must match the first
        // output exactly.
        ArValueXmlMetadataGenerationHelper.Generate(path, connectionString, HbmProviderType.Npgsql);

        // Maps each subclass element's name attribute to the names of its property children,
        // ignoring any other child elements.
        var subclasses = XDocument.Parse(mapping).Root!.Elements().ToDictionary(
            p => p.Attribute("name")!.Value,
            p => p.Elements().Where(e => e.Name.LocalName == "property").Select(e => e.Attribute("name")!.Value).ToList());
        Assert.Equal(["ContractNo"], subclasses["ArRcValueAdd"]);
        Assert.Equal(["Nick"], subclasses["ArCitizenValueAdd"]);
        // The organization subclass is written even when it has no fields.
        Assert.Empty(subclasses["ArOrganizValueAdd"]);
        Assert.Equal(mapping, File.ReadAllText(Path.Combine(path, "ArValuesAdd.hbm.xml")));
        // The resource file carries a name entry for each generated property, such as
        // ArRcValue_ContractNo_name.
        Assert.Contains("ArRcValue_ContractNo_name", File.ReadAllText(Path.Combine(path, "ResourcesArValuesAdd.resx")));
    }
}
