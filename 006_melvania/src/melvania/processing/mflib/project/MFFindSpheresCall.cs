using System;
using melvania.lib;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.mmath;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;


namespace melvania.processing.mflib.project
{
	// ==========================================
	//  Finding Marker Spheres
	// ==========================================

	/// <summary>
	/// Поиск маркерных сфер.
	/// </summary>
	public class MFFindSpheresCall
	{
        /// <summary>
        /// Поиск сферы. Может работать удаленно (неправильно называется).
        /// </summary>
        /// <param name="proj">Проект, в котором содержатся данные сканирования</param>
        /// <param name="coord">Матрица m на 4 с координатами m сфер, предположительно внутри проекта</param>
        /// <param name="maxrad">Максимальный радиус в метрах, если в data задано 0. Рекомендуется 
        /// &lt; 150*0,0005</param> 
        /// <returns>Матрица m на 4 с координатами сфер. Если		сфера не найдена на данной отметке, то 
        /// вместо		0-го элемента в векторе ставится Double.MaxValue</returns>
        public static double[,] FindSpheres(MFProject proj, double[,] coord, double maxrad)
        {
            int n = coord.GetLength(0);
            MarkerAA[] start = new MarkerAA[n];
            SphericalAngle[] ang = new SphericalAngle[4 * n];
            for (int i=0; i<n; i++)
            {
                VD3 pt = new VD3( coord[i, 0], coord[i, 1], coord[i, 2] );
                // BackCalc gives the panorama angle in X, the tilt angle in Y and the range in Z,
                // all in scanner angle units and range.
                VD3 sph = proj.BackCalc(ref pt);
                double ang1		= sph.X;			//координаты	в угловой мере
                double ang2		= sph.Y;
                double rad		= sph.Z;
                double radius   = coord[i, 3]; 
                if (radius == 0)
                    radius      = maxrad;
                // This turns the radius into an angle in radians as seen at range rad, with a 0.67
                // factor that widens the search area by about 1.5 times.
                radius	/= (rad * 0.67);
                // 6.835652755764316e+08 is 2^32 / (2π), the number of angle units per radian. For
                // example, 0.01 rad gives 6835652 units.
                int delt1		= (int)(radius * 6.835652755764316e+08);	//delt1(2) -?- полуширины зоны фрагментации
                // The azimuth half width is divided by |sin(tilt)|, so the area gets wider toward
                // the poles. A tilt of exactly 0 divides by zero.
                int delt2		= (int)(delt1 / Math.Abs(Math.Sin(ang2 / 6.835652755764316e+08)));
                             //Удлинение зоны по азимуту в полюсах сферы
                             //По  Y  зона не должна быть длиннее половины проекции полоски на диск
                             //Существенная доля точек за пределами фрагментации, повидимому, 
                             //не влияет на конечный результат. На длину зоны по Y сделать вставку
                             //в виде компьютерного эксперимента ???
                ang[4 * i]	= new SphericalAngle(ang1 - delt2);
                ang[4 * i + 1] = new SphericalAngle(ang1 + delt2);
                ang[4 * i + 2] = new SphericalAngle(ang2 - delt1);
                ang[4 * i + 3] = new SphericalAngle(ang2 + delt1);
                start[i]    = new MarkerAA("MM" + i, coord[i, 0], coord[i, 1], coord[i, 2], MarkerType.Spherical);
                start[i].PointSph = sph;
                start[i].p1 = coord[i, 3];
            }
            MFMarkersOptions opt = new MFMarkersOptions();
            opt.SPRMax = 2*maxrad;
            // QuickFindMarkers updates start in place, and the results are read back from it
            // below.
            proj.QuickFindMarkers(ang, opt, start);
            double[,] ret = new double[n, 4];
            for (int i=0; i<n; i++)
            {
                ret[i, 0] = start[i].Point3D.X;
                ret[i, 1] = start[i].Point3D.Y;
                ret[i, 2] = start[i].Point3D.Z;
                ret[i, 3] = start[i].p1;
            }
            return ret;
        }
    }
}
