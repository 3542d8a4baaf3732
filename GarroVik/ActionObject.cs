/*
 * Carries a Key and Text pair plus a FromPhone flag. The two-argument constructor always sets
 * FromPhone to false, while the three-argument one takes it from the caller.
 */
namespace GarroVik
{
    public class ActionObject
    {
        private string key;

		private string text;

		private bool fromPhone;

		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public bool FromPhone
		{
			get
			{
				return fromPhone;
			}
			set
			{
				fromPhone = value;
			}
		}

		public ActionObject(string key, string text)
		{
			JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			Key = key;
			Text = text;
			FromPhone = false;
		}

		/// <summary>
		/// This is the only constructor that can set FromPhone to true.
		/// </summary>
		public ActionObject(string key, string text, bool fromPhone)
		{
			JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			Key = key;
			Text = text;
			FromPhone = fromPhone;
		}
    }
}
