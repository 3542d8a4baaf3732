/*
 * Carries the outcome of a login: a numeric code, a text message, a JSON payload and whether a
 * token was used, all set at once by the constructor through the public properties.
 */
using SeldeVia;

namespace GarroVik
{
	public class LoginEventArgs
	{
		private int _code;

		private string _text;

		private JsonObject _value;

		private bool _isUseToken;

		public int Code { get { return _code; } set { _code = value; } }

		public string Text { get { return _text; } set { _text = value; } }

		public JsonObject Value { get { return _value; } set { _value = value; } }

		public bool UseToken { get { return _isUseToken; } set { _isUseToken = value; } }

		public LoginEventArgs(int code, string text, JsonObject msg, bool useToken)
		{
			Code = code;
			Text = text;
			Value = msg;
			UseToken = useToken;
		}
	}
}
