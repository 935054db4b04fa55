using AutoMapper;
using Noah.Cloud.App.Public.Model;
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
            CreateMap<VersionInfo, CloudVersionInfo>();
            CreateMap<NoahBlobSizeLimits, DatabaseBlobs>();
            CreateMap<PatientGroup, Noah4PatientGroup>()
                .ForMember(d => d.Guid, o => o.MapFrom(s => s.Guid.Guid));
            CreateMap<NoahDataObjects.UserPatientGroup, Noah4UserPatientGroup>()
                .ForMember(d => d.User, o => o.MapFrom(s => s.User.Guid))
                .ForMember(d => d.PatientGroup, o => o.MapFrom(s => s.PatientGroup.Guid.Guid));
            CreateMap<NoahDataObjects.PatientPatientGroup, Noah4PatientPatientGroup>()
                .ForMember(d => d.Patient, o => o.MapFrom(s => s.Patient.Guid.Guid))
                .ForMember(d => d.PatientGroup, o => o.MapFrom(s => s.PatientGroup.Guid.Guid));
        }
    }

    /// <summary>
    /// Conversions to the Noah4 types through the profile of the current data manager.
    /// </summary>
    internal static class Noah4Conversions
    {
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
