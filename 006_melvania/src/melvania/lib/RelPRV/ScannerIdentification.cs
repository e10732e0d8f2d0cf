/*
 * Holds a scanner's identity as read-only values that are set together through SetValue. IsCorrect
 * then reports whether that identity is complete.
 */
namespace melvania.lib.RelPRV {
    public class ScannerIdentification {
        /// <summary>
        /// Starts as UNDEF, so an instance that was never given values through SetValue fails
        /// IsCorrect.
        /// </summary>
        private DEFLECTIONSYSTEM m_DeflectionSystem = DEFLECTIONSYSTEM.UNDEF;
        private string m_ProcessingClass;
        private string m_ScannerId;
        private string m_ScannerLabel;
        private int m_ScannerRepairSeq;

        public DEFLECTIONSYSTEM DeflectionSystem {
            get {
                return m_DeflectionSystem;
            }
        }

        public string ProcessingClass {
            get {
                return m_ProcessingClass;
            }
        }

        public string ScannerLabel {
            get {
                return m_ScannerLabel;
            }
        }

        public string ScannerId {
            get {
                return m_ScannerId;
            }
        }

        public int ScannerRepairSeq {
            get {
                return m_ScannerRepairSeq;
            }
        }

        public ScannerIdentification() {
        }

        /// <summary>
        /// Only null is rejected, so empty strings pass. The repair sequence is not checked, so 0
        /// passes.
        /// </summary>
        public bool IsCorrect() {
            return m_ScannerId != null && m_ScannerLabel != null && m_ProcessingClass != null && !(m_DeflectionSystem == DEFLECTIONSYSTEM.UNDEF);
        }

        /// <summary>
        /// Overwrites all five fields at once. Note that the argument order (id, label, class,
        /// deflection) differs from the field order.
        /// </summary>
        public void SetValue(string _id, string _label, string _class, DEFLECTIONSYSTEM _defl, int _rs) {
            m_DeflectionSystem = _defl;
            m_ProcessingClass = _class;
            m_ScannerId = _id;
            m_ScannerLabel = _label;
            m_ScannerRepairSeq = _rs;
        }
    }
}
