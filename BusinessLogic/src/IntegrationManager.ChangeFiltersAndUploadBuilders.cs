using DataModels;
using DataModels.CRMModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        private sealed class UserListFilter
        {
            public List<CRMUser> Users;

            // A local user that the CRM no longer lists
            internal bool IsNotListed(CRMUser user)
            {
                return !Users.Any(u => u.CRMID == user.CRMID);
            }
        }

        private sealed class UserChangeFilter
        {
            public Dictionary<string, string> ExistingHashes;

            internal bool IsNew(CRMUser user)
            {
                return !ExistingHashes.ContainsKey(user.CRMID);
            }

            internal bool IsChanged(CRMUser user)
            {
                string rowHash;
                return ExistingHashes.TryGetValue(user.CRMID, out rowHash) && rowHash != user.LocalUserID;
            }
        }

        private sealed class StaffListFilter
        {
            public List<CRMStaff> Staffs;

            // A local staff member that the CRM no longer lists
            internal bool IsNotListed(CRMStaff staff)
            {
                return !Staffs.Any(s => s.CRMID == staff.CRMID);
            }
        }

        private sealed class StaffChangeFilter
        {
            public Dictionary<string, string> ExistingHashes;

            internal bool IsNew(CRMStaff staff)
            {
                return !ExistingHashes.ContainsKey(staff.CRMID);
            }

            internal bool IsChanged(CRMStaff staff)
            {
                string rowHash;
                return ExistingHashes.TryGetValue(staff.CRMID, out rowHash) && rowHash != staff.LocalStaffID;
            }
        }

        private sealed class NoteFilterSet
        {
            public HashSet<string> LocalNoteHashes;
            public HashSet<string> CrmNoteHashes;

            internal bool IsNew(CRMNote note)
            {
                return !LocalNoteHashes.Contains(note.LocalNoteID);
            }

            internal bool IsNotListed(CRMNote note)
            {
                return !CrmNoteHashes.Contains(note.LocalNoteID);
            }
        }

        private sealed class ContactSyncState
        {
            public List<CRMPatient> Patients;

            // A local patient that the CRM no longer lists
            internal bool IsNotListed(CRMPatient patient)
            {
                return !Patients.Any(p => p.CRMID == patient.CRMID);
            }
        }

        private sealed class PatientChangeFilter
        {
            public Dictionary<string, string> ExistingHashes;

            internal bool IsNew(CRMPatient patient)
            {
                return !ExistingHashes.ContainsKey(patient.CRMID);
            }

            internal bool IsChanged(CRMPatient patient)
            {
                string rowHash;
                return ExistingHashes.TryGetValue(patient.CRMID, out rowHash) && rowHash != patient.LocalPatientID;
            }
        }

        private abstract class UploadBuilder
        {
            public string BusinessId;
            public IntegrationManager Manager;
            public string Action;

            protected CRMUploadModel Build(string tableName, object record)
            {
                return new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = BusinessId,
                    LocationID = Manager.savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                    Action = Action,
                    HardwareID = string.Empty,
                    ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(record)),
                    TableName = tableName,
                    IsBulk = false,
                    RecordCount = 1
                };
            }
        }

        private sealed class UserUploadBuilder : UploadBuilder
        {
            internal CRMUploadModel BuildUserUpload(CRMUser user)
            {
                return Build("CRMUser", user);
            }
        }

        private sealed class StaffUploadBuilder : UploadBuilder
        {
            internal CRMUploadModel BuildStaffUpload(CRMStaff staff)
            {
                return Build("CRMStaff", staff);
            }
        }

        private sealed class NoteUploadBuilder : UploadBuilder
        {
            internal CRMUploadModel BuildNoteUpload(CRMNote note)
            {
                return Build("CRMNotes", note);
            }
        }
    }
}
