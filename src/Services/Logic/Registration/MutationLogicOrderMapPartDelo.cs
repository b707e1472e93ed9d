/*
 * Gives each tracked entity entry a number that places it within a save batch. A static table
 * assigns each listed entity interface a base value, grouped in bands: classifiers and lists below
 * zero, projects 10–80, documents 100–250, then links, dossiers, files, users and notifications.
 * EntitiesOrder exposes this table. GetOrder adjusts a value passed in for one entry. It lowers
 * link entries by their state, and for hierarchical classifier entries it adds one for each
 * ancestor that is also in the same batch, walking parent references or parent keys through the
 * other entries.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Registration;
internal class MutationLogicOrderMapPartDelo : MutationLogicOrderMapPartBase
{
    /// <summary>
    /// Only the key set of ClassifGetParentMap is read here. It decides which main interfaces
    /// GetOrder treats as parent/child trees.
    /// </summary>
    private readonly AspectLogicTypesMap _aspectLogicTypesMap;

    public MutationLogicOrderMapPartDelo(AspectLogicTypesMap aspectLogicTypesMap)
    {
        _aspectLogicTypesMap = aspectLogicTypesMap;
    }

    /// <summary>
    /// Returns the shared static table, so every instance reports the same per-type values.
    /// </summary>
    public override IReadOnlyDictionary<Type, long> EntitiesOrder => _entitiesOrder;

    /// <summary>
    /// Returns the order passed in, adjusted for this entry. The recursion only changes the entry
    /// and the order, and keeps db and entries as they are. Because parents are looked up in
    /// entries, the same entity can get different results in different batches.
    /// </summary>
    public override long GetOrder(EntityEntry entry, long order, IDbContext db, IEnumerable<EntityEntry> entries)
    {
        var entity = (IKeyedEntity)entry.Entity;
        Type mainInterface;
        mainInterface = entity.GetDataContextMainInterface();
        // Link entries are lowered by state. If order arrives as 400, a modified link gets 399 and
        // a deleted one 398, while other states keep 400. This rule also applies when a link is
        // reached as a parent during the recursion.
        if (entry.Entity is IRefLink)
        {
            if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Modified)
            {
                order--;
            }
            else if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Deleted)
            {
                order -= 2;
            }
        }

        if (_aspectLogicTypesMap.ClassifGetParentMap.ContainsKey(mainInterface))
        {
            // Falls back to the value of IsnHighNode before the change. A node whose parent key
            // was just cleared therefore still looks for its former parent in the batch.
            long? isnHighNode = (long?)entity["IsnHighNode"] ?? (entry.OriginalValues["IsnHighNode"] == null ? null : Convert.ToInt64(entry.OriginalValues["IsnHighNode"]));
            if (entity["ParentNode"] == null && isnHighNode == null)
            {
                return order;
            }

            // A parent matches either as the very object held in ParentNode, or as an entry with
            // the same main interface whose IsnNode equals the parent key. The first match in
            // entries wins.
            var parent = entries.FirstOrDefault(p => p.Entity == entity["ParentNode"] || (p.Entity.GetDataContextMainInterface() == mainInterface && (long?)((IKeyedEntity)p.Entity)["IsnNode"] == isnHighNode));
            if (parent != null)
            {
                // Each ancestor found in the batch adds one. For a child whose parent and
                // grandparent are both present, a call with 5 recurses to the parent with 6 and to
                // the grandparent with 7, which has no parent and returns 7.
                return GetOrder(parent, order + 1, db, entries);
            }

            return order;
        }

        return order;
    }

    /// <summary>
    /// Types are matched exactly by interface. Reminder (360) and dossier (401) sit on either side
    /// of IRefLink (400), so its state-lowered values 399 and 398 stay above the resolution group.
    /// </summary>
    private static readonly Dictionary<Type, long> _entitiesOrder = new()
    {
        {typeof(IDepartment),           -100 },
        {typeof(IOrganizCl),            -99  },
        {typeof(ICitstatusCl),          -98  },
        {typeof(IDocgroupCl),           -97  },
        {typeof(IRegionCl),             -96  },
        {typeof(IRubricCl),             -95  },
        {typeof(IContact),              -94  },
        {typeof(ICitizen),              -93  },
        {typeof(IAddress),              -92  },
        {typeof(IUserLists),            -80  },
        {typeof(IListItems),            -79  },
        {typeof(ICbPrintInfo),          -78  },

        {typeof(IPrjRc),                10   },
        {typeof(IPrjExec),              20   },
        {typeof(IPrjVisaSign),          30   },
        {typeof(IPrjRefSend),           40   },
        {typeof(IPrjRefRubric),         50   },
        {typeof(IPrjForum),             60   },
        {typeof(IPrjReturn),            70   },
        {typeof(IArPrjValue),           80   },

        {typeof(IDocRc),                100  },
        {typeof(IAcquaintance),         110  },
        {typeof(IArRcValue),            120  },
        {typeof(IDocExe),               130  },
        {typeof(IDocFolderItem),        140  },
        {typeof(IDocSign),              150  },
        {typeof(IDocWho),               160  },
        {typeof(IForward),              170  },
        {typeof(IJournal),              180  },
        {typeof(IRefAccessCard),        190  },
        {typeof(IRefCorresp),           200  },
        {typeof(IRefLetter),            210  },
        {typeof(IRefRubric),            220  },
        {typeof(IRefSend),              230  },
        {typeof(IRefSoisp),             240  },
        {typeof(IRefVisa),              250  },

        {typeof(IResolution),           300  },
        {typeof(IRepeatRes),            330  },
        {typeof(IReply),                350  },
        {typeof(IReminder),             360  },

        {typeof(IRefLink),              400  }, //link

        {typeof(IDossier),              401  },
        {typeof(IDosJournal),           402  },
        {typeof(IDosRubric),            403  },
        {typeof(IDosAcl),               404  },
        {typeof(IDosFolderItem),        405  },
        {typeof(IDosDoc),               410  },
        {typeof(IDosPrj),               411  },

        {typeof(IBufMessage),           420  },
        {typeof(IBufMessageFields),     421  },

        {typeof(ITempRc),               450  },

        {typeof(IRefFile),              500  },
        {typeof(IRefFileEds),           510  },
        {typeof(IRefFileAccess),        520  },

        {typeof(ISrchRequest),          600  },
        {typeof(ISrchReqDesc),          610  },

        {typeof(IUserCl),               700  },
        {typeof(IUserAudit),            705  },
        {typeof(IUserAuthExternalId),   710  },
        {typeof(IUserCabinet),          715  },
        {typeof(IUserCardDocgroup),     720  },
        {typeof(IUserCertProfile),      725  },
        {typeof(IUserCertificate),      730  },
        {typeof(IUserDocgroupAccess),   735  },
        {typeof(IUserEditOrgType),      740  },
        {typeof(IUserFilesecur),        745  },
        {typeof(IUserHistory),          750  },
        {typeof(IUserOrganiz),          755  },
        {typeof(IUserParms),            760  },
        {typeof(IUserRequest),          765  },
        {typeof(IUserRightDocgroup),    770  },
        {typeof(IUserTech),             775  },
        {typeof(IUserView),             780  },
        {typeof(IUserCard),             785  },

        {typeof(IUserDep),              790  },
        {typeof(IUserSecur),            795  },
        {typeof(INtfyUserEmail),        800  },
        {typeof(ISttextControl),        805  },

        {typeof(INtfyEvent),            850  },
        {typeof(INtfySubscription),     855  },
        {typeof(INtfyPeriodicity),      860  },
    };
}
