/*
 * Fits a linear model to samples by least squares while repeatedly dropping outliers. SQMatr keeps
 * the normal equations as an augmented matrix with M rows. AddLine accumulates weighted samples,
 * Stabilize adds a small term to the diagonal, and PartSolve runs the Gauss-Jordan elimination
 * that GetBest and AddAve build on. SmartLSQ alternates between a fitting pass over the samples
 * and a pass that feeds absolute residuals into a HistMed histogram, whose quantile sets the
 * rejection limit for the passes that follow. When the static TW writer is set, it receives a
 * progress line after every pass.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace norlania.lib.math
{
    /// <summary>  Матрица для вычисления наименьшего квадратичного отклонения</summary>
    public class SQMatr
    {
        int M;
        /// <summary>
        /// Row j of the augmented system occupies Matr[j*(M+1)] through Matr[j*(M+1)+M], and the
        /// last entry of each row is its right-hand side.
        /// </summary>
        double[] Matr;
        public static TextWriter TW;

        /// <summary> Конструктор объекта</summary>
        public SQMatr() { }

        /// <summary> Определить размер матрицы</summary>
        /// <param name="_M">размер матрицы</param>
        public void SetSize(int _M)
        {
            M = _M; Matr = new double[M * (M + 1)]; Init();
        }

        /// <summary> Конструктор объекта</summary>
        /// <param name="_M">размер матрицы</param>
        public SQMatr(int _M) { SetSize(_M); }

        /// <summary> Инициализация тезерами</summary>
        public void Init()
        {
            // Clears all M*(M+1) entries so the matrix can be refilled; SmartLSQ calls this before
            // each fitting pass.
            for (int i = 0; i < M * M + M; i++) Matr[i] = 0;
        }

        /// <summary> Добавить минорную матрицу</summary>
        /// <param name="Q">минорная матрица</param>
        public void AddAve(SQMatr Q)
        {
            // Folds a larger system Q into this one. Q's variables from M up to Q.M-1 are
            // eliminated inside Q, which overwrites Q's matrix, and then its reduced first M rows
            // and right-hand sides are added here. Nothing is added when Q is not larger or when
            // its elimination meets an all-zero pivot column.
            if (Q.M <= M) return;
            bool ok = Q.PartSolve(M, Q.M);
            if (!ok) return;

            int QM = Q.M; double[] QMatr = Q.Matr;
            for (int j = 0; j < M; j++)
            {
                for (int i = 0; i < M; i++)
                    Matr[(j * (M + 1)) + i] += QMatr[j * (QM + 1) + i];
                Matr[(j * (M + 1)) + M] += QMatr[j * (QM + 1) + QM];
            }
        }

        /// <summary> Добавить вектор в матрицу</summary>
        /// <param name="D">вектор</param>
        /// <param name="f">вес вектора</param>
        public void AddLine(double[] D, double f)
        {
            // D must hold at least M+1 values, the M coefficients followed by the target, and f
            // times the outer product of D with itself is added row by row, which builds the
            // normal equations. Example with M=1, D={2,6} and f=1: row 0 gains {4,12}. A zero
            // coefficient or a zero weight skips the whole row.
            for (int j = 0; j < M; j++)
            {
                double Dj = D[j] * f;
                if (0 != Dj)
                    for (int i = 0; i <= M; i++)
                        Matr[(j * (M + 1)) + i] += Dj * D[i];
            }
        }

        public void Stabilize(double w)
        {
            // Adds w times the geometric mean of the non-zero row norms to each diagonal entry.
            // The logs of the squared norms are summed and cnt grows by 2 per row, which takes the
            // square root: row norms 2 and 8 give squares 4 and 64, and exp(ln 256 / 4) = 4.
            double f = 0.0; int cnt = 0;
            for (int j = 0; j < M; j++)
            {
                double s = 0.0;
                for (int i = 0; i < M; i++) { double a = Matr[(j * (M + 1)) + i]; s += a * a; }
                if (0 != s) { f += Math.Log(s); cnt += 2; }
            }
            w *= Math.Exp(f / cnt);
            for (int j = 0; j < M; j++)
                Matr[(j * (M + 1)) + j] += w;
        }

        /// <summary> Получить лучшнее решение (F = min)</summary>
        /// <param name="res">массив для результата</param>
        /// <returns>требуемая точность достигнута</returns>
        public bool GetBest(double[] res)
        {
            // On success column M holds the solution. On failure res is left unchanged, although
            // the matrix has already been partly reduced.
            bool ok = PartSolve(0, M);
            if (!ok) return false;

            for (int j = 0; j < M; j++) res[j] = Matr[(j * (M + 1)) + M];
            return true;
        }

        bool PartSolve(int M0, int M1)
        {
            // Gauss-Jordan elimination with partial pivoting over columns M0..M1-1. Pivots are
            // searched only among rows j..M1-1, but the column is cleared from every row, so rows
            // outside that range end up expressed in the remaining variables. Returns false as
            // soon as a candidate column is all zero.
            for (int j = M0; j < M1; j++)
            {
                double Amx = 0.0; int jm = 0;
                for (int i = j; i < M1; i++)
                {
                    double At = Math.Abs(Matr[(i * (M + 1)) + j]);
                    if (At > Amx) { Amx = At; jm = i; }
                }
                if (0.0 == Amx) return false;
                if (jm != j)
                {
                    for (int i = 0; i <= M; i++)
                    {
                        double wrk = Matr[(j * (M + 1)) + i];
                        Matr[(j * (M + 1)) + i] = Matr[(jm * (M + 1)) + i];
                        Matr[(jm * (M + 1)) + i] = wrk;
                    }
                }
                // Columns M0..j-1 are already zero in this row, and the diagonal is skipped so
                // that the divisor stays unchanged until the loop ends; the diagonal is then set
                // to 1.
                for (int i = 0; i <= M; i++)
                    if (i < M0 || i > j)
                        Matr[(j * (M + 1)) + i] /= Matr[(j * (M + 1)) + j];
                Matr[(j * (M + 1)) + j] = 1.0;
                // Column j is left out of the update so that Matr[i,j] remains the multiplier for
                // the whole row; it is zeroed afterward.
                for (int i = 0; i < M; i++)
                    if (i != j)
                    {
                        for (int m = 0; m <= M; m++)
                            if (m < M0 || m > j)
                                Matr[(i * (M + 1)) + m] -=
                                    Matr[(i * (M + 1)) + j] * Matr[(j * (M + 1)) + m];
                        Matr[i * (M + 1) + j] = 0.0;
                    }
            }
            return true;
        }

        /// <summary>
        /// Convenience form with no forced first sample and no starting line.
        /// </summary>
        public static double[] SmartLSQ(int _nvar, IEnumerable<double[]> _src,
                        double _sdlim, int _niter, out double _sderr)
        {
            return SmartLSQ(_nvar, _src, _sdlim, _niter, false, null, out _sderr);
        }

        /// <summary>
        /// Each sample holds _nvar coefficients followed by its target value. _src is enumerated
        /// once per pass, so it must yield the same samples every time. Even passes fit the line to
        /// the samples inside the current limit. Odd passes set _sderr to the 0.7 quantile of their
        /// absolute residuals and set the limit to _sderr * _sdlim. A given _sline is updated in
        /// place and returned. Otherwise a new array of _nvar+1 values is returned, with its last
        /// entry left at 0.
        /// </summary>
        public static double[] SmartLSQ(int _nvar, IEnumerable<double[]> _src,
                        double _sdlim, int _niter, bool _forceFirst, double[] _sline, out double _sderr)
        {
            _sderr = 0.0;
            double _limm = double.MaxValue;
            double[] _lineb = _sline;
            bool _hasPredLine = true;
            if (_lineb == null)
            {
                _hasPredLine = false;
                _lineb = new double[_nvar + 1];
            }
            HistMed HM = null;
            SQMatr MSQ = new SQMatr(_nvar);
            for (int itr = 0; itr < 2 * _niter; itr++)
            {
                // With a starting line the first fit is skipped, so the first residual pass
                // measures against _sline.
                if (itr == 0 && _hasPredLine) continue;
                if (itr % 2 == 0) MSQ.Init(); else HM = new HistMed();
                int npts = 0, npfit = 0;
                bool forceFirst = _forceFirst;
                foreach (double[] sp in _src)
                {
                    // With _forceFirst the first sample is never rejected, is fitted with weight
                    // 0.001 and is kept out of the residual statistics; the flag is reset for each
                    // pass.
                    bool ok = forceFirst;
                    forceFirst = false;
                    double dl = 0.0;
                    if (itr != 0)
                    {
                        // The residual is the predicted value minus the target. With _lineb={2,1},
                        // the sample {1,1,5} gives 2+1-5 = -2 and is rejected once the limit drops
                        // below 2. In pass 0, dl stays 0 and _limm is still MaxValue, so every
                        // sample is fitted.
                        dl = -sp[_nvar];
                        for (int ii = 0; ii < _nvar; ii++) dl += sp[ii] * _lineb[ii];
                        if (!ok && Math.Abs(dl) > _limm) continue;
                    }
                    if (itr % 2 == 0)
                    {
                        MSQ.AddLine(sp, ok ? 0.001 : 1.0);
                        npfit++;
                    }
                    else
                    {
                        if (!ok)
                        {
                            HM.Add(Math.Abs(dl)); npts++;
                        }
                    }
                }
                if (itr % 2 != 0)
                {
                    // The new limit applies from the next pass on, so each fit and each quantile
                    // see only the samples within the limit set by the preceding residual pass.
                    _sderr = HM.Get(0.7); _limm = _sderr * _sdlim;
                    if (TW != null)
                        TW.WriteLine("NPts={0}, sderr={1}", npts, _sderr);
                }
                else
                {
                    MSQ.Stabilize(1e-6);
                    // The return value is ignored, so when the system is singular, _lineb keeps
                    // the previous line.
                    MSQ.GetBest(_lineb);
                    if (TW != null)
                    {
                        string St = string.Concat("NPtx=", npfit, " Line=");
                        for (int _i = 0; _i < _nvar; _i++)
                            St += _lineb[_i].ToString() + " "; TW.WriteLine(St);
                    }
                }
            }
            return _lineb;
        }
    }

    /// <summary> Отслеживает случайное значение медиану</summary>
    public class HistMed
    {
        const int RShift = 17;
        const int RZero = 7672;
        const int LHist = 1025;
        int[] Stat;
        int N;

        /// <summary> Конструктор объекта</summary>
        public HistMed() { Stat = new int[LHist]; N = 0; }

        /// <summary> Добавить значение</summary>
        /// <param name="v">значение</param>
        public unsafe void Add(double v)
        {
            // On a little-endian machine this reads the upper 32 bits of v. These hold the sign,
            // the exponent and the leading mantissa bits, so bucket width grows with magnitude.
            // Indices below the offset clamp into bucket 0, and those past the table clamp into
            // the last bucket.
            int ix = (*((int*)(&v) + 1) >> RShift) - RZero;
            Stat[Math.Min(LHist - 1, Math.Max(0, ix))]++;
            N++;
        }

        /// <summary> Получить квантиль</summary>
        /// <param name="r">доля выборки</param>
        /// <returns>значение квантили</returns>
        public unsafe double Get(double r)
        {
            // Finds the first bucket at which the running count reaches N*r rounded, rebuilds a
            // value from that bucket's bit pattern and scales it by a fixed factor. With no values
            // added, Mx is 0 and bucket 0 is returned.
            int Mx = (int)(N * r + 0.5); int n = 0;
            for (int i = 0; i <= LHist; i++)
            {
                n += Stat[i];
                if (n >= Mx)
                {
                    double p = 1.0;
                    *((int*)(&p) + 1) = (i + RZero) << RShift;
                    p *= 1.045;
                    return p;
                }
            }
            return Math.Pow(2.0, 64);
        }
    }
}
