// Stand-in for the host platform's mutation nodes (Briraria.Platform.Storage.Middleware): the
// targets of an API change that the host did not find in the database. The host records them in
// the context before the pipeline runs; the module only reads them.
namespace Briraria.Platform.Storage.Middleware;

public enum MutationActionType
{
    Add,
    Update,
    Delete,
}

public record MutationEntityData(Type EntityType, object[] KeyValues);

public record ActionMutationNode(MutationActionType ActionType, MutationEntityData EntityData);

public static class MutationNodeExtensions
{
    private const string NotExistedKey = "Briraria.Platform:NotExistedEntities";

    public static IReadOnlyList<ActionMutationNode> GetNotExistedEntities(this MutationContext context)
        => context.UserData.TryGetValue(NotExistedKey, out var value) ? (IReadOnlyList<ActionMutationNode>)value : [];

    public static void AddNotExistedEntity(this MutationContext context, ActionMutationNode node)
    {
        if (!context.UserData.TryGetValue(NotExistedKey, out var value))
            context.UserData[NotExistedKey] = value = new List<ActionMutationNode>();
        ((List<ActionMutationNode>)value).Add(node);
    }
}
