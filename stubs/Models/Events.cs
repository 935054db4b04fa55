// Stand-in for the cloud service's event subscription models.
using System;
using System.Collections.Generic;
using Noah.Cloud.Common.Public.Model;

namespace Noah.Cloud.App.Public.Model.Events
{
    public enum EventSubscriptionType { ServerChanges, DataExchangeActionStored, DataExchangeActionStoredInSession }

    public partial class EventSubscriptionItem
    {
        public EventSubscriptionType EventType { get; set; }
    }

    public partial class EventSubscription
    {
        public EntityGuid Guid { get; set; }
        public string DisplayName { get; set; }
        public string CallbackUrl { get; set; }
        public string AuthenticationValue { get; set; }
        public List<NamedEntity> IncludedEventTypes { get; set; } = new List<NamedEntity>();
        public List<NamedEntity> ExcludedEventTypes { get; set; } = new List<NamedEntity>();
    }

    public partial class CreateEventSubscriptionRequest
    {
        public string DisplayName { get; set; }
        public string CallbackUrl { get; set; }
        public string AuthenticationValue { get; set; }
        public List<NamedEntity> IncludedEventTypes { get; set; } = new List<NamedEntity>();
        public List<NamedEntity> ExcludedEventTypes { get; set; } = new List<NamedEntity>();
    }

    public partial class UpdateEventSubscriptionRequest
    {
        public string DisplayName { get; set; }
        public string CallbackUrl { get; set; }
        public string AuthenticationValue { get; set; }
        public List<NamedEntity> IncludedEventTypes { get; set; } = new List<NamedEntity>();
        public List<NamedEntity> ExcludedEventTypes { get; set; } = new List<NamedEntity>();
    }
}
