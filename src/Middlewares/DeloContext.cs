/*
 * Holds per-request storage state: the current user, the GraphQL operation type, the protocol
 * operation kind, a mandatory-rule flag, caches for logic states, rights and entities, and a view
 * context naming the current card and cabinet. The main constructor fills the view context from
 * the user's home card, and the second constructor can then override it with a supplied view
 * context.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Extensions;
using GraphQLParser.AST;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class DeloContext
    {
        public const string DELO_CONTEXT = "DELO_CONTEXT";

        public User User { get; private set; }
        public OperationType? GqlOperationType { get; private set; }
        public ExtProtOperationType ExtProtOperationType { get; set; }
        public bool ValidateMandatoryRules { get; set; }

        /// <summary>
        /// The caller's dictionary is stored by reference and is used only as the backing store of
        /// VerifyRights.
        /// </summary>
        private readonly IDictionary<string, object> _userData;

        [System.Obsolete("Используйте платформенный GetVerifyRights, SetVerifyRights на IMiddlewareContext.")]
        public bool VerifyRights
        {
            // The value is read as a nullable bool under the platform key, so a missing entry
            // counts as true and rights are verified by default.
            get => _userData.GetValueOrDefault<string, bool?>("Briraria.Platform:VERIFY_RIGHTS") ?? true;
            set => _userData["Briraria.Platform:VERIFY_RIGHTS"] = value;
        }

        public Dictionary<(string FieldName, object Value), LogicState> LogicStateValues { get; set; }
        public Dictionary<(string RightCode, object Value), bool> RightsCache { get; set; }
        public Dictionary<string, IKeyedEntity> EntitiesCache { get; set; }

        public ViewContext ViewContext { get; init; }

        public DeloContext(
            User user,
            OperationType? gqlOperationType = null,
            ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
            bool validateMandatoryRules = true,
            IDictionary<string, object> userData = null)
        {
            User = user;
            GqlOperationType = gqlOperationType;
            ExtProtOperationType = extProtOperationType;
            ValidateMandatoryRules = validateMandatoryRules;

            // The view context must exist before SetHomeCard runs, because that method writes into
            // it.
            this.ViewContext = new ViewContext();
            SetHomeCard();

            LogicStateValues = new Dictionary<(string FieldName, object Value), LogicState>();
            RightsCache = new Dictionary<(string RightCode, object Value), bool>();
            EntitiesCache = new Dictionary<string, IKeyedEntity>();

            _userData = userData;
        }

        public DeloContext(
            User user,
            ViewContext viewContext,
            OperationType? gqlOperationType = null,
            ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
            bool validateMandatoryRules = true,
            IDictionary<string, object> userData = null)
            : this(user, gqlOperationType, extProtOperationType, validateMandatoryRules, userData)
        {
            // A supplied card replaces the home card only when its CurrentCardDue is non-empty,
            // and its cabinet is copied along with it. VcMode is copied in either case, with null
            // turned into an empty string.
            if (viewContext != null)
            {
                if (!string.IsNullOrEmpty(viewContext.CurrentCardDue))
                {
                    this.ViewContext.CurrentCardDue = viewContext.CurrentCardDue;
                    this.ViewContext.CurrentCabIsn = viewContext.CurrentCabIsn;
                }
                this.ViewContext.VcMode = viewContext.VcMode ?? string.Empty;
            }
        }

        /// <summary>
        /// A user without a home card gets card "0." and cabinet 0. A null user leaves the freshly
        /// created view context untouched.
        /// </summary>
        public void SetHomeCard()
        {
            if (User == null) return;

            if (User.HomeCard != null)
            {
                this.ViewContext.CurrentCardDue = this.User.HomeCard.Due;
                // A home card without a home cabinet yields cabinet 0.
                this.ViewContext.CurrentCabIsn = this.User.HomeCabinet != null ? this.User.HomeCabinet.IsnCabinet.Value : 0;
            }
            else
            {
                this.ViewContext.CurrentCardDue = "0.";
                this.ViewContext.CurrentCabIsn = 0;
            }
        }
    }
}
