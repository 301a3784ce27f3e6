/*
 * These tests drive the admin's account screens through Session.Run commands of the form "click
 * path" or "type path text", then read the scene back with Text, Shown and Scene.Find. They also
 * check the server's account list directly through the session's LambdaRequestManager, so each
 * screen action is confirmed on both sides. Every test starts a fresh Session and signs in before
 * acting. In the list, row 1 under _usersContent is the signed-in admin and row 2 is the account
 * the test adds.
 */
using System.Linq;
using System.Threading.Tasks;
using AWS.Core;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The admin's account jobs through the scene: list and search, sign up, delete, edit.
	/// </summary>
	public class AccountTests
	{
		/// <summary>
		/// Opens the sign-up form from the user list, fills in every field and submits it. The
		/// phone is typed as bare digits, and the tests later expect it back as "(11) 98765-4321".
		/// </summary>
		private static string[] SignUp(string email, string password) => new[]
		{
			"click UserManager/_signupeUserButton", "type SignUpManager/Name Maria Silva", $"type SignUpManager/Email {email}",
			"type SignUpManager/Phone 11987654321", $"type SignUpManager/Password {password}", "click SignUpManager/_signupButton"
		};

		/// <summary>
		/// Reads the account list straight from the server with the token the session's
		/// LambdaRequestManager currently holds, bypassing the scene. CloudTests shows that a
		/// non-admin token gets no list.
		/// </summary>
		private static async Task<UserInfo[]> ServerAccounts(Session session)
		{
			LambdaRequestManager lambda = session.Lambda;
			return (await lambda.RefreshUserListAsync(new RefreshUserPoolRequest { AccessToken = lambda.AccessToken })).UserList;
		}

		[Fact]
		public async Task TheListRefreshesAndSearchesByNameOrEmail()
		{
			using var session = new Session();
			session.SignIn();
			LambdaRequestManager lambda = session.Lambda;
			// The account is created on the server and not through the scene, so the list has no
			// row 2 until it is refreshed.
			await lambda.SignupUserAsync(new SignupUserRequest { AccessToken = lambda.AccessToken, Name = "Maria", Email = "m@x.com", Phone = "(11) 98765-4321", Password = "senha1234" });
			Assert.Null(session.Scene.Find("UserManager/_usersContent/2"));

			session.Run("click UserManager/_refreshButton");
			Assert.Equal(("2", "Maria", "m@x.com", "(11) 98765-4321"), (session.Text("UserManager/_usersContent/2/_numberText"),
				session.Text("UserManager/_usersContent/2/_nameText"), session.Text("UserManager/_usersContent/2/_emailText"), session.Text("UserManager/_usersContent/2/_phoneText")));
			// The admin's row shows as verified. The account made by SignupUserAsync shows as
			// unverified.
			Assert.True(session.Shown("UserManager/_usersContent/1/_verfiedGameObject"));
			Assert.True(session.Shown("UserManager/_usersContent/2/_unverfiedGameObject"));

			// The search matches names as well as emails: "Mar" keeps only Maria's row and
			// "admin@" keeps only the admin's.
			session.Run("type UserManager/_searchInputField Mar");
			Assert.False(session.Shown("UserManager/_usersContent/1/_nameText"));
			Assert.True(session.Shown("UserManager/_usersContent/2/_nameText"));
			session.Run("type UserManager/_searchInputField admin@");
			Assert.True(session.Shown("UserManager/_usersContent/1/_nameText"));
			Assert.False(session.Shown("UserManager/_usersContent/2/_nameText"));
			// A type command with no text empties the field, and with it the filter, so every row
			// shows again.
			session.Run("type UserManager/_searchInputField");
			Assert.True(session.Shown("UserManager/_usersContent/2/_nameText"));
		}

		[Fact]
		public async Task SignUpMarksEmptyFieldsRefusesAnEmailInUseAndAddsTheRow()
		{
			using var session = new Session();
			session.SignIn();

			// Only a five-letter password is entered, so the empty Name gets the required-field
			// message, the password gets the length message, and the server still holds just the
			// admin.
			session.Run("click UserManager/_signupeUserButton", "type SignUpManager/Password curta", "click SignUpManager/_signupButton");
			Assert.Equal("Campo obrigatório.", session.Text("SignUpManager/Name/_errorText"));
			Assert.Equal("A senha deve ter pelo menos 8 caracteres.", session.Text("SignUpManager/Password/_errorText"));
			Assert.Single(await ServerAccounts(session));

			// Reusing the admin's email brings up the in-use warning, and the form stays open with
			// its entries.
			session.Run(SignUp(Session.AdminEmail, "segredo123"));
			Assert.Equal("Este e-mail já está em uso.", session.Text("ErrorWarningPopup/_warningText"));
			Assert.True(session.Shown("SignUpManager/_signupButton"));

			// Only the email is retyped; the other fields keep their earlier values. The sign-up
			// then succeeds, closes the form and adds row 2 with the phone formatted.
			session.Run("click ErrorWarningPopup/_closeButton", "type SignUpManager/Email maria@example.com", "click SignUpManager/_signupButton");
			Assert.False(session.Shown("SignUpManager/_signupButton"));
			Assert.Equal(("Maria Silva", "(11) 98765-4321"), (session.Text("UserManager/_usersContent/2/_nameText"), session.Text("UserManager/_usersContent/2/_phoneText")));
			Assert.Equal("maria@example.com", (await ServerAccounts(session))[1].Email);
		}

		[Fact]
		public async Task DeleteRemovesTheAccountOnlyAfterConfirming()
		{
			using var session = new Session();
			session.SignIn();
			session.Run(SignUp("maria@example.com", "segredo123"));

			// Cancelling the confirmation leaves both the server account and the row in place.
			session.Run("click UserManager/_usersContent/2/_deleteButton", "click UserManager/_confirmationPopup/_cancelButton");
			Assert.Equal(2, (await ServerAccounts(session)).Length);
			Assert.NotNull(session.Scene.Find("UserManager/_usersContent/2"));

			session.Run("click UserManager/_usersContent/2/_deleteButton", "click UserManager/_confirmationPopup/_confirmButton");
			Assert.Equal(new[] { Session.AdminEmail }, (await ServerAccounts(session)).Select(u => u.Email));
			Assert.Null(session.Scene.Find("UserManager/_usersContent/2"));
			Assert.Equal("Usuário excluído.", session.Text("ErrorWarningPopup/_warningText"));
		}

		[Fact]
		public async Task EditStoresEmailThenNamePhoneAndALongEnoughPasswordAndTheRowDeletesTheEditedAccount()
		{
			using var session = new Session();
			session.SignIn();
			session.Run(SignUp("maria@example.com", "segredo123"));

			session.Run("click UserManager/_usersContent/2/_editbutton", "click UserEditorManager/_editPhoneButton");
			Assert.Equal("(11) 98765-4321", session.Text("UserEditorManager/Phone/_oldInputField"));
			// Phone, email and name are each changed in turn. The last step tries a five-letter
			// password, which is refused under its field, and the failed login below shows the
			// stored password did not change.
			session.Run("type UserEditorManager/Phone/_newInputField 21912345678", "click UserEditorManager/Phone/_changebutton",
				"click UserEditorManager/_editEmailButton", "type UserEditorManager/Email/_newInputField souza@example.com", "click UserEditorManager/Email/_changebutton",
				"click UserEditorManager/_editNamebutton", "type UserEditorManager/Name/_newInputField Maria Souza", "click UserEditorManager/Name/_changebutton",
				"click UserEditorManager/_changePasswordButton", "type UserEditorManager/Password/_newInputField curta", "click UserEditorManager/Password/_changebutton");
			Assert.Equal("A senha deve ter pelo menos 8 caracteres.", session.Text("UserEditorManager/Password/_newInputField/_errorText"));
			Assert.Equal(("Maria Souza", "(21) 91234-5678", "souza@example.com"), (session.Text("UserEditorManager/_nameText"),
				session.Text("UserEditorManager/_phoneText"), session.Text("UserEditorManager/_emailText")));
			UserInfo stored = (await ServerAccounts(session))[1];
			Assert.Equal(("Maria Souza", "(21) 91234-5678", "souza@example.com"), (stored.Name, stored.Phone, stored.Email));
			Assert.False((await session.Lambda.LoginAsync("souza@example.com", "curta")).Success);

			// A long enough password closes the password editor, and signing in with it succeeds.
			session.Run("type UserEditorManager/Password/_newInputField novasenha1", "click UserEditorManager/Password/_changebutton");
			Assert.False(session.Shown("UserEditorManager/Password/_changebutton"));
			Assert.True((await session.Lambda.LoginAsync("souza@example.com", "novasenha1")).Success);

			// The successful login above replaced the shared access token with Maria's. Signing in
			// as the admin again restores the rights the delete needs.
			await session.Lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			session.Run("click UserEditorManager/_backButton", "click UserManager/_usersContent/2/_deleteButton", "click UserManager/_confirmationPopup/_confirmButton");
			Assert.Single(await ServerAccounts(session));
		}
	}
}
