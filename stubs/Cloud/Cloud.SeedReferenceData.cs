// Stand-in for the reference data a real cloud tenant already holds: manufacturers, data types, patient groups, a connected app, user roles and the signed-in user (a member of the first group).
using System;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Tools.Public.Model;

namespace Noah.Cloud.App.ApiClient
{
    internal static partial class Cloud
    {
        /// <summary>The account the API clients are signed in as (UserAccountsGetSelfAsync).</summary>
        internal static readonly Guid SignedInUserGuid = new Guid("5a1e0000-0000-4000-8000-000000000001");

        static partial void SeedReferenceData()
        {
            foreach (var (code, name) in new[] { (1, "Sample Acoustics"), (2, "Example Hearing Systems"), (3, "Demo Audiology Devices") })
                Manufacturers.Add(new Manufacturer { Guid = Guid.NewGuid(), ManufacturerNumber = code, Name = name });

            foreach (var (code, name, fmt, xml) in new[]
            {
                (1, "Audiogram", 500, true), (2, "REM", 500, true), (3, "Hearing instrument test", 1, false),
                (4, "Fitting", 1, false), (5, "Tympanometry", 500, true), (6, "Journal", 1, false)
            })
                DataTypes.Add(new NoahDataTypeInfo { Code = code, Name = name, DataFmtStd = fmt, IsXml = xml });

            PatientGroups.Add(new PatientGroup { Guid = Guid.NewGuid(), Name = "Main clinic", Description = "Patients seen at the main clinic" });
            PatientGroups.Add(new PatientGroup { Guid = Guid.NewGuid(), Name = "Branch clinic", Description = "Patients seen at the branch clinic" });

            foreach (NoahRoleId role in Enum.GetValues(typeof(NoahRoleId)))
                UserRoles.Add(new UserRole { Guid = Guid.NewGuid(), NoahRoleId = role, Name = role.ToString() });

            ConnectedApps.Add(new ConnectedApp
            {
                AppInstanceId = Guid.NewGuid(), AppVersion = "4.12.0.0", SessionId = Guid.NewGuid(), SessionExpiresAt = new DateTime(2030, 1, 1),
                PatientName = "Front desk", PatientID = "FD-1", LastAccess = new DateTime(2025, 6, 1)
            });

            UserAccounts.UseId(1);
            UserAccounts.Add(new CompleteUserAccount
            {
                Guid = SignedInUserGuid, LegacyId = 1, Initials = "ADM", FirstName = "Clinic", LastName = "Administrator",
                RoleId = NoahRoleId.Administrator
            });
            PatientGroupUsers.Add(new UserAccountPatientGroup { PatientGroupGuid = PatientGroups.All()[0].Guid.Guid, UserAccountGuid = SignedInUserGuid });
        }
    }
}
