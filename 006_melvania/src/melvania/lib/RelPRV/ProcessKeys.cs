namespace melvania.lib.RelPRV
{
	/// <summary>
	/// The operation mode and frequency type a correction or setting is looked up for. A key list
	/// in the file is ';'-separated; an empty list applies to every mode or frequency.
	/// </summary>
	public class ProcessKeys
	{
		public string OpModeKey;
		public string FreqTypeKey;

		public ProcessKeys()
		{
		}

		public bool CheckOpModeKey( string keys )
		{
			return Check( keys, OpModeKey );
		}

		public bool CheckFreqTypeKey( string keys )
		{
			return Check( keys, FreqTypeKey );
		}

		static bool Check( string keys, string key )
		{
			if ( keys == null || keys == "" )
				return true;
			foreach ( string k in Keys.Values( keys ) )
				if ( k == key )
					return true;
			return false;
		}
	}
}
