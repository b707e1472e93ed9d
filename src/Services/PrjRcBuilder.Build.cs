using System.Text.RegularExpressions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// Builds a new project (BUILD_PRJRC): its state for one build and its start. The project is
/// created unsaved in the data context; the caller saves it.
/// </summary>
public partial class PrjRcBuilder(
    IDataContext dataContext,
    DataContextHelperService dataContextHelperService,
    DocgroupCachingService docgroupCachingService,
    PrjRcRepository prjRcRepository)
{
    /// <summary>
    /// The marker in a resolution's note that precedes the clause id copied into the project's
    /// extra field BrirariaItemClauseid.
    /// </summary>
    private const string _clauseId = "ClauseId:";

    /// <summary>
    /// The marker in a resolution's note that precedes the process id copied into the project's
    /// extra field BrirariaProcUuid.
    /// </summary>
    private const string _processUUID = "ProcessUUID:";

    /// <summary>The clause marker with its value (up to a blank or ';').</summary>
    private static readonly Regex CLAUSE_ID_MATCH = new(Regex.Escape(_clauseId) + @"[^\s;]+", RegexOptions.Compiled);

    /// <summary>The process marker with its value (up to a blank or ';').</summary>
    private static readonly Regex PROCESS_UUID_MATCH = new(Regex.Escape(_processUUID) + @"[^\s;]+", RegexOptions.Compiled);

    private readonly IDataContext _dataContext = dataContext;
    private readonly DataContextHelperService _dataContextHelperService = dataContextHelperService;
    private readonly DocgroupCachingService _docgroupCachingService = docgroupCachingService;
    private readonly PrjRcRepository _prjRcRepository = prjRcRepository;
    private UserRightsHelperService _userRightsHelperService;
    private User _user;
    private BuildPrjRcArgs _regParams;
    private MiddlewareContextBase context;
    private IPrjRc prjRc;
    private PrjRcHelperService _prjRcHelperService;

    /// <summary>
    /// Creates a project of the docgroup of the arguments, dated by their date: the first and
    /// current version of a new batch, on endorsement. With a linked card (IsnLinkDoc), it is
    /// filled from the card (and the resolution, IsnResolution) by the copy template CopyShablon
    /// (<see cref="ExecuteAsync"/>). The docgroup must exist and be a node of projects' kind.
    /// </summary>
    public async Task<IPrjRc> BuildPrjRcAsync(BuildPrjRcArgs regParams, MiddlewareContextBase context)
    {
        _regParams = regParams;
        this.context = context;
        _user = context.GetDeloContext().User;
        _dataContextHelperService.Init(context);

        var docgroup = await _docgroupCachingService.GetDocgroupAsync(_regParams.DueDocgroup, context.CancellationToken);
        if (docgroup == null)
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND", Resources.DocgroupCl_name);
        }
        if (docgroup.DocgroupCl.IsNode != 1L)
        {
            throw new InvalidOperationException(SystemErrors.DOCGROUP_NOT_NODE);
        }

        prjRc = (IPrjRc)_dataContext.Create(typeof(IPrjRc));
        prjRc.DueDocgroup = _regParams.DueDocgroup;
        prjRc.PrjDate = _regParams.DocDate.Date;
        prjRc.IsnPrjStage = 1; //Документ на согласовании
        prjRc.PrjStage = 1; //Документ на согласовании
        prjRc.CurrentFlag = 1; //Актуальная версия документа
        prjRc.PrjVersion = 1;
        prjRc.OrderNum = 0;
        _prjRcHelperService = _dataContextHelperService.PrjRcHelper(prjRc);

        if (_regParams.IsnLinkDoc > 0)
        {
            await ExecuteAsync();
        }

        return prjRc;
    }
}
