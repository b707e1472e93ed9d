/*
 * Narrows queries over project task types to rows the current user may read. Each supported source
 * is inner-joined with PrjRcReadViews rows whose IsnLclassif equals UserId, matched on the project
 * Isn. Only tasks with such a read-view row remain. Four of the types must also have KindObj 7.
 * The restriction is applied inside paging through ModifyQueryInsidePaging.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class PrjTaskQueryRightsChecker : BaseQueryRightsChecker
{
    /// <summary>
    /// These are the types handled by the switch below. Any other source type falls to the default
    /// branch and throws.
    /// </summary>
    public static readonly HashSet<Type> SupportedTypes = new()
    {
        typeof(IPrjPrepTask), 
        typeof(IPrjSignTask),
        typeof(IPrjEndorseTask),
        typeof(IProcessTask),
        typeof(IProcessTaskCompetitor)
    };

    public PrjTaskQueryRightsChecker(IServiceProvider serviceProvider, User user) : base(serviceProvider, user)
    {
    }

    protected override bool SkipCheckRightsForMutation => true;

    protected override void AddRightsCheckInner<T>(QueryContext<T> context)
    {
        // A query linked to IProcessTask returns before the switch, leaving Source unchanged.
        if (context.IsLinked<IProcessTask>()) 
        {
            return;
        } 
        
        switch (context.Source)
        {
            case IQueryable<IPrjPrepTask> task:
                // The join acts as a filter and projects back to the task. A task is kept only if
                // a read-view row has IsnPrj equal to its IsnObj. Several matching view rows would
                // yield the task more than once.
                context.Source = task
                    .ModifyQueryInsidePaging(
                        task => task
                            .Where(p => p.KindObj == 7)
                            .Join(DataContext.PrjRcReadViews.Where(p => p.IsnLclassif == UserId), prj => prj.IsnObj, v => v.IsnPrj, (prj, v) => prj)
                    ) as IQueryable<T>;
                break;
            case IQueryable<IPrjSignTask> task:
                context.Source = task
                    .ModifyQueryInsidePaging(
                        task => task
                            .Where(p => p.KindObj == 7)
                            .Join(DataContext.PrjRcReadViews.Where(p => p.IsnLclassif == UserId), prj => prj.IsnObj, v => v.IsnPrj, (prj, v) => prj)
                    ) as IQueryable<T>;
                break;
            case IQueryable<IPrjEndorseTask> task:
                context.Source = task
                    .ModifyQueryInsidePaging(
                        task => task
                            .Where(p => p.KindObj == 7)
                            .Join(DataContext.PrjRcReadViews.Where(p => p.IsnLclassif == UserId), prj => prj.IsnObj, v => v.IsnPrj, (prj, v) => prj)
                    ) as IQueryable<T>;
                break;
            case IQueryable<IProcessTask> task:
                context.Source = task
                    .ModifyQueryInsidePaging(
                        task => task
                            .Where(p => p.KindObj == 7)
                            .Join(DataContext.PrjRcReadViews.Where(p => p.IsnLclassif == UserId), prj => prj.IsnObj, v => v.IsnPrj, (prj, v) => prj)
                    ) as IQueryable<T>;
                break;
            case IQueryable<IProcessTaskCompetitor> task:
                // Unlike the other cases there is no KindObj filter here, and the project key is
                // taken through the ProcessTask navigation's IsnObj.
                context.Source = task
                    .ModifyQueryInsidePaging(
                        task => task
                            .Join(DataContext.PrjRcReadViews.Where(p => p.IsnLclassif == UserId), prj => prj.ProcessTask.IsnObj, v => v.IsnPrj, (prj, v) => prj)
                    ) as IQueryable<T>;
                break;
            default:
                // Reached for any source type not matched above; the exception built by the base
                // class is thrown.
                throw WrongTypeException<T>(nameof(AddRightsCheckInner));
        }
    }
}
