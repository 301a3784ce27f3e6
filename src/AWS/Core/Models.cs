/*
 * Data shapes returned by LambdaRequestManager: one response struct per call, the user, PDF and
 * archive records they carry, and the FormErrorType codes they report. Most responses pair a
 * Success flag with an ErrorType. Because they are structs, an unset response defaults to Success
 * false and ErrorType None. PDFInfo embeds the Spark enums and an ArchiveInfo array. UserInfo is
 * the only class here, so copies of a response share it by reference.
 */
using Spark;
using System;

namespace AWS.Core
{
    public struct SignupUserResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }
    
    /// <summary>
    /// Values follow declaration order, so None is 0 and the default, and Unknown is 12. Inserting
    /// a member in the middle shifts the number of every member after it.
    /// </summary>
    public enum FormErrorType
    {
        None,
        UsernameNotExist,
        EmailIsInvalid,
        NoAccountAssociated,
        PasswordIsIncorrect,
        NoEmailSpecified, 
        EmailInUse,
        ConfirmPasswordIncorrect,
        Least8Characters,
        PasswordDifferentPrevious,
        UsernameInUse,
        LambdaError,
        Unknown,
        Success,
        DontHaveAccess,
        UserDeleted,
        PDFDeleted,
        DownloadComplete, 
        UploadComplete,
        PDFGenerateComplete,
        PDFValidate,
        ArchiveValidate
    }
    
    public struct UserInfoListResponse
    {
        /// <summary>
        /// Null whenever the refresh call failed, since the default struct is returned.
        /// </summary>
        public UserInfo[] UserList;
        public FormErrorType ErrorType;
    }

    public struct UserPDFInfoListResponse
    {
        public PDFInfo[] PdfList;
        public FormErrorType ErrorType;
    }
    
    /// <summary>
    /// Being a class, it is null by default inside UserIsAdminResponse, unlike the struct fields
    /// around it.
    /// </summary>
    public class UserInfo
    {
        public int UserNumber;
        public string Name;
        public string Email;
        public string Phone;
        public bool IsVerified;
    }

    /// <summary>
    /// Dates, money amounts and bank details are held as strings; Quantity is the only integer
    /// field.
    /// </summary>
    public struct PDFInfo
    {
        public AssuranceType AssuranceType;
        public ProductUnitType ProductUnitType;
        public ProductType  ProductType;
        public SituationType SituationType;
        public ProductionType ProductionType;
        /// <summary>
        /// Unlike the other enums here, CuponType members have explicit values, so casting one
        /// gives 12, 4, 2 or 1 rather than its position.
        /// </summary>
        public CuponType CuponType;
        
        /// <summary>
        /// Null until set; each entry describes one archive.
        /// </summary>
        public ArchiveInfo[] Archives;

        public string UserEmail;
        public string Name;
        public string Country;
        public string Job;
        public string Address;
        public string Cpf;
        public int Quantity;
        public string GoalDate;
        public string EmissionDate;
        public string CprNumber;
        public string NominalValue;
        public string RevenueValue;
        public string ClientBankName;
        public string ClientBankAgent;
        public string ClientBankAccount;
        public string EmitterBankName;
        public string EmitterBankAgent;
        public string EmitterBankAccount;
        public string AssuranceQuantity;
        public string MeterCubic;
        public string Localization;
        public string Juros;
        
        public bool IsVerified;
    }

    public struct ArchiveInfo
    {
        public string KeyName;
        public string ArchiveName;
        /// <summary>
        /// Defaults to false, like PDFInfo.IsVerified and UserInfo.IsVerified.
        /// </summary>
        public bool IsVerified;
    }

    public struct UserLoginResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct UserIsAdminResponse
    {
        public bool Success;
        public UserInfo UserInfo;
        public FormErrorType ErrorType;
    }

    public struct TryDeleteUserResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct CPRDocResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct TryDeletePDFDocumentResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct TryUploadPDFResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }
    
    public struct CreateArchiveDoumentResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct TryDownloadPDFResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct ValidatePDFResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    public struct ValidateArchiveResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }

    /// <summary>
    /// The two recovery responses report failure as exception text in a string instead of a
    /// FormErrorType.
    /// </summary>
    public struct RecoveryPasswordResponse
    {
        public bool Success;
        public string Exception;
    }

    public struct RecoveryPasswordConfirmResponse
    {
        public bool Success;
        public string Exception;
    }

    public struct ChangeUserParametersResponse
    {
        public bool Success;
        public FormErrorType ErrorType;
    }
}
