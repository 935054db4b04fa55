/*
 * Tests the helper layer against the test cloud. The helpers covered are the patient cache's
 * per-session action headers, the filters that pull one exception type out of an
 * AggregateException, the object serializer round trip, metadata URN building, default event items
 * and the public-data converter. The cache and converter tests build a CloudDataManager through
 * TestCloud and pass its ApiClient into the helpers, so every read goes through the client the
 * manager owns. LoadDataTypes must be called on that manager before any conversion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using NoahDatabaseCoreCloud.Helpers;
using NoahDataObjects;
using Xunit;

namespace NoahDatabaseCoreCloud.Tests
{
    public class HelperTests
    {
        [Fact]
        public async Task PatientCacheServesSessionHeadersUntilExpiredOrCleared()
        {
            using var manager = TestCloud.NewManager();
            var session = await TestCloud.NewSessionAsync(manager);
            var first = await TestCloud.NewActionAsync(manager, session, 3);
            var cache = manager.PatientCache;

            // Only one action exists so far, so the first read loads and caches one header for the
            // session.
            Assert.Single(cache.GetActionMetadataBySessionLegacyId(session.ID.Value, manager.ApiClient));
            await TestCloud.NewActionAsync(manager, session, 3);
            // A second action now exists, but the cached list for the session is served unchanged,
            // so the count stays at one.
            Assert.Single(cache.GetActionMetadataBySessionLegacyId(session.ID.Value, manager.ApiClient));

            // Expiring the first action's id makes the next read reload the session, which now
            // finds both actions.
            cache.SetActionExpired((int)first.ID.Value);
            Assert.Equal(2, cache.GetActionMetadataBySessionLegacyId(session.ID.Value, manager.ApiClient).Length);

            await TestCloud.NewActionAsync(manager, session, 3);
            // Clearing by session id drops the cached list, so the reload picks up the third
            // action too.
            cache.ClearSessionForSessionId(session.ID.Value);
            Assert.Equal(3, cache.GetActionMetadataBySessionLegacyId(session.ID.Value, manager.ApiClient).Length);

            // Once the cloud has deleted the action, expiring it again forces a reload that no
            // longer holds it.
            await manager.ApiClient.ActionDeleteByLegacyIdAsync((int)first.ID.Value, null);
            cache.SetActionExpired((int)first.ID.Value);
            Assert.DoesNotContain(cache.GetActionMetadataBySessionLegacyId(session.ID.Value, manager.ApiClient), a => a.ID == first.ID);
            // An unknown legacy id gives null rather than an exception.
            Assert.Null(cache.GetActionMetadataByLegacyId(int.MaxValue, manager.ApiClient));
        }

        [Fact]
        public void AggregateExFilterPicksTheExceptionOutOfAnAggregate()
        {
            var http = new NoahHttpException(404, "gone");
            // The filter searches the aggregate's inner exceptions and returns the matching
            // instance itself. A KeyNotFoundException passed in directly comes back as is. An
            // aggregate with no duplicate-name exception gives null.
            Assert.Same(http, AggregateExFilter.NoahHttpExFilter(new AggregateException(new InvalidOperationException(), http)));
            var missing = new KeyNotFoundException();
            Assert.Same(missing, AggregateExFilter.KeyNotFoundExFilter(missing));
            Assert.Null(AggregateExFilter.DuplicateNameExFilter(new AggregateException(http)));
        }

        [Fact]
        public void ObjectSerializerKeepsTheObjectsType()
        {
            // The round trip brings back an object of the same runtime type, not only equal
            // values.
            var back = ObjectSerializer.StringToObject(ObjectSerializer.ObjectToString(new SerializedProbe { Name = "x", Count = 2 }));
            Assert.Equal(2, Assert.IsType<SerializedProbe>(back).Count);
            Assert.Equal("b", ObjectSerializer.ConvertBytesToXML(Encoding.UTF8.GetBytes("<a><b/></a>")).Root.Elements().Single().Name.LocalName);
        }

        [Fact]
        public void MetadataUrnIsBuiltFromTypeContextAndName()
        {
            // Spaces in the name are percent-encoded, while type and context are joined in as
            // given, separated by colons after the urn prefix.
            Assert.Equal("urn:tenant:Preferences:Auto%20patient%20numbering",
                MetadataURNGenerator.Generate(TenantMetadataKeys.MetadataType, TenantMetadataKeys.Preferences.Context, TenantMetadataKeys.Preferences.Names.AutoPatientNumbering));
        }

        [Fact]
        public void DefaultEventItemsFollowTheDefaultTypes()
        {
            Assert.Equal(EventTypeListGenerator.DefaultEventTypes, EventTypeListGenerator.GenerateDefaultItems().Select(i => i.EventType));
        }

        [Fact]
        public void PublicDataConverterKeepsXmlConvertsLegacyAndChecksTypes()
        {
            using var manager = TestCloud.NewManager();
            PublicDataConverter.LoadDataTypes(manager);
            var xml = Encoding.UTF8.GetBytes("<audiogram><point hz=\"1000\" db=\"20\"/></audiogram>");

            // XML bytes in the XML format keep the format "xml" and convert back to a document
            // that parses with its attributes intact.
            var kept = PublicDataConverter.ConvertToAPIFormat(xml, 1, PublicDataConverter.XmlDataFmt, 1, false);
            Assert.Equal("xml", kept.Format);
            Assert.Equal("1000", (string)PublicDataConverter.GetXDocument(PublicDataConverter.ConvertToRequestedFormat(kept, 1, PublicDataConverter.XmlDataFmt)).Root.Element("point").Attribute("hz"));

            var legacy = new byte[] { 1, 2, 3 };
            // Bytes in format 7 are not XML, yet the API form still reports "xml", and converting
            // back gives the exact original bytes.
            var converted = PublicDataConverter.ConvertToAPIFormat(legacy, 1, 7, 1, false);
            Assert.Equal("xml", converted.Format);
            Assert.Equal(legacy, PublicDataConverter.ConvertToRequestedFormat(converted, 1, 7));

            // Format 1 with data type 3 is sent as base64, so the bytes 1, 2, 3 encode as "AQID".
            var binary = PublicDataConverter.ConvertToAPIFormat(legacy, 1, 1, 3, false);
            Assert.Equal(("base64", "AQID"), (binary.Format, binary.Value));

            // Data type 42 with format 1 throws KeyNotFoundException unless the last flag is true.
            // Data type 99 falls back to base64 without throwing.
            Assert.Throws<KeyNotFoundException>(() => PublicDataConverter.ConvertToAPIFormat(legacy, 1, 1, 42, false));
            Assert.Equal("base64", PublicDataConverter.ConvertToAPIFormat(legacy, 1, 1, 99, false).Format);
            Assert.Equal("base64", PublicDataConverter.ConvertToAPIFormat(legacy, 1, 1, 42, true).Format);
        }

        public class SerializedProbe
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }
    }
}
