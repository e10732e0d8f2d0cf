/*
 * Finds circular markers in a resolved scan grid, where the grid is a jagged array of points
 * addressed by line and by point within a line. FindBestMarkers is the only entry point and drives
 * the pipeline for each brightness threshold from FindALimits. FindAreas marks bright regions, and
 * SetArea sets the shared bounding box and mask fields. FindBestPlane fits a plane and FindCircle
 * fits a circle on that plane, and RestoreCenter converts the centre back to device angles. These
 * steps talk only through instance fields, so they must run in this order for each region, and the
 * last region's results overwrite the previous ones.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Найдем лучшие метки по локальным максимумам внутри каждого обскана
    /// </summary>
    public class CheckMarkers4
    {
        IRayDeflector corr;
        // Весь скан в угловой системе
        MFResolvedPoint[][] arr;
        // Размерность массива arr
        int NX;
        int NY;

        // Выделение области
        int xmin;
        int xmax;
        int ymin;
        int ymax;
        // Центр области
        int ap0;
        int am0;
        BitMask Mask;
        // Фитовая плоскость
        double[] Plane;
        /// <summary>
        /// Length of the fitted plane's coefficient vector; since the plane is stored as n·p = 1,
        /// the distance from the origin to the plane is 1/VPl.
        /// </summary>
        double VPl;
        // Порог: яркость на границе метки
        double alim;
        // Найденная метка
        VD3 Ctr; // В декартовых (приблизительно)
        VD3 SphCtr; // В сферических
        VD3 Norm; // Нормаль к плоскости (в декартовых)
        double R;
        double Quality;
        double pl_sigma;
        double m_avgamp; // Средняя яркость в метке
        /// <summary>
        /// These defaults are replaced in the constructor by the SPRMax and SPRMin options, and
        /// FindCircle accepts a circle only when its radius lies strictly between them.
        /// </summary>
        double RMax=150000;
        double RMin=10000;

        // В конструкторе не нужны никакие выходные объекты -- только входные
        internal CheckMarkers4(ArrayList a, int _nline, int _npts, IRayDeflector _corr, MFMarkerInfo _info)
        {
            // The list a must hold at least NX row arrays, each of which must have at least NY
            // points, because every scan below indexes arr[i][j] up to NX-1 and NY-1.
            NX = _nline;
            NY = _npts;
            arr = new MFResolvedPoint[NX][];
            for (int i = 0; i < NX; i++)
            {
                arr[i] = (MFResolvedPoint[])a[i];
            }
            corr = _corr;
            RMax=_info.Opt.SPRMax;
            RMin=_info.Opt.SPRMin;
            // info не сохраняем
        }

        // В конце сбора данных вызывается обработка
        internal MarkerAA[] FindBestMarkers()
        {
            // The grid's middle point gives the overall scan direction, which is later used to
            // penalise markers whose centre lies far off that direction.
            int iA0=NX/2;
            int iB0=NY/2;

            VD3 ScanDir=corr.GetPointByFS(arr[iA0][iB0].AX,arr[iA0][iB0].AY,arr[iA0][iB0].Dist);
            // The direction is scaled to unit length so that it can be multiplied by a marker's
            // range later.
            ScanDir.NDiv(MyMath.pyth(ScanDir.X,ScanDir.Y,ScanDir.Z));
            
            LogWin.Default.Log.WriteLine("*** FindCircular: ax={0:F3}, ay={1:F3}, NX={2}, NY={3}",
                arr[iA0][iB0].AX/(65536.0*65536/360), arr[iA0][iB0].AY/(65536.0*65536/360),
                NX, NY);

            // Собираем в список результаты
            ArrayList mlist=new ArrayList();

            // Найдем пороговые уровни яркости
            int[] alimit=FindALimits();
            // Each threshold is processed independently, so the same physical marker can be found
            // several times at different thresholds; ImproveList merges these duplicates
            // afterwards.
            foreach(int alm in alimit)
            {
                alim=alm;

                // Делим весь скан на куски
                BitMask[] l=FindAreas();

                int nl=l.Length;
                LogWin.Default.Log.WriteLine("alim={0}, nar={1}", alm>>16, nl);

                // Для каждого куска
                for(int i=0; i<nl; i++)
                {
                    // Выделим кусок в угловых координатах
                    if(SetArea(l[i]))
                    {
                        FindBestPlane();
                        // Для найденного куска, аппроксимируем окружность
                        if(FindCircle())
                        {
                            // Пересчитаем центр и получим углы попадания центра метки в детектор
                            RestoreCenter();

                            LogWin.Default.Log.WriteLine("Quality={0:F4}", Quality);

                            // CtrSph is the point on the central scan direction at the same range
                            // as the marker centre.
                            double r=MyMath.pyth(Ctr.X, Ctr.Y, Ctr.Z);
                            VD3 CtrSph=ScanDir;
                            CtrSph.NMul(r);
                            double fMDT;
                            if(R==0)
                            {
                                fMDT=1;
                            }
                            else
                            {
                                // The penalty is the squared offset from that point divided by the
                                // squared radius, with a floor of 1. For example, R=20000 with an
                                // offset of 40000 gives 1.6e9/4e8=4, so qual becomes four times
                                // Quality. The acceptance test just below still uses the unscaled
                                // Quality.
                                fMDT=Math.Max(1, CtrSph.Dist2(Ctr) / (R*R) );
                            }

                            // Если качество>=1, метка считается плохой
                            if(Quality<1)
                            {
                                // Найденная окружность добавляется в список
                                MarkerAA m=new MarkerAA();
                                m.IColor = unchecked((int)0xFFFF0000); // RED
                                m.Point3D=Ctr;
                                m.PointSph=SphCtr;
                                m.Norm = Norm;
                                // A lower qual is better, and ImproveList keeps the lower one when
                                // two circles overlap.
                                m.qual=Quality*fMDT;
                                m.Type=MarkerType.Circular;
                                m.p1=R;
                                m.AvgAmp = m_avgamp;
                                mlist.Add(m);
                            }
                        }
                    }
                }
            }

            // Внутри полученного списка удаляем неудачные метки
            ImproveList(mlist);

            // Список чисто циркулярных меток
            return(MarkerAA[])mlist.ToArray(typeof(MarkerAA));
        }

        // Разные окружности, которые относятся к одной метке, объединяем
        private void ImproveList(ArrayList mlist)
        {
            // k1 tracks the live count, so after a removal both i and k1 step back, which makes
            // the shifted element at position i get checked next.
            for(int k1=mlist.Count, i=0; i<k1; i++)
            {
                bool q1=false;

                MarkerAA mi=(MarkerAA)mlist[i];

                for(int j=0; j<k1; j++)
                {
                    if(i!=j)
                    {
                        MarkerAA mj=(MarkerAA)mlist[j];
                        // Marker i is dropped when another marker is at least as good and the two
                        // centres lie closer than the smaller radius. With equal qual the earlier
                        // marker is removed first, so the later one then survives, and one copy of
                        // each duplicate is kept.
                        if(mi.qual>=mj.qual && mi.Point3D.Dist2(mj.Point3D)<MyMath.sqr(Math.Min(mi.p1, mj.p1)))
                        {
                            q1=true;
                            break;
                        }
                    }
                }

                if(q1)
                {
                    mlist.RemoveAt(i);
                    i--;
                    k1--;
                    continue;
                }
            }
        }


        // Рассчитываем пороговые уровни яркости путем построения гистограммы
        // Может быть минимальный, максимальный, и несколько промежуточных
        private int[] FindALimits()
        {
            // Построим гистограмму
            int[] hist=new int[4096];

            int i,j;
            int nk=0;
            for(i=0; i<NX; i++)
            {
                for(j=0; j<NY; j++)
                {
                    // Only points whose flag has bit 2 set count as measured, and every later scan
                    // applies the same test.
                    if((arr[i][j].Flag&2)!=0)
                    {
                        int ib=arr[i][j].Amp;
                        if(ib>0)
                        {
                            // Each bin covers 2^19 amplitude units, so 4096 bins span amplitudes
                            // below 2^31.
                            hist[ib>>(4*4+3)]++;
                            nk++;
                        }
                    }
                }
            }

            LogWin.Default.Log.WriteLine("nk={0}", nk);

            // Вычисляем пороговый уровень, выше которого отбрасывается 1/256
            // этого куска гистограммы и запоминаем локальный максимум за пределами этого
            // пика фона
            int u0=0;
            int nn=0;
            int hmax=0;
            int imax=0;
            // This walks up from the darkest bin until about 1/256 of the counted points (nk>>8)
            // lie behind u0, which skips the dimmest tail of the histogram.
            while(nn<(nk>>8))
            {
                if(hist[u0]<hmax)
                {
                    hmax=hist[u0];
                    imax=u0;
                }
                nn+=hist[u0];
                u0++;
            }
            // Дополнительное движение
            LogWin.Default.Log.WriteLine("nk0={0}, u0={1}, imax={2}", nn,u0,imax);
            // The start then moves on while the bin counts keep rising strictly, so that u0 ends
            // at the top of the background peak.
            for(; hist[u0]>hmax; hmax=hist[u0], u0++);
            LogWin.Default.Log.WriteLine("u0={0}", u0);

            ArrayList res=new ArrayList();

            // Далее, найдем первый локальный максимум с полушириной не менее 5*256
            // выше u0
            nn=0;
            // The window runs from u0 to 3*u0/2, so its width grows with amplitude. For example,
            // at u0=100 it covers bins 100 to 149.
            int u1=3*u0/2;
            for(int k=u0; k<u1 && k<4096; k++)
            {
                nn+=hist[k];
            }
            hmax=nn;
            imax=u0;

            // The window slides up one bin at a time, while imax remembers the start of the
            // sparsest window seen so far, which is a valley between brightness peaks.
            while(u1<4096)
            {
                // Сдвинем отрезок на ширину
                nn-=hist[u0++];
                while(u1<3*u0/2)
                    nn+=hist[u1++];

                // Once the window has moved more than half again beyond the valley start, that
                // valley is emitted as a threshold and the search begins afresh from here.
                if(u0>3*imax/2)
                {
                    // Максимум найден
                    res.Add(imax*5<<17);
                    // (imax*5)<<17 equals imax*655360, which is 1.25 times the lower edge of bin
                    // imax. For example, imax=100 gives 65,536,000 against a bin start of
                    // 52,428,800.
                    hmax=nn;
                    imax=u0;
                }

                if(nn<hmax)
                {
                    // Лучшее начало отрезка для следующего максимума
                    hmax=nn;
                    imax=u0;
                }
            }
            // The valley that is pending when the scan ends is always added, so the result holds
            // at least one threshold.
            res.Add(imax*5<<17);

            return (int[])res.ToArray(typeof(int));
        }

        // Расчет реального положения центра метки
        private void RestoreCenter()
        {
            // Получаем центр метки в угловых координатах
            double x,y,z;
            // The centre is converted to spherical form, and the components are passed to BackCalc
            // in the order y, z, x.
            MyMath.ToSphere(Ctr.X, Ctr.Y, Ctr.Z, out x,out y,out z);

            double[] gx=new double[3];
            double[] gm=new double[3];

            // Both deflector solutions are tried, selected by the boolean flag, because the same
            // direction can be reached by two different angle pairs.
            bool qA=corr.BackCalc(true, y,z,x,out gx[0],out gx[1],out gx[2]);
            bool qM=corr.BackCalc(false, y,z,x,out gm[0],out gm[1],out gm[2]);

            if(qA || qM)
            {
                // The solution whose first two angles, after rounding, lie nearest to the region's
                // reference AY and AX (ap0, am0) is chosen, and a failed solution gets an infinite
                // distance. If both fail, SphCtr keeps the value it had from an earlier region.
                double dA=qA?MyMath.sqr(ap0-MyMath.IRound(gx[0])) + MyMath.sqr(am0-MyMath.IRound(gx[1])):double.MaxValue;
                double dM=qM?MyMath.sqr(ap0-MyMath.IRound(gm[0])) + MyMath.sqr(am0-MyMath.IRound(gm[1])):double.MaxValue;

                if(dA<dM)
                    SphCtr=new VD3(gx[0], gx[1], gx[2]);
                else
                    SphCtr=new VD3(gm[0], gm[1], gm[2]);
            }
        }

        // Плоскость уже найдена. Ищем в ней окружность
        private bool FindCircle()
        {
            // Зададим две оси внутри найденной плоскости
            double[] v=new double[3];
            double[] vr=new double[3];

            // ip becomes the index of the plane coefficient with the smallest magnitude. Zeroing
            // that component of v and swapping the other two keeps v far from zero length.
            int ip=0;
            if(Math.Abs(Plane[0])>Math.Abs(Plane[1]))
                ip=1;
            if(Math.Abs(Plane[ip])>Math.Abs(Plane[2]))
                ip=2;
            v[ip]=0;
            // v = (…, n[ip+2], -n[ip+1]) with v[ip]=0 is orthogonal to n. For example,
            // n=(0.1,0,0.5) gives ip=1 and v=(-0.5,0,0.1), and n·v=0.
            v[(ip+1)%3]=Plane[(ip+2)%3];
            v[(ip+2)%3]=-Plane[(ip+1)%3];

            for(int m=0; m<3; m++)
            {
                // vr is the cross product n×v, so after normalising, v and vr form an orthonormal
                // basis of the plane.
                vr[m]=Plane[(m+1)%3]*v[(m+2)%3] - Plane[(m+2)%3]*v[(m+1)%3];
            }

            // Нормируем построенные оси
            double N=MyMath.pyth(v[0], v[1], v[2]);
            for(int m=0; m<3; m++)
                v[m]/=N;
            N=MyMath.pyth(vr[0], vr[1], vr[2]);
            for(int m=0; m<3; m++)
                vr[m]/=N;

            // Теперь мы проходим массив с целью выделения периметра
            int[,] d=new int[2*(xmax-xmin+ymax-ymin+2),4];
            // Each row of d holds a crossing pair: the last measured point outside the mask and
            // the first measured point inside it, found along one scan line. There are at most two
            // pairs per column and two per row, which gives the array size.
            int i0=0;

            int i,i1,j,j1;
            // Each column is scanned from both ends, and each row is scanned from both ends
            // further below. Every scan stops at the first measured point inside the mask, and a
            // pair is recorded only when an outside point came before it.
            for(i=xmin; i<=xmax; i++)
            {
                j1=-1;
                for(j=ymin; j<=ymax; j++)
                {
                    if((arr[i][j].Flag&2)!=0)
                    {
                        if(!Mask[i,j])
                            j1=j;
                        else
                        {
                            if(j1>0)
                            {
                                d[i0,0]=i;
                                d[i0,1]=j1;
                                d[i0,2]=i;
                                d[i0,3]=j;
                                i0++;
                            }
                            break;
                        }
                    }
                }
                j1=-1;
                for(j=ymax; j>=ymin; j--)
                {
                    if((arr[i][j].Flag&2)!=0)
                    {
                        if(!Mask[i,j])
                            j1=j;
                        else
                        {
                            if(j1>0)
                            {
                                d[i0,0]=i;
                                d[i0,1]=j1;
                                d[i0,2]=i;
                                d[i0,3]=j;
                                i0++;
                            }
                            break;
                        }
                    }
                }
            }
            for(j=ymin; j<=ymax; j++)
            {
                i=-1;
                for(i1=xmin; i1<=xmax; i1++)
                {
                    if((arr[i1][j].Flag&2)!=0)
                    {
                        if(!Mask[i1,j])
                            i=i1;
                        else
                        {
                            if(i>0)
                            {
                                d[i0,0]=i;
                                d[i0,1]=j;
                                d[i0,2]=i1;
                                d[i0,3]=j;
                                i0++;
                            }
                            break;
                        }
                    }
                }
                i=-1;
                for(i1=xmax; i1>=xmin; i1--)
                {
                    if((arr[i1][j].Flag&2)!=0)
                    {
                        if(!Mask[i1,j])
                            i=i1;
                        else
                        {
                            if(i>0)
                            {
                                d[i0,0]=i;
                                d[i0,1]=j;
                                d[i0,2]=i1;
                                d[i0,3]=j;
                                i0++;
                            }
                            break;
                        }
                    }
                }
            }

            // Fewer than 20 crossing pairs are treated as too sparse for a circle fit.
            if(i0<20)
                return false;

            // Для каждого периметра найдем его
            VD3[] circ=new VD3[i0];

            for(i=0; i<i0; i++)
            {
                int x0=d[i,0];
                int y0=d[i,1];
                int x1=d[i,2];
                int y1=d[i,3];
                double a1=arr[x0][y0].Amp;
                double a2=arr[x1][y1].Amp;
                double l2=(x1-x0)*(x1-x0) + (y1-y0)*(y1-y0);

                // alp is the linear position where the amplitude crosses alim, clamped to [0,1].
                // For example, a1=100, a2=300 and alim=150 give alp=0.25, a quarter of the way
                // from the outside point to the inside point.
                double alp=(alim-a1)/(a2-a1);
                alp=Math.Min(1, Math.Max(0, alp));

                VD3 p2=corr.GetPointByFS(arr[x1][y1].AX, arr[x1][y1].AY, arr[x1][y1].Dist);
                VD3 p1=corr.GetPointByFS(arr[x0][y0].AX, arr[x0][y0].AY, arr[x0][y0].Dist);
                
                double x=p1.X*(1-alp) + p2.X*alp;
                double y=p1.Y*(1-alp) + p2.Y*alp;
                double z=p1.Z*(1-alp) + p2.Z*alp;

                // Переведем в декартовы координаты, нормированные на плоскость
                double pl=x*Plane[0] + y*Plane[1] + z*Plane[2];
                // Dividing by pl = n·p scales the point along its ray from the origin onto the
                // plane n·p=1. Dot products with v and vr then give 2D coordinates within the
                // plane.
                double xx=(x*v[0] + y*v[1] + z*v[2])/pl;
                double yy=(x*vr[0] + y*vr[1] + z*vr[2])/pl;

                circ[i]=new VD3(xx, yy, MyMath.sqr(a2-a1)/l2);
            }

            double[] sol=new double[4];
            double[] res=new double[3];
            double[] sol1=res;
            double dist=0;

            // Найдем параметры лучшей окружности
            for(int k=0; k<3; k++)
            {
                // The circle is fitted as the linear model x²+y² = s0 + 2x·s1 + 2y·s2, where
                // (s1,s2) is the centre and s0 = R² - s1² - s2².
                SQMatr mtr=new SQMatr(3);
                foreach(VD3 c in circ)
                {
                    sol[0]=1;
                    sol[1]=(c.X*2);
                    sol[2]=(c.Y*2);
                    sol[3]=(c.X*c.X + c.Y*c.Y);
                    if(k>0)
                    {
                        // In passes after the first, crossings whose residual under the previous
                        // solution exceeds dist are left out of the fit.
                        double q1=sol1[0] + sol[1]*sol1[1] + sol[2]*sol1[2]-sol[3];
                        if(Math.Abs(q1)>dist)
                            continue;
                    }
                    mtr.AddLine(sol, 1);
                }
                mtr.GetBest(sol1);

                double sum=0;

                for(i=0; i<i0; i++)
                {
                    double di=sol1[0] + 2*circ[i].X*sol1[1] + 2*circ[i].Y*sol1[2] - (circ[i].X*circ[i].X + circ[i].Y*circ[i].Y);

                    if(k>0 && Math.Abs(di)>dist)
                        continue;
                    sum+=di*di;
                }

                // dist is three times the RMS residual over the included crossings, but it is
                // divided by the total crossing count i0.
                dist=Math.Sqrt(sum/i0)*3;
            }

            // This inverts s0 = R² - s1² - s2².
            R=Math.Sqrt(sol1[0] + sol1[1]*sol1[1] + sol1[2]*sol1[2]);
            // n/|n|² is the point on the plane nearest the origin. Adding the 2D centre along v
            // and vr gives the centre in 3D scan coordinates.
            Ctr=new VD3(Plane[0]/VPl/VPl + sol1[1]*v[0] + sol1[2]*vr[0], 
                Plane[1]/VPl/VPl + sol1[1]*v[1] + sol1[2]*vr[1], 
                Plane[2]/VPl/VPl + sol1[1]*v[2] + sol1[2]*vr[2]);
            // The residual is in units of R², and dividing by 2R turns it into a radius error
            // (d(R²)=2R·dR). That error and the plane scatter are combined and taken relative to
            // R.
            Quality=MyMath.pyth(pl_sigma, dist/2/(2*R))/R;

            return R>RMin && R<RMax;
        }

        // Ищем наилучшую плоскость внутри полученного куска
        private void FindBestPlane()
        {
            double[] r=new double[4];
            double[] res=new double[3];
            double[] res1=res;

            double dist=1;
            int nk=0;

            // The plane is fitted as p·n = 1 in three passes. The first pass uses every point in
            // the region, and later passes drop points whose residual exceeds dist from the
            // previous pass.
            for(int i1=0; i1<3; i1++)
            {
                SQMatr m=new SQMatr(3);

                for(int i=xmin; i<=xmax; i++)
                {
                    for(int j=ymin; j<=ymax; j++)
                    {
                        if(Mask[i,j] && (arr[i][j].Flag&2)!=0)
                        {
                            VD3 p=corr.GetPointByFS(arr[i][j].AX, arr[i][j].AY, arr[i][j].Dist);
                            if(i1>0)
                            {
                                double q1=p.X*res1[0] + p.Y*res1[1] + p.Z*res1[2] - 1;
                                if(Math.Abs(q1)>dist)
                                    continue;
                            }
                            r[0]=p.X;
                            r[1]=p.Y;
                            r[2]=p.Z;
                            r[3]=1;

                            m.AddLine(r, 1);
                        }
                    }
                }

                m.GetBest(res1);

                double sum=0;
                nk=0;

                for(int i=xmin; i<=xmax; i++)
                {
                    for(int j=ymin; j<=ymax; j++)
                    {
                        if(Mask[i,j] && (arr[i][j].Flag&2)!=0)
                        {
                            VD3 p=corr.GetPointByFS(arr[i][j].AX, arr[i][j].AY, arr[i][j].Dist);
                            double q1=p.X*res1[0] + p.Y*res1[1] + p.Z*res1[2] - 1;
                            if(i1>0 && Math.Abs(q1)>dist)
                                continue;
                            sum+=q1*q1;
                            nk++;
                        }
                    }
                }

                // dist becomes twice the RMS residual of the points kept in this pass. These
                // residuals are in the unit-plane form, not in distance units.
                dist=2*Math.Sqrt(sum/nk);
            }

            Plane=res1;
            // The fit is n·p = 1 with the origin at n·p = 0, so -n points from the plane toward
            // the origin.
            Norm = new VD3(-res1[0],-res1[1],-res1[2]);
            Norm.Norm();
            // Dividing the residual by |n| converts it to a distance, so pl_sigma is the RMS
            // distance of the points from the plane.
            VPl=MyMath.pyth(res1[0], res1[1], res1[2]);
            pl_sigma=dist/2/VPl;
         }

         // Выделяем в данном куске области яркости выше установленного лимита
         private BitMask[] FindAreas()
         {
             // This is the set of measured points brighter than the current threshold alim, which
             // BitMask.SplitArea divides into the regions processed one by one.
             BitMask b=new BitMask(NX, NY);
            for(int i=0; i<NX; i++)
                for(int j=0; j<NY; j++)
                    if((arr[i][j].Flag&2)!=0
                        && arr[i][j].Amp>alim)
                        b.SetBit(i, j);

            // Разделим куски на области
            BitMask[] BMs=b.SplitArea();
            return BMs;
        }
             
        // Набор данных внутрь найденой области
        private bool SetArea(BitMask b)
        {
            // SetArea recomputes the bounding box, reference angles and mean amplitude, and all of
            // the later fitting steps read these from fields.
            Mask=b;
            xmin=NX-1;
            ymin=NY-1;
            xmax=ymax=0;
            
            int i;
            int j;

            int np=0;
            double sm=0;
            
            for(i=0; i<NX; i++)
            {
                for(j=0; j<NY; j++)
                {
                    if(b[i,j])
                    {
                        // The reference angles come from the last masked point in scan order, not
                        // from the region's centroid.
                        am0=arr[i][j].AX;
                        ap0=arr[i][j].AY;

                        sm+=arr[i][j].Amp;

                        xmin=Math.Min(xmin, i);
                        xmax=Math.Max(xmax, i);
                        ymin=Math.Min(ymin, j);
                        ymax=Math.Max(ymax, j);
                        np++;
                    }
                }
            }
            // Regions spanning fewer than 8 steps in either direction, or holding fewer than 50
            // points, are rejected.
            if(xmax-xmin<8 || ymax-ymin<8 || np<50)
                return false;

            // The box is widened by one cell on each side within the grid, so the perimeter scans
            // in FindCircle can see an outside neighbour next to edge cells.
            if(xmax<NX-1)
                xmax++;
            if(xmin>0)
                xmin--;
            if(ymax<NY-1)
                ymax++;
            if(ymin>0)
                ymin--;
                
            m_avgamp = sm/np;

            return true;
        }
    }
}
