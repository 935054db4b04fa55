/*
 * Holds a static, replaceable list of event subscription types and turns it into subscription
 * items, one per type, with only EventType set.
 */
using Noah.Cloud.App.Public.Model.Events;
using NoahDataObjects;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    class EventTypeListGenerator
    {
        /// <summary>
        /// Three types by default. The setter replaces the whole array, and GenerateDefaultItems
        /// reads whichever array is current when it is called.
        /// </summary>
        static EventSubscriptionType[] _defaultEventTypes = new EventSubscriptionType[3] { EventSubscriptionType.ServerChanges, EventSubscriptionType.DataExchangeActionStored, EventSubscriptionType.DataExchangeActionStoredInSession };

        /// <summary>
        /// One item per default event type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static EventSubscriptionItem[] GenerateDefaultItems()
        {
            return DefaultEventTypes.Select(t => new EventSubscriptionItem { EventType = t }).ToArray();
        }

        public static EventSubscriptionType[] DefaultEventTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _defaultEventTypes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The value is stored without a null check, so after a null set, the Select in
                // GenerateDefaultItems throws ArgumentNullException.
                _defaultEventTypes = value;
            }
        }
    }
}
