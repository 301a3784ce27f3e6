/*
 * Checks the formatting helpers used by the title form and the PDF fields: digit strings become
 * dates, numbers get the CPF or CNPJ mask, a yearly rate is split per coupon, and a file name is
 * cut at its last dot.
 */
using System.Globalization;
using Spark;
using Xunit;

namespace Tests
{
	public class DefinitionsStringsTests
	{
		[Fact]
		public void DatesAreWrittenAsDigitsAndInPortugueseWords()
		{
			Assert.Equal("12/01/2023", DefinitionsStrings.GetDateString("12012023"));
			// An eight-digit input that is no real day, here day 31 of month 02, yields a single
			// space instead of a date.
			Assert.Equal(" ", DefinitionsStrings.GetDateString("31022023"));
			Assert.Equal("12 de janeiro de 2023", DefinitionsStrings.GetEmissionDatePerExtense("12/01/2023"));
		}

		[Fact]
		public void CpfAndCnpjFollowTheirLength()
		{
			Assert.Equal("012.345.678-90", DefinitionsStrings.GetCPFString("01234567890"));
			// The mask follows the digit count: eleven digits give the CPF layout, fourteen give
			// the CNPJ layout, and any other count gives a single space.
			Assert.Equal("12.345.678/0001-90", DefinitionsStrings.GetCPFString("12345678000190"));
			Assert.Equal(" ", DefinitionsStrings.GetCPFString("1234"));
		}

		[Fact]
		public void PercentPerCouponDividesTheYearlyRate()
		{
			// Fixes the decimal point as '.' so the expected strings hold on any machine. A yearly
			// 18 gives 18/12 = 1.5 a month, 18/4 = 4.5 a quarter and 18/2 = 9 a half-year.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal("1.5% a.m.", DefinitionsStrings.CalculatePercentPair(18, CuponType.MENSAL));
			Assert.Equal("4.5% a.t.", DefinitionsStrings.CalculatePercentPair(18, CuponType.TRIMESTRAL));
			Assert.Equal("9% a.s.", DefinitionsStrings.CalculatePercentPair(18, CuponType.SEMESTRAL));
			Assert.Equal("18% a.a.", DefinitionsStrings.CalculatePercentPair(18, CuponType.ANUAL));
		}

		[Fact]
		public void FileNameLosesOnlyItsLastExtension()
		{
			Assert.Equal("a.b", "a.b.pdf".RemoveTextAfterLastChar('.'));
			Assert.Equal("contrato", "contrato".RemoveTextAfterLastChar('.'));
			Assert.Equal("", "".RemoveTextAfterLastChar('.'));
		}
	}
}
