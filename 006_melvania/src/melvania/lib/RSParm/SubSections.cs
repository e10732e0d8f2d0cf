/*
 * Holds VParams subsections keyed by name, or by "name#index" when an index is set. m_sectCount
 * counts the entries sharing each name, so a bare-name lookup resolves only when that name is
 * unique. NAdd is where entries are stored: it raises the count, reparents the section to m_root,
 * then inserts it. Remove lowers the count again. Add merges arbitrary IParams into an existing
 * entry or a cloned new one. Update pairs entries by name and index, and Clone deep-copies every
 * section along with its Role.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// Summary description for subsections.
	/// </summary>
public class SubSections: ISubSections, ICollection, ICloneable
{
	/// <summary>
	/// Root given to each section stored through NAdd; the parameterless constructor leaves it null
	/// until SetRoot is called.
	/// </summary>
	private VParams m_root;
	private Hashtable m_sections = new Hashtable();
	/// <summary>
	/// Section name to the number of m_sections entries with that Name, across all indexes.
	/// </summary>
	private Hashtable m_sectCount = new Hashtable();

	public SubSections( VParams root )
	{
		m_root = root;
	}

	internal void SetRoot( VParams root )
	{
		m_root = root;
	}

	public SubSections()
	{
	}
	public string[] AllSections
	{
		get 
		{
			string[] data = new string[ m_sections.Count ];
			m_sections.Keys.CopyTo( data, 0 );
			return data;
		}
	}


	public void CopyTo(Array al, int idx)
	{
		m_sections.Values.CopyTo( al, idx );
	}

	/// <summary>
	/// Получить значение по ключу
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public IVParams GetKey( string key )
	{
		return (IVParams)m_sections[key];
	}

	/// <summary>
	/// Количество вхождений заданной секции в базу (без уникальных индексов)
	/// </summary>
	/// <param name="name">имя</param>
	/// <returns></returns>
	public int CountIndexes(string name)
	{
		if (m_sectCount.Contains(name))
		{
			return (int)m_sectCount[name];
		}
		return 0;
	}

	private string FindKeyByName( string name )
	{
		foreach( DictionaryEntry de in m_sections )
		{
			// Linear scan returning the first key whose section has this Name, or null. Callers
			// use it only when the count is 1, so the match is unique.
			if ( name.Equals( ((IVParams)de.Value).Name ) )
				return (string)de.Key;
		}
		return null;
	}




	public IVParams this[string name]
	{
		get 
		{
			// A '#' after the first character marks a full key, e.g. "a#2", which is looked up
			// directly. A leading '#' falls through to the name lookup.
			if ( name.IndexOf("#")>0 )
			{
				return (IVParams)m_sections[name];
			}

			// A bare name gives null when absent and the entry when its count is 1. With two or
			// more entries, e.g. "a#1" and "a#2" for "a", it throws.
			if ( !m_sectCount.Contains(name) )
			{
				return null;
			}
			else if ( (int)m_sectCount[name]==1 )
			{
				return (IVParams)m_sections[FindKeyByName( name )];
			}
			else
			{
				throw new ApplicationException( "Umbigous section identity: "+name );
			}
		}
	}

	public IVParams this[string name, string index]
	{
		get 
		{
			return (IVParams)m_sections[GetKey(name,index)];
		}
	}

	public int Count
	{
		get { return m_sections.Count; }
	}




	public IEnumerator GetEnumerator()
	{
		return m_sections.Values.GetEnumerator();
	}

	public bool IsSynchronized
	{
		get { return m_sections.IsSynchronized; }
	}

	public object SyncRoot
	{
		get  { return m_sections.SyncRoot;}
	}

	/// <summary>
	/// Получить ключ словаря
	/// </summary>
	/// <param name="name">имя</param>
	/// <param name="index">индекс</param>
	/// <returns>Ключ</returns>
	public static string GetKey(string name, string index)
	{
		// GetKey("a","2") gives "a#2"; a null or empty index gives plain "a".
		return ((index==null || index=="") ? name : name+"#"+index );
	}
	

	/// <summary>
	/// Ввести секцию
	/// </summary>
	/// <param name="pars"></param>
	public void Add( IParams pars )
	{
		string name = pars.Name;
		string skey;

		if ( pars is IVParams )
		{
			// Only IVParams carry an index; other IParams are keyed by name alone.
			skey = GetKey( name, ((IVParams)pars).Index );
		}
		else
		{
			skey = name;
		}

		if ( name == null )
		{
			throw new ApplicationException("Unnamed Subsection cannot be added");
		}


		// skey is not in subsections
		if ( GetKey( skey ) == null )
		{
			// This one-argument GetKey is the instance lookup, not the static key builder.
			VParams vp = pars as VParams;
			if ( vp == null )
			{
				// Non-VParams input is wrapped in a fresh instance from m_root.NewInstance(skey)
				// and filled through its Add.
				VParams vpn = m_root.NewInstance( skey );
				vpn.Add( pars );
			}
			else
			{

				// The clone is reparented and stored, so the caller's object keeps its own root.
				vp = (VParams)vp.Clone();
				vp.SetRoot( m_root );
				NAdd( vp );
			}
		}

		// there is a skey in subsections
		else
		{
			((IParams)GetKey( skey )).Add( pars );
		}
	}


	/// <summary>
	/// New Add
	/// </summary>
	/// <param name="pars"></param>
	public void NAdd( IVParams pars )
	{
		// The count is raised before m_sections.Add, which throws ArgumentException if the key is
		// already present.
		string sname = pars.Name;
		if ( sname == null )
		{
			throw new ApplicationException("Unnamed Subsection cannot be added");
		}

		// Get the key of parameters
		string skey = GetKey( sname, pars.Index );

		// Calculate number of items with the same name
		if ( m_sectCount[sname]==null )
		{
			m_sectCount[sname] = 1;
		}
		else
		{
			m_sectCount[sname] = ((int)m_sectCount[sname])+1;
		}

		// Set root section
		if ( pars.Root==null || !pars.Root.Equals(m_root) )
		{
			// Only a VParams can be reparented; any other IVParams with a different root throws.
			VParams vp = pars as VParams;
			if ( vp == null )
				throw new ApplicationException("Invalid root for "+pars.Name );
			vp.SetRoot( m_root );
		}

		// Add items to subsections
		m_sections.Add( skey, pars );
	}


	public void NAdd( string name, string index )
	{
		// Builds an empty section from the root's factory, then stores it through NAdd under
		// name#index.
		VParams pars = m_root.NewInstance();

		pars.Name = name;
		pars.Index = index;

		NAdd( pars );
	}


	/// <summary>
	/// Обновить без деклараций
	/// </summary>
	public virtual void Update( ISubSections sections, bool fAll )
	{
		foreach( IParams pars in m_sections.Values )
		{
			// Each entry is matched by name and index in the other collection; a missing match
			// throws only when fAll is set.
			IParams spars = sections[pars.Name, ((IVParams)pars).Index];
			if ( spars != null )
			{
				pars.Update( spars, fAll );
			}
			else if ( fAll )
			{
				throw new Exception( "Parameters cannot be updated" );
			}
		}
	}

	/// <summary>
	/// Remove named section from the collection
	/// </summary>
	/// <param name="sectName">name of section</param>
	public void Remove( string sectName )
	{
		// "a" has one part and uses the name count: it removes the entry if unique, ignores an
		// unknown name and throws if ambiguous. "a#2" removes that exact key, lowers the count for
		// "a" and drops the count when it reaches zero.
		string[] strs = sectName.Split('#');
		if ( strs.Length==1 )
		{
			if ( !m_sectCount.Contains( sectName ) )
				return;

			if ( ((int)m_sectCount[sectName]) == 1 )
			{
				m_sections.Remove( FindKeyByName( sectName ) );
				m_sectCount.Remove( sectName );
			}
			else
			{
				throw new ApplicationException("Umbigous section identity: "+sectName );
			}
		}
		else
		{
			if ( m_sections.Contains( sectName ) )
			{
				int cnt = (int)m_sectCount[strs[0]];
				m_sections.Remove( sectName );
				cnt--;
				if ( cnt==0 )
				{
					m_sectCount.Remove( strs[0] );
				}
				else
				{
					m_sectCount[strs[0]] = cnt;
				}
			}
		}
	}


	/// <summary>
	/// Втречающиеся значения для секции с данным именем
	/// </summary>
	/// <param name="name">имя секции</param>
	/// <returns>Отсортированный массив индексов</returns>
	public EnumByIndex[] GetAllIndexes( string name )
	{
		ArrayList ar = new ArrayList();
		// Collects each entry whose Name equals name, paired with its Index.
		foreach( IVParams prm in m_sections.Values )
		{
			if ( prm.Name.Equals( name ) )
			{
				ar.Add( new EnumIx( prm.Index, prm ) );
			}
		}
		return (EnumByIndex[])ar.ToArray( typeof( EnumByIndex ) );
	}

	/// <summary>
	/// Pairs an index string with its section object.
	/// </summary>
	protected class EnumIx : EnumByIndex
	{
		private string nm;
		private object ob;
		public EnumIx( string _nm, object _ob )
		{
			nm = _nm;
			ob = _ob;
		}

		#region [IndexToValue interface]
		public string PIndex
		{
			get { return nm; }
		}

		public object Value
		{
			get {return ob;}
		}
		#endregion

	}

	/// <summary>
	/// Клонирование субсексий
	/// </summary>
	/// <returns></returns>
	public object Clone()
	{
		// The copy shares m_root. Each value is cast to VParams and cloned, and Role is copied
		// explicitly. Adding through NAdd rebuilds m_sectCount.
		SubSections sub = new SubSections( m_root );
		foreach( VParams pars in m_sections.Values )
		{
			VParams tpr = (VParams)pars.Clone();
			tpr.Role = pars.Role;
			sub.NAdd( tpr );
		}
		return sub;
	}
}
}
