/*
 * Drives the admin's title screens with typed commands and checks both what the scene shows and
 * what the server stores. A title reaches the server either through the form, built from
 * OpenTitles and NewTitle, or directly through Store, which skips the form. ServerTitles reads the
 * admin's stored titles back for the checks, and FileTests reuses OpenTitles and NewTitle for its
 * own forms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AWS.Core;
using Spark;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The admin's title jobs through the scene: list and search, new, edit, validate, delete, view.
	/// </summary>
	public class TitleTests
	{
		/// <summary>
		/// In these tests, row 1 is the first title stored and row 2 the second.
		/// </summary>
		private const string Row = "UserTitleManager/_usersContent/";

		/// <summary>
		/// Opens the first user's editor and then its title list. After SignIn that user is the
		/// admin, so titles stored under the admin's email appear here.
		/// </summary>
		public static readonly string[] OpenTitles =
		{
			"click UserManager/_usersContent/1/_editbutton", "click UserEditorManager/_tittleManagerButton"
		};

		/// <summary>
		/// Opens a new title, fills every field as a person types it and picks the coupon.
		/// </summary>
		public static string[] NewTitle(string cprNumber, int cuponOption) => new[]
		{
			"click UserTitleManager/_newTittleButton", "type PDFDataManager/Name João da Silva", $"type PDFDataManager/CPRNumber {cprNumber}",
			"type PDFDataManager/EmissionDate 12012023", "type PDFDataManager/GoalDate 12022031", "type PDFDataManager/NominalValue 10000",
			"type PDFDataManager/Quantity 5", "type PDFDataManager/CPF 01234567890", "type PDFDataManager/Juros 12",
			"type PDFDataManager/Country brasileiro", "type PDFDataManager/Job agricultor", "type PDFDataManager/Address Rua A, 1",
			"type PDFDataManager/AssuranceQuantity 100 árvores", "type PDFDataManager/CubicMeters 40", "type PDFDataManager/ClientBankName Banco Cliente",
			"type PDFDataManager/ClientBankAgencia 1234", "type PDFDataManager/ClientBankAccount 5678-9", $"choose PDFDataManager/_cuponDropDown {cuponOption}"
		};

		private static async Task<PDFInfo[]> ServerTitles(Session session)
		{
			LambdaRequestManager lambda = session.Lambda;
			return (await lambda.RefreshUserPDFListAsync(new RefreshUserPDFPoolRequest { AccessToken = lambda.AccessToken, UserEmail = Session.AdminEmail })).PdfList;
		}

		private static async Task Store(Session session, string cprNumber)
		{
			LambdaRequestManager lambda = session.Lambda;
			// Only the fields the list columns show are set. The list shows them as stored, with
			// the coupon as its enum name.
			var title = new PDFInfo { UserEmail = Session.AdminEmail, CprNumber = cprNumber, EmissionDate = "12/01/2023", GoalDate = "12/02/2031", NominalValue = "R$ 10.000,00", CuponType = CuponType.SEMESTRAL };
			await lambda.CreateOrUpdateCPRDocAsync(new CreateCPRDocRequest { AccessToken = lambda.AccessToken, PdfInfo = title });
		}

		[Fact]
		public async Task AUsersTitlesAreListedRefreshedAndSearchedByNumber()
		{
			using var session = new Session();
			session.SignIn();
			// Stored before the list opens, so the first load already contains it.
			await Store(session, "001/2024");
			session.Run(OpenTitles);
			Assert.Equal(new[] { "001/2024", "12/01/2023", "12/02/2031", "R$ 10.000,00", "SEMESTRAL" },
				new[] { "_numberText", "_emissionDateText", "_goalDateText", "_nominalValueText", "_cuponText" }.Select(f => session.Text(Row + "1/" + f)));
			Assert.True(session.Shown(Row + "1/_unverfiedGameObject"));

			// This title is stored while the list is open, and a refresh click comes before the
			// list is read.
			await Store(session, "002/2024");
			session.Run("click UserTitleManager/_refreshButton", "type UserTitleManager/_searchInputField 002");
			// The search for '002' hides row 1 but keeps row 2 at its position, so searching hides
			// rows rather than renumbering them.
			Assert.False(session.Shown(Row + "1/_numberText"));
			Assert.Equal("002/2024", session.Text(Row + "2/_numberText"));
			Assert.True(session.Shown(Row + "2/_numberText"));
		}

		[Fact]
		public void FieldsAreFormattedAndRevenueFollowsValueJurosAndCoupon()
		{
			using var session = new Session();
			session.SignIn();
			// Coupon option 0 is the yearly one: 10,000 at 12% gives the full 1,200 as revenue,
			// and Quantity plays no part.
			session.Run(OpenTitles.Concat(NewTitle("001/2024", 0)).ToArray());
			var formatted = new Dictionary<string, string>
			{
				["EmissionDate"] = "12/01/2023", ["GoalDate"] = "12/02/2031", ["NominalValue"] = "R$ 10.000,00",
				["Juros"] = "12%", ["CPF"] = "012.345.678-90", ["CubicMeters"] = "40m³", ["Revenue"] = "R$ 1.200,00"
			};
			Assert.All(formatted, f => Assert.Equal(f.Value, session.Text("PDFDataManager/" + f.Key)));

			// Options 1, 2 and 3 divide the yearly 1,200 by 2, 4 and 12, giving 600, 300 and 100.
			string[] revenues = new[] { 1, 2, 3 }.Select(option =>
			{
				session.Run($"choose PDFDataManager/_cuponDropDown {option}");
				return session.Text("PDFDataManager/Revenue");
			}).ToArray();
			Assert.Equal(new[] { "R$ 600,00", "R$ 300,00", "R$ 100,00" }, revenues);

			// A CNPJ typed with its mask into the CPF field is kept unchanged.
			session.Run("type PDFDataManager/CPF 12.345.678/0001-90");
			Assert.Equal("12.345.678/0001-90", session.Text("PDFDataManager/CPF"));
			// Masked and dotted inputs are accepted: 12,500 at 2.5% a year gives 312.50, and the
			// rate is shown with a comma. Typing an empty value leaves the date empty.
			string typed = session.Run("type PDFDataManager/NominalValue R$ 12.500,00", "type PDFDataManager/Juros 2.5", "choose PDFDataManager/_cuponDropDown 0",
				"type PDFDataManager/CPRNumber ", "type PDFDataManager/Quantity ", "type PDFDataManager/EmissionDate ");
			Assert.Equal(("R$ 12.500,00", "2,5%", "R$ 312,50", ""), (session.Text("PDFDataManager/NominalValue"), session.Text("PDFDataManager/Juros"),
				session.Text("PDFDataManager/Revenue"), session.Text("PDFDataManager/EmissionDate")));
			// All output is collected so the last check can confirm that emptying fields and the
			// phone mask printed no exception. Eleven digits take the phone layout.
			typed += session.Run("click PDFDataManager/_cancelButton", "click UserTitleManager/_backButton", "click UserEditorManager/_backButton",
				"click UserManager/_signupeUserButton", "type SignUpManager/Phone ", "type SignUpManager/Phone 11987654321");
			Assert.Equal("(11) 98765-4321", session.Text("SignUpManager/Phone"));
			Assert.DoesNotContain("Exception", typed);
		}

		[Fact]
		public async Task ANewTitleIsSavedOnlyWithEveryFieldFilled()
		{
			using var session = new Session();
			session.SignIn();
			// Saving an empty form marks required fields and stores nothing, while the emitter
			// bank name comes already filled in.
			session.Run(OpenTitles.Concat(new[] { "click UserTitleManager/_newTittleButton", "click PDFDataManager/_saveButton" }).ToArray());
			Assert.Equal("Campo obrigatório.", session.Text("PDFDataManager/CPRNumber/_errorText"));
			Assert.Equal("Banco Exemplo S.A.;", session.Text("PDFDataManager/EmitterBankName"));
			Assert.Empty(await ServerTitles(session));

			// Skip(1) drops the new-title click because the form is already open. Option 3 is
			// monthly, so 10,000 at 12% yields 100.
			session.Run(NewTitle("001/2024", 3).Skip(1).Append("click PDFDataManager/_saveButton").ToArray());
			// Single also confirms that exactly one title was stored.
			PDFInfo stored = (await ServerTitles(session)).Single();
			Assert.Equal(("João da Silva", "R$ 100,00", CuponType.MENSAL, 5), (stored.Name, stored.RevenueValue, stored.CuponType, stored.Quantity));
			Assert.False(session.Shown("PDFDataManager/_saveButton"));
			Assert.Equal("001/2024", session.Text(Row + "1/_numberText"));
		}

		[Fact]
		public async Task AnEditedTitleKeepsItsCouponQuantityAndRevenueNumbersAndStoresTheChange()
		{
			using var session = new Session();
			session.SignIn();
			session.Run(OpenTitles.Concat(NewTitle("001/2024", 2)).Append("click PDFDataManager/_saveButton").ToArray());
			// Values typed into a cancelled new form must not show up in the saved title opened
			// next.
			session.Run("click UserTitleManager/_newTittleButton", "choose PDFDataManager/_cuponDropDown 0", "type PDFDataManager/Quantity 9",
				"type PDFDataManager/NominalValue 20000", "type PDFDataManager/Juros 3", "click PDFDataManager/_cancelButton");

			session.Run("click " + Row + "1/_editbutton");
			// The edit form reloads the coupon, name and revenue of the stored title.
			Assert.Equal(("TRIMESTRAL", "João da Silva", "R$ 300,00"), (session.Text("PDFDataManager/_cuponDropDown"), session.Text("PDFDataManager/Name"), session.Text("PDFDataManager/Revenue")));
			session.Run("type PDFDataManager/Name João Souza", "click PDFDataManager/_saveButton");
			PDFInfo stored = (await ServerTitles(session)).Single();
			// Renaming keeps the coupon, quantity and revenue as they were saved.
			Assert.Equal(("João Souza", CuponType.TRIMESTRAL, "R$ 300,00", 5), (stored.Name, stored.CuponType, stored.RevenueValue, stored.Quantity));
			Assert.Equal("TRIMESTRAL", session.Text(Row + "1/_cuponText"));

			session.Run("click " + Row + "1/_editbutton", "choose PDFDataManager/_cuponDropDown 3");
			// Switching the edited title to option 3 recomputes the revenue: 1,200 a year over 12
			// months is 100.
			Assert.Equal("R$ 100,00", session.Text("PDFDataManager/Revenue"));
		}

		[Fact]
		public async Task ValidateMarksTheTitleAndDeleteRemovesItAfterConfirming()
		{
			using var session = new Session();
			session.SignIn();
			await Store(session, "001/2024");
			await Store(session, "002/2024");
			// Validating row 1 replaces its check and edit buttons with the verified mark.
			session.Run(OpenTitles.Append("click " + Row + "1/_checkbutton").ToArray());
			Assert.True((await ServerTitles(session))[0].IsVerified);
			Assert.True(session.Shown(Row + "1/_verfiedGameObject"));
			Assert.False(session.Shown(Row + "1/_checkbutton"));
			Assert.False(session.Shown(Row + "1/_editbutton"));

			// Cancelling the confirmation leaves both titles on the server. Only confirming
			// deletes.
			session.Run("click " + Row + "2/_deleteButton", "click UserTitleManager/_confirmationPopup/_cancelButton");
			Assert.Equal(2, (await ServerTitles(session)).Length);
			session.Run("click " + Row + "2/_deleteButton", "click UserTitleManager/_confirmationPopup/_confirmButton");
			Assert.Equal(new[] { "001/2024" }, (await ServerTitles(session)).Select(t => t.CprNumber));
			// The deleted row's object leaves the scene instead of only being hidden.
			Assert.Null(session.Scene.Find(Row + "2"));
			Assert.Equal("Documento excluído.", session.Text("ErrorWarningPopup/_warningText"));
		}

		[Fact]
		public void ViewShowsEveryFieldAndTheArchiveList()
		{
			using var session = new Session();
			session.SignIn();
			// The view shows the saved fields with formatting applied. The production dropdown
			// shows PROPRIA even though NewTitle never chooses one.
			session.Run(OpenTitles.Concat(NewTitle("001/2024", 2)).Append("click PDFDataManager/_saveButton").Append("click " + Row + "1/_viewbutton").ToArray());
			Assert.Equal(new[] { "João da Silva", "001/2024", "12/01/2023", "R$ 10.000,00", "5", "012.345.678-90", "R$ 300,00", "40m³", "TRIMESTRAL", "PROPRIA" },
				new[] { "Name", "CPRNumber", "EmissionDate", "NominalValue", "Quantity", "CPF", "Revenue", "CubicMeters", "_cuponDropDown", "_productionDropDown" }
					.Select(f => session.Text("UserTittleView/" + f)));
			// The archive list stays off screen until its toggle button is clicked.
			Assert.False(session.Shown("UserTittleView/_attachCanvasGroup/_archiveContent"));
			session.Run("click UserTittleView/_viewAttachsButton");
			Assert.True(session.Shown("UserTittleView/_attachCanvasGroup/_archiveContent"));
		}
	}
}
