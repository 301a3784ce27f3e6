/*
 * Exercises PDF creation, signed uploads and archive handling through the scene, then checks the
 * results on disk, in the generated PDFs and on the server. TitleForm builds a complete quarterly
 * title form. Read and TextHeights open the written PDFs with iTextSharp, and ServerTitle fetches
 * the admin's single stored title. A generated copy is named after the chosen path without its
 * extension, followed by its ' - VIA ...' suffix and '.pdf'.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AWS.Core;
using iTextSharp.text.pdf;
using Spark;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The contract PDFs and files through the scene; file dialogs are answered on the next line.
	/// </summary>
	public class FileTests
	{
		/// <summary>
		/// Prefix of the archive rows. Append a row number counted from 1, then a child name.
		/// </summary>
		private const string Archives = "UserTittleView/_attachCanvasGroup/_archiveContent/";

		/// <summary>
		/// Coupon option 2 makes the title quarterly, so the yearly 12% prints as 3% a.t. and
		/// 10,000 yields 300. goalDate replaces the date NewTitle typed, and a later date lengthens
		/// the schedule.
		/// </summary>
		private static string[] TitleForm(string goalDate = "12022031") =>
			TitleTests.OpenTitles.Concat(TitleTests.NewTitle("001/2024", 2)).Append($"type PDFDataManager/GoalDate {goalDate}").ToArray();

		private static (string fields, int pages) Read(string path)
		{
			var reader = new PdfReader(path);
			AcroFields fields = reader.AcroFields;
			// The fields are joined with '|' in this fixed order, so callers can compare the whole
			// string or split it and index it. Index 3 is the coupon percentage.
			string text = string.Join("|", new[] { "NegotiableBox", "NameBox", "EmissionDateBox", "PercentParcelaBox", "ResultlValueBox" }.Select(fields.GetField));
			return (text, reader.NumberOfPages);
		}

		/// <summary>
		/// The heights at which a page's texts are drawn, from its content's text matrices.
		/// </summary>
		private static float[] TextHeights(string path, int page) => Regex.Matches(Encoding.Latin1.GetString(new PdfReader(path).GetPageContent(page)), @"1 0 0 1 \S+ (\S+) Tm")
			.Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();

		/// <summary>
		/// Single throws unless the user has exactly one title, so every caller also checks that
		/// count.
		/// </summary>
		private static async Task<PDFInfo> ServerTitle(Session session, string email = Session.AdminEmail)
		{
			LambdaRequestManager lambda = session.Lambda;
			return (await lambda.RefreshUserPDFListAsync(new RefreshUserPDFPoolRequest { AccessToken = lambda.AccessToken, UserEmail = email })).PdfList.Single();
		}

		[Fact]
		public void CreateWritesBothFilledCopiesWithTheScheduleAndCancelWritesNothing()
		{
			using var session = new Session();
			session.SignIn();
			// The empty line answers the save dialog with nothing, and no file appears. GetFiles
			// lists only top-level files, so the server's data subfolder does not count.
			session.Run(TitleForm().Concat(new[] { "click PDFDataManager/_createButton", "" }).ToArray());
			Assert.Empty(Directory.GetFiles(session.Folder));

			string name = session.PathIn("contrato");
			// The popup left by the empty answer is closed first. The dialog answer then gives the
			// base name for both copies.
			session.Run("click ErrorWarningPopup/_closeButton", "click PDFDataManager/_createButton", name);
			Assert.Equal("PDF gerado.", session.Text("ErrorWarningPopup/_warningText"));
			// The two copies differ only in the negotiability field. Both have two pages for this
			// shorter schedule.
			Assert.Equal(("VIA NÃO NEGOCIÁVEL|João da Silva|12 de janeiro de 2023|3% a.t.|R$ 300,00", 2), Read(name + " - VIA NÃO NEGOCIÁVEL.pdf"));
			Assert.Equal(("VIA NEGOCIÁVEL|João da Silva|12 de janeiro de 2023|3% a.t.|R$ 300,00", 2), Read(name + " - VIA NEGOCIÁVEL.pdf"));

			// A later goal date and 2.5% give 2.5 / 4 = 0.625% a.t. and a third page. The comma is
			// swapped for '.' so the check holds for either decimal separator.
			session.Run("type PDFDataManager/GoalDate 12022040", "type PDFDataManager/Juros 2,5", "click PDFDataManager/_createButton", session.PathIn("longo.pdf"));
			(string fields, int pages) = Read(session.PathIn("longo - VIA NEGOCIÁVEL.pdf"));
			Assert.Equal((3, "0.625% a.t."), (pages, fields.Split('|')[3].Replace(',', '.')));
			// Page 2 of the longer schedule must hold 235 text placements, exactly one of them
			// above height 750 and none at or below 0.
			float[] heights = TextHeights(session.PathIn("longo - VIA NEGOCIÁVEL.pdf"), 2);
			Assert.Equal((235, 1), (heights.Length, heights.Count(y => y > 750)));
			Assert.True(heights.Min() > 0);
		}

		[Fact]
		public void TheSampleCopiesAreWrittenTheSameWay()
		{
			using var session = new Session();
			// The sample method reads its output path from Console.In. Capture keeps its prints
			// out of the test output.
			var generator = session.Scene.Find("PDFGeneratorSystem").GetComponent<PDFGeneratorSystem>();
			Console.SetIn(new StringReader(session.PathIn("amostra")));
			Session.Capture(generator.CreatePDFFileTest);

			var reader = new PdfReader(session.PathIn("amostra - VIA NÃO NEGOCIÁVEL.pdf"));
			// The sample fills in its own title number and a 4.5% quarterly rate. Only the
			// non-negotiable copy is inspected; the negotiable copy just has to exist.
			Assert.Equal(("002/1232", "4.5% a.t.", 2), (reader.AcroFields.GetField("cprfBox"), reader.AcroFields.GetField("PercentParcelaBox").Replace(',', '.'), reader.NumberOfPages));
			Assert.True(File.Exists(session.PathIn("amostra - VIA NEGOCIÁVEL.pdf")));
		}

		[Fact]
		public async Task TheSignedPdfIsAttachedFromTheFormAndDownloadedFromTheRow()
		{
			using var session = new Session();
			session.SignIn();
			string signed = session.PathIn("assinado.pdf");
			File.Copy(Path.Combine(Application.streamingAssetsPath, "CPRDefault.pdf"), signed);
			// Clicking upload and answering the dialog with nothing leaves the button on its save
			// label.
			session.Run(TitleForm().Concat(new[] { "click PDFDataManager/_uploadButton", "" }).ToArray());
			Assert.Equal("Salvar", session.Text("PDFDataManager/_generateButtonText"));

			session.Run("click PDFDataManager/_uploadButton", signed);
			// Once a file is picked, the label switches to attaching, the file name shows without
			// its extension, and a cancel button appears.
			Assert.Equal(("Anexar PDF", "assinado"), (session.Text("PDFDataManager/_generateButtonText"), session.Text("PDFDataManager/_uploadFileNameText")));
			Assert.True(session.Shown("PDFDataManager/_cancelUploadButton"));
			// Create is clicked with a file attached and no dialog answer follows. The later
			// single-file check shows that no generated PDFs were written to the folder.
			session.Run("click PDFDataManager/_createButton", "click PDFDataManager/_saveButton");
			Assert.Equal("Envio concluído.", session.Text("ErrorWarningPopup/_warningText"));
			Assert.Single(Directory.GetFiles(session.Folder));

			session.Run("click UserTitleManager/_usersContent/1/_downloadButton", session.PathIn("baixado"));
			Assert.Equal("Download concluído.", session.Text("ErrorWarningPopup/_warningText"));
			// The download must match the uploaded file byte for byte, and the server must hold
			// the title under its number.
			Assert.Equal(File.ReadAllBytes(signed), File.ReadAllBytes(session.PathIn("baixado.pdf")));
			Assert.Equal("001/2024", (await ServerTitle(session)).CprNumber);
		}

		[Fact]
		public async Task ArchivesAreAttachedValidatedDownloadedAndDeleted()
		{
			using var session = new Session();
			session.SignIn();
			string file = session.PathIn("laudo.pdf");
			File.Copy(Path.Combine(Application.streamingAssetsPath, "CPRDefault.pdf"), file);
			// Saves the title, opens its view, attaches the file through the dialog and then opens
			// the archive list.
			session.Run(TitleForm().Concat(new[] { "click PDFDataManager/_saveButton", "click UserTitleManager/_usersContent/1/_viewbutton",
				"click UserTittleView/_attachButton", file, "click UserTittleView/_viewAttachsButton" }).ToArray());
			ArchiveInfo stored = (await ServerTitle(session)).Archives.Single();
			Assert.Equal("laudo", session.Text(Archives + "1/_nameText"));
			// The stored key starts with the title number and the file name without its extension,
			// followed by a further suffix.
			Assert.StartsWith("001/2024-laudo-", stored.KeyName);

			// For the admin, the archive row's upload button validates the archive, which shows
			// both on screen and on the server.
			session.Run("click " + Archives + "1/_uploadButton");
			Assert.Equal("Arquivo validado.", session.Text("ErrorWarningPopup/_warningText"));
			Assert.True(session.Shown(Archives + "1/_verfiedGameObject"));
			Assert.True((await ServerTitle(session)).Archives[0].IsVerified);

			session.Run("click " + Archives + "1/_downloadButton", session.PathIn("copia.pdf"));
			Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(session.PathIn("copia.pdf")));

			session.Run("click " + Archives + "1/_deleteButton", "click UserTittleView/_confirmationPopup/_confirmButton");
			Assert.Equal("Documento excluído.", session.Text("ErrorWarningPopup/_warningText"));
			Assert.Null(session.Scene.Find(Archives + "1"));
			Assert.Empty((await ServerTitle(session)).Archives);
			// After deletion the stored key no longer downloads. The request returns with Unknown
			// instead of throwing.
			var gone = await session.Lambda.TryDownloadPDFFileAsync(new TryDownloadPDFRequest { Path = session.PathIn("x"), FileKeyName = stored.KeyName });
			Assert.Equal(FormErrorType.Unknown, gone.ErrorType);

			// The title is deleted directly on the server while its view stays open. The next
			// attach then fails with the server error and adds no row.
			await session.Lambda.TryDeletePDFDocumentAsync(new TryDeletePDFDocumentRequest { AccessToken = session.Lambda.AccessToken, UserEmail = Session.AdminEmail, PDFDocumentID = "001/2024" });
			session.Run("click UserTittleView/_attachButton", file);
			Assert.Equal("Erro no servidor. Tente novamente.", session.Text("ErrorWarningPopup/_warningText"));
			Assert.Null(session.Scene.Find(Archives + "1"));
		}

		[Fact]
		public async Task AClientSearchesViewsAndDownloadsOwnTitlesAndVerifiedArchives()
		{
			using var session = new Session();
			LambdaRequestManager lambda = session.Lambda;
			string file = session.PathIn("titulo.pdf");
			// Any content will do, because the downloads are only compared with it.
			File.WriteAllText(file, "%PDF-1.4 titulo");
			await lambda.LoginAsync(Session.AdminEmail, Session.AdminPassword);
			await lambda.SignupUserAsync(new SignupUserRequest { AccessToken = lambda.AccessToken, Name = "Ana", Email = "ana@example.com", Phone = "1", Password = "senha1234" });
			foreach (string number in new[] { "001/2024", "002/2024" })
				await lambda.CreateOrUpdateCPRDocAsync(new CreateCPRDocRequest { AccessToken = lambda.AccessToken, PdfInfo = new PDFInfo { UserEmail = "ana@example.com", CprNumber = number, Juros = "10%", CuponType = CuponType.ANUAL } });
			// The file goes up under the second title's number, which that title row's download
			// fetches, and under two archive keys.
			foreach (string key in new[] { "002/2024", "laudo-1", "rascunho-2" })
				await lambda.TryUploadArchiveAsync(new TryUploadPDFRequest { Path = file, FileKeyName = key });
			foreach (string key in new[] { "laudo-1", "rascunho-2" })
				await lambda.CreateArchiveDocumentAsync(new CreateArquiveDocumentRequest { AccessToken = lambda.AccessToken, UserEmail = "ana@example.com", CPRKey = "002/2024", ArchiveInfo = new ArchiveInfo { KeyName = key, ArchiveName = key } });
			// Only one of the two archives is validated, and that decides which one the client may
			// download.
			await lambda.ValidateArchiveDocumentAsync(new ValidateArchiveDocumentRequest { AccessToken = lambda.AccessToken, UserEmail = "ana@example.com", CPRDocumentID = "002/2024", KeyName = "laudo-1" });

			session.SignIn("ana@example.com", "senha1234");
			// The client's search hides row 1 and keeps row 2 in place, and the client's rows have
			// no delete button.
			session.Run("type UserTittleClientView/_searchInputField 002");
			Assert.False(session.Shown("UserTittleClientView/_usersContent/1/_numberText"));
			Assert.False(session.Shown("UserTittleClientView/_usersContent/2/_deleteButton"));

			session.Run("click UserTittleClientView/_usersContent/2/_viewbutton", "click UserTittleView/_viewAttachsButton");
			Assert.Equal(("laudo-1", "rascunho-2"), (session.Text(Archives + "1/_nameText"), session.Text(Archives + "2/_nameText")));
			// Only the verified archive offers a download, and the client sees neither a delete
			// button nor a validate button.
			Assert.True(session.Shown(Archives + "1/_downloadButton"));
			Assert.False(session.Shown(Archives + "2/_downloadButton"));
			Assert.False(session.Shown(Archives + "1/_deleteButton") || session.Shown(Archives + "1/_uploadButton"));

			// The cancel button closes the view so the title row's download can be clicked. Both
			// answers lack an extension and get '.pdf' added.
			session.Run("click " + Archives + "1/_downloadButton", session.PathIn("laudo"), "click UserTittleView/_cancelButton",
				"click UserTittleClientView/_usersContent/2/_downloadButton", session.PathIn("minha-cpr"));
			Assert.Equal("%PDF-1.4 titulo", File.ReadAllText(session.PathIn("laudo.pdf")));
			Assert.Equal("%PDF-1.4 titulo", File.ReadAllText(session.PathIn("minha-cpr.pdf")));
			Assert.Equal("Download concluído.", session.Text("ErrorWarningPopup/_warningText"));
		}
	}
}
