/*
 * Defines plain data classes for authentication, writeback status, integrator details, users,
 * locations and businesses. AuthResponse wraps AuthDetails, which nests a Business and a Location,
 * so one authentication reply carries the account flags together with the location and business
 * records. The classes hold only auto-properties with no logic, so any defaults or checks come
 * from the code that fills them.
 */
using System;
using System.Reflection;

namespace DataModels.SysaRioModel
{
    /// <summary>
    /// BaseModels has no access modifier, so it is internal to this assembly, and it has no
    /// members.
    /// </summary>
    class BaseModels
    {

    }
    /// <summary>
    /// Bundles a location ID, an API key and a hardware ID into one object.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class AuthRequest
    {
        public string LocationId { get; set; }
        public string ApiKey { get; set; }
        public string HardwareID { get; set; }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class WritebackStatusUpdateRequest
    {
        public string WritebackID { get; set; }
        /// <summary>
        /// WritebackStatus is a single bool, so the outcome is only true or false. WritebackTime is
        /// a string, and Error and CreatedEntityID stay null unless set.
        /// </summary>
        public bool WritebackStatus { get; set; }
        public string WritebackTime { get; set; }
        public string Error { get; set; }
        public string CreatedEntityID { get; set; }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class CRMIntegratorDetails
    {
        public int RowNumber { get; set; }
        public string IntegratorID { get; set; }
        public string BusinessID { get; set; }
        public string LocationID { get; set; }
        public string SQSURL { get; set; }
        public string MachineName { get; set; }
        public string CRMName { get; set; }
        public string CRMVersion { get; set; }
        public string CRMAdditionalInfo { get; set; }
        /// <summary>
        /// LastSyncTime is a non-nullable DateTime, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime LastSyncTime { get; set; }
        public bool IsActive { get; set; }
        public bool IsOverRider { get; set; }
        public string ScheduleInfo { get; set; }
    }
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class AuthDetails
    {
        public string LocationId { get; set; }
        public string ApiKey { get; set; }
        public string BusinessId { get; set; }
        /// <summary>
        /// isAuthenticated and isAccountLocked are independent flags, so nothing here stops both
        /// from being true at once.
        /// </summary>
        public bool isAuthenticated { get; set; }
        public bool isAccountLocked { get; set; }
        /// <summary>
        /// Business and location stay null unless assigned, unlike SavedBusinessModel, whose
        /// constructor creates its own instances.
        /// </summary>
        public Business Business { get; set; }
        public Location location { get; set; }
        public bool isBetaAccount { get; set; }

    }
    public class AuthResponse
    {
        /// <summary>
        /// AuthDetails stays null unless assigned, so a response can carry only a Message.
        /// </summary>
        public string Message { get; set; }
        public AuthDetails AuthDetails { get; set; }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class User
    {
        public string BusinessID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string UserPass { get; set; }
        public string UserFName { get; set; }
        public string UserLName { get; set; }
        public string UserEmail { get; set; }
        public string UserCell { get; set; }
        public bool is2StepEnabled { get; set; }
        public string TwoStepPassHash { get; set; }
        /// <summary>
        /// TwoStepPassGenDate, LastLogin and UserRegistrationDate are non-nullable, so each reads
        /// as DateTime.MinValue until set.
        /// </summary>
        public DateTime TwoStepPassGenDate { get; set; }
        public bool isAccountLocked { get; set; }
        public bool isActive { get; set; }
        public DateTime LastLogin { get; set; }
        public string UserType { get; set; }
        /// <summary>
        /// LocationIDs is a single string rather than a collection, so several IDs have to be
        /// encoded within that one value.
        /// </summary>
        public string LocationIDs { get; set; }
        public DateTime UserRegistrationDate { get; set; }
        public string UserPhotoURL { get; set; }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class Location
    {
        public string LocationID { get; set; }
        public string LocationName { get; set; }
        public string LocationAddress1 { get; set; }
        public string LocationAddress2 { get; set; }
        public string LocationCity { get; set; }
        public string LocationState { get; set; }
        public string LocationZip { get; set; }
        public string LocationCountry { get; set; }
        public string BusinessID { get; set; }
        public string APIKey { get; set; }
        public bool isActive { get; set; }
        public DateTime AddedDate { get; set; }
        public string LocationEmail { get; set; }
        public string LocationPhone { get; set; }
        public string LocationLogoURL { get; set; }
        public string LocationDescription { get; set; }
        public string SurchargeType { get; set; }
        /// <summary>
        /// SurchargeValue is a double kept apart from the string SurchargeType, and nothing in this
        /// class links the two.
        /// </summary>
        public double SurchargeValue { get; set; }
        public bool EnableSurchargeOverRide { get; set; }
        public string LocationWebsite { get; set; }
        public string LocationEmailCardPayTemplate { get; set; }
        public string LocationEmailCardTokenizationTemplate { get; set; }
        public int TimeDifferenceMin { get; set; }

    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class Business
    {
        public string BusinessID { get; set; }
        public string BusinessName { get; set; }
    }

    /// <summary>
    /// Carries the IntegratorID, BusinessID, LocationID and ScheduleInfo properties of
    /// CRMIntegratorDetails without its other fields.
    /// </summary>
    public class UpdateCRMIntegratorMaster
    {
        public string IntegratorID { get; set; }
        public string BusinessID { get; set; }
        public string LocationID { get; set; }
        public string ScheduleInfo { get; set; }
    }
}
