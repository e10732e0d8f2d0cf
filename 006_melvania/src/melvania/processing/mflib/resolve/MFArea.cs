using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.CorrLib;
using melvania.processing.mflib.common;
using norlania.lib.math;

namespace melvania.processing.mflib.resolve
{
	/// <summary>
	/// MFArea selects some part of a scan area, and passes results
	/// to next processor 
	/// </summary>
	public class MFArea : MFProcessPoint
    {
		int[] m_RetAngle;
		int Pan0, Pan1, Mirr0, Mirr1;
		MFProcessCheckedPoint m_Proc;

		MFPtsLine m_line;

        // Accumulating:
        int m_nc; // number of frequences == number of amplitudes
        int[] m_curpt;
        int[,] m_pts;
        int m_lpts;
	    int m_lp;
	    int m_ic;
	    double VRes;

		// Пертжический сбор данных для механического уравнителя покоординатно

		int pstart;		// Начальный индекс. Если <0, то это новый цикл
		int pend;		// Конечный индекс. Если >0, то это последний цикл
        int csame;
        private int NSendPts=0;
        private int NRejPoints = 0;
        private bool LastWantSect = true;


        public MFArea(RayInfoEx conf, int np)
        {
			m_RetAngle = new int[3];
            m_nc = conf.FreqsForPass(np).Length;
        }
		public override void SetNPass(int np)
		{
		}
		public void SetAngles(int _Pan0, int _Pan1, int _Mirr0, int _Mirr1, double _VRes)
		{
			Pan0 = _Pan0;
			Pan1 = _Pan1;
			Mirr0 = _Mirr0;
			Mirr1 = _Mirr1;
            VRes = _VRes;

            // Инициализируем процессор производства конечных точек
            uint ux = (uint) (_Mirr1 - _Mirr0);
            // Unsigned difference so a window wrapping past the angle origin still gives a
            // positive span; 10 spare slots absorb rounding of the index.
            m_lpts = (int)(ux / VRes)+10;
            m_ic = 3;
            // Each slot is a 3-int header (kind, ax, ay) followed by an amplitude and distance
            // pair per frequency.
            m_lp = m_ic + 2 * m_nc;
            // Создание процессора буферизации массива профиля
            m_line = new MFPtsLine(m_nc, m_lpts, Mirr0, VRes);
            m_pts = m_line.Points;
            m_curpt = new int[m_lp];
            ClearPts();
        }

		public void SetProcessor(MFProcessCheckedPoint _proc)
		{
			m_Proc = _proc;
		}

		public override bool WantSect(C3DSectHeader head)
		{
			// Выделяем по углам сбора секции
			// Если пан вообще не работал, отключим конроль по нему
			if(head.PanStart==0 && head.PanEnd==0)
			    return LastWantSect;

			return LastWantSect=AngleMath.Intersects((int)head.PanStart, (int)head.PanEnd, Pan0, Pan1);
		}

		public override int[] NextAngle(int[] val)
		{
			if(!AngleMath.AngleInside(val[1], Pan0, Pan1))
			{
				m_RetAngle[0] = 1;
				m_RetAngle[1] = Pan0;
				m_RetAngle[2] = Pan1;
				return m_RetAngle;
			}
			if(!AngleMath.AngleInside(val[0], Mirr0, Mirr1))
			{
				m_RetAngle[0] = 0;
				m_RetAngle[1] = Mirr0;
				m_RetAngle[2] = Mirr1;
				return m_RetAngle;
			}

			m_RetAngle[0] = -1;
			return m_RetAngle;
		}

        public void ClearPts()
        {
            for(int i=0; i<m_lpts; i++)
                for (int j = 0; j < m_lp; j++)
                    m_pts[i, j] = 0;
            pstart = pend = -1;
        }

        // Прием данных одного измерения. Группирование данных попиксельный формат циклический организации
        // parm:
        //  pt -- набор данных о всех лучах спектра
        //  ax, ay -- углы ориентации устройства отброса лучей
        //  qjmp -- признак скачка механического угла
        //  wantIt -- признак использования точки. true=точка принята
        public override void Process(AmpDistPT[] pt, int ax, int ay, bool qjmp, out bool wantIt)
        {
			// Если попали сюда, то значит WantIt возвратил true. 
			// Просто пропускаем часть углов, которые нам были не нужны
            if (!AngleMath.AngleInside(ax, Mirr0, Mirr1)
                || !AngleMath.AngleInside(ay, Pan0, Pan1))
            {
                NRejPoints++;
                wantIt = false;
                return;
            }

            NSendPts++;

            wantIt = true;
            // Именно эта точка нам нужна
            int ip = MyMath.Round((uint)(ax - Mirr0) / VRes);
            bool wasnum = false;

            if (pstart < 0)
            {
                // Новый цикл только что начался
                pstart = ip;
                wasnum = true;
            }
            else if (qjmp)
            {
                // Скачок, заметили. Урезаем
                if (pstart == pend) 
                {
                    // Вообще один мусор
                    ClearPoint(pstart);
                    pstart = ip;
                }
                else if ((pend-pstart >= 0) ? (ip-pend<0) : (ip-pend>0))
                {
                    Flush();
                    pstart = ip;
                }
                wasnum = true;
            }

            SetArr(pt, ax, ay);

            if(!wasnum)
            {
                // Если стоит предыдущая точка, то мы просто дополняем
                // данные
                int ipd=MyMath.IAbs(ip-pend);
                int id=(ip<pend)?-1:1;

                // Repeated hits on one index are averaged; gaps of up to 4 slots are filled by
                // interpolation, wider ones left empty.
                if(ipd==0)
                {
                    AvgPoint();
                }
                else if(ipd<=4)
                {
                    // Задаем ip, если промежутки не слишком велики
                    for(int i1=1; i1<ipd; i1++)
                    {
                        IntPoint(pend+i1*id, (double)i1/ipd);
                    }
                }
            }
            SetPoint(ip);

            if(m_Proc.IsComplete) // Уже не требуется полная обработка
                EndProcess();

            return;
        }

        private void SetArr(AmpDistPT[] pt, int ax, int ay)
        {
            // First HEADER
            m_curpt[0]=3;
            m_curpt[1]=ax;
            m_curpt[2]=ay;
            for(int i=0; i<m_nc; i++)
            {
                m_curpt[m_ic+2*i]=MyMath.IRound(pt[i].Amp*65536);
                m_curpt[m_ic+2*i+1]=MyMath.IRound(pt[i].Dist);
            }
        }
        
        private void SetPoint(int ip)
        {
            for(int i=0; i<m_lp; i++)
            {
                m_pts[ip,i]=m_curpt[i];
            }

            pend=ip;
            // Сколько точек одного угла подряд?
            csame=1;
        }
        
        private void ClearPoint(int ip)
        {
            for(int i=0; i<m_lp; i++)
            {
                m_pts[ip,i]=0;
            }
        }

        private void AvgPoint()
        {
            // Усредняем данные
            csame++;
            // Из-за отброса младших разрядов для координат шаблон ПИ забывает точку. Поэтому высокому приоритету ставим коодинаиты.
            m_pts[pend,0]=3;
            for(int i=1; i<m_lp; i++)
            {
                // Running mean: adds (new-old)/count, so after n samples the slot holds their
                // mean.
                int d=(m_curpt[i]-m_pts[pend,i])/csame;
                // Сохраним 12 бит для точности координат
                if(i<3)
                    d&=-16; // равно d&=~15
                m_pts[pend,i]+=d;
            }
        }

        private void IntPoint(int id, double cf)
        {
            for(int i=1; i<m_lp; i++)
            {
                int d=(int)((m_curpt[i]-m_pts[pend,i])*cf);
                // Slot kind 2 marks interpolated points, 3 measured ones.
                m_pts[id,i]=m_pts[pend,i]+d;
            }
            m_pts[id,0]=2;
        }
        
		// Запись данных в поток
        private void Flush()
        {
			if(m_Proc.IsComplete) // Уже не требуется полная обработка
				return;

            m_Proc.Process(m_line);
			ClearPts();
        }

		public override void DoClose()
		{
			if(m_Proc == null)
				return;

			// Flush is skipped if the processor already reports completion; EndProcess is still
			// called.
			Flush();
			m_Proc.EndProcess();
		}

		public override void Abort()
		{
			if(m_Proc != null)
			{
				m_Proc.Abort();
				m_Proc = null;
			}
		}
    }
}
