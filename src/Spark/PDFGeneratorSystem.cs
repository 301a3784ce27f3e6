/*
 * Fills the CPR form template with values from a PDFInfo and saves it twice, a non-negotiable copy
 * and then a negotiable copy, both named after the file chosen in a save dialog. After the fields
 * are set, a page is appended with a heading and a payment schedule listing one entry per payment
 * date. The entries are laid out as two-column tables of twelve entries, three tables across and
 * three bands down, so a page holds 108 entries before another page is inserted. The serialized
 * layout fields serve as the drawing cursor and are reset at the start of each generation.
 */
using AWS.Core;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;
using defs = Spark.DefinitionsStrings;

namespace Spark
{
	public class PDFGeneratorSystem : MonoBehaviour
	{
		/// <summary>
		/// Width of the heading table; the schedule tables are 150 wide.
		/// </summary>
		[SerializeField] private float Whidt = 490f;
		[SerializeField] private float _height = 40f;
		/// <summary>
		/// Y of the top edge of the next schedule table. Generation sets it to 750, lowers it by
		/// 250 after each full band, and sets it to 800 on added pages.
		/// </summary>
		[SerializeField] private float _rowSpacing = 700f;
		/// <summary>
		/// X of the next schedule table: 50, then 220 and 390 across a band (150 wide plus a 20
		/// gap), then back to 50 for the next band.
		/// </summary>
		[SerializeField] private int _columSpacing = 50;
		/// <summary>
		/// 12 entries × 3 tables × 3 bands = 108, the number of entries that fit on a page.
		/// </summary>
		[SerializeField] private int _maxCountToNextPage = 108;

		private async void Test()
		{
			GetDownloadPath();
		}

		/// <summary>
		/// Follows the same flow as CreatePDFFile but uses fixed sample values. Only the negotiable
		/// label, the CPR number and the per-payment rate are filled.
		/// </summary>
		public void CreatePDFFileTest()
		{
			ExtensionFilter[] extensions = new ExtensionFilter[]
			{
				new ExtensionFilter("PDF Files", "pdf"),
			};

			var path = StandaloneFileBrowser.SaveFilePanel("Save PDF File", "", "document.pdf", extensions);
			string fileName = path.Name;

			string templatePath = Path.Combine(Application.streamingAssetsPath, defs.DefaultCPRTemplate);

			PDFInfo pdfInfo = new PDFInfo()
			{
				EmissionDate = "12/01/2023",
				GoalDate = "12/02/2031",
				Juros = "18%",
				CuponType = CuponType.TRIMESTRAL,
				CprNumber = "002/1232"
			};

			if (!string.IsNullOrEmpty(fileName))
			{
				var baseName = Path.GetFileNameWithoutExtension(fileName);
				var isFirst = true;
				for (int i = 0; i < 2; i++)
				{
					var reader = new PdfReader(templatePath);
					var negotiable = "";

					if (isFirst)
					{
						negotiable = defs.NotNegotiableTemplate;
						isFirst = false;
					}
					else
					{
						negotiable = defs.NegotiableTemplate;
					}

					// Names each copy "<base name> - <label>.pdf" in the chosen folder, so the two
					// copies get distinct names whether or not the chosen name ends in ".pdf".
					var itemPath = Path.Combine(Path.GetDirectoryName(fileName), $"{baseName} - {negotiable}.pdf");

					var stamper = new PdfStamper(reader, new FileStream(itemPath, FileMode.Create));

					var fields = stamper.AcroFields;

					foreach (var key in fields.Fields.Keys)
					{
						switch (key)
						{
							case defs.NegotiableBox:
								fields.SetField(key, negotiable);
								break;
							case defs.CprfBox:
								fields.SetField(key, pdfInfo.CprNumber);
								break;
							case defs.PercentParcelaBox:
								// Keeps only the digits, so "18%" becomes 18, which with
								// TRIMESTRAL gives "4.5% a.t.".
								var value = int.Parse(Regex.Replace(pdfInfo.Juros, @"\D", ""));
								fields.SetField(key, DefinitionsStrings.CalculatePercentPair(value, pdfInfo.CuponType));
								break;
						}
					}

					#region GenerateAttachment1Pdf

					int pageNumber = reader.NumberOfPages;
					int childCount = 0;
					int parcelCount = 0;
					int blocksInBand = 0;
					_rowSpacing = 750f;
					_columSpacing = 50;
					_maxCountToNextPage = 108;
					bool isBlockWritten = false;

					var size = reader.GetPageSize(pageNumber);

					stamper.InsertPage(pageNumber + 1, size);
					pageNumber = stamper.Reader.NumberOfPages;

					var graphics = stamper.GetOverContent(pageNumber);

					var font = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9);
					var attachTable = CreateAttachTable(font, "Test");
					attachTable.WriteSelectedRows(0, -1, _columSpacing, 800, graphics);

					var table = CreateTable(font);

					var emissionDate = System.DateTime.ParseExact(Regex.Replace(pdfInfo.EmissionDate, @"\D", ""),
						"ddMMyyyy", null);
					var emissionDay = emissionDate.Day;
					var goalDate = System.DateTime.ParseExact(Regex.Replace(pdfInfo.GoalDate, @"\D", ""), "ddMMyyyy",
						null);
					var goalDay = goalDate.Day;

					List<System.DateTime> datesList = new List<System.DateTime>();

					var dateVar = new System.DateTime(emissionDate.Year, emissionDate.Month, 20);

					if (emissionDate.Day >= 1)
					{
						datesList.Add(new System.DateTime(emissionDate.Year, emissionDate.Month, emissionDay));
						dateVar = dateVar.AddMonths(1);
					}

					for (; dateVar < goalDate; dateVar = dateVar.AddMonths(1))
					{
						datesList.Add(dateVar);
					}

					datesList.Add(new System.DateTime(goalDate.Year, goalDate.Month, goalDay));

					foreach (var date in datesList)
					{
						parcelCount++;
						isBlockWritten = false;
						var parcelCell = new PdfPCell(new Phrase(parcelCount.ToString()));
						parcelCell.HorizontalAlignment = Element.ALIGN_CENTER;

						var dateCell = new PdfPCell(new Phrase(date.ToString("dd/MM/yyyy")));
						dateCell.HorizontalAlignment = Element.ALIGN_CENTER;

						table.AddCell(parcelCell);
						table.AddCell(dateCell);

						childCount++;

						if (childCount == 12)
						{
							table.WriteSelectedRows(0, -1, _columSpacing, _rowSpacing, graphics);
							table = CreateTable(font);
							childCount = 0;
							blocksInBand++;
							_columSpacing += 170;
							isBlockWritten = true;

							if (blocksInBand == 3)
							{
								_rowSpacing -= 250;
								_columSpacing = 50;
								blocksInBand = 0;
							}
						}

						if (parcelCount == _maxCountToNextPage)
						{
							childCount = 0;
							blocksInBand = 0;
							_columSpacing = 50;
							_rowSpacing = 800f;
							parcelCount = 0;

							// Add a new page and update the graphics object
							stamper.InsertPage(pageNumber + 1, size);
							pageNumber = stamper.Reader.NumberOfPages;
							graphics = stamper.GetOverContent(pageNumber);
						}
					}

					if (!isBlockWritten)
					{
						table.WriteSelectedRows(0, -1, _columSpacing, _rowSpacing, graphics);
					}

					#endregion

					stamper.Close();
					reader.Close();
				}
			}
		}

		/// <summary>
		/// The two output paths come from the chosen file's folder and base name. A cancelled
		/// dialog leaves the name empty, and nothing is written. Each copy re-reads the template.
		/// </summary>
		public void CreatePDFFile(PDFInfo info)
		{
			ExtensionFilter[] extensions = new ExtensionFilter[]
			{
				new ExtensionFilter("PDF Files", "pdf"),
			};

			var path = StandaloneFileBrowser.SaveFilePanel("Save PDF File", "", "document.pdf", extensions);
			string fileName = path.Name;

			if (!string.IsNullOrEmpty(fileName))
			{
				var baseName = Path.GetFileNameWithoutExtension(fileName);
				var isFirst = true;
				for (int i = 0; i < 2; i++)
				{
					var negotiable = "";

					if (isFirst)
					{
						negotiable = defs.NotNegotiableTemplate;
						isFirst = false;
					}
					else
					{
						negotiable = defs.NegotiableTemplate;
					}

					var itemPath = Path.Combine(Path.GetDirectoryName(fileName), $"{baseName} - {negotiable}.pdf");

					GeneratePDFFile(info, itemPath, negotiable);
				}
			}
		}

		/// <summary>
		/// Returns the chosen name ending in ".pdf", added when it is missing, or an empty string on
		/// cancel.
		/// </summary>
		public string GetDownloadPath()
		{
			ExtensionFilter[] extensions = new ExtensionFilter[]
			{
				new ExtensionFilter("PDF Files", "pdf"),
			};

			var path = StandaloneFileBrowser.SaveFilePanel("Save PDF File", "", "document.pdf", extensions);
			string fileName = path.Name;

			if (!string.IsNullOrEmpty(fileName))
			{
				// The comparison ignores case, so a name ending in ".PDF" is kept as it is.
				return fileName.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".pdf";
			}

			return "";
		}

		/// <summary>
		/// Returns the full path and the name without its extension, or two empty strings when the
		/// chosen name is empty. An exception from the panel or from reading its first item is
		/// logged and then rethrown to the caller.
		/// </summary>
		public (string path, string name) GetUploadFilePath()
		{
			try
			{
				ExtensionFilter[] extensions = new ExtensionFilter[]
				{
					new ExtensionFilter("PDF Files", "pdf"),
				};

				var path = StandaloneFileBrowser.OpenFilePanel("Open PDF File", null, extensions, false);
				string fileName = path[0].Name;

				if (!string.IsNullOrEmpty(fileName))
				{
					var baseName = Path.GetFileNameWithoutExtension(fileName);

					return (fileName, baseName);
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);
				throw;
			}

			return ("", "");
		}

		/// <summary>
		/// The caller owns the returned reader and must close it.
		/// </summary>
		public PdfReader LoadPDF(string path)
		{
			return new PdfReader(path);
		}

		/// <summary>
		/// Sets every template field whose key matches a DefinitionsStrings constant, appends the
		/// schedule page or pages, and writes the result to path. Keys not named in the switch keep
		/// the template's value.
		/// </summary>
		private void GeneratePDFFile(PDFInfo info, string path, string negotiableString)
		{
			var templatePath = Path.Combine(Application.streamingAssetsPath, defs.DefaultCPRTemplate);

			// The reader and the output file are released even when filling or drawing throws.
			using var reader = new PdfReader(templatePath);
			using var output = new FileStream(path, FileMode.Create);
			var stamper = new PdfStamper(reader, output);

			var fields = stamper.AcroFields;

			foreach (var key in fields.Fields.Keys)
			{
				switch (key)
				{
					case defs.NegotiableBox:
						fields.SetField(key, negotiableString);
						break;
					case defs.CprfBox:
						fields.SetField(key, info.CprNumber);
						break;
					case defs.PercentParcelaBox:
						// Keeps digits and commas and reads them as pt-BR, so "18,5%" gives 18.5
						// and "1.200,5" gives 1200.5.
						var value = float.Parse(Regex.Replace(info.Juros, @"[^\d,]", ""), new CultureInfo("pt-BR"));
						fields.SetField(key, DefinitionsStrings.CalculatePercentPair(value, info.CuponType));
						break;
					case defs.PercentYearBox:
						fields.SetField(key, info.Juros + " a.a.");
						break;
					case defs.ProductUnitBox:
					case defs.ProductUnitBox2:
						fields.SetField(key, DefinitionsStrings.GetProductUnitName()[0]);
						break;
					case defs.NominalValueBox:
					case defs.NominalValueBox2:
						fields.SetField(key, info.NominalValue);
						break;
					case defs.ResultlValueBox:
						fields.SetField(key, info.RevenueValue);
						break;
					case defs.EmissionDateBox:
						fields.SetField(key, DefinitionsStrings.GetEmissionDatePerExtense(info.EmissionDate));
						break;
					case defs.AssuranceBox:
						fields.SetField(key, DefinitionsStrings.GetAssuranceName()[0]);
						break;
					case defs.PercentValueBox:
						fields.SetField(key, info.Juros);
						break;
					case defs.FarmNameBox:
						fields.SetField(key, info.Localization);
						break;
					case defs.QuantityCubeBox:
					case defs.QuantityCubeBox2:
						fields.SetField(key, info.MeterCubic);
						break;
					case defs.AssuranceQuantityBox:
						fields.SetField(key, info.AssuranceQuantity);
						break;
					case defs.EmitterBankAccountBox:
						fields.SetField(key, info.EmitterBankAccount);
						break;
					case defs.EmitterBankAgenciaBox:
						fields.SetField(key, info.EmitterBankAgent);
						break;
					case defs.EmitterBankNameBox:
						fields.SetField(key, info.EmitterBankName);
						break;
					case defs.ClientBankAccountBox:
						fields.SetField(key, info.ClientBankAccount);
						break;
					case defs.ClientBankAgenciaBox:
						fields.SetField(key, info.ClientBankAgent);
						break;
					case defs.ClientBankNameBox:
						fields.SetField(key, info.ClientBankName);
						break;
					case defs.AddressBox:
						fields.SetField(key, info.Address);
						break;
					case defs.CountryBox:
						fields.SetField(key, info.Country);
						break;
					case defs.CPFBox:
						fields.SetField(key, info.Cpf);
						break;
					case defs.EmailBox:
						fields.SetField(key, info.UserEmail);
						break;
					case defs.GoalDatebox:
					case defs.GoalDatebox2:
						fields.SetField(key, info.GoalDate);
						break;
					case defs.JobBox:
						fields.SetField(key, info.Job);
						break;
					case defs.NameBox:
						fields.SetField(key, info.Name);
						break;
				}
			}

			#region GenerateAttachment1Pdf

			// childCount counts entries in the current table, parcelCount counts entries on the
			// current page, and blocksInBand counts tables already drawn in the current band.
			int pageNumber = reader.NumberOfPages;
			int childCount = 0;
			int parcelCount = 0;
			int blocksInBand = 0;
			// Reset here because an earlier generation leaves these fields at its last drawing
			// position.
			_rowSpacing = 750f;
			_columSpacing = 50;
			_maxCountToNextPage = 108;
			bool isBlockWritten = false;

			var size = reader.GetPageSize(pageNumber);

			// Appends a page of the same size after the template's last page; drawing then goes on
			// top of that page.
			stamper.InsertPage(pageNumber + 1, size);
			pageNumber = stamper.Reader.NumberOfPages;

			var graphics = stamper.GetOverContent(pageNumber);

			var font = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 9);
			var attachTable = CreateAttachTable(font, info.CprNumber);
			// The heading is drawn at y = 800 and the first block at y = 750, just below the
			// heading's 40-point height, so the third band of blocks (about 206 points tall) still
			// ends above the page's bottom.
			attachTable.WriteSelectedRows(0, -1, _columSpacing, 800, graphics);

			var table = CreateTable(font);

			// Non-digits are removed first, so "12/01/2023" parses as 12 January 2023. A date that
			// does not leave eight valid digits throws.
			var emissionDate = System.DateTime.ParseExact(Regex.Replace(info.EmissionDate, @"\D", ""), "ddMMyyyy", null);
			var emissionDay = emissionDate.Day;
			var goalDate = System.DateTime.ParseExact(Regex.Replace(info.GoalDate, @"\D", ""), "ddMMyyyy", null);
			var goalDay = goalDate.Day;

			List<System.DateTime> datesList = new List<System.DateTime>();

			// Entries between the first and the last fall on the 20th of each month.
			var dateVar = new System.DateTime(emissionDate.Year, emissionDate.Month, 20);

			// Day is at least 1 for any DateTime, so this branch runs for every input. The
			// emission date itself becomes the first entry, and the 20ths start in the following
			// month.
			if (emissionDate.Day >= 1)
			{
				datesList.Add(new System.DateTime(emissionDate.Year, emissionDate.Month, emissionDay));
				dateVar = dateVar.AddMonths(1);
			}

			// Adds every 20th that falls strictly before the goal date. With emission 12/01/2023
			// and goal 12/02/2031, this adds 96 dates from 20/02/2023 to 20/01/2031, and the goal
			// date makes 98 entries in total. A goal on the 25th gets both the 20th and the 25th
			// of that month.
			for (; dateVar < goalDate; dateVar = dateVar.AddMonths(1))
			{
				datesList.Add(dateVar);
			}

			datesList.Add(new System.DateTime(goalDate.Year, goalDate.Month, goalDay));

			// parcelCount is both the printed number and the per-page count, so the numbering
			// starts again from 1 on each added page.
			foreach (var date in datesList)
			{
				parcelCount++;
				isBlockWritten = false;
				var parcelCell = new PdfPCell(new Phrase(parcelCount.ToString()));
				parcelCell.HorizontalAlignment = Element.ALIGN_CENTER;

				var dateCell = new PdfPCell(new Phrase(date.ToString("dd/MM/yyyy")));
				dateCell.HorizontalAlignment = Element.ALIGN_CENTER;

				table.AddCell(parcelCell);
				table.AddCell(dateCell);

				childCount++;

				// A table is drawn only when it is full. The next table goes 170 to the right, and
				// after the third the cursor drops 250 and returns to x = 50.
				if (childCount == 12)
				{
					table.WriteSelectedRows(0, -1, _columSpacing, _rowSpacing, graphics);
					table = CreateTable(font);
					childCount = 0;
					blocksInBand++;
					_columSpacing += 170;
					isBlockWritten = true;

					if (blocksInBand == 3)
					{
						_rowSpacing -= 250;
						_columSpacing = 50;
						blocksInBand = 0;
					}
				}

				// No page is added after the last entry.
				if (parcelCount == _maxCountToNextPage && date != datesList[datesList.Count - 1])
				{
					// At the 108th entry the table and band counters have just reset as well, so
					// this only moves the cursor to a new page. It uses y = 800 because added
					// pages carry no heading.
					childCount = 0;
					blocksInBand = 0;
					_columSpacing = 50;
					_rowSpacing = 800f;
					parcelCount = 0;

					// Add a new page and update the graphics object
					stamper.InsertPage(pageNumber + 1, size);
					pageNumber = stamper.Reader.NumberOfPages;
					graphics = stamper.GetOverContent(pageNumber);
				}
			}

			// Draws the last, partly filled table. When the entry count is a multiple of 12, the
			// final table holds only its header and is not drawn.
			if (!isBlockWritten)
			{
				table.WriteSelectedRows(0, -1, _columSpacing, _rowSpacing, graphics);
			}

			#endregion

			// Close writes the filled form and the added pages to the output, and then the using
			// declarations dispose the stream and the reader.
			stamper.Close();
			reader.Close();
		}

		/// <summary>
		/// Locks the width to Whidt so WriteSelectedRows can place the table at absolute
		/// coordinates. For example, "002/1232" gives "ANEXO 1 - CRONOGRAMA DE PAGAMENTO CPR-F
		/// 002/1232".
		/// </summary>
		private PdfPTable CreateAttachTable(iTextSharp.text.Font font, string cprfNumber)
		{
			float[] widthsTable = new float[] { 100f };
			PdfPTable table = new PdfPTable(1);
			table.SetWidths(widthsTable);
			table.TotalWidth = Whidt;
			table.LockedWidth = true;

			var cell1 = new PdfPCell(new Phrase(string.Format(defs.DefaultAttachPDFTemplate, cprfNumber), font));
			cell1.MinimumHeight = _height;
			cell1.VerticalAlignment = Element.ALIGN_MIDDLE;
			cell1.HorizontalAlignment = Element.ALIGN_CENTER;

			table.AddCell(cell1);

			return table;
		}

		/// <summary>
		/// Each schedule table begins with a PARCELA/DATA header row, and its widths of 1 : 1.5 out
		/// of 150 give columns of 60 and 90. The caller adds entry cells two at a time.
		/// </summary>
		private PdfPTable CreateTable(iTextSharp.text.Font font)
		{
			float[] widthsTable = new float[] { 1f, 1.5f };
			PdfPTable table = new PdfPTable(2);
			table.SetWidths(widthsTable);
			table.TotalWidth = 150f;
			table.LockedWidth = true;

			var cell1 = new PdfPCell(new Phrase("PARCELA", font));
			var cell2 = new PdfPCell(new Phrase("DATA", font));

			cell1.VerticalAlignment = Element.ALIGN_MIDDLE;
			cell1.HorizontalAlignment = Element.ALIGN_CENTER;

			cell2.HorizontalAlignment = Element.ALIGN_CENTER;
			cell2.VerticalAlignment = Element.ALIGN_MIDDLE;

			table.AddCell(cell1);
			table.AddCell(cell2);

			return table;
		}
	}
}
