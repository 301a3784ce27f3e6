/*
 * Signs in through the login form and checks which screen each role reaches, how field errors are
 * shown and how the password visibility button behaves. The client case first creates its account
 * and title directly through server requests signed in as the admin, then signs in through the
 * scene.
 */
using System.Threading.Tasks;
using AWS.Core;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The login form through the scene, as a person uses it.
	/// </summary>
	public class LoginTests
	{
		[Fact]
		public void TheAdminReachesTheUserListInAdminMode()
		{
			using var session = new Session();
			session.SignIn();

			Assert.True(session.Shown("UserManager/_usersContent/1/_nameText"));
			Assert.Equal("admin@example.com", session.Text("UserManager/_usersContent/1/_emailText"));
			// activeSelf reads the button's own flag whether or not its view is on screen. The
			// flag is on for the admin and off for a client.
			Assert.True(session.Scene.Find("UserTittleView/_attachButton").activeSelf);
			Assert.False(session.Shown("WaitingPanel"));
		}

		[Fact]
		public async Task AClientReachesOwnTitles()
		{
			using var session = new Session();
			LambdaRequestManager lambda = session.Lambda;
			await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			await lambda.SignupUserAsync(new SignupUserRequest { AccessToken = lambda.AccessToken, Name = "Ana", Email = "ana@example.com", Phone = "1", Password = "senha1234" });
			// The title is stored under the new client's email, so it appears as row 1 of that
			// client's list.
			await lambda.CreateOrUpdateCPRDocAsync(new CreateCPRDocRequest { AccessToken = lambda.AccessToken, PdfInfo = new PDFInfo { UserEmail = "ana@example.com", CprNumber = "007/2024" } });

			session.SignIn("ana@example.com", "senha1234");

			Assert.Equal("007/2024", session.Text("UserTittleClientView/_usersContent/1/_numberText"));
			Assert.False(session.Shown("UserManager/_refreshButton"));
			Assert.False(session.Scene.Find("UserTittleView/_attachButton").activeSelf);
		}

		[Fact]
		public void EmptyOrShortFieldsAreMarkedAndAWrongPasswordShowsUnknown()
		{
			using var session = new Session();
			// An empty form marks the email as required and reports the empty password as too
			// short.
			session.Run("click LoginManager/_loginButton");
			Assert.Equal("Campo obrigatório.", session.Text("LoginManager/Email/_errorText"));
			Assert.Equal("A senha deve ter pelo menos 8 caracteres.", session.Text("LoginManager/Password/_errorText"));

			session.SignIn(Session.AdminEmail, "curta");
			Assert.Equal("A senha deve ter pelo menos 8 caracteres.", session.Text("LoginManager/Password/_errorText"));
			// The short password is rejected before any login, so no user gets set.
			Assert.Null(session.Lambda.User);

			// A well-formed but wrong password brings up the generic failure popup, and the
			// waiting panel is hidden again.
			session.SignIn(Session.AdminEmail, "errada123");
			Assert.Equal("Não foi possível concluir a operação. Verifique os dados e tente novamente.", session.Text("ErrorWarningPopup/_warningText"));
			Assert.True(session.Shown("ErrorWarningPopup/_warningText"));
			Assert.False(session.Shown("WaitingPanel"));
			Assert.False(session.Shown("UserManager/_refreshButton"));
		}

		[Fact]
		public void ThePasswordButtonShowsAndHidesThePassword()
		{
			using var session = new Session();
			session.Run("type LoginManager/Password segredo123");
			// The 'show' command prints each field. The hidden password prints as ten asterisks,
			// one for each of its ten characters.
			Assert.Contains("LoginManager/Password [**********]", session.Run("show"));

			// Each click on the button swaps which of the two images accompanies the text.
			string shown = session.Run("click LoginManager/Password/_button", "show");
			Assert.Contains("LoginManager/Password [segredo123]", shown);
			Assert.Contains("LoginManager/Password/_enableImage", shown);
			Assert.DoesNotContain("_disableImage", shown);

			string hidden = session.Run("click LoginManager/Password/_button", "show");
			Assert.Contains("LoginManager/Password [**********]", hidden);
			Assert.Contains("LoginManager/Password/_disableImage", hidden);
		}
	}
}
