/*
 * Holds the form field keys that PDFGeneratorSystem matches against the template's AcroForm
 * fields, fixed wording placed into the PDF, and small text helpers for dates, document numbers
 * and interest rates. The key constants are compared in switch statements, so only their values
 * have to match the template, not the constant names. Several values differ from their names:
 * GoalDatebox is "GoalBox", and EmitterBankNameBox is "BankNameBox".
 */
using AWS.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Spark
{
	public static class DefinitionsStrings
	{
		public const string NameBox = "NameBox";
		public const string CountryBox = "CountryBox";
		public const string JobBox = "JobBox";
		public const string CPFBox = "CPFBox";
		public const string AddressBox = "AddressBox";
		public const string EmailBox = "EmailBox";
		public const string GoalDatebox = "GoalBox";
		public const string GoalDatebox2 = "GoalBox2";

		public const string ProductUnitBox = "ProductUnitBox";
		public const string ProductUnitBox2 = "ProductUnitBox2";
		public const string QuantityCubeBox = "QuantityCubeBox";
		public const string QuantityCubeBox2 = "QuantityCubeBox2";
		public const string NominalValueBox = "NominalValueBox";
		public const string NominalValueBox2 = "NominalValueBox2";
		public const string FarmNameBox = "FarmNameBox";

		public const string EmitterBankNameBox = "BankNameBox";
		public const string EmitterBankAgenciaBox = "BankAgenciaBox";
		public const string EmitterBankAccountBox = "BankAccountBox";

		public const string ClientBankNameBox = "ClientBankNameBox";
		public const string ClientBankAgenciaBox = "ClientBankAgenciaBox";
		public const string ClientBankAccountBox = "ClientBankAccountBox";
		public const string ResultlValueBox = "ResultlValueBox";
		public const string AssuranceBox = "AssuranceBox";
		public const string AssuranceQuantityBox = "AssuranceQuantityBox";
		public const string EmissionDateBox = "EmissionDateBox";
		public const string PercentYearBox = "PercentYearBox";
		public const string PercentParcelaBox = "PercentParcelaBox";
		public const string PercentValueBox = "PercentValueBox";
		public const string CprfBox = "cprfBox";
		public const string NegotiableBox = "NegotiableBox";
		public const string DefaultCPRTemplate = "CPRDefault.pdf";
		/// <summary>
		/// The {0} slot receives the CPR number when the schedule heading is built.
		/// </summary>
		public const string DefaultAttachPDFTemplate = "ANEXO 1 - CRONOGRAMA DE PAGAMENTO CPR-F {0}";

		public const string EmitterBankNameTemplate = "Banco Exemplo S.A.;";
		public const string EmitterBankAgenciaTemplate = "0001;";
		public const string EmitterBankAccountTemplate = "0000-0";

		public const string EmitterFarmNameTemplate = "Fazenda Modelo, devidamente registrada no livro 2 do Cartório de Registro de Imóveis de Cidade Exemplo, sob a matrícula nº 00.000, localizada no município de Cidade Exemplo, com área destinada ao plantio de Mogno Africano de 0,40ha.";

		/// <summary>
		/// Written into NegotiableBox and into the output file name. The first copy gets this label
		/// and the second gets NegotiableTemplate.
		/// </summary>
		public const string  NotNegotiableTemplate = "VIA NÃO NEGOCIÁVEL";
		public const string NegotiableTemplate = "VIA NEGOCIÁVEL";

		/// <summary>
		/// Accepts exactly eight digits as day, month, year, so "05032024" gives "05/03/2024".
		/// Input such as "5/3/2024", null or an impossible date returns a single space instead of
		/// throwing.
		/// </summary>
		public static string GetDateString(string value)
		{
			if (DateTime.TryParseExact(value, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
			{
				return result.ToString("dd/MM/yyyy");
			}
			else
			{
				return " ";
			}
		}
		/// <summary>
		/// Parsing comes first, so any non-digit text throws before the length check. Eleven digits
		/// use the pattern 000.000.000-00, so "12345678901" becomes "123.456.789-01"; a leading
		/// zero is restored by the padding. Fourteen digits use 00.000.000/0000-00, and any other
		/// length returns a single space.
		/// </summary>
		public static string GetCPFString(string value)
		{
			string result = " ";
			var number = long.Parse(value);
			if (value.Length == 11)
			{
				result = string.Format(@"{0:000\.000\.000\-00}", number);
			}
			else if (value.Length == 14)
			{
				result = string.Format(@"{0:00\.000\.000\/0000\-00}", number);
			}
			return result;
		}

		/// <summary>
		/// Every non-digit is dropped before parsing, so "12/01/2023" and "12012023" both give "12
		/// de janeiro de 2023". Input that does not leave eight digits of a valid date throws.
		/// </summary>
		public static string GetEmissionDatePerExtense(string dataString)
		{
			return DateTime.ParseExact(System.Text.RegularExpressions.Regex.Replace(dataString, @"\D", ""), "ddMMyyyy", null).ToString("d 'de' MMMM 'de' yyyy", new CultureInfo("pt-BR"));
		}

		/// <summary>
		/// Each of these builders returns a new one-item list, and callers read element [0].
		/// </summary>
		public static List<string> GetProductUnitName()
		{
			List<string> result = new List<string>();
			result.Add("MOGNO AFRICANO");
			return result;
		}

		public static List<string> GetProductTypetName()
		{
			List<string> result = new List<string>();
			result.Add("CHAPA SERRADA E SECA");
			return result;
		}

		public static List<string> GetAssuranceName()
		{
			List<string> result = new List<string>();
			result.Add("ALIENAÇÃO FIDUCIÁRIA");
			return result;
		}

		/// <summary>
		/// Cuts from the last occurrence of c, including c itself, so "a.b.c" with '.' gives "a.b".
		/// Null, empty, or text without c comes back unchanged.
		/// </summary>
		public static string RemoveTextAfterLastChar(this string text, char c)
		{
			if (!string.IsNullOrEmpty(text))
			{
				int lastIndex;
				if ((lastIndex = text.LastIndexOf(c)) > -1)
				{
					return text.Remove(lastIndex);
				}
			}

			return text;
		}

		/// <summary>
		/// Divides the yearly rate by the number of payments per year. For example, 18 with
		/// TRIMESTRAL gives 4.5, written in the current culture's number format, so "4.5% a.t." or
		/// "4,5% a.t.".
		/// </summary>
		public static string CalculatePercentPair(float juros, CuponType cuponType)
		{
			var value = 0f;
			var type = "";

			switch (cuponType)
			{
				case CuponType.MENSAL:
					value = 12f;
					type = "a.m.";
					break;
				case CuponType.TRIMESTRAL:
					value = 4f ;
					type = "a.t.";
					break;
				case CuponType.SEMESTRAL:
					value = 2f;
					type = "a.s.";
					break;
				case CuponType.ANUAL:
					value = 1f;
					type = "a.a.";
					break;
			}

			return (juros / value).ToString() + "% " + type;
		}
	}
}
