/*
 * Defines event severity levels from INFO up to FATAL, and numeric sign constraints.
 */
namespace zendenix.verify
  {
	public enum eventcode {
		INFO,
		WARNING,
		MINOR_ERROR,
		ERROR,
		SEVERE,
		FATAL
		}

	public enum numtype {
		ANY,
		NONZERO,
		NEGATIVE,
		NONPOSIIVE,
		NONNEGATIVE,
		POSITIVE,
		}
  }
