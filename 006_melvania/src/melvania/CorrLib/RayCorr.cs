/*
 * Contracts for ray correction. ICorrLibProvider hands out an IRayCorr, chosen either by frequency
 * index or by a configuration string and frequency. IRayCorr applies the operations selected in a
 * CorrectionOperation mask to phase and amplitude-distance points, with the tables of its
 * IRayCorrData behind it. HasData answers with a CorrectionOperation mask of its own.
 */
using System;
using melvania.lib.SDK.Params;
using melvania.lib.Util;
using static melvania.GB.Ray.RayCorr2;

namespace melvania.CorrLib
{
	/// <summary>
	/// Bit flags that are combined with |, e.g. XTalk | ZPhase | CGain is 1 + 8 + 128 = 137.
	/// LTempLaser equals LTemp (16), so both names set the same bit and a mask cannot tell them
	/// apart.
	/// </summary>
	[Flags]
	// ReSharper disable once InconsistentNaming
	public enum CorrectionOperation { XTalk = 1, OptXTalk = 2, ZPhase = 8, LTemp = 16, CBaseAmpl = 32, CDistAmpl = 64, CGain = 128, CDistDist = 256, LTempLaser = LTemp, LTempReceiver = 512, LTempBoard = 1024, CAirRefraction = 2048 };

	public interface IAmpCorrector
	{	int GetAdjustedAmplitude(int Z, int A);
	}

	public interface ICorrLibProvider
	{
		IRayCorr GetCorrector(int freqIdx);
		IRayCorr GetCorrector(string xConfig, double freq);
	}

	public interface IMFResolver
	{
		double GetSyntPhase(int[] phase, double ctr);
		double GetDPhase(int[] dphase);
		double GetErr(int[] phase, double sph);
		double GetMinErr();
		void Disparity(int[] phase, double sph, double[] disp);
		int NF { get; }
		double LAmb { get; }
	}

	public interface IRayCorrData
	{	string FIdx { get; }
		double[] LTempLaser { get; }
		double[] LTempReceiver { get; }
		double[] LTempBoard { get; }
		double[] LTempRM { get; }
		ACorrStruct ACorr { get; }
		AngDistCorrStruct ADCorr { get; }
		DistDistCorrStruct DCorr { get; }
		double GainValue { get; }
		double[] DACorr { get; }
		double[] BAmpPol { get; }
		int IFCorr { get; }
		int WaveLength { get; }
		double Freq { get; }
		int ZPhase { get; }
		double[] MarkerData { get; }
		bool InvFreq { get; }
		double BaseAmplCorr(double BaseAmp);
		double OptXTX { get; }
		double OptXTY { get; }
		double MaxXTalk { get; }
		void PushInformation(melvania.lib.Interfaces.IRayCorrSetter irs);
	}

	public interface IRayCorr
	{	PhasePT Correct(PhasePT pt, CorrectionOperation opers);
		AmpDistPT Convert(PhasePT pt);
		AmpDistPT CorrectAD(AmpDistPT pt, CorrectionOperation opers);
		AmpDistPT DistDistCorr(AmpDistPT pt);
		CorrContext Context { get; }
		IRayCorrData Data { get; }
		CorrectionOperation HasData();
	}
}
