// Namespaces that the synchronizers name in using lines and that hold nothing they use.
namespace Obratec.Collections { }
namespace Obratec.Configuration { }
namespace Obratec.PropertyControls { }
namespace Obratec.Coordinates.Collections { }
namespace Obratec.Coordinates.Locators { }
namespace Obratec.Coordinates.Matrix { }
namespace Obratec.Coordinates.PropertyControls { }
namespace Obratec.CoreLaser.Configuration { }
namespace Obratec.CoreLaser.Controls { }
namespace Obratec.CoreLaser.Calibration.Calculations { }
namespace Obratec.CoreLaser.Calibration.Calculations.MultiCamera { }
namespace Obratec.CoreLaser.Exceptions { }
namespace Obratec.CoreLaser.HardwareAbstraction { }
namespace Obratec.CoreLaser.Tracking { }
