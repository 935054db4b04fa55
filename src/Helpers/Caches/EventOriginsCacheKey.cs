/*
 * Defines a fixed set of named keys, each a static property that wraps a dotted string beginning
 * with "client_info." for one kind of patient, session, action, setup, preference, global setting
 * or user event. Callers get keys only from these properties, since the constructor is private,
 * and read the string through Value or ToString.
 */
using System;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    public class EventOriginsCacheKey
    {
        /// <summary>
        /// The setter is public, so a key's string can be changed after creation. Because every
        /// static property returns a new instance, changing one key never affects the keys other
        /// callers get.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Private, so code outside this class cannot make keys with arbitrary strings.
        /// </summary>
        private EventOriginsCacheKey(String value) { Value = value; }

        /// <summary>
        /// The string form is the key's Value; EventOriginCache keys its entries by it.
        /// </summary>
        public override string ToString() { return Value; }

        /// <summary>
        /// Each access builds a new object. The class does not override Equals, so two reads of
        /// PatientCreated are different references that compare unequal with ==. Compare keys by
        /// Value instead.
        /// </summary>
        public static EventOriginsCacheKey PatientCreated { get { return new EventOriginsCacheKey("client_info.patient_created"); } }
        /// <summary>
        /// Only patient creation and patient update have an extra _skip key; no other event has
        /// one.
        /// </summary>
        public static EventOriginsCacheKey PatientCreatedSkip { get { return new EventOriginsCacheKey("client_info.patient_created_skip"); } }
        public static EventOriginsCacheKey PatientUpdated { get { return new EventOriginsCacheKey("client_info.patient_updated"); } }
        public static EventOriginsCacheKey PatientUpdatedSkip { get { return new EventOriginsCacheKey("client_info.patient_updated_skip"); } }
        public static EventOriginsCacheKey PatientDeleted { get { return new EventOriginsCacheKey("client_info.patient_deleted"); } }
        /// <summary>
        /// Sessions have a created and a deleted key but no updated key, unlike patients and
        /// actions.
        /// </summary>
        public static EventOriginsCacheKey SessionCreated { get { return new EventOriginsCacheKey("client_info.session_created"); } }
        public static EventOriginsCacheKey SessionDeleted { get { return new EventOriginsCacheKey("client_info.session_deleted"); } }
        public static EventOriginsCacheKey ActionCreated { get { return new EventOriginsCacheKey("client_info.action_created"); } }
        public static EventOriginsCacheKey ActionUpdated { get { return new EventOriginsCacheKey("client_info.action_updated"); } }
        public static EventOriginsCacheKey ActionDeleted { get { return new EventOriginsCacheKey("client_info.action_deleted"); } }
        /// <summary>
        /// The property name and the string differ here. The string names a temporary_observation,
        /// so anything matching on the text must use that string, not the property name.
        /// </summary>
        public static EventOriginsCacheKey FastViewDeleted { get { return new EventOriginsCacheKey("client_info.temporary_observation_deleted"); } }
        /// <summary>
        /// These three keys follow an upload_..._from_xml pattern, unlike the plain action keys
        /// above.
        /// </summary>
        public static EventOriginsCacheKey UnboundActionCreated { get { return new EventOriginsCacheKey("client_info.upload_unbound_action_created_from_xml"); } }
        public static EventOriginsCacheKey UnboundActionUpdated { get { return new EventOriginsCacheKey("client_info.upload_unbound_action_updated_from_xml"); } }
        public static EventOriginsCacheKey UnboundActionDeleted { get { return new EventOriginsCacheKey("client_info.upload_unbound_action_deleted_from_xml"); } }
        /// <summary>
        /// From here on, each kind of setup or setting has exactly a created, an updated and a
        /// deleted key.
        /// </summary>
        public static EventOriginsCacheKey PatientSetupCreated { get { return new EventOriginsCacheKey("client_info.patient_setup_created"); } }
        public static EventOriginsCacheKey PatientSetupUpdated { get { return new EventOriginsCacheKey("client_info.patient_setup_updated"); } }
        public static EventOriginsCacheKey PatientSetupDeleted { get { return new EventOriginsCacheKey("client_info.patient_setup_deleted"); } }
        public static EventOriginsCacheKey ManufacturerSetupCreated { get { return new EventOriginsCacheKey("client_info.manufacturer_setup_created"); } }
        public static EventOriginsCacheKey ManufacturerSetupUpdated { get { return new EventOriginsCacheKey("client_info.manufacturer_setup_updated"); } }
        public static EventOriginsCacheKey ManufacturerSetupDeleted { get { return new EventOriginsCacheKey("client_info.manufacturer_setup_deleted"); } }
        public static EventOriginsCacheKey PreferenceCreated { get { return new EventOriginsCacheKey("client_info.preference_created"); } }
        public static EventOriginsCacheKey PreferenceUpdated { get { return new EventOriginsCacheKey("client_info.preference_updated"); } }
        public static EventOriginsCacheKey PreferenceDeleted { get { return new EventOriginsCacheKey("client_info.preference_deleted"); } }
        public static EventOriginsCacheKey GlobalClientSettingCreated { get { return new EventOriginsCacheKey("client_info.global_client_setting_created"); } }
        public static EventOriginsCacheKey GlobalClientSettingUpdated { get { return new EventOriginsCacheKey("client_info.global_client_setting_updated"); } }
        public static EventOriginsCacheKey GlobalClientSettingDeleted { get { return new EventOriginsCacheKey("client_info.global_client_setting_deleted"); } }
        public static EventOriginsCacheKey UserSetupCreated { get { return new EventOriginsCacheKey("client_info.user_setup_created"); } }
        public static EventOriginsCacheKey UserSetupUpdated { get { return new EventOriginsCacheKey("client_info.user_setup_updated"); } }
        public static EventOriginsCacheKey UserSetupDeleted { get { return new EventOriginsCacheKey("client_info.user_setup_deleted"); } }
     }
}
