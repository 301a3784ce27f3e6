using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Amazon.Runtime;
using AWS.Core;
using Xunit;

namespace Tests
{
	/// <summary>
	/// LambdaRequestManager as the program calls it, against the cloud stand-in.
	/// </summary>
	public class CloudTests
	{
		/// <summary>
		/// A change request that its function cannot read, so the function fails.
		/// </summary>
		private struct RequestWithoutParameterType : IRequestBase
		{
			/// <summary>
			/// The request names the change-parameters function but carries no parameter type. The
			/// function therefore fails, and SendRequestAsync raises AmazonServiceException.
			/// </summary>
			public string LambdaFunction => "ChangeUserParametersHandler";
			public string AccessToken;
			public string UserEmail;
		}

		[Fact]
		public async Task SignInReachesTheAdminAndAWrongPasswordIsUnknown()
		{
			using var session = new Session();
			LambdaRequestManager lambda = session.Lambda;

			// A wrong password comes back as the generic Unknown error, not a specific one.
			UserLoginResponse wrong = await lambda.LoginAsync(Session.AdminEmail, "wrongpass");
			Assert.Equal((false, FormErrorType.Unknown), (wrong.Success, wrong.ErrorType));

			UserLoginResponse login = await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			UserIsAdminResponse admin = await lambda.UserIsAdminAsync(new UserIsAdminRequest { AccessToken = lambda.AccessToken });
			Assert.Equal((true, FormErrorType.None), (login.Success, login.ErrorType));
			Assert.True(admin.Success);
			Assert.Equal(Session.AdminEmail, admin.UserInfo.Email);
		}

		[Fact]
		public async Task SignUpRefusesAnEmailInUseAndAClientCannotCallAdminFunctions()
		{
			using var session = new Session();
			LambdaRequestManager lambda = session.Lambda;
			await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			var request = new SignupUserRequest { AccessToken = lambda.AccessToken, Name = "Ana", Email = "ana@example.com", Phone = "1", Password = "senha1234" };

			// The first sign-up gives None. Sending the same request again gives EmailInUse.
			Assert.Equal(FormErrorType.None, (await lambda.SignupUserAsync(request)).ErrorType);
			Assert.Equal(FormErrorType.EmailInUse, (await lambda.SignupUserAsync(request)).ErrorType);
			var unreadable = new RequestWithoutParameterType { AccessToken = lambda.AccessToken, UserEmail = "ana@example.com" };
			await Assert.ThrowsAsync<AmazonServiceException>(async () => await unreadable.SendRequestAsync<ChangeUserParametersResponse>(null));

			// Signing in as the new client replaces lambda's token, so the calls below run with
			// client rights.
			await lambda.LoginAsync("ana@example.com", "senha1234");
			UserInfoListResponse list = await lambda.RefreshUserListAsync(new RefreshUserPoolRequest { AccessToken = lambda.AccessToken });
			UserIsAdminResponse admin = await lambda.UserIsAdminAsync(new UserIsAdminRequest { AccessToken = lambda.AccessToken });
			Assert.Equal(FormErrorType.DontHaveAccess, list.ErrorType);
			Assert.Null(list.UserList);
			// For a client, UserIsAdmin returns Success false with ErrorType None and still fills
			// in UserInfo. Success here means "is an admin", not that the call failed.
			Assert.Equal((false, FormErrorType.None, "Ana"), (admin.Success, admin.ErrorType, admin.UserInfo.Name));
		}

		[Fact]
		public async Task AStoredTitleIsListedAndAnUploadIsDownloadedAgain()
		{
			using var session = new Session();
			LambdaRequestManager lambda = session.Lambda;
			await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			var title = new PDFInfo { UserEmail = Session.AdminEmail, CprNumber = "001/2024", Name = "Fazenda", CuponType = Spark.CuponType.TRIMESTRAL };

			// The stored title is listed under its user's email, with its number and coupon type
			// kept.
			CPRDocResponse stored = await lambda.CreateOrUpdateCPRDocAsync(new CreateCPRDocRequest { AccessToken = lambda.AccessToken, PdfInfo = title });
			UserPDFInfoListResponse list = await lambda.RefreshUserPDFListAsync(new RefreshUserPDFPoolRequest { AccessToken = lambda.AccessToken, UserEmail = Session.AdminEmail });
			Assert.Equal((true, FormErrorType.None), (stored.Success, stored.ErrorType));
			Assert.Equal(("001/2024", Spark.CuponType.TRIMESTRAL), (list.PdfList[0].CprNumber, list.PdfList[0].CuponType));

			File.WriteAllText(session.PathIn("up.pdf"), "%PDF-1.4 contrato assinado");
			// The file is keyed by FileKeyName, here the title's number. Downloading writes it to
			// another path, and an unknown key gives Unknown.
			TryUploadPDFResponse upload = await lambda.TryUploadArchiveAsync(new TryUploadPDFRequest { Path = session.PathIn("up.pdf"), FileKeyName = "001/2024" });
			TryDownloadPDFResponse download = await lambda.TryDownloadPDFFileAsync(new TryDownloadPDFRequest { Path = session.PathIn("down.pdf"), FileKeyName = "001/2024" });
			TryDownloadPDFResponse missing = await lambda.TryDownloadPDFFileAsync(new TryDownloadPDFRequest { Path = session.PathIn("none.pdf"), FileKeyName = "002/2024" });
			Assert.True(upload.Success);
			Assert.True(download.Success);
			Assert.Equal("%PDF-1.4 contrato assinado", File.ReadAllText(session.PathIn("down.pdf")));
			Assert.Equal(FormErrorType.Unknown, missing.ErrorType);
		}

		[Fact]
		public async Task AfterLogoutAResetCodeSetsTheNewPassword()
		{
			using var session = new Session();
			LambdaRequestManager lambda = session.Lambda;
			await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			// The old token is kept to show that logout revokes it on the server, not only in the
			// client.
			string oldToken = lambda.AccessToken;
			await lambda.LogoutAsync();
			Assert.Null(lambda.User);
			Assert.Equal(FormErrorType.DontHaveAccess, (await lambda.RefreshUserListAsync(new RefreshUserPoolRequest { AccessToken = oldToken })).ErrorType);

			bool sent = false;
			// The reset code reaches the test only as mail printed to the console, so the call
			// runs to completion inside Capture. The code is then taken as the first run of six
			// digits.
			string mail = Session.Capture(() => sent = lambda.RequestResetPasswordAsync(Session.AdminEmail).GetAwaiter().GetResult());
			string code = Regex.Match(mail, @"\d{6}").Value;
			// The wrong code is chosen to always differ from the real one. Neither failed attempt
			// uses up the code, since it still works afterwards.
			var mismatch = await Assert.ThrowsAsync<AmazonServiceException>(async () => await lambda.CreateNewPasswordAsync(code == "000000" ? "111111" : "000000", Session.AdminEmail, "novasenha1"));
			var tooShort = await Assert.ThrowsAsync<AmazonServiceException>(async () => await lambda.CreateNewPasswordAsync(code, Session.AdminEmail, "curta"));
			bool changed = await lambda.CreateNewPasswordAsync(code, Session.AdminEmail, "novasenha1");
			Assert.True(sent);
			Assert.Equal(("CodeMismatchException", "InvalidPasswordException"), (mismatch.ErrorCode, tooShort.ErrorCode));
			Assert.True(changed);
			// After the reset, the old admin password is refused and the new one signs in.
			Assert.False((await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword)).Success);
			Assert.True((await lambda.LoginAsync(Session.AdminEmail, "novasenha1")).Success);
		}
	}
}
