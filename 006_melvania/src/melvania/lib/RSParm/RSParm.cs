/*
 * Declares the parameter-store contracts. IParams is a named key-value set. IVParams adds nested
 * sections, references, checksums and version identity. ISParams, IVGParams and ISubSections group
 * such sets by section or group name. The sync interfaces move values between a store and another
 * object, with SyncUp and SyncDown naming the two directions, and RSParmEventHandler carries
 * per-name change notifications.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	public interface EnumByIndex
	{
		string PIndex { get; }
		object Value { get; }
	}

	/// <summary>
	/// Extends non-generic IEnumerable, so foreach over a parameter set yields object items that
	/// need casts.
	/// </summary>
	public interface IParams : IEnumerable
	{
		string Name { get; set; }
		object Get(string name);
		bool Has(string name);
		int Count { get; }
		bool GetBool(string name);
		int GetInt(string name);
		double GetDouble(string name);
		string GetString(string name);
		string GetString(string name, string val);
		string GetStringValue(string name);
		bool GetBool(string name, bool v);
		int GetInt(string name, int v);
		double GetDouble(string name, double v);
		/// <summary>
		/// Set, Add and the string indexer all write by name; the interface leaves how they differ
		/// on an existing or missing name to the implementation.
		/// </summary>
		void Set(string name, object value);
		void Add(string name, object val);
		void Add(IParams pars);
		void Sub(IParams pars);
		void Remove(string name);
		void Update(IParams pParams, bool fAll);
		bool Changed { get; }
		/// <summary>
		/// Handlers are registered per parameter name and receive that name and the new value as
		/// object.
		/// </summary>
		void Subscribe(string name, RSParmEventHandler h);
		void UnSubscribe(string name, RSParmEventHandler h);
		string[] AllNames { get; }
		Array GetVector(string name);
		object this[string name] { get; set; }
	}

	public interface IReadParams
	{
		void SyncUp(IParams pars);
	}

	public interface IRefSection
	{
		string Name { get; }
		string Path { get; }
	}

	public interface IRootVParams
	{
		string FilePath { get; }
		IVParams LastUpdateSection { get; }
		HistoryLine LastUpdateLine { get; }
	}

	public interface ISParams : IEnumerable
	{
		bool GetBoolParam(string sect, string name);
		int GetIntParam(string sect, string name);
		double GetDoubleParam(string sect, string name);
		string GetStringParam(string sect, string name);
		IParams this[string sect] { get; }
		string[] AllSections { get; }
		void Add(ISParams spars);
		void Add(IParams pars);
		void Update(ISParams pParams, bool fAll);
		void Save(string fnm);
	}

	/// <summary>
	/// IVParams already brings in IParams, IEnumerable and IVersionParams, so listing them again
	/// adds no members.
	/// </summary>
	public interface ISVParams : IVParams, IParams, IEnumerable, IVersionParams
	{
		void SetIdentity(Guid guid, string hid, string comment);
		void SetIdentity(string hid, string comment);
		void AddHistory(string hid, string comment);
		HistoryLine[] History { get; }
		void SetDescription(string descr);
		void MergeParams(ISVParams prm, object sign, string comment);
		ISVParams ExtractSection(string path);
	}

	public interface ISubSections : ICollection, IEnumerable
	{
		string[] AllSections { get; }
		IVParams this[string name] { get; }
		/// <summary>
		/// The two-argument indexer selects a section by name plus index, matching the PIndex
		/// values that GetAllIndexes returns.
		/// </summary>
		IVParams this[string name, string index] { get; }
		void Add(IParams prm);
		void NAdd(IVParams prm);
		void NAdd(string name, string index);
		void Remove(string sectName);
		void Update(ISubSections sect, bool fAll);
		EnumByIndex[] GetAllIndexes(string name);
		int CountIndexes(string name);
	}

	/// <summary>
	/// Gets SyncUp from IReadParams. ISyncParamsEx declares both directions directly for IVParams
	/// instead, so it is not assignable to IVReadParams.
	/// </summary>
	public interface ISyncParams : IReadParams
	{
		void SyncDown(IParams pars);
	}

	public interface ISyncParamsEx
	{
		void SyncDown(IVParams pars);
		void SyncUp(IVParams pars);
	}

	public interface IVGParams : IVersionParams, IEnumerable
	{
		IVSParams this[string grp] { get; }
		void Add(IVSParams spars);
		void Add(IVGParams gpars);
		void Update(IVGParams gpars, bool fAll);
		string[] AllNames { get; }
		void Save(string fnm);
	}

	public interface IVParams : IParams, IEnumerable, IVersionParams
	{
		int CheckSum();
		bool HasSubsections { get; }
		ISubSections SubSections { get; }
		int CheckRSum();
		IVParams GetSection(string path);
		/// <summary>
		/// Overload of GetSection with a noerr flag; the single-argument form gives no such choice
		/// to the caller.
		/// </summary>
		IVParams GetSection(string path, bool noerr);
		IVParams GetOrAddSection(string path);
		string Index { get; set; }
		string Key { get; }
		string[] RefNames { get; }
		IRefSection[] RefSections { get; }
		IRefSection RefSection(string name);
		void AddReference(string name, string to);
		void DeleteReference(string name);
		string[] GetPathList(bool rec);
		IVParams Root { get; }
		bool MatchParams(IParams prm, ArrayList mismatch, string p1, string p2);
		bool MatchRParams(IVParams prm, ArrayList mismatch, string p1, string p2);
		void NAdd(IVParams prm);
		void NAdd(string path, IVParams prm);
	}

	public interface IVReadParams
	{
		void SyncUp(IVParams pars);
	}

	public interface IVSyncParams : IVReadParams
	{
		void SyncDown(IVParams pars);
	}

	public interface IVersionParams
	{
		string FormatID { get; }
		string ID { get; }
		Guid Guid { get; }
		bool CheckVersion();
		bool CheckRVersion();
		string Description { get; }
	}

	public delegate void RSParmEventHandler(string name, object val);
}
