/*
 * Maps mask names to display colours in a Hashtable, and falls back to a semi-transparent red for
 * unknown names.
 */
using System.Collections;
using System.Drawing;
namespace melvania.lib.Layers {
	public class MaskPictureColors {
        private     Hashtable   m_h = new Hashtable();

        public MaskPictureColors() {
        }

        public Color GetColor( string key) {
            if( m_h.ContainsKey( key)) {
                return (Color) m_h[key];
            }
            // Red with an alpha of 92 out of 255.
            return Color.FromArgb( 92, 255, 0, 0);
        }

        public void PutColor( string key, Color val) {
            // Hashtable.Add throws if the key is already present.
            m_h.Add( key, val);
        }
        
        public Color DefaultColor() {
            return (Color) m_h[DefaultKey()];
        }

		/// <summary>
		/// Returns the first key that the Hashtable enumerates, which is not tied to insertion
		/// order, or null when the table is empty.
		/// </summary>
		public virtual string DefaultKey() {
            foreach( string name in m_h.Keys) {
                return name;
            }
            return null;
        }

        public string[] Keys() {
            string[]   nms = new string[m_h.Keys.Count];
            int         i = 0;
            foreach( string name in m_h.Keys) {
                nms[i++] = name;
            }
            return nms;
        }

        public bool ContainsKey( string name) {
            return (m_h.ContainsKey( name));
        }
	}
}
