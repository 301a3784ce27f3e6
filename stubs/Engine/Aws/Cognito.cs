// Stand-in for the Cognito client packages (AWSSDK.CognitoIdentity, AWSSDK.CognitoIdentityProvider,
// Amazon.Extensions.CognitoAuthentication). Sign-in is plain, user name and password without SRP,
// as a sign-in service's stand-in; every call goes to the cloud stand-in. Not the AWS SDK.
using System;
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using AwsStandIn;

namespace Amazon.CognitoIdentity
{
	/// <summary>
	/// Fetches temporary keys for the signed-in IdToken from the cloud stand-in. Without an IdToken,
	/// as for the identity pool credentials that back the provider client, none are issued.
	/// </summary>
	public class CognitoAWSCredentials : RefreshingAWSCredentials
	{
		private readonly string _idToken;

		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) : this(identityPoolId, region, null)
		{
		}

		/// <summary>
		/// identityPoolId and region are ignored in this stub, unlike AWSSDK.CognitoIdentity, which
		/// uses them to obtain an identity from the pool.
		/// </summary>
		internal CognitoAWSCredentials(string identityPoolId, RegionEndpoint region, string idToken)
		{
			_idToken = idToken;
		}

		protected override CredentialsRefreshState GenerateNewCredentials()
		{
			return GenerateNewCredentialsAsync().GetAwaiter().GetResult();
		}

		protected override async Task<CredentialsRefreshState> GenerateNewCredentialsAsync()
		{
			var keys = await CloudClient.CallAsync<CredentialsResponse>("AWSCognitoIdentityService.GetCredentialsForIdentity", new { IdToken = _idToken }).ConfigureAwait(false);
			return new CredentialsRefreshState(new ImmutableCredentials(keys.AccessKeyId, keys.SecretKey, keys.SessionToken), keys.Expiration);
		}

		private class CredentialsResponse : AmazonWebServiceResponse
		{
			public string AccessKeyId { get; set; }
			public string SecretKey { get; set; }
			public string SessionToken { get; set; }
			public DateTime Expiration { get; set; }
		}
	}
}

namespace Amazon.CognitoIdentityProvider
{
	public class AmazonCognitoIdentityProviderClient
	{
		private const string Service = "AWSCognitoIdentityProviderService.";

		/// <summary>
		/// Both arguments are ignored here, unlike the SDK client, which uses the region to choose
		/// its endpoint.
		/// </summary>
		public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
		{
		}

		public Task<RevokeTokenResponse> RevokeTokenAsync(RevokeTokenRequest request) => CloudClient.CallAsync<RevokeTokenResponse>(Service + "RevokeToken", request);

		public Task<ForgotPasswordResponse> ForgotPasswordAsync(ForgotPasswordRequest request) => CloudClient.CallAsync<ForgotPasswordResponse>(Service + "ForgotPassword", request);

		public Task<ConfirmForgotPasswordResponse> ConfirmForgotPasswordAsync(ConfirmForgotPasswordRequest request) => CloudClient.CallAsync<ConfirmForgotPasswordResponse>(Service + "ConfirmForgotPassword", request);

		internal Task<Extensions.CognitoAuthentication.CognitoUserSession> InitiateAuthAsync(string username, string password) =>
			CloudClient.CallAsync<Extensions.CognitoAuthentication.CognitoUserSession>(Service + "InitiateAuth", new { Username = username, Password = password });
	}
}

namespace Amazon.CognitoIdentityProvider.Model
{
	public class RevokeTokenRequest
	{
		public string Token { get; set; }
		public string ClientId { get; set; }
	}

	public class RevokeTokenResponse : AmazonWebServiceResponse
	{
	}

	public class ForgotPasswordRequest
	{
		public string ClientId { get; set; }
		public string Username { get; set; }
	}

	public class ForgotPasswordResponse : AmazonWebServiceResponse
	{
	}

	public class ConfirmForgotPasswordRequest
	{
		public string ClientId { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string ConfirmationCode { get; set; }
	}

	public class ConfirmForgotPasswordResponse : AmazonWebServiceResponse
	{
	}
}

namespace Amazon.Extensions.CognitoAuthentication
{
	public class CognitoUserPool
	{
		/// <summary>
		/// All three arguments are ignored; this pool keeps no state.
		/// </summary>
		public CognitoUserPool(string poolID, string clientID, AmazonCognitoIdentityProviderClient provider)
		{
		}
	}

	public class InitiateSrpAuthRequest
	{
		public string Password { get; set; }
	}

	/// <summary>
	/// Empty in this stub, unlike the library's AuthFlowResponse, which carries the
	/// AuthenticationResult and any challenge; here the tokens land only in SessionTokens.
	/// </summary>
	public class AuthFlowResponse
	{
	}

	public class CognitoUserSession : AmazonWebServiceResponse
	{
		public string AccessToken { get; set; }
		public string IdToken { get; set; }
		public string RefreshToken { get; set; }
	}

	public class CognitoUser
	{
		private readonly string _userID;
		private readonly AmazonCognitoIdentityProviderClient _provider;

		public CognitoUser(string userID, string clientID, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider)
		{
			_userID = userID;
			ClientID = clientID;
			_provider = provider;
		}

		public string ClientID { get; }
		public CognitoUserSession SessionTokens { get; private set; }

		public async Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest request)
		{
			SessionTokens = await _provider.InitiateAuthAsync(_userID, request.Password).ConfigureAwait(false);
			return new AuthFlowResponse();
		}

		public void SignOut()
		{
			SessionTokens = null;
		}

		public CognitoAWSCredentials GetCognitoAWSCredentials(string identityPoolID, RegionEndpoint region)
		{
			return new CognitoAWSCredentials(identityPoolID, region, SessionTokens.IdToken);
		}
	}
}
