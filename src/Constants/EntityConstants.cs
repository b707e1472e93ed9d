/*
 * Holds string keys whose values match their constant names, each joining an entity name and one
 * of its fields with an underscore.
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    public class EntityConstants
    {
        public const string PrjRefSend_OrderNum = "PrjRefSend_OrderNum";
        public const string PrjRefRubric_OrderNum = "PrjRefRubric_OrderNum";
        public const string RefLink_OrderNum = "RefLink_OrderNum";
        public const string RefFile_OrderNum = "RefFile_OrderNum";
        public const string PrjExec_OrderNum = "PrjExec_OrderNum";
        public const string UserList_Weight = "UserList_Weight";
    }
}
