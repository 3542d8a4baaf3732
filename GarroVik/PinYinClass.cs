/*
 * Converts a string to uppercase pinyin by encoding it as GB2312 and walking the bytes. A pair
 * with lead byte 129 or more and next byte 64 or more is looked up by its lead byte in the symbol
 * table, the full-width ASCII mapping or the pinyin index table. Single bytes pass through as
 * uppercase letters or digits. PinYinOptions flags choose first-letter output, what unknown codes
 * become, and whether other characters are kept.
 */
using System;
using System.Text;
using Serilog;

namespace GarroVik
{
	public sealed partial class PinYinClass
	{
		/// <summary>
		/// Syllable strings addressed by the zero-based position derived from pinYinCodeIndex.
		/// </summary>
		private static readonly string[] pinYinNames;

		/// <summary>
		/// Indexed by lead byte minus 129 and trail byte minus 64; holds a one-based position in
		/// pinYinNames, so a stored 0 becomes -1 and marks an unknown code.
		/// </summary>
		private static readonly int[,] pinYinCodeIndex;

		/// <summary>
		/// Indexed by trail byte minus 160 for codes whose lead byte is 162.
		/// </summary>
		private static readonly string[] symbolNames;

		private static readonly string[] extraNames;

		public static string MakePinYin(string strChinese, PinYinOptions options)
		{
			string result;
			try
			{
				if (string.IsNullOrEmpty(strChinese))
				{
					result = string.Empty;
				}
				else
				{
					byte[] bytes = SeldeVia.StaticMethods.GetEncoding(SeldeVia.TextEncodings.GB2312).GetBytes(strChinese);
					int index = 0;
					int pinYinIndex = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string value = "";
					while (index < bytes.Length)
					{
						if (bytes[index] >= 129 && bytes[index + 1] >= 64)
						{
							int leadByte = bytes[index];
							switch (leadByte)
							{
								case 162:
									if (bytes[index + 1] > 160)
									{
										value = PinYinClass.symbolNames[bytes[index + 1] - 160];
									}
									else if ((options & PinYinOptions.UnknowChineseToQuestion) == PinYinOptions.UnknowChineseToQuestion)
									{
										value = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(185418);
									}
									else
									{
										value = "";
									}
									break;
								case 163:
									// The trail byte minus 128 gives the ASCII character; trail
									// byte 193 yields 65, which is 'A'.
									value = Convert.ToChar(bytes[index + 1] - 128).ToString();
									if ((options & PinYinOptions.KeepExceptAsciiChar) != PinYinOptions.KeepExceptAsciiChar)
									{
										// When KeepExceptAsciiChar is not set, a full-width character
										// outside a-z, A-Z and 0-9 becomes empty here.
										if (value.ToCharArray()[0] < char.ConvertFromUtf32(97).ToCharArray()[0] || value.ToCharArray()[0] > char.ConvertFromUtf32(122).ToCharArray()[0])
										{
											if (value.ToCharArray()[0] < char.ConvertFromUtf32(65).ToCharArray()[0] || value.ToCharArray()[0] > char.ConvertFromUtf32(90).ToCharArray()[0])
											{
												if (value.ToCharArray()[0] < char.ConvertFromUtf32(48).ToCharArray()[0] || value.ToCharArray()[0] > char.ConvertFromUtf32(57).ToCharArray()[0])
												{
													value = "";
												}
											}
										}
									}
									break;
								default:
									if (leadByte != 166)
									{
										// For lead byte 176 and trail byte 161, this reads row 47,
										// column 97.
										pinYinIndex = PinYinClass.pinYinCodeIndex[bytes[index] - 129, bytes[index + 1] - 64] - 1;
										if (pinYinIndex < 0)
										{
											if ((options & PinYinOptions.UnknowChineseToQuestion) == PinYinOptions.UnknowChineseToQuestion)
											{
												value = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(185418);
											}
											else
											{
												value = "";
											}
										}
										else if ((options & PinYinOptions.FirstCharacterOnly) == PinYinOptions.FirstCharacterOnly)
										{
											value = PinYinClass.pinYinNames[pinYinIndex].ToUpper().Substring(0, 1);
										}
										else
										{
											value = PinYinClass.pinYinNames[pinYinIndex].ToUpper();
										}
									}
									else
									{
										// Lead byte 166 yields the same string as an unknown code
										// with UnknowChineseToQuestion, whatever the options.
										value = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(185418);
									}
									break;
							}
							stringBuilder.Append(value);
							index += 2;
						}
						else
						{
							// Without KeepExceptAsciiChar only a-z, A-Z and 0-9 survive, and each
							// kept byte is uppercased.
							if ((options & PinYinOptions.KeepExceptAsciiChar) == PinYinOptions.KeepExceptAsciiChar || (bytes[index] >= 97 && bytes[index] <= 122) || (bytes[index] >= 65 && bytes[index] <= 90) || (bytes[index] >= 48 && bytes[index] <= 57))
							{
								stringBuilder.Append(Convert.ToChar(bytes[index]).ToString().ToUpper());
							}
							index++;
						}
					}
					result = stringBuilder.ToString();
				}
			}
			catch (Exception ex)
			{
				// Any exception discards the partial output, so the caller gets an empty string.
				Log.Warning(ex, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(373766));
				result = string.Empty;
			}
			return result;
		}
	}
}
