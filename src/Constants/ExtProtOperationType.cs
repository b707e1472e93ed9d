/*
 * Public enum of operation kinds with None at zero, then Query, View, Mutation, QueryBatch and
 * ViewBatch.
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    public enum ExtProtOperationType
    {
        None = 0,
        
        Query = 1,
        
        View = 2,
        
        Mutation = 3,
        
        QueryBatch = 4,
        
        ViewBatch = 5
    }
}
