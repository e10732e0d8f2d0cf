using System;
using System.Collections;
using System.IO;

using melvania.lib.Gen;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using melvania.processing.mflib.mesh;
using melvania.processing.mflib.resolve;
using melvania.processing.mflib.readc3d;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.mmath;


namespace melvania.processing.mflib.project
{
	public class MFSubscene 
	{
		public MFScene			Parent;
		/// <summary>
		///  Пользовательская маска
		/// </summary>
		public	BitMask			UserMask;
		public	string			UserMaskFName;
		/// <summary>
		///  Координаты маски
		/// </summary>
		public	IScanPicCS		UserCS;
		/// <summary>
		///  Маска точек исходный минус маска пользовательская
		///  Express-detected points
		/// </summary>
		public	BitMask			ExpressMask;
		public	string			ExpressMaskFName;
		/// <summary>
		///  Координаты маски
		/// </summary>
		public	IScanPicCS		ExpressCS;
		/// <summary>
		///  Параметры Фильтра точек
		/// </summary>
		public	MFFiltersParams	Parm;
		/// <summary>
		///  Зоны фрагментации.
		///  Number of fragments.
		/// </summary>
		public	int				NAreas;
		/// <summary>
		///  X0, X1, Y0, Y1
		///  Angular coordinates of fragments
		/// </summary>
		public	int[,]			Angles;
		/// <summary>
		///  Номера кусков родительского набора (родитель мог распадаться на больше чем NAreas)
		/// </summary>
		public int[]						AreasBackRef;
        public int[]                        AreasBackRef2;
		/// <summary>
		///  Цепи точек 
		/// </summary>
        private MFFiltering[]		        m_Chains;
		const double R3 = 10.0;
        /// <summary>
        /// Project (delegation)
        /// </summary>
        public MFProject Project
        {
            get
            {
                return Parent.Project;
            }
        }

		/// <summary>
		/// For remote access
		/// </summary>
		public MFSubscene() {}
		/// <param name="parent">Проект, в рамках которого работает сцена</param>
		public MFSubscene( MFScene parent )
		{
			Parent	= parent;
			UserMask = null;
			ExpressMask = null;
			// Both mask file names are reserved up front, so PurgeResults can write to them later
			// without needing a name.
			UserMaskFName = Project.GetTempName();
			ExpressMaskFName = Project.GetTempName();
			// Values of parent when created
			Parm	= Project.Parm.filtParm.Copy();
            if( Parent.Angles != null )
            {
                // Permanent snapshot of angles (copy all)
                Angles = (int[,])Parent.Angles.Clone();
            }
		}
		/// <summary>
		///  Возвращает пллощадь в квадратных секундах
		/// </summary>
		/// <returns>
		///  Суммарная площадь сцены в квадратных секундах
		/// </returns>
		public double GetTotalArea()
		{
			double d	= 100000.0;
			SubPicture[] sub;
			// FindCS is called with a cell size of 100000 angle units, so the area is the cell
			// count multiplied by d squared.
			ScanPicCS cs = ScanAreas.FindCS(Project.PStart, Project.PEnd, Angles, d, Project.Conf.Deflector, out sub );
			return d * d * cs.NX * cs.NY;
		}
		/// <summary>
		/// Оценивает, сколько будет точек с учетом выбранного разрешения
		/// </summary>
		/// <returns>Оценка числа точек в сцене</returns>
		public double EstimateNPoints()
		{
			double sum = 0;
			for (int i = 0; i < NAreas; i++)
			{
				// The casts to uint make an angle difference that wrapped past the int range come
				// out as a positive span. For example, x0 = 2000000000 and x1 = -2000000000 give a
				// span of 294967296.
				sum += (double)(uint)(Angles[i,1]-Angles[i,0]) * (double)(uint)(Angles[i,3]-Angles[i,2]);
			}
			// Dividing the angular area by the area one point covers turns square angle units into
			// a point count.
			sum		/= (Project.Head.GetHRes().UnitsPerPoint * Project.Head.GetVRes().UnitsPerPoint * Project.Conf.Deflector.VAspect());
			return (int)sum;
		}
		// ==========================================
		//  Settings procedures
		// ==========================================
		/// <summary>
		/// Установка параметров фильтрации
		/// </summary>
		/// <param name="parm">Параметры</param>
		public void SetParams(MFFiltersParams parm)
		{
			if ( parm != null )
			{
				// If the settings are unchanged, the existing Parm object is kept as it is.
				if ( Parm != null && Parm.IsEqual( parm ) )
					return;
				Parm	= parm.Copy();
			}
			else
				Parm	= new MFFiltersParams();
		}
		/// <summary>
		/// Установка пользовательской маски
		/// </summary>
		/// <param name="_mask"></param>
		/// <param name="_ucs"></param>
		public void SetUserMask( BitMask _mask, IScanPicCS _ucs )
		{
			UserMask = _mask;
			UserCS	 = _ucs;
		}
		public void SetExpressMask( BitMask _mask, IScanPicCS _ucs )
		{
			ExpressMask = _mask;
			ExpressCS	 = _ucs;
		}
		/// <summary>
		///  Установка углов зоны обработки
		/// </summary>
		/// <param name="ang">Массив углов, задающих сцену</param>
		public void SetAngles(  SphericalAngle[] ang )
		{
			ScanAreas sa	= new ScanAreas( Project.PStart, Project.PEnd, ang );
			SetAngles( sa.Angles );
		}
		/// <summary>
		///  Установка углов зоны обработки
		/// </summary>
		/// <param name="ar">Зона обработки</param>
		public void SetAngles(  ScanAreas ar )
		{
			SetAngles( ar.Angles );
		}
		/// <summary>
		///  Установка углов зоны обработки
		/// </summary>
		/// <param name="angles">Массив углов, задающих сцену</param>
		public void SetAngles( int[,] angles )
		{
			// Each resulting area keeps two back references: AreasBackRef holds the parent area it
			// was clipped against, and AreasBackRef2 holds the requested area it came from. When
			// nothing overlaps, AreasBackRef2 comes back null.
			int[,] ang = IntersectAreas( angles, Parent.Angles, out AreasBackRef, out AreasBackRef2 );
			// The array is n by 4, so Length/4 gives the number of areas.
			int n = ang.Length/4;
			Angles	= ang;
			NAreas	= n;
		}
		/// <summary>
		///  Установка углов зоны обработки по маске
		/// </summary>
		/// <param name="Mask">Маска углов, задающих сцену</param>
		/// <param name="ucs">Координаты маски</param>
		public void SetAngles( BitMask Mask, ScanPicCS ucs )
		{
			ScanAreas ar	= new ScanAreas( Mask, ucs );
			SetAngles( ar.Angles );
			// The express mask is the inverse of the user mask. An empty mask is left uninverted,
			// so it stays empty and does not become all points.
			BitMask emask = new BitMask( Mask );
			if (!emask.IsEmpty)
				emask.AllNot();
			SetExpressMask(emask, ucs);
		}

        internal void RegenParentAngles()
        {
            if (Angles != null)
            {
                // Clipping the current angles again against the parent's present angles, and
                // rebuilding both back reference arrays.
                SetAngles(Angles);
            }
        }

		/// <summary>
		/// Установка углов обработки в соответствии с заданными. 
		/// Углы, не пересекающиеся с сценой родителя, удаляются. Пересекающиеся подрезаются до границ родителя.
		/// Номера кусков, порожденных в дочерней сцене, отсчитываются от нуля.
		/// </summary>
		/// <param name="ang">Задающие углы (dim = 4*n)</param>
		/// <param name="parent">Углы родительской сцены</param>
		/// <param name="backref">Ссылки на номера углов родителя</param>
		/// <param name="backref2">Ссылки на номера задающих углов</param>
		/// <returns>Углы дочерней сцены (dim = 4*NAreas)</returns>
		private static int[,] IntersectAreas( int[,] ang, int[,] parent, out int[] backref, out int[] backref2 )
		{
			ArrayList list = new ArrayList();
			// The loop over parent areas is the outer one, so results are grouped by parent area
			// first and by requested area within each group.
			for (int j = 0; j < parent.Length/4; j++)
			for (int i = 0; i < ang.Length/4; i++)
			{
				int x0 = ang[i,0];
				int x1 = ang[i,1];
				// Intersection clips x0 and x1 in place to the parent range and returns false when
				// the two ranges do not overlap.
				if ( AngleMath.Intersection( ref x0, ref x1, parent[j,0], parent[j,1] ) )
				{
					int y0 = ang[i,2];
					int y1 = ang[i,3];
					if ( AngleMath.Intersection( ref y0, ref y1, parent[j,2], parent[j,3] ) )
					{
						// The row holds the clipped box, then the parent index j, then the
						// requested index i, in that order.
						list.Add(  new int[]{ x0, x1, y0, y1, j, i } );
					}
				}
			}
			// When no requested area meets the parent, the child falls back to the whole parent
			// scene, and each area maps to itself one to one.
			if ( list.Count == 0  ) 
			{
                int n = parent.Length/4;
				backref = new int[ n ];
                backref2 = null;
				for (int i=0; i<n; i++)
					backref[i] = i;
				return (int[,])parent.Clone();
			}
			int len = list.Count;
			backref = new int[ len ];
			backref2 = new int[len];
			int[,] res	= new int[ len, 4 ];
			for (int i=0; i<len; i++)
			{
				int[] r = (int[])list[i];
				for (int j=0; j<4; j++)
					res[i, j]	= r[j];
				backref[i] = r[4];
				backref2[i] = r[5];
			}
			return res;
		}
		/// <summary>
		/// Подбор наилучшего соответствия по точкам сцены.
		/// </summary>
		/// <param name="mode">Критерий статистической обработки</param>
		/// <returns>Статистическая сцена</returns>
		public RSPadCS BestFit( MFBestFitMode mode, double dx )
		{
			MFBestFit mbf = new MFBestFit( mode, Project.Conf );
			ComputeFullChain( mbf, "Best Fit: Step1" );

            BestFitResult bfres = mbf.GetResult();
			RSPadCS res = Parent.Project.ComputeAmpPicture( new MFGetPointFunc( bfres.GetPointDist ),  dx );
			bfres.Print();
			return res;
		}
		internal void ClearChain()
		{
			m_Chains = null;
		}


        internal void SetTempDir(ReplaceFileName path)
        {
            UserMaskFName = path(UserMaskFName);
            ExpressMaskFName = path(ExpressMaskFName);
        }

        public void AddChain( int npart, MFProcessResolvedPoints proc, ArrayList heads )
		{
			// The chain array is sized by NAreas, so SetAngles must already have run before the
			// first chain is added.
			if ( m_Chains == null )
				m_Chains = new MFFiltering[NAreas];

			MFFiltering ch = m_Chains[npart];
			// Each area gets one chain, built on the first call; later processors for that area
			// are appended to the same chain.
			if ( ch == null )
			{
				ch = new MFFiltering();
				ch.SetParams( Parm );
				ch.SetUserMask( UserMask, UserCS );
				ch.SetExpressMask( ExpressMask, ExpressCS );
				ch.SetAngles( Angles[npart,0],Angles[npart,1],Angles[npart,2],Angles[npart,3] );
				ScanParams p = Project.Head;
				ch.SetSRes( p.GetHRes().UnitsPerPoint, p.GetVRes().UnitsPerPoint * Project.Conf.Deflector.VAspect() );
				// The chain is attached to the parent area this one was clipped from.
				Parent.AddChain( AreasBackRef[npart], ch, heads );
				m_Chains[npart]	= ch;
			}
			ch.AddProcessor(proc);
		}


		internal void PurgeResults()
		{
			SaveUserMask(UserMaskFName, UserMask);
			SaveUserMask(ExpressMaskFName, ExpressMask);
		}



		public static void SaveUserMask( string p, BitMask bm )
		{
			// Nothing is written when the directory is missing. When the mask is null, an empty
			// file is still created.
			if (Directory.Exists(Path.GetDirectoryName(p)))
			{
				FileStream fs = new FileStream(p, FileMode.Create, FileAccess.Write);
				if ( bm != null )
					bm.Save(new BinaryWriter(fs));
				fs.Close();
			}
		}

		public void FindMarkersVV( MarkerAA[] mrk, bool saveRSP, out System.Collections.Hashtable res, MFMarkersOptions mopt)
		{
			MFMarkers[] chs = new MFMarkers[NAreas];
			ArrayList heads = new ArrayList();
			// AreasBackRef2 is null when no requested area overlapped the parent: then no area
			// belongs to a marker, none is searched, and every marker stays not found below.
			int nareas = AreasBackRef2 != null ? NAreas : 0;
			// Set points
			Project.ClearChain();

			for (int i=0; i<nareas; i++)
			{
				int j = AreasBackRef2[i];
				MFMarkerInfo mi	= new MFMarkerInfo(mrk[j].Name, (int)mrk[j].Type, Angles[i,0],Angles[i,1],Angles[i,2],Angles[i,3], mrk[j].p1, mopt);
				chs[i] = new MFMarkers( Project.Conf, Project.Head.GetHRes(), Project.Head.GetVRes(), mi, saveRSP );
				AddChain( i, chs[i], heads );
			}
			// Run all
			MFProcess.ComputeChain( heads, "Find Markers" );
			// Purge
			Project.ClearChain();

			res	= null;
			if ( saveRSP )
				res = new Hashtable();

			// Every marker is reset to Nomarker first, so any marker with no area that yields a
			// result stays marked as not found.
			for (int i=0; i<mrk.Length; i++)
				mrk[i].Type = MarkerType.Nomarker;
			for (int i=0; i<nareas; i++)
			{
				int j = AreasBackRef2[i];
				mrk[j]	= BestMarker( mrk[j], chs[i].Res );
				if ( saveRSP )
				{
					MarkerDrawing mrap = chs[i].MInfo;
					if ( mrap != null )
						res[mrk[j].Name] = mrap;
				}
			}
		}

		/// <summary>
		/// This picks the candidate with the lowest qual and returns a Nomarker placeholder when
		/// there are none. The found marker takes the requested name when it has none.
		/// </summary>
		private MarkerAA BestMarker(MarkerAA mrk, MarkerAA[] p)
		{
			double mindst =  double.MaxValue;
			MarkerAA minres = new MarkerAA("",0,0,0,MarkerType.Nomarker);
			if (p != null)
			{
				VD3 x1 = mrk.Point3D;
				x1.NDiv(Math.Sqrt(x1.Dist2(new VD3())));
				for (int i=0; i<p.Length; i++)
				{
					VD3 x2 = p[i].Point3D;
					x2.NDiv(Math.Sqrt(x2.Dist2(new VD3())));
					double d = x2.Dist2(x1);
					if ( p[i].qual < mindst )
					{
						mindst	= p[i].qual;
						minres	= p[i];
					}

				}
			}
			if ( minres.Name == "" || minres.Name==null )
                minres.Name = mrk.Name;
			return minres;
		}

		/// <summary>
		/// Полный набор чего-то с выходом в функцию (или не с чего, если null)
		/// </summary>
		/// <param name="proc">Функция выдачи результата в определенных точек (может быть null)</param>
		/// <param name="s">Коммент в лог (или null)</param>
		public void ComputeFullChain( MFCollectResolvedPoints proc, string s )
		{
			MFProject prj = Parent.Parent;
			// The chain is cleared both before and after the run, so processors from an earlier
			// computation never run again.
			prj.ClearChain();
			ArrayList	heads = new ArrayList();
			for (int i=0; i < NAreas; i++)
			{
				MFProcessResolvedPoints proc2 = new MFCombinePoints( proc );
				AddChain( i, proc2, heads );
			}
			MFProcess.ComputeChain(heads, s);
			prj.ClearChain();
		}
        /// <summary>
        /// Сборка сферического изображения
        /// </summary>
        /// <param name="_res">Разрешение в пикселях на градус</param>
        /// <param name="_UseAdjusted">Прини- мать во внимание коэффициент затухания</param>
        /// <returns>Сферическое изображение</returns>
        public RSPadM GetSphericalImage( double _res, bool _UseAdjusted )
        {
            MFBuildPicturePack bp   = new MFBuildPicturePack();
            bp.DFunc               = null;
            bp.MaxNPoints           = int.MaxValue;
            // PPD is set to the radian size of one pixel, for a resolution given in pixels per
            // degree.
            bp.PPD                  = (Math.PI / 180.0) / _res;
            bp.SaveAAdj             = _UseAdjusted;
            bp.SphericalCS          = true;
            Project.BuildPack( bp );
            return bp.Result.RSP;
        }

        /// <summary>
        /// Построение сетки
        /// </summary>
        /// <param name="fn">Имя файла</param>
        /// <param name="res">Угловое разрешение, точек на градус</param>
        public void CreateMesh(string fn, double res, bool useSubsampling, bool extra)
        {
            MFCreateMesh    cm      = new MFCreateMesh(fn);
            MFMakeMeshParams mmParm = Project.Parm.mmParm;
            if (extra && Project.Parm.mmExParm != null)
            {
                mmParm = Project.Parm.mmExParm;
            }
            double nptot            = 0;
            int i;
            for (i=0; i<NAreas; i++)
            {
                nptot += (double)(uint)(Angles[i,1]-Angles[i,0]) * (double)(uint)(Angles[i,3]-Angles[i,2]);
            }
            // This is the coarsest step in angle units that keeps the total point estimate within
            // MaxNPoints. A smaller requested step is raised to this value.
            double dres             = Math.Sqrt( nptot/ mmParm.MaxNPoints );
            if ( res < dres )
            {
                // 1.1930464711111112e+07 is the number of angle units per degree (2^32 / 360), so
                // the log prints both steps in points per degree.
                LogWin.Default.LogEx.WriteLine("*** Mesh Resolutution reduced from {0:F2} PPD to {1:F2} PPD", 1.1930464711111112e+07/res, 1.1930464711111112e+07/dres );
                res = dres;
            }
            Project.ClearChain();
            ArrayList heads = new ArrayList();
            for (i=0; i<NAreas; i++)
            {
                int[] angl = new int[]{ Angles[i,0],Angles[i,1],Angles[i,2],Angles[i,3] };
                MFCreatePartMesh cpm    = new MFCreatePartMesh( angl, res, useSubsampling, mmParm, Project.Conf );
                cpm.SetProcessor(cm);
                MFInterp2D interp       = cpm.CreateInterpolator(Project.Head.GetHRes(), Project.Head.GetVRes());
                AddChain(i, interp, heads);
            }
            MFProcess.ComputeChain(heads, "Create Mesh " + fn );
            Project.ClearChain();
            cm          = null;
            heads       = null;
            // The mesh writer and its chain are released before the collection runs, so the memory
            // they hold can be reclaimed.
            GC.Collect();
        }

        internal int GetBottom()
        {
            return ScanAreas.FindBottom( Angles );
        }
    }
}
