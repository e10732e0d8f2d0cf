using System;
using System.Collections.Generic;
using System.IO;

using melvania.CorrLib;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
	/// <summary>
	///  One line of a gridded file: its column (id) and its points
	/// </summary>
	public class BTXLine
	{
		public int		id;
		public int		LPts;
		public int[]	Pts;
	}

	/// <summary>
	/// Writes a gridded (BTX version 2) point file: a header of 64 ints (signature, number of
	/// sections, number of points, orientation, steps, the angle ranges, at 0x38 the offset of the
	/// markers (none), from word 16 the 4x4 matrix as doubles), then a section a scan area: 16 ints
	/// (section length as a long, its point count, steps, NX columns, NY points a column, start
	/// angles) and NX*NY records of 16 bytes: x, y, z in micrometres, and in the fourth int the
	/// amplitude's square root in the top half and the count of points in the cell in the low half
	/// (the readers take a cell whose count is 0 as empty).
	/// </summary>
	public class SaveBTXv2
	{
		internal const int SIGNATURE = 0x2585442;

		public int PStart;

		private readonly string m_fname;
		private readonly double m_dphi, m_dth;
		internal readonly RayInfoEx Conf;
		internal readonly MFSavePointCloudPack Pack;
		private readonly List<MF_BTXPartV2> m_parts = new List<MF_BTXPartV2>();
		private IResultContainer m_proc;
		private int m_open;

		public SaveBTXv2( string fname, double dphi, double dth, RayInfoEx cfg, MFSavePointCloudPack parm )
		{
			m_fname	= fname;
			m_dphi	= dphi;
			m_dth	= dth;
			Conf	= cfg;
			Pack	= parm;
		}

		public void SetProc( IResultContainer proc )
		{
			m_proc	= proc;
		}

		public MF_BTXPartV2 AddArea( int p0, int nx, double dphi, int m0, int ny, double dth, bool ongrid )
		{
			MF_BTXPartV2 part = new MF_BTXPartV2( this, p0, nx, dphi, m0, ny, dth, ongrid );
			m_parts.Add( part );
			return part;
		}

		/// <summary>
		///  All areas are added: the file is started, and written when the last area is closed
		/// </summary>
		public void Create()
		{
			m_open	= m_parts.Count;
			if ( m_open == 0 )
				Write();
		}

		internal void PartClosed()
		{
			if ( --m_open == 0 )
				Write();
		}

		private void Write()
		{
			using ( BinaryWriter bw = new BinaryWriter( new FileStream( m_fname, FileMode.Create, FileAccess.Write ) ) )
			{
				int[] h = new int[64];
				h[0]	= SIGNATURE;
				h[1]	= m_parts.Count;
				foreach ( MF_BTXPartV2 p in m_parts )
					h[2]	+= p.NPoints;
				h[4]	= MyMath.IRound( m_dphi );
				h[5]	= MyMath.IRound( m_dth );
				if ( m_parts.Count > 0 )
				{
					h[6]	= m_parts[0].P0;
					h[7]	= m_parts[m_parts.Count - 1].P0 + MyMath.IRound( m_parts[m_parts.Count - 1].NX * m_dphi );
					h[10]	= m_parts[0].M0;
					h[11]	= m_parts[0].M0 + MyMath.IRound( m_parts[0].NY * m_dth );
				}
				for ( int i = 0; i < 16; i++ )
					bw.Write( h[i] );
				for ( int i = 0; i < 16; i++ )
					bw.Write( i % 5 == 0 ? 1.0 : 0.0 );
				for ( int i = 48; i < 64; i++ )
					bw.Write( h[i] );
				foreach ( MF_BTXPartV2 p in m_parts )
					p.Write( bw );
			}
			if ( m_proc != null )
				m_proc.EndProcess( null );
		}

		/// <summary>
		/// Rewrites src without its sections that hold no point; tmp is the file used meanwhile.
		/// </summary>
		public static void RemoveEmptySections( string src, string tmp )
		{
			using ( BinaryReader br = new BinaryReader( new FileStream( src, FileMode.Open, FileAccess.Read ) ) )
			using ( BinaryWriter bw = new BinaryWriter( new FileStream( tmp, FileMode.Create, FileAccess.Write ) ) )
			{
				byte[] head = br.ReadBytes( 256 );
				int nsect = BitConverter.ToInt32( head, 4 ), nkept = 0;
				bw.Write( head );
				for ( int i = 0; i < nsect && br.BaseStream.Position < br.BaseStream.Length; i++ )
				{
					byte[] sh = br.ReadBytes( 64 );
					long len = BitConverter.ToInt64( sh, 0 );
					byte[] body = br.ReadBytes( (int)( len - 64 ) );
					if ( BitConverter.ToInt32( sh, 8 ) == 0 )
						continue;
					bw.Write( sh );
					bw.Write( body );
					nkept++;
				}
				bw.Seek( 4, SeekOrigin.Begin );
				bw.Write( nkept );
			}
			File.Delete( src );
			File.Move( tmp, src );
		}
	}

	/// <summary>
	/// One area of a gridded file: each exported point goes to the cell of its angles.
	/// </summary>
	public class MF_BTXPartV2 : MFProcessResolvedPoints
	{
		internal readonly int P0, M0, NX, NY;
		private readonly double m_dphi, m_dth;
		private readonly SaveBTXv2 m_parent;
		private readonly int[] m_cells;
		internal int NPoints;

		internal MF_BTXPartV2( SaveBTXv2 parent, int p0, int nx, double dphi, int m0, int ny, double dth, bool ongrid )
		{
			m_parent	= parent;
			P0	= p0;
			NX	= nx;
			m_dphi	= dphi;
			M0	= m0;
			NY	= ny;
			m_dth	= dth;
			m_cells	= new int[4 * nx * ny];
		}

		public override void Process( MFResolvedPtsLine pts )
		{
			for ( int i = 0; i < pts.LPts; i++ )
			{
				MFResolvedPoint p = pts.Points[i];
				if ( ( p.Flag & MFResolvedPoint.FL_ACEPTED ) == 0 || ( p.Flag & MFResolvedPoint.FL_SMALLREJ ) != 0 || p.Dist == 0 )
					continue;
				// A line runs along the mirror (AX); the pan (AY) steps from line to line
				int ix = (int)( (uint)( p.AY - P0 ) / m_dphi ), iy = (int)( (uint)( p.AX - M0 ) / m_dth );
				if ( ix < 0 || ix >= NX || iy < 0 || iy >= NY )
					continue;
				VD3 v;
				m_parent.Conf.Deflector.GetSinglePoint( p.AX, p.AY, p.Dist, out v );
				if ( m_parent.Pack != null && m_parent.Pack.CPt != null )
					v	= m_parent.Pack.CPt( v );
				int c = 4 * ( ix * NY + iy ), n = m_cells[c + 3] & 0xFFFF;
				if ( n == 0 )
					NPoints++;
				m_cells[c]		= MyMath.Round( v.X );
				m_cells[c + 1]	= MyMath.Round( v.Y );
				m_cells[c + 2]	= MyMath.Round( v.Z );
				m_cells[c + 3]	= ( Math.Min( 32767, MyMath.Round( Math.Sqrt( Math.Max( 0, p.Amp ) * 0.8192 ) ) ) << 16 ) | Math.Min( n + 1, 0xFFFF );
			}
		}

		internal void Write( BinaryWriter bw )
		{
			bw.Write( 64L + 16L * NX * NY );
			bw.Write( NPoints );
			bw.Write( 0 );
			bw.Write( MyMath.IRound( m_dphi ) );
			bw.Write( MyMath.IRound( m_dth ) );
			bw.Write( NX );
			bw.Write( NY );
			bw.Write( P0 );
			bw.Write( M0 );
			for ( int i = 10; i < 16; i++ )
				bw.Write( 0 );
			foreach ( int v in m_cells )
				bw.Write( v );
		}

		public override void DoClose()
		{
			m_parent.PartClosed();
		}

		public override void Abort() { }
	}
}
