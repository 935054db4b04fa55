/*
 * Integration tests that drive a live cloud service through ApiClientWrapper and check patients,
 * sessions, setups, identifications, metadata at patient, user and tenant level, categories,
 * groups, field requirements, manufacturers and user accounts. Every test gets its own
 * CloudDataManager from TestCloud and disposes it afterwards. Names, contexts and keys come from
 * fresh GUIDs so that searches over shared server data match only rows this test made. Most tests
 * run the same cycle: create, read while capturing an ETag, update with that tag, reuse the now
 * stale tag and expect 412, delete, then expect 404 on every later lookup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.AdvancedSearch;
using Noah.Cloud.App.Tools.Public.Model;
using Xunit;

namespace NoahDatabaseCoreCloud.Tests
{
    /// <summary>
    /// xUnit builds a new instance of this class for each test and calls Dispose after it, so no
    /// state carries from one test to the next.
    /// </summary>
    public sealed class WrapperPatientTests : IDisposable
    {
        /// <summary>
        /// The manager is created when the instance is built, so each test opens its own
        /// connection.
        /// </summary>
        private readonly CloudDataManager manager = TestCloud.NewManager();
        /// <summary>
        /// Read from the manager on every access rather than cached in a field.
        /// </summary>
        private ApiClientWrapper api => manager.ApiClient;

        public void Dispose() => manager.Dispose();

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens. The value is used as a last name,
        /// context or key, so filters on it can only hit rows made in the same test, and
        /// Assert.Single can demand exactly one match.
        /// </summary>
        private static string Unique() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// First name is always "Eve". When lastName is null a unique one is used, so a patient
        /// made without arguments never collides with earlier data. BirthDate stays null unless
        /// given.
        /// </summary>
        private Task<Patient> NewPatient(string lastName = null, DateTime? birthDate = null)
            => api.PatientsPostCreateAsync(new CreatePatientRequest { FirstName = "Eve", LastName = lastName ?? Unique(), BirthDate = birthDate }, null);

        /// <summary>
        /// Assert.ThrowsAsync matches the exact exception type, so the call must fail with
        /// ApiException itself and not a subclass. The status code it carries is then compared with
        /// the expected HTTP status.
        /// </summary>
        private static async Task Fails(int status, Func<Task> call) => Assert.Equal(status, (await Assert.ThrowsAsync<ApiException>(call)).StatusCode);

        [Fact]
        public async Task PatientIsReadBothWaysUpdatedWithItsETagAndDeleted()
        {
            var p = await NewPatient();
            // RepAnonID is the integer id used by the legacy endpoints. Value throws if the server
            // left it unset.
            int id = p.RepAnonID.Value;
            var (legacyTag, byLegacy) = await api.PatientsGetByLegacyIdAsync(id, null);
            var (idTag, byId) = await api.PatientsGetByIdAsync(p.Guid, null);
            // Both reads must return the same record. Guid.Guid unwraps the inner Guid so the
            // tuples compare plain values.
            Assert.Equal((p.Guid.Guid, id), (byLegacy.Guid.Guid, byId.RepAnonID.Value));
            Assert.NotNull(legacyTag);
            // Reading by legacy id and by Guid must give the same ETag. That is why the later
            // update through the Guid path counts as stale.
            Assert.Equal(legacyTag, idTag);

            // The legacy update uses legacyTag and succeeds. It changes the record, so idTag,
            // which equals legacyTag, no longer matches.
            Assert.Equal("Eva", (await api.PatientsPutUpdateLegacyAsync(id, new UpdatePatientLegacyRequest { FirstName = "Eva" }, legacyTag, null)).FirstName);
            // Reusing the old tag on the Guid path must be refused with 412 Precondition Failed.
            await Fails(412, () => api.PatientsPutUpdateAsync(p.Guid, new UpdatePatientRequest { FirstName = "Stale" }, idTag, null));
            // Item1 of the returned tuple is the ETag. Reading again gives the tag current after
            // the legacy update.
            var fresh = (await api.PatientsGetByIdAsync(p.Guid, null)).Item1;
            Assert.Equal("Evi", (await api.PatientsPutUpdateAsync(p.Guid, new UpdatePatientRequest { FirstName = "Evi" }, fresh, null)).FirstName);

            await api.PatientsDeleteByIdAsync(p.Guid, null);
            // After deletion, reads by either id and a second delete all report 404.
            await Fails(404, () => api.PatientsGetByLegacyIdAsync(id, null));
            await Fails(404, () => api.PatientsDeleteByIdAsync(p.Guid, null));
        }

        [Fact]
        public async Task SearchesCountAndMetadataLookupFindTheNewPatient()
        {
            var last = Unique();
            // The count is taken before the create. The +1 check holds only if no other patient is
            // created or deleted in between.
            int count = await api.PatientsCountAsync();
            var p = await NewPatient(last);
            Assert.Equal(count + 1, await api.PatientsCountAsync());
            // Only one patient carries the unique last name, so the advanced search and the
            // filtered page must each return exactly that one.
            Assert.Equal(p.Guid, Assert.Single((await api.PatientsPostAdvancedSearchPagedAsync(0, 10, new AdvancedSearchInput { LastName = last }, null)).Data).Guid);
            Assert.Equal(p.Guid, Assert.Single((await api.PatientsGetPagedFilteredAsync(0, 10, new PatientsFilter { LastName = last })).Data).Guid);

            // The metadata value is the unique last name, so the lookup by context, name and value
            // points to this patient only.
            await api.PatientMetadatasPostCreateAsync(p.Guid, new CreatePatientMetadataRequest { Context = "Ext", Name = "Key", MetadataValue = last }, null);
            Assert.Equal(p.Guid, (await api.PatientsGetByMetadataAsync("Ext", "Key", last, null)).Guid);
            // A value no record holds must give 404, not an empty result.
            await Fails(404, () => api.PatientsGetByMetadataAsync("Ext", "Key", Unique(), null));
        }

        [Fact]
        public async Task DuplicatesArePatientsOfTheSameNameAndBirthDate()
        {
            var last = Unique();
            // Both patients share the unique last name and this birth date, which is what makes
            // them a duplicate pair.
            var birth = new DateTime(1950, 1, 2);
            var a = await NewPatient(last, birth);
            var b = await NewPatient(last, birth);

            // The page size of 100000 is large enough to fetch all duplicate groups at once.
            // Exactly one group may contain the unique last name.
            var group = Assert.Single((await api.PatientsDuplicatesGetPagedAsync(0, 100000)).Data, g => g.Patients.Any(x => x.LastName == last));
            // The group must list a before b, in creation order.
            Assert.Equal(new[] { a.RepAnonID, b.RepAnonID }, group.Patients.Select(x => x.RepAnonID));
            // The filtered duplicate search must count exactly the two patients made above.
            Assert.Equal(2, (await api.PatientsPostAdvancedDuplicatesPagedAsync(0, 10, new DuplicatePatientRequest { LastName = last, BirthDate = birth })).TotalCount);
        }

        [Fact]
        public async Task MergeMovesSessionsToTheDestinationAndRemovesThePatient()
        {
            // The session's patient becomes the merge source. NewSessionAsync gives both the
            // session Guid and the patient Guid.
            var session = await TestCloud.NewSessionAsync(manager);
            Guid source = session.PatientGuid;
            var dst = await NewPatient();

            await api.PatientsMergePutAsync(source, dst.Guid, null);
            // After the merge the session must be listed under the destination's legacy id.
            Assert.Equal(session.Guid, Assert.Single((await api.PatientSessionsLegacyGetPagedAsync(dst.RepAnonID.Value, 0, 10)).Data).Guid);
            // The source patient is removed by the merge, so reading it gives 404.
            await Fails(404, () => api.PatientsGetByIdAsync(source, null));
            // Merging a patient into itself is rejected with 400.
            await Fails(400, () => api.PatientsMergePutAsync(dst.Guid, dst.Guid, null));
        }

        [Fact]
        public async Task SessionIsFoundByLegacyIdByIdAndByPatientUntilDeleted()
        {
            var s = await TestCloud.NewSessionAsync(manager);
            // A session must be reachable by its integer ID, by its Guid, and through its
            // patient's legacy id.
            Assert.Equal(s.Guid, (await api.PatientSessionsGetByLegacySessionIdOnlyAsync(s.ID.Value)).Guid);
            Assert.Equal(s.ID, (await api.PatientSessionsGetByIdOnlyAsync(s.Guid)).ID);
            Assert.Equal(s.Guid, Assert.Single((await api.PatientSessionsLegacyGetPagedAsync(s.PatientId, 0, 10)).Data).Guid);

            // The delete uses the integer id, and the checks below confirm that the Guid lookup
            // and the patient listing see it too.
            await api.PatientSessionsDeleteByLegacyIdAsync(s.ID.Value, null);
            Assert.Empty((await api.PatientSessionsLegacyGetPagedAsync(s.PatientId, 0, 10)).Data);
            await Fails(404, () => api.PatientSessionsGetByLegacySessionIdOnlyAsync(s.ID.Value));
            await Fails(404, () => api.PatientSessionsGetByIdOnlyAsync(s.Guid));
        }

        [Fact]
        public async Task PatientSetupIsCreatedOnceUpdatedWithItsETagAndDeleted()
        {
            // A new patient has no setups, so the per-patient listing below must hold only the one
            // made here.
            int id = (await NewPatient()).RepAnonID.Value;
            // Module 3 and group 5 form the key used by every later call. The same request object
            // is sent twice to force the conflict.
            var request = new CreatePatientSetupLegacyRequest { ModuleId = 3, ModuleGroup = 5, Data = "a" };
            var created = await api.PatientSetupsPostCreateLegacyAsync(id, request, null);
            // A second setup with the same patient and module is refused with 409.
            await Fails(409, () => api.PatientSetupsPostCreateLegacyAsync(id, request, null));
            // Group 5 spans every patient, so the whole group is fetched in one large page and
            // only containment is checked.
            Assert.Contains((await api.PatientSetupsByModuleGroupGetPagedAsync(5, 0, 100000)).Data, x => x.Guid == created.Guid);
            Assert.Equal(created.Guid, Assert.Single((await api.PatientSetupsByLegacyIdAndModuleGroupGetPagedAsync(id, 5, 0, 10)).Data).Guid);

            // The tag from this read is used once for the update and then, now stale, for the
            // failing update.
            var (tag, setup) = await api.PatientSetupsGetByLegacyIdAndModuleIdAsync(id, 3);
            Assert.Equal(created.Guid, setup.Guid);
            Assert.Equal("b", (await api.PatientSetupsPutUpdateLegacyAsync(id, 3, new UpdatePatientSetupLegacyRequest { ModuleGroup = 5, Data = "b" }, tag, null)).Data);
            // Reusing the tag after a successful update must fail with 412.
            await Fails(412, () => api.PatientSetupsPutUpdateLegacyAsync(id, 3, new UpdatePatientSetupLegacyRequest { Data = "c" }, tag, null));

            await api.PatientSetupsDeleteByLegacyIdAndModuleIdAsync(id, 3, null);
            await Fails(404, () => api.PatientSetupsGetByLegacyIdAndModuleIdAsync(id, 3));
        }

        [Fact]
        public async Task IdentificationFindsItsPatientUntilDeleted()
        {
            var p = await NewPatient();
            int id = p.RepAnonID.Value;
            var ident = Unique();
            // Manufacturer code 2 and a unique identification string form the key.
            await api.PatientIdentificationsPostCreateAsync(p.Guid, new CreatePatientIdentificationRequest { ManufacturerCode = 2, Identification = ident }, null);
            Assert.Equal(ident, Assert.Single((await api.PatientIdentificationsLegacyGetPagedAsync(id, 0, 10)).Data).Identification);
            Assert.Equal(p.Guid, Assert.Single((await api.PatientsGetListByManufacturerCodeAndIdentificationAsync(2, ident, 0, 10)).Data).Guid);
            // The lookup returns the legacy patient id for the code and identification pair.
            Assert.Equal(id, await api.GetPatientIdByManufacturerIdentificationAsync(id, 2, ident, null));

            await api.PatientIdentificationsDeleteByLegacyIdAndManufacturerCodeAsync(id, 2, ident, null);
            Assert.Empty((await api.PatientIdentificationsLegacyGetPagedAsync(id, 0, 10)).Data);
            // After the delete, both the id lookup and a second delete give 404.
            await Fails(404, () => api.GetPatientIdByManufacturerIdentificationAsync(id, 2, ident, null));
            await Fails(404, () => api.PatientIdentificationsDeleteByLegacyIdAndManufacturerCodeAsync(id, 2, ident, null));
        }

        [Fact]
        public async Task PatientMetadataIsCreatedOnceReadUpdatedPagedAndDeleted()
        {
            var p = await NewPatient();
            // The unique context keeps the context and name lookup from hitting metadata made
            // elsewhere.
            var request = new CreatePatientMetadataRequest { ModuleId = 1, Context = Unique(), Name = "n", MetadataValue = "v1" };
            var created = await api.PatientMetadatasPostCreateAsync(p.Guid, request, null);
            // Sending the same module, context and name twice gives 409.
            await Fails(409, () => api.PatientMetadatasPostCreateAsync(p.Guid, request, null));
            Assert.Equal(created.Guid, (await api.PatientMetadatasGetByContextAndNameAsync(p.Guid, 1, request.Context, "n")).Guid);
            // No ETag is passed to this update, unlike the user and tenant metadata updates.
            await api.PatientMetadatasPutUpdateAsync(p.Guid, created.Guid, new UpdatePatientMetadataRequest { ModuleId = 1, MetadataValue = "v2" }, null);
            // The patient is new and has one metadata row, so the page holds exactly that row with
            // the updated value.
            Assert.Equal("v2", Assert.Single((await api.PatientMetadatasGetPagedAsync(p.Guid, 0, 10)).Data).MetadataValue);

            await api.PatientMetadatasDeleteByIdAsync(p.Guid, created.Guid, null);
            Assert.Empty((await api.PatientMetadatasGetPagedAsync(p.Guid, 0, 10)).Data);
            await Fails(404, () => api.PatientMetadatasGetByContextAndNameAsync(p.Guid, 1, request.Context, "n"));
            await Fails(404, () => api.PatientMetadatasDeleteByIdAsync(p.Guid, created.Guid, null));
        }

        [Fact]
        public async Task UserMetadataIsUpdatedWithItsETagAndReadAsNullWhenGone()
        {
            // Metadata is attached to the signed-in account, so the unique context keeps repeated
            // runs apart.
            var (user, ctx) = (api.CurrentUserAccount, Unique());
            var created = await api.UserMetadataPostCreateAsync(user.Guid, new CreateUserMetadataRequest { ModuleId = 1, Context = ctx, Name = "n", MetadataValue = "v1" }, null);
            // The lookup goes through the user's LegacyId while create, update and delete use its
            // Guid.
            var (tag, found) = await api.UserMetadatasLegacyGetByContextAndNameAsync(user.LegacyId, 1, ctx, "n");
            Assert.Equal(created.Guid, found.Guid);
            Assert.Equal("v2", (await api.UserMetadataPutUpdateAsync(user.Guid, created.Guid, new UpdateUserMetadataRequest { ModuleId = 1, MetadataValue = "v2" }, tag, null)).MetadataValue);
            // The tag is stale after the update above, so this second update must fail with 412.
            await Fails(412, () => api.UserMetadataPutUpdateAsync(user.Guid, created.Guid, new UpdateUserMetadataRequest { ModuleId = 1 }, tag, null));

            await api.UserMetadataDeleteByIdAsync(user.Guid, created.Guid, null);
            // Once deleted, this legacy lookup returns null instead of throwing, while the delete
            // below still reports 404.
            Assert.Null(await api.UserMetadatasLegacyGetByContextAndNameAsync(user.LegacyId, 1, ctx, "n"));
            await Fails(404, () => api.UserMetadataDeleteByIdAsync(user.Guid, created.Guid, null));
        }

        [Fact]
        public async Task TenantMetadataIsCreatedOnceUpdatedWithItsETagAndDeleted()
        {
            // The metadata type comes from TenantMetadataKeys. The context is unique, so the
            // create cannot clash with existing rows.
            var request = new CreateMetadataRequest { Context = Unique(), Name = "n", MetadataValue = "v1", MetadataType = TenantMetadataKeys.MetadataType };
            var created = await api.MetadataPostCreateAsync(request, null);
            await Fails(409, () => api.MetadataPostCreateAsync(request, null));
            // The tuple carries the ETag used for the single allowed update.
            var (tag, found) = await api.MetadataGetByContextAndNameAsync(0, request.Context, "n");
            Assert.Equal(created.Guid, found.Guid);
            await api.MetadataPutUpdateAsync(created.Guid, new UpdateMetadataRequest { MetadataValue = "v2" }, tag, null);
            Assert.Equal("v2", (await api.MetadataGetByIdAsync(created.Guid)).MetadataValue);
            // An empty update with the old tag must give 412.
            await Fails(412, () => api.MetadataPutUpdateAsync(created.Guid, new UpdateMetadataRequest(), tag, null));

            await api.MetadataDeleteByIdAsync(created.Guid, null);
            await Fails(404, () => api.MetadataGetByIdAsync(created.Guid));
            // Both the Guid lookup and the context and name lookup report 404 after deletion.
            await Fails(404, () => api.MetadataGetByContextAndNameAsync(0, request.Context, "n"));
        }

        [Fact]
        public async Task WsiQueryAnswersTheBackEndPatientsActionsOfTheDataType()
        {
            var s = await TestCloud.NewSessionAsync(manager);
            // Two actions are added to the session, with data type codes 1 and 3. Only the first
            // is expected back.
            var audiogram = await TestCloud.NewActionAsync(manager, s, 1);
            await TestCloud.NewActionAsync(manager, s, 3);
            var bes = Unique();
            var wsi = PatientMetadataKeys.WSI;
            // The metadata entry under the WSI context links the patient to the unique bes value
            // the query searches by.
            await api.PatientMetadatasPostCreateAsync(s.PatientGuid, new CreatePatientMetadataRequest { Context = wsi.Context, Name = wsi.Names.BackEndSystemPatientId, MetadataValue = bes }, null);

            // The braces add items to collections the request already holds. The filter keeps data
            // type code 1 only.
            var answer = await api.WsiPostBesQueryRequestAsync(new BesQueryRequest { BackendSystemPatientIds = { bes }, DataTypeCodes = { 1 } }, null);
            // Results are keyed by the patient's legacy id, and only this patient carries the bes
            // value.
            Assert.Equal(s.PatientId, Assert.Single(answer.Results).Key);
            // The type 3 action is filtered out, leaving just the first action's ID.
            Assert.Equal(new[] { (int)audiogram.ID.Value }, answer.Results[s.PatientId]);
        }

        [Fact]
        public async Task CategoryGivesItsETagUnquotedAndKeepsMembers()
        {
            var p = await NewPatient();
            var c = await api.PatientCategoriesPostCreateAsync(new CreatePatientCategoryRequest { Name = Unique() }, null);
            var (tag, found) = await api.PatientCategoriesGetByIdAsync(c.Guid);
            // The ETag must come back without double quotes.
            Assert.DoesNotContain("\"", tag);
            Assert.Equal(c.Name, found.Name);
            Assert.Equal("d", (await api.PatientCategoriesPutUpdateAsync(c.Guid, new UpdatePatientCategoryRequest { Description = "d" }, tag, null)).Description);
            // The tag is stale after the description update, so this must fail with 412.
            await Fails(412, () => api.PatientCategoriesPutUpdateAsync(c.Guid, new UpdatePatientCategoryRequest(), tag, null));
            // The large page fetches every category so that containment can be checked.
            Assert.Contains((await api.PatientCategoriesGetPagedAsync(0, 100000)).Data, x => x.Guid == c.Guid);

            await api.PatientCategoriesPatientMemberPutAsync(c.Guid, p.Guid, null);
            // Membership is checked from both sides: the patient's categories and the category's
            // patients.
            Assert.Equal(c.Guid, Assert.Single((await api.PatientCategoriesPatientMembershipsGetPagedAsync(p.Guid, 0, 10)).Data).PatientCategoryGuid);
            Assert.Equal(p.Guid.Guid, Assert.Single((await api.PatientCategoriesPatientMembersGetPagedAsync(c.Guid, 0, 10)).Data).PatientGuid);
            await api.PatientCategoriesPatientMemberDeleteAsync(c.Guid, p.Guid, null);
            Assert.Empty((await api.PatientCategoriesPatientMembershipsGetPagedAsync(p.Guid, 0, 10)).Data);
            // Removing a membership that is already gone gives 404.
            await Fails(404, () => api.PatientCategoriesPatientMemberDeleteAsync(c.Guid, p.Guid, null));

            await api.PatientCategoriesDeleteByIdAsync(c.Guid, null);
            await Fails(404, () => api.PatientCategoriesGetByIdAsync(c.Guid));
        }

        [Fact]
        public async Task CategoryIsEnsuredOnceAndKeepsMembersThroughHttpResults()
        {
            var p = await NewPatient();
            var name = Unique();
            // These wrapper methods cover the same operations as the test above. Ensuring the same
            // name twice must return the same category instead of creating a second one.
            var c = await api.EnsurePatientCategoryAsync(new CreatePatientCategoryRequest { Name = name });
            Assert.Equal(c.Guid, (await api.EnsurePatientCategoryAsync(new CreatePatientCategoryRequest { Name = name })).Guid);
            var (tag, _) = await api.GetPatientCategoryAsync(c.Guid);
            Assert.Equal("d", (await api.UpdatePatientCategoryAsync(c.Guid, new UpdatePatientCategoryRequest { Description = "d" }, tag)).Description);
            // The tag was used once by the update above, so reusing it gives 412.
            await Fails(412, () => api.UpdatePatientCategoryAsync(c.Guid, new UpdatePatientCategoryRequest(), tag));
            Assert.Contains((await api.QueryPatientCategoriesAsync(0, 100000)).Data, x => x.Guid == c.Guid);

            await api.PostPatientToCategoryAsync(c.Guid, p.Guid, null);
            Assert.Equal(c.Guid, Assert.Single((await api.QueryPatientCategoriesForPatientAsync(p.Guid)).Data).PatientCategoryGuid);
            Assert.Equal(p.Guid.Guid, Assert.Single((await api.QueryPatientsForPatientCategoryAsync(c.Guid)).Data).PatientGuid);
            await api.DeletePatientFromCategoryAsync(c.Guid, p.Guid, null);
            Assert.Empty((await api.QueryPatientsForPatientCategoryAsync(c.Guid)).Data);
            await Fails(404, () => api.DeletePatientFromCategoryAsync(c.Guid, p.Guid, null));

            await api.DeletePatientCategoryAsync(c.Guid);
            // After deletion the wrapper's read returns null, while a second delete still gives
            // 404.
            Assert.Null(await api.GetPatientCategoryAsync(c.Guid));
            await Fails(404, () => api.DeletePatientCategoryAsync(c.Guid));
        }

        [Fact]
        public async Task GroupMembersOfPatientsAndUsersGoThroughBothFaces()
        {
            var p = await NewPatient();
            // The test needs at least two existing groups, and both listing calls must return them
            // in the same order.
            var groups = (await api.PatientGroupsGetPagedAsync(0, 100)).Data;
            Assert.Equal(groups.Select(g => g.Guid), (await api.QueryPatientGroupsAsync(0, 100)).Data.Select(g => g.Guid));
            Guid main = groups[0].Guid, branch = groups[1].Guid;
            // The count is taken first so that the end of the test can show the patient's
            // memberships are fully undone.
            int before = await api.GetNumberOfPatientsInGroupAsync(main);

            await api.PatientGroupsPatientMemberPutAsync(main, p.Guid, null);
            Assert.Equal(before + 1, await api.GetNumberOfPatientsInGroupAsync(main));
            Assert.Equal(main, Assert.Single((await api.PatientGroupsPatientMembershipsGetPagedAsync(p.Guid, 0, 10)).Data).PatientGroupGuid);
            // This call replaces every membership of the patient, so afterwards the patient is
            // only in branch.
            await api.PatientGroupsPatientMemberAllPutAsync(p.Guid, new UpdatePatientGroupsPatientMembersAllRequest { PatientGroupIds = { branch } }, null);
            Assert.Equal(branch, Assert.Single((await api.QueryPatientGroupsForPatientAsync(p.Guid)).Data).PatientGroupGuid);
            await api.PatientGroupsPatientMemberDeleteAsync(branch, p.Guid, null);
            // The branch membership was just removed, so removing it again gives 404.
            await Fails(404, () => api.PatientGroupsPatientMemberDeleteAsync(branch, p.Guid, null));

            await api.PostPatientToGroupAsync(branch, p.Guid, null);
            // The wrapper version of the same replace-all call moves the patient from branch back
            // to main only.
            await api.UpdatePatientGroupsPatientMembersAllRequestAsync(p.Guid, new UpdatePatientGroupsPatientMembersAllRequest { PatientGroupIds = { main } }, null);
            Assert.Equal(main, Assert.Single((await api.QueryPatientGroupsForPatientAsync(p.Guid)).Data).PatientGroupGuid);
            await api.DeletePatientFromGroupAsync(main, p.Guid, null);
            // Deleting the main membership leaves the patient in no group, so the count returns to
            // its starting value.
            Assert.Equal(before, await api.GetNumberOfPatientsInGroupAsync(main));
            await Fails(404, () => api.DeletePatientFromGroupAsync(main, p.Guid, null));

            var user = api.CurrentUserAccount.Guid;
            var own = (await api.PatientGroupsUserMembershipsGetPagedAsync(user, 0, 10)).Data.Select(g => g.PatientGroupGuid).ToList();
            // The signed-in user must already belong to the first group for this to pass.
            Assert.Contains(main, own);
            Assert.Equal(own, (await api.QueryPatientGroupsForUserAsync(user)).Data.Select(g => g.PatientGroupGuid));
            // A random user Guid matches no account and gives 404.
            await Fails(404, () => api.QueryPatientGroupsForUserAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task FieldRequirementUpdatesAndAnUnknownOneGivesNullOr404()
        {
            // The Gender requirement must exist in the first 100 entries of both listings.
            var gender = (await api.PatientFieldRequirementsGetPagedAsync(0, 100)).Data.Single(r => r.FieldName == "Gender");
            Assert.Equal(gender.Guid, (await api.QueryPatientFieldRequirementsAsync(0, 100)).Data.Single(r => r.FieldName == "Gender").Guid);

            // The flag is inverted here and restored in the next step, so this shared setting ends
            // as it began unless an assertion in between fails.
            var flip = new UpdatePatientFieldRequirementsRequest { FieldName = "Gender", IsRequired = !gender.IsRequired };
            Assert.Equal(!gender.IsRequired, (await api.PatientFieldRequirementsPutUpdateAsync(gender.Guid, flip, null)).IsRequired);
            flip.IsRequired = gender.IsRequired;
            Assert.Equal(gender.IsRequired, (await api.UpdatePatientFieldRequirementsAsync(gender.Guid, flip, null)).IsRequired);

            // For an unknown Guid the wrapper returns null, while the raw PUT below throws with
            // 404.
            Assert.Null(await api.UpdatePatientFieldRequirementsAsync(Guid.NewGuid(), flip, null));
            await Fails(404, () => api.PatientFieldRequirementsPutUpdateAsync(Guid.NewGuid(), flip, null));
        }

        [Fact]
        public async Task ManufacturerIsFoundByCodeAndIdAndItsSetupsByKey()
        {
            var all = (await api.NoahGlobalSettingsManufacturersGetPagedAsync(0, 100)).Data;
            // Both listing calls must return the same manufacturers in the same order. The test
            // needs at least one.
            Assert.Equal(all.Select(x => x.Guid), (await api.QueryManufacturer(0, 100)).Data.Select(x => x.Guid));
            var first = all[0];
            int code = first.ManufacturerNumber;
            Assert.Equal(first.Guid, (await api.ManufacturersGetByCodeAsync(code)).Guid);
            Assert.Equal(code, (await api.ManufacturersGetByIdAsync(first.Guid)).ManufacturerNumber);
            // Code -1 matches no manufacturer and gives 404.
            await Fails(404, () => api.ManufacturersGetByCodeAsync(-1));

            var key = Unique();
            // The key is unique, so the key list and the keyed page can only show this setup.
            await api.ManufacturerSetupsFromCodePostCreateAsync(code, new CreateManufacturerSetupsRequest { ManufacturerSetups = { new ManufacturerSetup { Key = key, Data = "x" } } }, null);
            Assert.Contains(key, await api.ManufacturerSetupsKeysGetByCodeAsync(code));
            Assert.Equal("x", Assert.Single((await api.ManufacturerSetupsGetPagedByManufacturerCodeAndKeysAsync(code, new[] { key })).Data).Data);
            await api.ManufacturerSetupsDeleteByCodeAndKeyAsync(code, key, null);
            Assert.DoesNotContain(key, await api.ManufacturerSetupsKeysGetByCodeAsync(code));
            // Deleting a key that is already gone gives 404.
            await Fails(404, () => api.ManufacturerSetupsDeleteByCodeAndKeyAsync(code, key, null));
        }

        [Fact]
        public async Task UserAccountsArePagedCreatedAndResolvedToTheirRoles()
        {
            var self = await api.UserAccountsGetSelfAsync();
            // The wrapper's cached account and role must match what the server reports for the
            // signed-in user.
            Assert.Equal(self.Guid, api.CurrentUserAccount.Guid);
            Assert.Equal(self.RoleId, api.CurrentUserRole.NoahRoleId);

            var created = await api.UserAccountPostCreateAsync(new CreateUserAccountRequest { LastName = Unique(), RoleId = NoahRoleId.ReadOnly }, null);
            // Reusing an existing LegacyId gives 409.
            await Fails(409, () => api.UserAccountPostCreateAsync(new CreateUserAccountRequest { LegacyId = created.LegacyId }, null));
            var all = (await api.CompleteUserAccountsGetPagedAsync(0, 100000)).Data;
            Assert.Contains(all, u => u.Guid == created.Guid);
            // The assertions below fix the arguments' meaning. With a page size of 1, page 2 holds
            // all[1], and total pages equal the user count.
            var second = await api.GetUsersAsync(2, 1);
            Assert.Equal(all[1].Guid, Assert.Single(second.Data).Guid);
            Assert.Equal(all.Count, second.TotalPages);

            // The new account must resolve to the ReadOnly role it was created with.
            Assert.Equal(NoahRoleId.ReadOnly, (await api.UserUserRoleGetByLegacyIdAsync(created.LegacyId)).NoahRoleId);
            var roles = (await api.UserRolesGetPagedAsync(0, 10)).Data;
            Assert.Equal(roles.Single(r => r.NoahRoleId == NoahRoleId.User).Guid, (await api.UserRoleGetByNoahRoleIdAsync(NoahRoleId.User)).Guid);
            // Legacy id -1 matches no user and gives 404.
            await Fails(404, () => api.UserUserRoleGetByLegacyIdAsync(-1));
        }
    }
}
