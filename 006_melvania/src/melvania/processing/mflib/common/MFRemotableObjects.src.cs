using System.Diagnostics;

using melvania.lib.Gen;
using melvania.lib.Sys;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.mflib.rtools;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using melvania.processing.mflib.log;
using melvania.processing.mflib.mesh;
using melvania.processing.mflib.resolve;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.mesh.labquad;
using melvania.processing.mflib.mesh.lidar;
using melvania.processing.mflib.mesh.ptb;
using melvania.processing.mflib.project;
using melvania.processing.mflib.mesh.slice;


namespace melvania.processing.mflib.common
{
    /// <summary>
    /// Параметры для сохранения в облако точек
    /// </summary>
    public class MFSavePointCloudPack : IMFParamsPack, IResultContainer
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        public string   Name;
        /// <summary>
        /// Размещенная в облаке амплитуда
        /// </summary>
        public bool     AAdj;
        /// <summary>
        /// Размещенные в облаке координаты
        /// </summary>
        public PointCorrection CPt;
        public string Fmt = "ptb";
        public double PTBPercent = 1.0;
        public int PTBRes = 32;
        public int PTBMaxNPoints = int.MaxValue;
        public bool PTXEqResol = true;
        public int HorSparse = 1;
        public bool VOnGrid;
        public double AHistPercent;
        public int    AHistRes;

        /// <summary>
        /// Ready is set only through EndProcess, which marks when the pipeline has finished.
        /// </summary>
        public bool Ready = false;
        /// <summary>
        /// Interface
        /// </summary>
        /// <param name="res">ignored</param>
        public void EndProcess( object res )
        {
            Ready   = true;
        }
    }

    /// <summary>
    /// Параметры для построения картинки
    /// </summary>
    public class MFBuildPicturePack : IMFParamsPack, IResultContainer
    {
        /// <summary>
        /// Относительное разрешение, пикселы на градус (для облачного)
        /// </summary>
        public double   PPD = 20;
        /// <summary>
        /// This cap on the point count takes effect unless the caller raises it, as
        /// GetSphericalImage does.
        /// </summary>
        public int      MaxNPoints = 50000000;
        /// <summary>
        /// Размещенная в облаке амплитуда
        /// </summary>
        public bool     SaveAAdj;
        /// <summary>
        /// Сферическая координаты (угловая картинка)
        /// </summary>
        public bool     SphericalCS;
        /// <summary>
        /// Функция вычесления координат в случае облачного
        /// </summary>
        public MFGetPointFunc DFunc;
        /// <summary>
        /// Результат
        /// </summary>
        public RSPadCS       Result;
        /// <summary>
        /// Interface
        /// </summary>
        /// <param name="res">Результат RSPadCS (!)</param>
        public void EndProcess( object res )
        {
            // The result must be an RSPadCS; any other type throws InvalidCastException here.
            Result      = (RSPadCS)res;
        }
    }
    /// <summary>
    /// Заголовок сеции в файле сканирования.
    /// </summary>
    public class C3DSectHeader
    {
        /// <summary>
        /// Число частот
        /// </summary>
        public int NFreq;
        public int NEnc;
        public long PanStart;
        public long PanEnd;
    }
    /// <summary>
    /// Строчка точек.
    /// </summary>
    public class MFPtsLine
    {
        /// <summary>
        ///  Line of points. Левый индекс - точка, правый - 0-е (панорамный угол в дискретах),
        ///  1-е (угол развертки наклонных в дискретах), 
        ///  2-е (амплитуда в абс. единицах),
        /// 3 - первая смещ. часоты, 4 - ее амплитуда,  и т.д.
        /// </summary>
        public int[,]		Points;
        /// <summary>
        /// Число смещ. частот в этой цепи
        /// </summary>
        public int		    NC;
        /// <summary>
        /// Число точек в строчке
        /// </summary>
        public int		    LPts;
        /// <summary>
        /// Размещенный в точке Points[0] панорамный угол (от 0 в радианах, умноженных на 1,1930e7). 
        /// Если быть совсем точным, на mm_panorama_scale
        /// </summary>
        public int		    X0;
        /// <summary>
        /// Шаг изменения панорамного угла для Points[i+1]-Points[i] в угловой мере
        /// </summary>
        public double DX;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="nc">Число смещенных частот</param>
        /// <param name="lpts">Число точек в строчке</param>
        /// <param name="x0">Панорамный угол начала цепочки строчки</param>
        /// <param name="dx">Шаг изменения панорамного угла</param>
        public MFPtsLine( int nc, int lpts, int x0, double dx )
        {
            NC      = nc;
            LPts    = lpts;
            // Each row holds 3 fixed columns (pan, tilt, amplitude) plus a pair for each shifted
            // frequency. For example, NC = 2 gives 7 columns.
            Points  = new int[LPts, 3 + 2*NC];
            X0      = x0;
            DX      = dx;
        }
        /// <summary>
        /// Переразмещение строчки
        /// </summary>
        /// <param name="nc">Число смещенных частот</param>
        /// <param name="lpts">Число точек в строчке</param>
        /// <param name="x0">Панорамный угол начала цепочки строчки</param>
        /// <param name="dx">Шаг изменения панорамного угла</param>
        public void Realloc( int nc, int lpts, int x0, double dx )
        {
            // The array is reallocated only when its shape changes, otherwise it is reused and its
            // old contents stay until they are overwritten.
            if ( nc != NC || lpts != LPts )
            {
                NC      = nc;
                LPts    = lpts;
                Points  = new int[LPts, 3 + 2*NC];
            }
            X0      = x0;
            DX      = dx;
        }
        /// <summary>
        /// Копирование, но не конструктором копирования
        /// </summary>
        /// <param name="dat">Чужеродная сырая строка</param>
        public void CopyFrom( MFPtsLine dat )
        {
            // After Realloc, NC and LPts match dat, so the copy bounds below agree with both
            // arrays.
            Realloc( dat.NC, dat.LPts, dat.X0, dat.DX );
            int cnt     = dat.LPts;
            int cnt2    = 3 + 2*NC;
            for ( int i=0; i<cnt; i++ )
                for (int j=0; j<cnt2; j++ )
                    Points[i, j] = dat.Points[i, j];
        }
        /// <summary>
        /// Конструктор копирования
        /// </summary>
        public MFPtsLine( MFPtsLine dat ) : this( dat.NC, dat.LPts, dat.X0, dat.DX )
        {
            // The constructor chained above has already allocated the array, so Realloc inside
            // CopyFrom leaves it in place.
            CopyFrom( dat );
        }
    }

    /// <summary>
    /// Резолвированная точка. Структура, используемая в обработке.
    /// </summary>
    public struct MFResolvedPoint
    {
        /// <summary>
        /// Флаг разрешения для интерполируемой точки
        /// </summary>
        public int	Flag; 
        /// <summary>
        /// Панорамный угол точки разрешения
        /// </summary>
        public int	AX;
        /// <summary>
        /// Угол наклона дальномера точки разрешения
        /// </summary>
        public int	AY;
        /// <summary>
        /// Амплитуда в точке разрешения
        /// </summary>
        public int	Amp;
        /// <summary>
        /// Расстояние от дальномера до точки разрешения (в, так сказать, "абс. ед.", равных 3,4732e-9 метра
        /// </summary>
        public int	Dist;
        /// <summary>
        /// Flag bits, in the order of MFMakePictureParams.BitMasks: accepted (bData), not exported
        /// (ExportMask), a jump along the line (bCrackLeft), a branch between lines (bCrackDown),
        /// user mask, margin (bExpress), amplitude and distance limits, a wide crack, a small area,
        /// the incidence angle, the resolver's trace disagreement (bContr) and bContrAmp.
        /// </summary>
        public const int FL_ACEPTED = 2, FL_SMALLREJ = 4, FL_JUMP = 8, FL_BRANCH = 16, FL_USERREJ = 32,
            FL_MARGIN = 64, FL_AMP0 = 128, FL_AMP1 = 256, FL_DIST0 = 512, FL_DIST1 = 1024, FL_WCRACK = 2048,
            FL_TESTED = 4096, FL_CIRRUS = 8192, FL_CUSTOMREJ = 16384, FL_REAMPREJ = 32768;
        /// <summary>
        /// Очистка
        /// </summary>
        public void Clear() 
        {
            Flag    = AX = AY = Amp = Dist  = 0;
        }
        /// <summary>
        /// Очистка и задание передных дефолтных значений
        /// </summary>
        /// <param name="flag">Флаг разрешения</param>
        /// <param name="ax">Панорамный угол</param>
        /// <param name="ay">Угол наклона</param>
        /// <param name="amp">Яркость</param>
        /// <param name="dist">Дистанция</param>
        public void Set( int flag, int ax, int ay, int amp, int dist ) 
        {
            Flag    = flag;
            AX      = ax;
            AY      = ay;
            Amp     = amp;
            Dist    = dist;
        }
    }
    /// <summary>
    /// Строчка разрешенных точек
    /// </summary>
    public class MFResolvedPtsLine
    {
        /// <summary>
        /// Line of resolved points
        /// </summary>
        public MFResolvedPoint[] Points;
        /// <summary>
        /// Размер массива points (dim)
        /// </summary>
        public int LPts;
        /// <summary>
        /// Угол, в котором началась строчка (панорамный)
        /// </summary>
        public int X0;
        /// <summary>
        /// Шаг панорамного угла (cooked)
        /// </summary>
        public double DX;
        /// <summary>
        /// Конструктор (он же Realloc())
        /// </summary>
        /// <param name="len">Размер строчки</param>
        /// <param name="x0">Угол начала строчки</param>
        /// <param name="dx">Шаг панорамного угла</param>
        public MFResolvedPtsLine( int len, int x0, double dx )
        {
            Points	= new MFResolvedPoint[ len ];
            LPts	= len;
            X0	    = x0;
            DX	    = dx;
        }
        /// <summary>
        /// Realloc() для реюза массива точек в точности для новой строчки
        /// </summary>
        /// <param name="lpts">Размер строчки</param>
        /// <param name="x0">Угол начала строчки</param>
        /// <param name="dx">Шаг панорамного угла</param>
        public void Realloc( int lpts, int x0, double dx )
        {
            // When the length is the same, the array is reused and keeps the previous line's
            // points until they are set again.
            if ( lpts != LPts )
            {
                LPts    = lpts;
                Points	= new MFResolvedPoint[ lpts ];
            }
            X0	    = x0;
            DX	    = dx;
        }
    }

    // =========================================
    //  Chain Scraps
    // =========================================
    /// <summary>
    /// Процессор проверенных точек
    /// Вход:  Сырые аквизированные точки
    /// Выход: проверенные точки на те же углы
    /// </summary>
    public abstract class MFProcessCheckedPoint : MFProcess
    {
        /// <summary>
        /// Interface
        /// </summary>
        /// <param name="pts">Неиспорченная строчка точек (на входе)</param>
        public abstract  void Process(MFPtsLine pts);
        /// <summary>
        /// Interface
        /// </summary>
        public abstract void Abort();
    }


    /// <summary>
    /// Процессор резолвленных точек
    /// Вход:  Резолвленные точки
    /// Выход: Некоторая аггрегация точек
    /// </summary>
    public abstract class MFProcessResolvedPoints : MFProcess
    {
        /// <summary>
        /// Interface
        /// </summary>
        /// <param name="pts">В одном плоском углу (на входе)</param>
        public abstract  void Process(MFResolvedPtsLine pts);
        /// <summary>
        /// Interface
        /// </summary>
        public abstract  void Abort();
    }

}
