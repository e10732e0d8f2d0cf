namespace melvania.processing.markers.align {
	/// <summary>
	/// Summ doubles and avarage them
	/// </summary>
	public class AveragerDbl {

		/// <summary>
		/// Data summed up
		/// </summary>
		private double m_sum;
		
		/// <summary>
		/// Number of values summed up
		/// </summary>
		private int m_npts;

		/// <summary>
		/// Summ one more value
		/// </summary>
		public void Add(double v) {
			m_sum += v;
			++m_npts;
			}

		/// <summary>
		/// Number of points added
		/// </summary>
		public int NPts {
			get { return m_npts; }
			}
		
		/// <summary>
		/// Average value
		/// </summary>
		public double Average {
			// With no values added this is 0/0 and gives NaN.
			get { return m_sum/m_npts; }
			}
		}
	}
