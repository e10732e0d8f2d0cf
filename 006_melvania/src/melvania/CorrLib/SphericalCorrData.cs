/*
 * Holds the mirror and ray geometry, the pan encoder settings and the marker angles for a
 * spherical deflector in public fields, and exposes them through read-only properties.
 * PushInformation sends the whole set to an ISphericalRayDeflectorSetter through five setter calls
 * and then calls Close.
 */
using melvania.lib.Interfaces;

namespace melvania.CorrLib
{
  public class SphericalCorrData : ISphericalCorrData,IDeflectionData
  {
    public double m_AX;
    public double m_MirrorAxisAngle;
    public double m_MirrorAxisShift;
    public double m_MirrorAngle;

    public double m_MirrorPos;
    public double m_MirrorPrec;

    public double m_RayDirX;
    public double m_RayDirY;

    public double m_RayShiftX;
    public double m_RayShiftY;


    public double m_PanEncoderCoeff;
    public bool m_PanInverted;
    public bool m_MirrorInverted;
    /// <summary>
    /// Fixed at 16; nothing in this class changes it.
    /// </summary>
    private int m_DAngErr = 16;



    #region ISphericalCorrData Members

    /// <summary>
    /// Only these three fields are set through a method. All other values are written directly into
    /// the public fields.
    /// </summary>
    public void SetPanData(double _PanEncoderCoeff,  bool _PanInverted,  bool _MirrorInverted)
    {
      m_PanEncoderCoeff = _PanEncoderCoeff;
      m_PanInverted = _PanInverted;
      m_MirrorInverted = _MirrorInverted;

    }

    public double AX { get { return m_AX; } }
    /// <summary>
    /// Always 0, and this class has no field for it.
    /// </summary>
    public double AY { get { return 0; } }
    public int DAngErr { get { return m_DAngErr; } }

    public double MirrorAxisAngle { get { return m_MirrorAxisAngle; } }
    public double MirrorAxisShift { get { return m_MirrorAxisShift; } }
    public double MirrorAngle { get { return m_MirrorAngle; } }

    public double MirrorPos { get { return m_MirrorPos; } }
    public double MirrorPrec { get { return m_MirrorPrec; } }

    public double RayDirX { get { return m_RayDirX; } }
    public double RayDirY { get { return m_RayDirY; } }

    public double RayShiftX { get { return m_RayShiftX; } }
    public double RayShiftY { get { return m_RayShiftY; } }

    public double PanEncoderCoeff { get { return m_PanEncoderCoeff; } }
    public bool PanInverted { get { return m_PanInverted; } }


    public int[] m_MarkerAngles;
    public int[] MarkerAngles { get { return m_MarkerAngles; } }

    public void PushInformation(ISphericalRayDeflectorSetter irs)
    {
      irs.SetAX(m_AX);
      // The argument order differs from the field order: MirrorPrec goes last, after the ray shift
      // values.
      irs.SetMirror(m_MirrorAxisAngle, m_MirrorAxisShift, m_MirrorAngle, m_MirrorPos, m_RayDirX, m_RayDirY, m_RayShiftX, m_RayShiftY, m_MirrorPrec);
      irs.SetMarkerAngles(m_MarkerAngles);
      irs.SetEncoderCoeff(m_PanEncoderCoeff);
      // m_MirrorInverted has no getter here, so this call is the only way the value leaves the
      // object.
      irs.SetPanInverted(m_PanInverted,m_MirrorInverted);

       
      irs.Close();
         
    }
    #endregion
  }
}
