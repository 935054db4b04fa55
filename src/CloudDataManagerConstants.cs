/*
 * Holds the string keys that identify tenant and patient metadata entries: a metadata type, a
 * context within it, and the entry names inside each context. The keys are grouped as nested
 * objects created once in static fields, so callers read them by chaining type, context and name.
 */
namespace NoahDatabaseCoreCloud
{
    public static class TenantMetadataKeys
    {
        public static string MetadataType = "tenant";

        /// <summary>
        /// For example, TenantMetadataKeys.Preferences.Names.AutoPatientNumbering yields "Auto
        /// patient numbering" within context "Preferences" of type "tenant".
        /// </summary>
        public static TenantMetadataPreferences Preferences = new TenantMetadataPreferences();
        public static TenantMetadataClientSettings ClientSettings = new TenantMetadataClientSettings();
    }

    public class TenantMetadataPreferences
    {
        public string Context = "Preferences";

        public TenantMetadataPreferencesNames Names = new TenantMetadataPreferencesNames();
    }

    public class TenantMetadataPreferencesNames
    {
        /// <summary>
        /// Unlike the other names, this value contains spaces and differs from its field name, so
        /// lookups must use the string exactly.
        /// </summary>
        public string AutoPatientNumbering = "Auto patient numbering";
    }

    public class TenantMetadataClientSettings
    {
        public string Context = "ClientSettings";

        public TenantMetadataClientSettingsNames Names = new TenantMetadataClientSettingsNames();
    }
    public class TenantMetadataClientSettingsNames
    {
        public string EditOldActions = "EditOldActions";
    }

    /// <summary>
    /// Without an access modifier, the patient key classes are internal to this assembly, whereas
    /// the tenant key classes are public.
    /// </summary>
    static class PatientMetadataKeys
    {
        public static string MetadataType = "patient";
        public static PatientMetadataWSI WSI = new PatientMetadataWSI();
        /// <summary>
        /// The context the patient comments are kept in, one entry per comment.
        /// </summary>
        public static PatientMetadataComments Comments = new PatientMetadataComments();
    }
    class PatientMetadataWSI
    {
        public string Context = "Patient_data_WSI";
        public PatientMetadataWSINames Names = new PatientMetadataWSINames();
    }
    class PatientMetadataWSINames
    {
        /// <summary>
        /// The name the back-end-system patient id is stored under.
        /// </summary>
        public string BackEndSystemPatientId = "BackEndSystemPatientId";
    }
    /// <summary>
    /// Unlike the other contexts, this one has no Names object.
    /// </summary>
    class PatientMetadataComments
    {
        public string Context = "Patient_comments";
    }
}
