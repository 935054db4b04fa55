// Stand-in for the cloud tools service's models: complete user accounts and external client events.
using System;
using System.Collections.Generic;
using Noah.Cloud.App.Public.Model;

namespace Noah.Cloud.App.Tools.Public.Model
{
    public partial class CompleteUserAccount
    {
        public Guid Guid { get; set; }
        public int LegacyId { get; set; }
        public string Initials { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public NoahRoleId RoleId { get; set; }
    }

    public partial class CreateUserAccountRequest
    {
        public int LegacyId { get; set; }
        public string Initials { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public NoahRoleId RoleId { get; set; }
    }

    public partial class ExternalNoahClientEventRequest
    {
        public int InboxId { get; set; }
        public int PatientId { get; set; }
        public List<int> ActionIds { get; set; } = new List<int>();
        public string Data { get; set; }
    }
}
