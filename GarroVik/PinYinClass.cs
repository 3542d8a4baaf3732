using System;
using System.Text;
using Serilog;

namespace GarroVik
{
	public sealed partial class PinYinClass
	{
		private static readonly string[] pinYinNames;

		private static readonly int[,] pinYinCodeIndex;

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
					// Encode as GB2312 so each Chinese character becomes a lead/trail byte pair.
					// Single bytes are ASCII and take the else branch below.
					byte[] bytes = SeldeVia.StaticMethods.GetEncoding(SeldeVia.TextEncodings.GB2312).GetBytes(strChinese);
					int num = 0;
					int num2 = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string value = "";
					while (num < bytes.Length)
					{
						// A lead byte of 129 or more with a trail byte of 64 or more is read as
						// one two-byte character, and the loop advances by 2.
						if (bytes[num] >= 129 && bytes[num + 1] >= 64)
						{
							int num3 = Convert.ToInt32(bytes[num]);
							switch (num3)
							{
								// Lead byte 162 is a symbol row. Its trail byte minus 160 picks
								// the name in symbolNames.
								case 162:
									if (bytes[num + 1] > 160)
									{
										value = PinYinClass.symbolNames[Convert.ToInt32(bytes[num + 1]) - 160];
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
									// Lead byte 163 holds full-width ASCII. For example, trail 193
									// minus 128 gives 65, which is 'A'.
									value = Convert.ToChar(bytes[num + 1] - 128).ToString();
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
									if (num3 != 166)
									{
										// The table is indexed by lead minus 129 and trail minus
										// 64. For example, bytes 176,161 give cell [47,97].
										// Entries are stored one higher, so 0 becomes -1, meaning
										// no pinyin.
										num2 = PinYinClass.pinYinCodeIndex[Convert.ToInt32(bytes[num]) - 129, bytes[num + 1] - 64] - 1;
										if (num2 < 0)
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
											value = PinYinClass.pinYinNames[num2].ToUpper().Substring(0, 1);
										}
										else
										{
											value = PinYinClass.pinYinNames[num2].ToUpper();
										}
									}
									else
									{
										// Lead byte 166 always gets the placeholder, whatever the
										// options.
										value = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(185418);
									}
									break;
							}
							stringBuilder.Append(value);
							num += 2;
						}
						else
						{
							// A single byte is kept only if KeepExceptAsciiChar is set or it is a
							// letter or digit. It is uppercased either way.
							if ((options & PinYinOptions.KeepExceptAsciiChar) == PinYinOptions.KeepExceptAsciiChar || (bytes[num] >= 97 && bytes[num] <= 122) || (bytes[num] >= 65 && bytes[num] <= 90) || (bytes[num] >= 48 && bytes[num] <= 57))
							{
								stringBuilder.Append(Convert.ToChar(bytes[num]).ToString().ToUpper());
							}
							num++;
						}
					}
					result = stringBuilder.ToString();
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and gives an empty string, never a partial result.
				Log.Warning(ex, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(373766));
				result = string.Empty;
			}
			return result;
		}
	}
}
