/*
 * Defines the AutoMapper conversions the data manager uses. It maps the cloud version, blob limits
 * and group links, and for each record kind it maps the cloud model to Noah4 and Noah4 to the
 * create and update requests. Legacy integer ids come from differently named cloud fields:
 * RepAnonID for patients, ID for sessions and actions, LegacyId for users and FieldTech_ID for
 * categories. A missing id becomes 0. Action public data and request Data are ignored here and set
 * by the data manager after mapping. The static conversions at the end reach the mapper through
 * the current data manager.
 */
using System;
using System.Linq;
using AutoMapper;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Tools.Public.Model;
using Noah.Cloud.Common.Public.Model;
using NoahSystemCS_SharedLib;
using NoahSystemCS_SharedLib.DatabaseSharedClasses;

namespace NoahDatabaseCoreCloud.Model.Mapper
{
    /// <summary>
    /// Conversions between the cloud models and the Noah4 types.
    /// </summary>
    internal class CloudMapperProfile : Profile
    {
        public CloudMapperProfile()
        {
            // Members with the same name map by convention; only differing names or types are
            // spelled out below.
            CreateMap<VersionInfo, CloudVersionInfo>();
            CreateMap<NoahBlobSizeLimits, DatabaseBlobs>();
            // The group's Guid field wraps the value, so its inner Guid is taken.
            CreateMap<PatientGroup, Noah4PatientGroup>()
                .ForMember(d => d.Guid, o => o.MapFrom(s => s.Guid.Guid));
            // The user is reduced to its Guid and the group to its inner Guid, so the Noah4 link
            // holds only the two keys.
            CreateMap<NoahDataObjects.UserPatientGroup, Noah4UserPatientGroup>()
                .ForMember(d => d.User, o => o.MapFrom(s => s.User.Guid))
                .ForMember(d => d.PatientGroup, o => o.MapFrom(s => s.PatientGroup.Guid.Guid));
            CreateMap<NoahDataObjects.PatientPatientGroup, Noah4PatientPatientGroup>()
                .ForMember(d => d.Patient, o => o.MapFrom(s => s.Patient.Guid.Guid))
                .ForMember(d => d.PatientGroup, o => o.MapFrom(s => s.PatientGroup.Guid.Guid));

            // A patient without RepAnonID becomes id 0, the value the data manager treats as a new
            // patient.
            CreateMap<Patient, Noah4Patient>()
                .ForMember(d => d.PatientID, o => o.MapFrom(s => s.RepAnonID ?? 0));
            // RepAnonID is left out of the create request, and the data manager reads the id from
            // the answer.
            CreateMap<Noah4Patient, CreatePatientRequest>()
                .ForMember(d => d.RepAnonID, o => o.Ignore());
            CreateMap<Noah4Patient, UpdatePatientLegacyRequest>();
            CreateMap<Session, Noah4Session>()
                .ForMember(d => d.SessionID, o => o.MapFrom(s => s.ID ?? 0))
                .ForMember(d => d.PatientID, o => o.MapFrom(s => s.PatientId));
            CreateMap<Noah4Session, CreateSessionLegacyRequest>();
            // ID is cast to int, with 0 when it is missing. Data_Type is cast to short, and
            // DataFmtStd comes from Data, or 0 when there is no Data.
            CreateMap<Noah.Cloud.App.Public.Model.Action, Noah4Action>()
                .ForMember(d => d.ActionID, o => o.MapFrom(s => (int)(s.ID ?? 0)))
                .ForMember(d => d.SessionID, o => o.MapFrom(s => s.SessionId))
                .ForMember(d => d.PatientID, o => o.MapFrom(s => s.PatientId))
                .ForMember(d => d.ModuleID, o => o.MapFrom(s => s.Module_Id))
                .ForMember(d => d.DataTypeCode, o => o.MapFrom(s => (short)s.Data_Type))
                .ForMember(d => d.DataFmtStd, o => o.MapFrom(s => (short)(s.Data == null ? 0 : s.Data.DataFmtStd)))
                .ForMember(d => d.RefActionIds, o => o.MapFrom(s => s.References.ToArray()))
                .ForMember(d => d.PublicData, o => o.Ignore());
            // Legacy_Action_Id is left out of the create request. A null RefActionIds is sent as
            // an empty list, so a new action without references still carries a list.
            CreateMap<Noah4Action, CreateActionLegacyRequest>()
                .ForMember(d => d.Legacy_Action_Id, o => o.Ignore())
                .ForMember(d => d.PatientId, o => o.MapFrom(s => s.PatientID))
                .ForMember(d => d.SessionId, o => o.MapFrom(s => s.SessionID))
                .ForMember(d => d.Module_Id, o => o.MapFrom(s => s.ModuleID))
                .ForMember(d => d.Data_Type, o => o.MapFrom(s => (int)s.DataTypeCode))
                .ForMember(d => d.References, o => o.MapFrom(s => s.RefActionIds ?? new int[0]))
                .ForMember(d => d.Data, o => o.Ignore());
            CreateMap<Noah4Action, UpdateActionLegacyRequest>()
                .ForMember(d => d.Module_Id, o => o.MapFrom(s => s.ModuleID))
                .ForMember(d => d.Data_Type, o => o.MapFrom(s => (int)s.DataTypeCode))
                .ForMember(d => d.References, o => o.MapFrom(s => s.RefActionIds ?? new int[0]))
                .ForMember(d => d.Data, o => o.Ignore());
            // The default map turns a stored action back into an update request when only its
            // references change.
            CreateMap<Noah.Cloud.App.Public.Model.Action, UpdateActionLegacyRequest>();
            // Data arrives as a Base64 string and is decoded to bytes; null stays null.
            CreateMap<PatientSetup, Noah4PatientModuleSetupData>()
                .ForMember(d => d.PatientID, o => o.MapFrom(s => s.PatientId))
                .ForMember(d => d.ModuleID, o => o.MapFrom(s => s.ModuleId))
                .ForMember(d => d.Data, o => o.MapFrom(s => s.Data == null ? null : Convert.FromBase64String(s.Data)));
            CreateMap<PatientIdentification, Noah4PatientIdentification>()
                .ForMember(d => d.PatientID, o => o.MapFrom(s => s.PatientId));
            CreateMap<Noah4PatientIdentification, CreatePatientIdentificationRequest>();
            // A comment is a metadata entry: its value becomes the text and its timestamp the
            // creation date.
            CreateMap<PatientMetadata, Noah4PatientComment>()
                .ForMember(d => d.PatientID, o => o.MapFrom(s => s.PatientId))
                .ForMember(d => d.Comment, o => o.MapFrom(s => s.MetadataValue))
                .ForMember(d => d.CreateDate, o => o.MapFrom(s => s.Timestamp));
            // Name joins first and last name, and Trim removes the spare space. For example, a
            // null first name and last name "X" give " X", which becomes "X".
            CreateMap<CompleteUserAccount, Noah4User>()
                .ForMember(d => d.UserID, o => o.MapFrom(s => s.LegacyId))
                .ForMember(d => d.Name, o => o.MapFrom(s => (s.FirstName + " " + s.LastName).Trim()));
            // The whole Name goes into LastName, so a user created here reads back with that same
            // Name through the map above.
            CreateMap<Noah4User, CreateUserAccountRequest>()
                .ForMember(d => d.LegacyId, o => o.MapFrom(s => s.UserID))
                .ForMember(d => d.LastName, o => o.MapFrom(s => s.Name));
            // A category without FieldTech_ID maps to id 0.
            CreateMap<PatientCategory, Noah4Category>()
                .ForMember(d => d.CategoryID, o => o.MapFrom(s => s.FieldTech_ID ?? 0));
            CreateMap<Noah4Category, CreatePatientCategoryRequest>()
                .ForMember(d => d.FieldTech_ID, o => o.Ignore());
            // On update, the category id is sent as FieldTech_ID; on create it is left out.
            CreateMap<Noah4Category, UpdatePatientCategoryRequest>()
                .ForMember(d => d.FieldTech_ID, o => o.MapFrom(s => s.CategoryID));
        }
    }

    /// <summary>
    /// Conversions to the Noah4 types through the profile of the current data manager.
    /// </summary>
    internal static class Noah4Conversions
    {
        /// <summary>
        /// These conversions require CloudDataManager.Current, which is set only after a data
        /// manager's constructor has finished.
        /// </summary>
        internal static Noah4PatientGroup ConvertToNoah4(this PatientGroup patientGroup)
        {
            return CloudDataManager.Current.Mapper.Map<Noah4PatientGroup>(patientGroup);
        }

        internal static Noah4UserPatientGroup ConvertToNoah4(this NoahDataObjects.UserPatientGroup userPatientGroup)
        {
            return CloudDataManager.Current.Mapper.Map<Noah4UserPatientGroup>(userPatientGroup);
        }

        internal static Noah4PatientPatientGroup ConvertToNoah4(this NoahDataObjects.PatientPatientGroup patientPatientGroup)
        {
            return CloudDataManager.Current.Mapper.Map<Noah4PatientPatientGroup>(patientPatientGroup);
        }
    }
}
