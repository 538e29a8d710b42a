/*
 * Validates user-entered strings. Each public method checks one input and returns a
 * ValueValidationResult holding a pass/fail flag and a message, with an empty message on success.
 * Text checks need a non-empty value that survives a round trip through code page 865 and whose
 * encoded byte count stays within a limit. Numeric checks parse as Int32, then as Byte, then apply
 * tighter bounds. The methods share no state.
 */
using System;
using Portable.Text;

namespace Mivivel.Shared.Validation
{
	public static class ValueValidation
	{
		private const string ValidationErrorTextBlank = "Blank/tom indtastning ikke tilladt.";
		private const string ValidationErrorIllegalChars = "Indeholder ulovlige tegn.";
		private const string ValidationErrorStringTooLong = "For mange karaktere i tekst.";
		private const string ValidationErrorNotANumber = "Kun tal er tilladt";
		private const string ValidationErrorInvalidRangeByte = "Kun tal mellem 0 og 255 er tilladt";

		public static ValueValidationResult ValidatePassword(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return new ValueValidationResult(false, ValidationErrorTextBlank);
			}

			// Rejects characters code page 865 can't hold before the length check below counts
			// encoded bytes.
			if (!IsAscii(value))
			{
				return new ValueValidationResult(false, ValidationErrorIllegalChars);
			}

			int byteCount = CodePage865.GetByteCount(value);
			// The limit is 12 bytes, so a 13-character value fails.
			if (byteCount > 12)
			{
				return new ValueValidationResult(false, ValidationErrorStringTooLong);
			}

			return new ValueValidationResult(true, "");
		}

		public static ValueValidationResult ValidateConfigurationKirkenavn(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return new ValueValidationResult(false, ValidationErrorTextBlank);
			}

			if (!IsAscii(value))
			{
				return new ValueValidationResult(false, ValidationErrorIllegalChars);
			}

			int byteCount = CodePage865.GetByteCount(value);
			// Same check as for passwords, but with a 24-byte limit.
			if (byteCount > 24)
			{
				return new ValueValidationResult(false, ValidationErrorStringTooLong);
			}

			return new ValueValidationResult(true, "");
		}

		/// <summary>
		/// Encodes and decodes the value, so any character the code page can't hold comes back
		/// changed and the strings differ. Despite the name, it accepts code page 865 characters
		/// beyond ASCII.
		/// </summary>
		private static bool IsAscii(string value)
		{
			var codePage865 = Encoding.GetEncoding(865);
			return codePage865.GetString(codePage865.GetBytes(value)) == value;
		}

		public static ValueValidationResult ValidateByteValue0To255Range(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return new ValueValidationResult(false, ValidationErrorTextBlank);
			}

			int temp = 0;
			// Parsing as Int32 first keeps non-numeric text such as "abc" apart from numbers
			// outside byte range such as "300" or "-1", which get the range message below.
			if (!Int32.TryParse(value, out temp))
			{
				return new ValueValidationResult(false, ValidationErrorNotANumber);
			}

			byte byteValue = 0;
			if (!Byte.TryParse(value, out byteValue))
			{
				return new ValueValidationResult(false, ValidationErrorInvalidRangeByte);
			}

			return new ValueValidationResult(true, "");
		}

		public static ValueValidationResult ValidateByteValue1ToXRange(string value, int max)
		{
			// Null passes, but an empty or unparsable string leaves temp at 0 and fails the range
			// test. With max 10, "5" passes and "11" fails.
			if (value == null)
				return new ValueValidationResult(true, "");

			int temp = 0;
			Int32.TryParse(value, out temp);

			if (temp < 1 || temp > max)
			{
				return new ValueValidationResult(false, "Kun tal mellem 1 og Puls L\xe6ngde er tilladt");
			}

			return new ValueValidationResult(true, "");
		}

		public static ValueValidationResult ValidateByteValue1To255Range(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return new ValueValidationResult(false, ValidationErrorTextBlank);
			}

			int temp = 0;
			if (!Int32.TryParse(value, out temp))
			{
				return new ValueValidationResult(false, ValidationErrorNotANumber);
			}

			byte byteValue = 0;
			if (!Byte.TryParse(value, out byteValue))
			{
				return new ValueValidationResult(false, ValidationErrorInvalidRangeByte);
			}

			// The byte parse already bounds the value to 0–255, so only zero is left to reject.
			if (byteValue == 0)
			{
				return new ValueValidationResult(false, ValidationErrorInvalidRangeByte);
			}

			return new ValueValidationResult(true, "");
		}

		public static ValueValidationResult ValidateByteValue1To59Range(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return new ValueValidationResult(false, ValidationErrorTextBlank);
			}

			int temp = 0;
			if (!Int32.TryParse(value, out temp))
			{
				return new ValueValidationResult(false, ValidationErrorNotANumber);
			}

			byte durationValue = 0;
			if (!Byte.TryParse(value, out durationValue))
			{
				return new ValueValidationResult(false, ValidationErrorInvalidRangeByte);
			}

			// Only 0 reaches this branch, since the byte parse rules out negatives; 60 through 255
			// fail the next check.
			if (durationValue < 1)
			{
				return new ValueValidationResult(false, "Mellem 1 og 59 er tilladt.");
			}

			if (durationValue > 59)
			{
				return new ValueValidationResult(false, "Mellem 1 og 59 er tilladt.");
			}

			return new ValueValidationResult(true, "");
		}
	}

	public class ValueValidationResult
	{
		public bool IsValid { get; set; }
		public string Message { get; set; }

		public ValueValidationResult(bool isValid, string message)
		{
			IsValid = isValid;
			Message = message;
		}
	}

	public static class CodePage865
	{
		public static int GetByteCount(string str)
		{
			return Encoding.GetEncoding(865).GetByteCount(str);
		}
	}
}
