// Stand-in for the cloud service's action models: actions, their data and previews, unbound actions and their requests.
using System;
using System.Collections.Generic;

namespace Noah.Cloud.App.Public.Model
{
    public enum ActionFieldGroup { Header, Data, References }

    public partial class ActionData
    {
        public string Format { get; set; }
        public string Value { get; set; }
        public int DataFmtStd { get; set; }
    }

    public partial class Action
    {
        public Guid Guid { get; set; }
        public long? ID { get; set; }
        public int PatientId { get; set; }
        public int SessionId { get; set; }
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Encoding { get; set; }
        public int Module_Id { get; set; }
        public int Module_Group { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
        public int Updated_By { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public ActionData Data { get; set; }
        public List<int> References { get; set; } = new List<int>();
    }

    public partial class CreateActionLegacyRequest
    {
        public int Legacy_Action_Id { get; set; }
        public int PatientId { get; set; }
        public int SessionId { get; set; }
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Encoding { get; set; }
        public int Module_Id { get; set; }
        public int Module_Group { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
        public int Updated_By { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public ActionData Data { get; set; }
        public List<int> References { get; set; } = new List<int>();
    }

    public partial class UpdateActionLegacyRequest
    {
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Encoding { get; set; }
        public int Module_Id { get; set; }
        public int Module_Group { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
        public int Updated_By { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public ActionData Data { get; set; }
        public List<int> References { get; set; } = new List<int>();
    }

    public partial class CreateImportActionsLegacyRequest
    {
        public List<CreateActionLegacyRequest> Actions { get; set; } = new List<CreateActionLegacyRequest>();
    }

    public partial class ActionPreview
    {
        public Guid Guid { get; set; }
        public Guid ActionGuid { get; set; }
        public int LegacyActionId { get; set; }
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Data { get; set; }
    }

    public partial class CreatePreviewRequest
    {
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Data { get; set; }
    }

    public partial class UpdatePreviewLegacyRequest
    {
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Data { get; set; }
    }

    public partial class ActionPreviewInfo
    {
        public Guid ActionGuid { get; set; }
        public int LegacyActionId { get; set; }
        public int Data_Type { get; set; }
        public string Created_With { get; set; }
        public bool HasPreview { get; set; }
    }

    public partial class UnBoundAction
    {
        public Guid Guid { get; set; }
        public int? ID { get; set; }
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Encoding { get; set; }
        public int Module_Id { get; set; }
        public int Module_Group { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
        public int Updated_By { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public ActionData Data { get; set; }
    }

    public partial class CreateUnBoundActionLegacyRequest
    {
        public int Legacy_UnBoundAction_Id { get; set; }
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Encoding { get; set; }
        public int Module_Id { get; set; }
        public int Module_Group { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public ActionData Data { get; set; }
    }

    public partial class UpdateUnBoundActionLegacyRequest
    {
        public int Created_By { get; set; }
        public string Created_With { get; set; }
        public int Data_Type { get; set; }
        public string Encoding { get; set; }
        public int Module_Id { get; set; }
        public int Module_Group { get; set; }
        public int State { get; set; }
        public int Type { get; set; }
        public int Updated_By { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public ActionData Data { get; set; }
    }

    public partial class NoahDataTypeInfo
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public int DataFmtStd { get; set; }
        public bool IsXml { get; set; }
    }

    public partial class ActionCategory
    {
        public Guid Guid { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
    }

    public partial class ModuleCategory
    {
        public Guid Guid { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
    }

    public partial class NoahProtocol
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
