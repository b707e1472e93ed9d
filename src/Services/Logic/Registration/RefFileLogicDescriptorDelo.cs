/*
 * Links attached file records to the entities that own them and builds the access check for a
 * given file record. One static table, keyed by owner interface, holds a key property name, a file
 * type number, the key property of the governing owner and a function giving a per-object number.
 * For two types it also holds an async step that loads that governing owner. A second table maps
 * file type names to numbers. CreateSecurityServiceAsync loads the owner from a file record,
 * climbs to the entity whose security applies and returns that entity's security service.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration;
internal class RefFileLogicDescriptorDelo : IRefFileLogicDescriptor
{
    /// <summary>
    /// Projects and visa signs use the literal file types 4 and 5, the values _map gives RefFilePrj
    /// and RefFileVisaSign. For documents the per-object number is KindDoc, and a null KindDoc
    /// gives 0.
    /// </summary>
    private static readonly Dictionary<Type, RefFilePolymorphicCorrectorInfo> _info = new()
    {
        {
            typeof(IPrjRc),
            new RefFilePolymorphicCorrectorInfo(
                "IsnPrj",
                4,
                "IsnPrj",
                obj => 7,
                null)
        },
        {
            typeof(IPrjVisaSign),
            new RefFilePolymorphicCorrectorInfo(
                "IsnPrjVisaSign",
                5,
                "IsnPrj",
                obj => 7,
                async (dch, e, ct) =>
                {
                    // For a visa sign the governing entity is its project, loaded through the
                    // PrjRc reference. This is why the third argument is "IsnPrj", the key
                    // property named in the IPrjRc entry.
                    return await dch.GetEntityFromReferenceAsync<IPrjVisaSign, IPrjRc>(
                        (IPrjVisaSign)e,
                        p => p.PrjRc,
                        ct);
                })
        },
        {
            typeof(IDocRc),
            new RefFilePolymorphicCorrectorInfo(
                "IsnDoc",
                RefFileType.RefFileDoc,
                "IsnDoc",
                obj => ((IDocRc)obj).KindDoc ?? default,
                null)
        },
        {
            typeof(IResolution),
            new RefFilePolymorphicCorrectorInfo(
                "IsnResolution",
                RefFileType.RefFileResolution,
                "IsnResolution",
                obj => 4,
                null)
        },
        {
            typeof(IReply),
            new RefFilePolymorphicCorrectorInfo(
                "IsnReply",
                RefFileType.RefFileReply,
                "IsnResolution",
                obj => 4,
                async (dch, e, ct) =>
                {
                    // For a reply the governing entity is its resolution, loaded through the
                    // Resolution reference, matching the "IsnResolution" key named in the
                    // IResolution entry.
                    return await dch.GetEntityFromReferenceAsync<IReply, IResolution>(
                        (IReply)e,
                        p => p.Resolution,
                        ct);
                })
        },
        {
            typeof(ITempRc),
            new RefFilePolymorphicCorrectorInfo(
                "IsnTempRc",
                RefFileType.RefFileTempRc,
                "IsnTempRc",
                obj => 701,
                null)
        },
        {
            typeof(IUserAudit),
            new RefFilePolymorphicCorrectorInfo(
                "IsnEvent",
                RefFileType.RefFileUserAudit,
                "IsnEvent",
                obj => 587,
                null)
        },
        {
            typeof(IBufMessage),
            new RefFilePolymorphicCorrectorInfo(
                "IsnMessage",
                RefFileType.RefFileBufMessage,
                "IsnMessage",
                obj => 702,
                null)
        },
    };

    /// <summary>
    /// Lookups use the default string comparer, so names must match exactly, including case.
    /// </summary>
    private static readonly Dictionary<string, long> _map = new()
    {
        {"RefFileDoc",              RefFileType.RefFileDoc               },
        {"RefFileResolution",       RefFileType.RefFileResolution        },
        {"RefFileReply",            RefFileType.RefFileReply             },
        {"RefFilePrj",              4                                          },
        {"RefFileVisaSign",         5                                          },
        {"RefFilePrjVersion",       6                                          },
        {"RefFileTempRc",           RefFileType.RefFileTempRc            },
        {"RefFileUserAudit",        RefFileType.RefFileUserAudit         },
        {"RefFileBufMessage",       RefFileType.RefFileBufMessage        },
        {"RefFileVisaSignVersion",  10                                         },
    };
    /// <summary>
    /// Both properties return the shared static dictionaries, so a change made through either one
    /// is seen by every instance.
    /// </summary>
    public Dictionary<Type, RefFilePolymorphicCorrectorInfo> Info => _info;

    public Dictionary<string, long> Map => _map;

    /// <summary>
    /// Each case loads the owner by refFile.IsnObject first and then follows references from it.
    /// The awaits therefore run in ownership order, from file owner up to the entity whose security
    /// is used.
    /// </summary>
    public async Task<RefFileSecurityServiceBase> CreateSecurityServiceAsync(DataContextHelperService dataContextHelper, IRefFile refFile, CancellationToken cancellationToken = default)
    {
        RefFileSecurityServiceBase security = null;
        switch (refFile.RefFileType)
        {
            case RefFileType.RefFileDoc:
                {
                    var resolution = await dataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(
                        refFile.IsnObject,
                        cancellationToken);
                    security = dataContextHelper.DocRcSecurity(resolution);
                }
                break;
            // Project files and project version files are both checked against the project itself.
            case RefFileType.RefFilePrj:
            case RefFileType.RefFilePrjVersion:
                {
                    var resolution = await dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(
                        refFile.IsnObject,
                        cancellationToken);
                    security = dataContextHelper.PrjRcSecurity(resolution);
                }
                break;
            case RefFileType.RefFileVisaSign:
            case RefFileType.RefFileVisaSignVersion:
                {
                    var sign = await dataContextHelper.GetEntityByPrimaryKeyAsync<IPrjVisaSign>(
                        refFile.IsnObject,
                        cancellationToken);
                    // Visa sign files, versions included, get the security of the project the sign
                    // belongs to, not a security of their own.
                    var prj = await dataContextHelper.GetEntityFromReferenceAsync<IPrjVisaSign, IPrjRc>(sign, p => p.PrjRc, cancellationToken);
                    security = dataContextHelper.PrjRcSecurity(prj);
                }
                break;
            case RefFileType.RefFileTempRc:
                {
                    var tempRc = await dataContextHelper.GetEntityByPrimaryKeyAsync<ITempRc>(
                        refFile.IsnObject,
                        cancellationToken);
                    security = dataContextHelper.TempRcSecurity(tempRc);
                }
                break;
            case RefFileType.RefFileBufMessage:
                {
                    var bufMessage = await dataContextHelper.GetEntityByPrimaryKeyAsync<IBufMessage>(
                        refFile.IsnObject,
                        cancellationToken);
                    // Message files are governed by the folder that holds the message.
                    var bufFolder = await dataContextHelper.GetEntityFromReferenceAsync<IBufMessage, IBufFolder>(bufMessage, p => p.BufFolder, cancellationToken);
                    security = dataContextHelper.BufFolderSecurity(bufFolder);
                }
                break;
            case RefFileType.RefFileUserAudit:
                {
                    var userAudit = await dataContextHelper.GetEntityByPrimaryKeyAsync<IUserAudit>(
                        refFile.IsnObject,
                        cancellationToken);
                    security = dataContextHelper.UserAuditSecurity(userAudit);
                }
                break;
            case RefFileType.RefFileResolution:
                {
                    var resolution = await dataContextHelper.GetEntityByPrimaryKeyAsync<IResolution>(
                        refFile.IsnObject,
                        cancellationToken);
                    var doc = await dataContextHelper.GetEntityFromReferenceAsync<IResolution, IDocRc>(resolution, p => p.DocRc, cancellationToken);
                    // Resolution security needs both the resolution and its document, so the
                    // document is loaded through DocRc first.
                    security = dataContextHelper.ResolutionSecurity(resolution, doc);
                }
                break;
            case RefFileType.RefFileReply:
                {
                    var reply = await dataContextHelper.GetEntityByPrimaryKeyAsync<IReply>(
                        refFile.IsnObject,
                        cancellationToken);
                    // A reply file climbs from reply to resolution to document. It ends with the
                    // same security as a file attached directly to that resolution.
                    var resolution = await dataContextHelper.GetEntityFromReferenceAsync<IReply, IResolution>(reply, p => p.Resolution, cancellationToken);
                    var doc = await dataContextHelper.GetEntityFromReferenceAsync<IResolution, IDocRc>(resolution, p => p.DocRc, cancellationToken);
                    security = dataContextHelper.ResolutionSecurity(resolution, doc);
                }
                break;
        }

        // Stays null when refFile.RefFileType matches no case, for example RefFileUserAudit is
        // handled but any type not listed above is not.
        return security;
    }
}
