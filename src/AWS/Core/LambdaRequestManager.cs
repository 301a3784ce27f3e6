/*
 * Unity component that signs a user in to a Cognito user pool and then reaches the backend with
 * the credentials from that login. It does this either by passing request structs to
 * LambdaHelper.SendRequestAsync or by moving files to and from an S3 bucket. Initialize must run
 * first: it stores the build config and creates the identity provider client that login, logout
 * and the password-reset calls share. LoginAsync fills User and _userCredentials, which every
 * later Lambda or S3 call reads, and LogoutAsync revokes the refresh token and clears that state.
 * Initialize, LogoutAsync and the two password-reset calls let exceptions through; each other
 * method catches them, logs them and returns a response with ErrorType Unknown. Every client here
 * is bound to RegionEndpoint.SAEast1.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.S3;
using Amazon.S3.Transfer;
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;

namespace AWS.Core
{
    /// <summary>
    /// A MonoBehaviour, so it lives on a GameObject. It has no Awake or Start here, so Initialize
    /// has to be called explicitly before any other method.
    /// </summary>
    public sealed class LambdaRequestManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize. It supplies the pool ids, the app client id and the bucket name to
        /// every later call.
        /// </summary>
        private AwsBuildConfig _awsConfig;

        /// <summary>
        /// Created once in Initialize. Login, logout and both password-reset methods reuse this one
        /// client instead of building their own.
        /// </summary>
        private AmazonCognitoIdentityProviderClient _identityProvider;

        /// <summary>
        /// Assigned only when LoginAsync succeeds and disposed in LogoutAsync. Every Lambda and S3
        /// method passes it along, so before the first successful login those calls receive the
        /// field's initial null.
        /// </summary>
        private CognitoAWSCredentials _userCredentials;

        /// <summary>
        /// Set only after SRP authentication succeeds, and set back to null by LogoutAsync.
        /// </summary>
        public CognitoUser User { get; private set; }
        public CognitoAWSCredentials UserCredentials => _userCredentials;
        /// <summary>
        /// Reads the token from the current session, so it only has a value between a successful
        /// LoginAsync and the next LogoutAsync.
        /// </summary>
        public string AccessToken => User.SessionTokens.AccessToken;

        public void Initialize(AwsBuildConfig awsConfig)
        {
            _awsConfig = awsConfig;
            // These credentials carry only the identity pool id. They are used solely to build the
            // provider client below; the user's own credentials come later from LoginAsync.
            CognitoAWSCredentials identityPoolCredentials = new CognitoAWSCredentials(_awsConfig.IdentityPoolId, RegionEndpoint.SAEast1);
            _identityProvider = new AmazonCognitoIdentityProviderClient(identityPoolCredentials, RegionEndpoint.SAEast1);
        }

        public async UniTask LogoutAsync()
        {
            // The revoke request takes the refresh token and client id from User, so it must be
            // built before User is cleared. With no logged-in user, reading User here throws
            // before anything is sent.
            RevokeTokenRequest revokeToken = new RevokeTokenRequest
            {
                Token = User.SessionTokens.RefreshToken,
                ClientId = User.ClientID
            };

            // If revocation throws, the exception leaves the method, and the local sign-out,
            // disposal and clearing below never run.
            await _identityProvider.RevokeTokenAsync(revokeToken);
            User.SignOut();
            // After disposal the field still refers to the disposed object until the next
            // successful LoginAsync assigns a new one.
            _userCredentials.Dispose();
            User = null;
        }

        /// <summary>
        /// Builds a fresh pool object and user object from the config on each call, then runs SRP
        /// authentication with the password. User and credentials are stored only once that
        /// succeeds. If the exchange throws for any reason, the catch returns Success false with
        /// ErrorType Unknown, and User and _userCredentials keep whatever they held before.
        /// </summary>
        public async UniTask<UserLoginResponse> LoginAsync(string username, string password)
        {
            //User Pool
            CognitoUserPool userPool = new CognitoUserPool(_awsConfig.UserPoolId, _awsConfig.AppClientId, _identityProvider);

            //Cognito User
            CognitoUser user = new CognitoUser(username, _awsConfig.AppClientId, userPool, _identityProvider);

            //Login API Request            
            var authRequest = new InitiateSrpAuthRequest()
            {
                Password = password
            };

            // A default struct has Success false and ErrorType None, the first enum member (0). A
            // successful login therefore returns ErrorType None, not FormErrorType.Success.
            UserLoginResponse response = default;

            try
            {
                var authResponse = await user.StartWithSrpAuthAsync(authRequest);

                // These are the credentials tied to the authenticated user for the identity pool.
                // All later Lambda and S3 calls sign with them.
                _userCredentials = user.GetCognitoAWSCredentials(_awsConfig.IdentityPoolId, RegionEndpoint.SAEast1);
                User = user;
                response.Success = true;
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to login with exception:\n{e}");
                response.Success = false;
                // Every login failure maps to Unknown; none of the more specific FormErrorType
                // codes is chosen here.
                response.ErrorType = FormErrorType.Unknown;

                return response;
            }
        }

        /// <summary>
        /// Starts the pool's forgot-password flow, using the email as the username. It returns true
        /// only on HTTP 200. There is no try/catch, so client exceptions reach the caller.
        /// </summary>
        public async UniTask<bool> RequestResetPasswordAsync(string email)
        {
            var request = new ForgotPasswordRequest()
            {
                ClientId = _awsConfig.AppClientId,
                Username = email
            };

            var response = await _identityProvider.ForgotPasswordAsync(request);

            return response.HttpStatusCode == System.Net.HttpStatusCode.OK;
        }

        /// <summary>
        /// Completes a reset begun by RequestResetPasswordAsync by sending the confirmation code
        /// together with the new password. Like that method, it returns true only on HTTP 200 and
        /// lets exceptions reach the caller.
        /// </summary>
        public async UniTask<bool> CreateNewPasswordAsync(string code, string email, string password)
        {
            var request = new ConfirmForgotPasswordRequest()
            {
                ClientId = _awsConfig.AppClientId,
                Password = password,
                Username = email,
                ConfirmationCode = code
            };

            var response = await _identityProvider.ConfirmForgotPasswordAsync(request);

            return response.HttpStatusCode == System.Net.HttpStatusCode.OK;
        }

        /// <summary>
        /// Sends the sign-up payload to the backend handler, signed with the currently held
        /// credentials. Unlike most siblings, it returns after the try/catch, but the outcome is
        /// the same.
        /// </summary>
        public async UniTask<SignupUserResponse> SignupUserAsync(SignupUserRequest request)
        {
            // If SendRequestAsync throws, the assignment in the try never happens, so the result
            // stays default (Success false) and only ErrorType becomes Unknown.
            SignupUserResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<SignupUserResponse>(request, _userCredentials);
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
            }

            return response;
        }

        /// <summary>
        /// Returns whatever SendRequestAsync yields. On an exception UserList stays null and
        /// ErrorType is Unknown, so callers should check ErrorType before reading the list.
        /// </summary>
        public async UniTask<UserInfoListResponse> RefreshUserListAsync(RefreshUserPoolRequest request)
        {
            UserInfoListResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<UserInfoListResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// ParameterType in the request says whether ParameterValue holds a new email, phone, name
        /// or password for UserEmail. Failure is reported as ErrorType Unknown with Success false.
        /// </summary>
        public async UniTask<ChangeUserParametersResponse> ChangeUserParametersAsync(ChangeUserParametersRequest request)
        {
            ChangeUserParametersResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<ChangeUserParametersResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Fetches the PDF list for the UserEmail in the request. On failure PdfList is null.
        /// </summary>
        public async UniTask<UserPDFInfoListResponse> RefreshUserPDFListAsync(RefreshUserPDFPoolRequest request)
        {
            UserPDFInfoListResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<UserPDFInfoListResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }
        
        /// <summary>
        /// Shares the response type with RefreshUserPDFListAsync, but its request carries only the
        /// access token and names a different handler.
        /// </summary>
        public async UniTask<UserPDFInfoListResponse> RefreshClientPDFListAsync(RefreshClienPDFPoolRequest request)
        {
            UserPDFInfoListResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<UserPDFInfoListResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Success and UserInfo come from the handler's reply. On an exception UserInfo, a class
        /// field, stays null and Success stays false.
        /// </summary>
        public async UniTask<UserIsAdminResponse> UserIsAdminAsync(UserIsAdminRequest request)
        {
            UserIsAdminResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<UserIsAdminResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Asks the handler to delete the account named by UserEmail. Failure yields Success false
        /// and ErrorType Unknown.
        /// </summary>
        public async UniTask<TryDeleteUserResponse> TryDeleteUserAsync(TryDeleteUserRequest request)
        {
            TryDeleteUserResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<TryDeleteUserResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Creation and update both go through this one call; the request's IsUpdateDoc flag
        /// carries the distinction to the handler.
        /// </summary>
        public async UniTask<CPRDocResponse> CreateOrUpdateCPRDocAsync(CreateCPRDocRequest request)
        {
            CPRDocResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<CPRDocResponse>(request, _userCredentials);
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
            }

            return response;
        }
        
        /// <summary>
        /// The document is identified by PDFDocumentID together with UserEmail.
        /// </summary>
        public async UniTask<TryDeletePDFDocumentResponse> TryDeletePDFDocumentAsync(TryDeletePDFDocumentRequest request)
        {
            TryDeletePDFDocumentResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<TryDeletePDFDocumentResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Reuses TryDeletePDFDocumentResponse as its result. The archive is identified by
        /// CPRDocumentID and KeyName instead of a PDF id.
        /// </summary>
        public async UniTask<TryDeletePDFDocumentResponse> TryDeleteArchiveDocumentAsync(TryDeleteArchiveDocumentRequest request)
        {
            TryDeletePDFDocumentResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<TryDeletePDFDocumentResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }
        
        /// <summary>
        /// Sends CPRDocumentID and KeyName to the archive validation handler; the error handling
        /// matches the other Lambda calls.
        /// </summary>
        public async UniTask<ValidateArchiveResponse> ValidateArchiveDocumentAsync(ValidateArchiveDocumentRequest request)
        {
            ValidateArchiveResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<ValidateArchiveResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }
        
        /// <summary>
        /// Talks to S3 directly rather than through SendRequestAsync, so the request's
        /// LambdaFunction is not read here. The local file at Path is stored in the configured
        /// bucket under FileKeyName.
        /// </summary>
        public async UniTask<TryUploadPDFResponse> TryUploadArchiveAsync(TryUploadPDFRequest request)
        {
            // A new struct equals default: Success false and ErrorType None until a branch below
            // sets one of them.
            var response = new TryUploadPDFResponse();
            try
            {
                // A new S3 client is built per call, so credentials changed by a later login are
                // picked up; it is released when the call ends.
                using var s3Client = new AmazonS3Client(_userCredentials, RegionEndpoint.SAEast1);
                using var transferUtility = new TransferUtility(s3Client);
                // The await completes only when the transfer finishes, so Success is set only
                // after the object has been written.
                await transferUtility.UploadAsync(request.Path, _awsConfig.BucketNameKey, request.FileKeyName);
                Debug.LogWarning("Upload completed");

                response.Success = true;
                return response;
            }
            catch (System.Exception ex)
            {
                // Any exception from building the clients or from the transfer lands here. Success
                // stays false and ErrorType becomes Unknown.
                Debug.LogError("Unknown encountered on server. Message:'{0}' when writing an object" + ex.Message);
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }
        
        /// <summary>
        /// Sends ArchiveInfo together with CPRKey and UserEmail to the archive-creation handler.
        /// </summary>
        public async UniTask<CreateArchiveDoumentResponse> CreateArchiveDocumentAsync(CreateArquiveDocumentRequest request)
        {
            CreateArchiveDoumentResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<CreateArchiveDoumentResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Mirror of the upload: fetches the object stored under FileKeyName in the configured
        /// bucket and writes it to the local Path.
        /// </summary>
        public async UniTask<TryDownloadPDFResponse> TryDownloadPDFFileAsync(TryDownloadPDFRequest request)
        {
            var response = new TryDownloadPDFResponse();
            try
            {
                // As in the upload, a fresh client and transfer utility are built per call and
                // disposed by the using declarations when the method returns.
                using var s3Client = new AmazonS3Client(_userCredentials, RegionEndpoint.SAEast1);
                using var transferUtility = new TransferUtility(s3Client);
                var transferRequest = new TransferUtilityDownloadRequest
                {
                    BucketName = _awsConfig.BucketNameKey, 
                    Key = request.FileKeyName, 
                    FilePath = request.Path
                };

                // Success is set only after this await returns, which is after the transfer has
                // completed.
                await transferUtility.DownloadAsync(transferRequest);
                Debug.LogWarning($"File downloaded to: {transferRequest.FilePath}");
                
                response.Success = true;
                return response;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Unknown encountered on server. Message:'{0}' when writing an object" + ex.Message);
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }

        /// <summary>
        /// Same pattern as the archive validation, but the document is identified by PDFDocumentID.
        /// </summary>
        public async UniTask<ValidatePDFResponse> ValidatePDFDocumentAsync(ValidatePDFDocumentRequest request)
        {
            ValidatePDFResponse response = default;
            try
            {
                response = await LambdaHelper.SendRequestAsync<ValidatePDFResponse>(request, _userCredentials);
                return response;
            }
            catch (Exception e)
            {
                Debug.LogError($"- Failed to signUp with exception:\n{e}");
                response.ErrorType = FormErrorType.Unknown;
                return response;
            }
        }
    }

    /// <summary>
    /// Each request struct's public fields are the payload handed to SendRequestAsync. Its
    /// LambdaFunction is a constant, so every instance of a type names the same handler.
    /// </summary>
    public struct SignupUserRequest : IRequestBase
    {
        public string AccessToken;
        public string Name;
        public string Email;
        public string Phone;
        public string Password;
        public string LambdaFunction => "CreateUserHandler";
    }
    
    public struct RefreshUserPoolRequest : IRequestBase
    {
        public string AccessToken;
        public string LambdaFunction => "RefreshUserPoolHandler";
    }

    public struct LogoutRequest : IRequestBase
    {
        public string AccessToken;
        public string LambdaFunction => "LogoutAsync";
    }
    
    public struct RecoveryPasswordRequest : IRequestBase
    {
        public string Email;
        public string LambdaFunction => "RecoveryPasswordAsync";
    }
    
    public struct ResendEmailRequest : IRequestBase
    {
        public string LambdaFunction => "ResendEmailAsync";
    }

    public struct UserIsAdminRequest : IRequestBase
    {
        public string AccessToken;
        public string LambdaFunction => "IsAdminHandler";
    }

    public struct TryDeleteUserRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string LambdaFunction => "DeleteUserHandler";
    }

    /// <summary>
    /// Assigning PdfInfo copies the struct, but its Archives array is still shared by reference
    /// with the caller's copy.
    /// </summary>
    public struct CreateCPRDocRequest : IRequestBase
    {
        public string AccessToken;
        public PDFInfo PdfInfo;
        public bool IsUpdateDoc;
        public string LambdaFunction => "CreateCPRDocHandler";
    }
    
    public struct RefreshUserPDFPoolRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string LambdaFunction => "RefreshUserPDFPoolHandler";
    }

    public struct TryDeletePDFDocumentRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string PDFDocumentID;
        public string LambdaFunction => "DeletePDFDocumentHandler";
    }

    /// <summary>
    /// In TryUploadArchiveAsync, Path is the local source file and FileKeyName the S3 object key.
    /// </summary>
    public struct TryUploadPDFRequest : IRequestBase
    {
        public string Path;
        public string FileKeyName;
        public string LambdaFunction => "TryUploadPDFHandler";
    }

    /// <summary>
    /// In TryDownloadPDFFileAsync, Path is the local destination and FileKeyName the S3 key to
    /// fetch.
    /// </summary>
    public struct TryDownloadPDFRequest : IRequestBase
    {
        public string Path;
        public string FileKeyName;
        public string LambdaFunction => "TryDownloadPDFHandler";
    }

    /// <summary>
    /// Holds only the access token; unlike RefreshUserPDFPoolRequest, it has no UserEmail.
    /// </summary>
    public struct RefreshClienPDFPoolRequest : IRequestBase
    {
        public string AccessToken;
        public string LambdaFunction => "RefreshClientPDFPoolHandler";
    }
    
    public struct ValidatePDFDocumentRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string PDFDocumentID;
        public string LambdaFunction => "ValidatePDFDocumentHandler";
    }
    
    public struct TryDeleteArchiveDocumentRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string CPRDocumentID;
        public string KeyName;
        public string LambdaFunction => "DeleteArchiveDocumentHandler";
    }

    public struct CreateArquiveDocumentRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string CPRKey;
        public ArchiveInfo ArchiveInfo;
        public string LambdaFunction => "CreateArchiveDocumentHandler";
    }
    
    public struct ValidateArchiveDocumentRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string CPRDocumentID;
        public string KeyName;
        public string LambdaFunction => "ValidateArchiveDocumentHandler";
    }
    
    /// <summary>
    /// The enum type comes from Spark; ParameterValue is always a string, whichever field it
    /// replaces.
    /// </summary>
    public struct ChangeUserParametersRequest : IRequestBase
    {
        public string AccessToken;
        public string UserEmail;
        public string ParameterValue;
        public Spark.ChangeUserParameterType ParameterType;
        public string LambdaFunction => "ChangeUserParametersHandler";
    }
}
