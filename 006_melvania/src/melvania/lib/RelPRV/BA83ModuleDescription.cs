/*
 * Describes a BA83 module over its BA83Type record. Most values are read live from that record,
 * BoardVer is found by reflection on the same object, and the convolution mode is parsed from its
 * string name.
 */
using System;

using melvania.lib.Gen;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;




namespace melvania.lib.RelPRV
{
	// описание BA83
	internal class BA83ModuleDescription : ModuleDescription, IBA83ModuleDescription
	{
		private BA83Type m_pars;
		protected double m_Fcrystal;


		internal BA83ModuleDescription(BA83Type pars) : base (pars) 
		{  
			m_pars = pars;
			// Fcrystal is copied once here, so later changes to pars.Fcrystal are not seen, unlike
			// XilConv and XilDump.
			m_Fcrystal = m_pars.Fcrystal;
		}


		public string    BoardVer { get  { object o = GetFieldOrProperty(m_mod, "BoardVer"); return o.ToString(); } }


		public string     XilConv { get  { return m_pars.XilConv; } }
		public string     XilDump { get  { return m_pars.XilDump; } }
		public double     Fcrystal    { get  { return m_Fcrystal;    } }

		public CONVMODE    ConvMode   {  get  { 
													// A null or empty mode gives A0; any other text must
													// match a CONVMODE name exactly or Enum.Parse
													// throws.
													if (m_pars.ConvolutionMode == "" || m_pars.ConvolutionMode == null) return CONVMODE.A0;
													return (CONVMODE)Enum.Parse(typeof(CONVMODE),m_pars.ConvolutionMode); 
												}
                                          }
    }
}
