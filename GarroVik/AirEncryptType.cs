/*
 * Encryption choices numbered None=0, DES=1, RSA=2, AES=3.
 */
namespace GarroVik
{
	public enum AirEncryptType
	{
		None,
		DES,
		RSA,
		AES
	}
}
