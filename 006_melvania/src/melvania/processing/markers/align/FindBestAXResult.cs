namespace melvania.processing.markers.align {
	/// <summary>
	/// FindBestAX = Result of simple search for best shift
	/// </summary>
	public class FindBestAXResult {
		
		/// <summary>
		/// NM[Y]17_FLOATPOI[Delta_A_axis] = Mechanical angular shift to maximize averall distnace between cutters
		/// </summary>
		public int dAX;
		
		/// <summary>
		/// NM[Y]06_SHORTINT[Num_Marker1_Start] = Starting marker to scan
		/// </summary>
		public int RMarker1;
		
		/// <summary>
		/// NM[Y]07_SHORTINT[Num_Marker1_End] = End marker to stop scan
		/// </summary>
		public int RMarker2;
		
		/// <summary>
		/// Quality of spectral line measurment
		/// </summary>
		public double Qual;
		}
	}
