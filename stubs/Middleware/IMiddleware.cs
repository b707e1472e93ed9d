// Stand-in for the host platform's middleware contract (Briraria.Platform.Middleware): one step of
// a pipeline, which calls next to run the rest of it.
namespace Briraria.Platform.Middleware;

public delegate Task Delegate<in T>(T context);

public interface IMiddleware<T>
{
    Task InvokeAsync(T context, Delegate<T> next);
}
